using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Types.Net
{
    /// <summary>
    /// Contiene la información referente a proxy de conexión.
    /// </summary>
    [XmlType("Proxy")]
    public class WebProxyPreferences : PreferencesBase
    {
        /// <summary>
        /// Each DEFAULT_ constant is both the constructor's initial value and the DefaultValue that
        /// makes XmlSerializer skip the element. Change the two together, or a value equal to the
        /// old default will reload differently.
        /// </summary>
        public const string DEFAULT_ADDRESS = "";
        public const Boolean DEFAULT_BYPASSONLOCAL = true;
        public const string DEFAULT_PASSWORD = "";
        public const int DEFAULT_PORT = 80;
        public const string DEFAULT_USER = "";
        public const Boolean DEFAULT_USE_SYSTEM_PROXY = true;

        public WebProxyPreferences()
        {
            Address = DEFAULT_ADDRESS;
            // Starts as an empty array, not null, because null has its own meaning here: take the
            // bypass list from the local proxy configuration.
            BypassList = new string[0];
            BypassOnLocal = DEFAULT_BYPASSONLOCAL;
            Password = DEFAULT_PASSWORD;
            Port = DEFAULT_PORT;
            User = DEFAULT_USER;
            // Defaults to true. Per the property comment, the other settings in this class are
            // then ignored.
            UseSystemProxy = DEFAULT_USE_SYSTEM_PROXY;
        }

        /// <summary>
        /// Obtiene o establece la dirección del proxy
        /// </summary>
        [DefaultValue(DEFAULT_ADDRESS)]
        public string Address { get; set; }

        /// <summary>
        /// Obtiene o establece la lista de direcciones que no usarán proxy.
        /// null indica que debe obtenerse de la configuración del proxy local.
        /// </summary>
        [XmlArrayItem("Bypass")]
        public string[] BypassList { get; set; }

        /// <summary>
        /// true indica que no se usará proxy en conexiones locales
        /// </summary>
        [DefaultValue(DEFAULT_BYPASSONLOCAL)]
        public bool BypassOnLocal { get; set; }

        /// <summary>
        /// Contraseña para acceso a proxy.
        /// </summary>
        [DefaultValue(DEFAULT_PASSWORD)]
        public string Password { get; set; }

        /// <summary>
        /// Puerto del proxy
        /// </summary>
        [DefaultValue(DEFAULT_PORT)]
        public int Port { get; set; }

        /// <summary>
        /// Usuario de acceso al proxy.
        /// </summary>
        [DefaultValue(DEFAULT_USER)]
        public string User { get; set; }

        /// <summary>
        /// Obtiene o establece si las conexiones deberán comprobar la preferencia global de proxy.
        /// Si es CERTO, no tendrán en cuenta ninguna de estas preferencias.
        /// </summary>
        [DefaultValue(DEFAULT_USE_SYSTEM_PROXY)]
        public bool UseSystemProxy { get; set; }
    }
}
