using System.ComponentModel;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Types.Net
{
    /// <summary>
    /// Preferencias de conexión web usando protocolo HTTP
    /// </summary>
    [XmlType("Web")]
    public class HttpWebRequestPreferences : WebRequestPreferences
    {
        /// <summary>
        /// Must match the DefaultValue attribute on Sockets. XmlSerializer omits Sockets when it
        /// equals that value, so the constructor must set the same number for a saved file to
        /// reload unchanged.
        /// </summary>
        public const int DEFAULT_SOCKETS = 5;

        /// <summary>
        /// Crea un nuevo objeto con los valores por defecto.
        /// </summary>
        public HttpWebRequestPreferences()
        {
            Sockets = DEFAULT_SOCKETS;
        }

        /// <summary>
        /// Número de sockets que pueden establecerse a un dominio simultáneamente.
        /// Por defecto serán 5.
        /// </summary>
        [DefaultValue(DEFAULT_SOCKETS)]
        [LocalizedDisplayName("Conexiones")]
        [LocalizedDescription("Conexiones simultáneas por petición.")]
        public int Sockets { get; set; }
    }
}
