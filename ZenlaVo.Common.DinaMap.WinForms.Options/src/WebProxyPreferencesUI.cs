/*
 * Presents a WebProxyPreferences object for editing as described, ordered properties. Each
 * property reads and writes straight through to the instance given to the constructor, so edits
 * change that instance. UseProxy is stored inverted. The password is kept encrypted in the
 * preferences and shown decrypted through the crypto service passed in.
 */
using System;
using System.ComponentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;

namespace ZenlaVo.Common.DinaMap.WinForms.Options {
    /// <summary>
    /// Preferencias de configuración de proxy.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))] 
    public class WebProxyPreferencesUI {
        private const string CONFIGURACION_CATEGORY = "Configuración";
        private const string CREDENCIALES_CATEGORY = "Credenciales";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="webProxyPreferences">Preferencias de configuración de proxy.</param>
        /// <param name="cryptoService">Servicio de desencriptación/encriptación de cadenas.</param>
        public WebProxyPreferencesUI(WebProxyPreferences webProxyPreferences, ICryptoService cryptoService) {
            CryptoService = cryptoService;
            WebProxyPreferences = webProxyPreferences;
        }

        /// <summary>
        /// Hidden from the editor. A public property with this name is also what makes
        /// PreferencesParser pass the framework's crypto service when it creates this class.
        /// </summary>
        [Browsable(false)]
        public ICryptoService CryptoService { get; private set; }

        private WebProxyPreferences WebProxyPreferences { get; set; }

        /// <summary>
        /// DefaultValue only marks which value counts as the default for display and reset; the
        /// actual value always comes from the wrapped preferences. RefreshProperties.All makes the
        /// editor reread every property after this one changes.
        /// </summary>
        [DefaultValue(false)]
        [LocalizedCategory(CONFIGURACION_CATEGORY)]
        [LocalizedDescription("Utiliza esta configuración de proxy en lugar de la del sistema.")]
        [LocalizedDisplayName("Usar este proxy")]
        [PropertyOrder(101)]
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool UseProxy {
            // Inverted: UseProxy true means UseSystemProxy false, and setting UseProxy to false
            // turns the system proxy back on.
            get { return !WebProxyPreferences.UseSystemProxy; }
            set { WebProxyPreferences.UseSystemProxy = !value; }
        }

        [LocalizedCategory(CONFIGURACION_CATEGORY)]
        [LocalizedDescription("Dirección del proxy.")]
        [LocalizedDisplayName("Dirección")]
        [PropertyOrder(102)]
        [ReadOnly(false)]
        public String Address {
            get { return WebProxyPreferences.Address; }
            set { WebProxyPreferences.Address = value; }
        }

        [DefaultValue(80)]
        [LocalizedCategory(CONFIGURACION_CATEGORY)]
        [LocalizedDescription("Puerto del proxy.")]
        [LocalizedDisplayName("Puerto")]
        [PropertyOrder(103)]
        [ReadOnly(false)]
        public int Port {
            get { return WebProxyPreferences.Port; }
            set { WebProxyPreferences.Port = value; }
        }

        [LocalizedCategory(CONFIGURACION_CATEGORY)]
        [LocalizedDescription("Lista de servidores (hosts) que no se accederán mediante el proxy.")]
        [LocalizedDisplayName("No usar proxy en")]
        [PropertyOrder(104)]
        [ReadOnly(false)]
        public String[] BypassList {
            get { return WebProxyPreferences.BypassList; }
            set { WebProxyPreferences.BypassList = value; }
        }

        [DefaultValue(true)]
        [LocalizedCategory(CONFIGURACION_CATEGORY)]
        [LocalizedDescription("Indica si las direcciones locales no se accederán mediante el proxy.")]
        [LocalizedDisplayName("Evitar proxy en local")]
        [PropertyOrder(105)]
        [ReadOnly(false)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool BypassOnLocal {
            get { return WebProxyPreferences.BypassOnLocal; }
            set { WebProxyPreferences.BypassOnLocal = value; }
        }

        /// <summary>
        /// Credentials use order numbers from 201, after the 101–105 of the configuration category.
        /// </summary>
        [LocalizedCategory(CREDENCIALES_CATEGORY)]
        [LocalizedDescription("Usuario del proxy.")]
        [LocalizedDisplayName("Usuario")]
        [PropertyOrder(201)]
        [ReadOnly(false)]
        public String User {
            get { return WebProxyPreferences.User; }
            set { WebProxyPreferences.User = value; }
        }

        [LocalizedCategory(CREDENCIALES_CATEGORY)]
        [LocalizedDescription("Contraseña del usuario del proxy.")]
        [LocalizedDisplayName("Contraseña")]
        [PasswordPropertyText(true)]
        [PropertyOrder(202)]
        [ReadOnly(false)]
        public string Password {
            // Null or empty stored passwords are returned unchanged without touching
            // CryptoService. Any other value is decrypted, so CryptoService must be set whenever a
            // password is stored.
            get {
                return String.IsNullOrEmpty(WebProxyPreferences.Password) ? WebProxyPreferences.Password : CryptoService.Decrypt(WebProxyPreferences.Password);
            }
            set {
                // Mirrors the getter: setting "" stores "" and setting null stores null, while any
                // other text is stored only in encrypted form.
                var encryptedValue = String.IsNullOrEmpty(value) ? value : CryptoService.Encrypt(value);
                WebProxyPreferences.Password = encryptedValue;
            }
        }
    }
}
