namespace ZenlaVo.Common.Vector.PostgreSQL
{
    using ZenlaVo.Common.Types.Providers;

    /// <summary>
    /// Contiene todos los datos que son necesarios almacenar del provider para poder volver a abrirlo
    /// </summary>
    public class PostgreSQLProviderSettings : ProviderSettings<DbProviderInnerSettings>
    {
    }
}
