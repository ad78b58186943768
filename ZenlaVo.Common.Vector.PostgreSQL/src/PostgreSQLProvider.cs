namespace ZenlaVo.Common.Vector.PostgreSQL
{
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Interfaces;
    using ZenlaVo.Common.Types.Providers;
    using ZenlaVo.Common.Vector.PostgreSQLVectorSource;

    /// <summary>
    /// Proveedor de datos para Postgis.
    /// </summary>
    public class PostgreSQLProvider : PostgreSqlProviderBase
    {
        /// <summary>
        /// Runs once per type, before the first instance or static member use, so message
        /// translation is registered before any provider is built.
        /// </summary>
        static PostgreSQLProvider()
        {
            // Translation is keyed on this concrete type, so each derived provider has to do this
            // in its own static constructor.
            Helpers.TranslateMessages<PostgreSQLProvider>();
        }

        /// <summary>
        /// Crea una nueva instancia de <see cref="PostgreSQLProvider"/>.
        /// </summary>
        /// <param name="authentication">Objeto que permite obtener las credenciales de autenticación para conectarse con la base de datos SqlServer.</param>
        /// <param name="geoTrfFactory">Objeto utilizado para tranformar una coordenada en otra de diferente datum</param>
        /// <param name="preferencesManager">Administrador de preferencias.</param>
        /// <param name="container">Permite registrar el setting del proveedor en el contenedor de inversión de control.</param>
        /// <param name="notification">El notificador de cambios de estado del proveedor.</param>
        /// <param name="dateTimeService">El objeto que permite acceder a la fecha actual.</param>
        public PostgreSQLProvider(
            IDatabaseUserAuthentication authentication,
            IGeoTrfFactory geoTrfFactory,
            DinaMap.Preferences.IPreferencesManager preferencesManager,
            IDependencyContainer container,
            INotification notification,
            IDateTimeService dateTimeService)
            : base(preferencesManager, container, notification)
        {
            // This runs after the base constructor, so the base constructor must never touch
            // VectorSource. Every later call on this provider goes to this source.
            VectorSource = new DevartPostgreSQLVectorSource(geoTrfFactory, authentication, dateTimeService);
        }


        /// <summary>
        /// Nombre del proveedor.
        /// </summary>
        public override string Name
        {
            // The base constructor copies this into the provider info, so it must be a constant
            // that needs no instance state.
            get { return "PostgreSQL"; }
        }

        /// <summary>
        /// Nombre para mostrar del proveedor.
        /// </summary>
        public override string DisplayName
        {
            // Read from the base constructor before this class's constructor body runs, so it has
            // to stay a plain constant.
            get { return "PostgreSQL / PostGIS"; }
        }
    }
}
