using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Types.Net
{
    /// <summary>
    /// Opciones de conexión genéricas
    /// </summary>
    public abstract class WebRequestPreferences : PreferencesBase
    {
        /// <summary>
        /// Timeout is in milliseconds, so 10000 is ten seconds. A Retries value of 0 means a single
        /// attempt.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 10000;
        public const int DEFAULT_RETRIES = 0;
        public const Boolean DEFAULT_USEGZIP = true;
        public const Boolean DEFAULT_PREAUTHENTICATE = true;

        /// <summary>
        /// Proxy is created here, so it is never null on a new object. UseGZip has no DefaultValue
        /// attribute, so it is always written when serialized.
        /// </summary>
        protected WebRequestPreferences()
        {
            Proxy = new WebProxyPreferences();
            Retries = DEFAULT_RETRIES;
            Timeout = DEFAULT_TIMEOUT;
            UseGZip = DEFAULT_USEGZIP;
        }
        /// <summary>
        /// Preferencias de proxy para la conexión
        /// </summary>
        [Browsable(false)]
        public WebProxyPreferences Proxy { get; set; }

        /// <summary>
        /// Contienen el número de reintentos si se produce un timeout de conexión.
        /// </summary>
        [DefaultValue(DEFAULT_RETRIES)]
        [LocalizedDisplayName("Reintentos")]
        [LocalizedDescription("Reintentos si se excede el tiempo de espera.")]
        public int Retries { get; set; }

        /// <summary>
        /// Obtiene o establece el tiempo de espera en milisegundos para obtener la respuesta de una petición.
        /// </summary>
        [DefaultValue(DEFAULT_TIMEOUT)]
        [LocalizedDisplayName("Tiempo de espera")]
        [LocalizedDescription("Tiempo de espera en milisegundos para la respuesta a una petición.")]
        public int Timeout { get; set; }

        /// <summary>
        /// Obtiene o establece un valor que indica si el gestor HTTP usará compresión GZIPpara optimizar la transferencia.
        /// </summary>
        [Browsable(true)]
        public bool UseGZip { get; set; }
    }
}
