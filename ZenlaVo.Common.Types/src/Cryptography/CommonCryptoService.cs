using System.Security.Cryptography;

namespace ZenlaVo.Common.Types.Cryptography
{
    /// <summary>
    /// Servicio de cifrado con clave común
    /// </summary>
    public class CommonCryptoService : StdCryptoService
    {
        private const string commonKey = "YOUR_COMMON_ENCRYPTION_KEY";

        /// <summary>
        /// Constructor de clase <see cref="CommonCryptoService"/>
        /// </summary>
        public CommonCryptoService()
            : base(commonKey)
        {
        }

        /// <summary>
        /// Reversibly decrypts a string into its original form.
        /// </summary>
        /// <param name="value">The encrypted string to decrypt. Must not be null.</param>
        /// <returns>Decrypted string value</returns>
        public override string Decrypt(string value)
        {
            try
            {
                // Values are first decrypted with the common key. On CryptographicException they
                // are retried with OldKey, the domain plus user name of the current account, and a
                // failure there propagates.
                return base.Decrypt(value);
            }
            //Si falla la primera vez debe de ser porque lo haya encriptado la versión antigua del componente
            catch (CryptographicException)
            {
                return SymmCrypto.Decrypting(value, OldKey);
            }
        }
    }
}
