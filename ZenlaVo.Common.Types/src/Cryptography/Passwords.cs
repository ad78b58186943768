using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Cryptography
{
    /// <summary>
    /// Cifra y descifra password
    /// </summary>
    public static class Passwords
    {
        private const string applicationName = "Aplicación de Apoyo al Gestor";

        private static ICryptoService CryptoService { get; set; }

        static Passwords()
        {
            // One service keyed by applicationName serves every caller. Changing that text changes
            // the key used for every stored value.
            CryptoService = new StdCryptoService(applicationName);
        }

        /// <summary>
        /// Cifrar la cadena de texto que se pasa como parámetro
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Encrypt(string str)
        {
            return CryptoService.Encrypt(str);
        }

        /// <summary>
        /// Descifrar la cadena de texto que se pasa como parámetro
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Decrypt(string str)
        {
            return CryptoService.Decrypt(str);
        }
    }
}
