namespace ZenlaVo.Common.Vector.PostgreSQL
{
    using DinaMap.Preferences;
    using ZenlaVo.Common.Types.Interfaces;
    using ZenlaVo.Common.Types.Providers;
    using ZenlaVo.Common.Vector.PostgreSQLVectorSource;

    /// <summary>
    /// Representa un proveedor de datos para PostgreSQL con soporte para esquemas
    /// </summary>
    public class PostgreSqlSchemaProvider : PostgreSqlProviderBase
    {
        /// <summary>
        /// Crea unanueva instancia de <see cref="PostgreSqlSchemaProvider"/>.
        /// </summary>
        /// <param name="authentication">Provee información de usuario para autenticación</param>
        /// <param name="geoTrfFactory">Obtiene conversiones de coordenadas</param>
        /// <param name="preferencesManager">Administrador de preferencias.</param>
        /// <param name="container">Permite registrar el setting del proveedor en el contenedor de inversión de control.</param>
        /// <param name="notification">El notificador de cambios de estado del proveedor.</param>
        /// <param name="dateTimeService">El objeto que permite acceder a la fecha actual.</param>
        public PostgreSqlSchemaProvider(
            IDatabaseUserAuthentication authentication,
            IGeoTrfFactory geoTrfFactory,
            IPreferencesManager preferencesManager,
            IDependencyContainer container,
            INotification notification,
            IDateTimeService dateTimeService)
        : base(preferencesManager, container, notification)
        {
            // Runs after the base constructor, which therefore sees VectorSource as null. All data
            // access goes through this source.
            VectorSource = new PostgreSqlSchemaVectorSource(geoTrfFactory, authentication, dateTimeService);
        }

        /// <summary>
        /// Nombre del proveedor.
        /// </summary>
        public override string Name
        {
            // Copied into the provider info by the base constructor, so it must stay a constant
            // that does not rely on instance fields.
            get { return "PostgreSqlSchema"; }
        }

        /// <summary>
        /// Nombre para mostrar del proveedor.
        /// </summary>
        public override string DisplayName
        {
            // Read from the base constructor before this class's constructor body runs, so it must
            // not depend on instance state.
            get { return "PostgreSQL / PostGIS con esquemas"; }
        }
    }
}
