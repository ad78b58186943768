using System;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Cryptography
{
    /// <summary>
    /// Contiene, encripta y desencripta datos.
    /// Por defecto utiliza el cifrado simétrico Rijndael.
    /// </summary>
    public class StdCryptoService : ICryptoService
    {
        public const SymmCrypto.SymmProvEnum DEFAULT_SYMM_PROVIDER = SymmCrypto.SymmProvEnum.Rijndael;

        /// <summary>
        /// Versión antigua de la clave
        /// </summary>
        protected static readonly string OldKey = Environment.UserDomainName + Environment.UserName;
        /// <summary>
        /// OldKey depends on the Windows domain and user running the process, so values encrypted
        /// under the default constructor decrypt with the same key only under that same account
        /// name.
        /// </summary>
        private string key;

        /// <summary>
        /// Constructor por defecto de la clase <see cref="StdCryptoService"/>
        /// </summary>
        public StdCryptoService() : this(OldKey)
        {
        }

        /// <summary>
        /// Constructor de Clase <see cref="StdCryptoService"/>
        /// </summary>
        /// <param name="key">Clave de cifrado</param>
        public StdCryptoService(string key)
            : this(DEFAULT_SYMM_PROVIDER, key)
        {
        }

        /// <summary>
        /// Constructor de la clase <see cref="StdCryptoService"/>
        /// </summary>
        /// <param name="symmProvider">Proveedor simétrico</param>
        /// <param name="key">Clave de cifrado</param>
        public StdCryptoService(SymmCrypto.SymmProvEnum symmProvider, string key)
        {
            // The key is set through its property, so a null or empty key throws ArgumentException
            // before the provider is created.
            Key = key;
            // Each service builds its own SymmCrypto for the chosen provider, Rijndael by default.
            SymmCrypto = new SymmCrypto(symmProvider);
        }

        /// <summary>
        /// Clave de cifrado
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="value"/> is null or empty</exception>
        protected string Key
        {
            get { return key; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("La clave no puede estar vacía ni ser nula.");
                }
                key = value;
            }
        }

        /// <summary>
        /// Criptografía simétrica
        /// </summary>
        protected SymmCrypto SymmCrypto { get; private set; }

        /// <summary>
        /// Reversibly decrypts a string into its original form.
        /// </summary>
        /// <param name="value">The encrypted string to decrypt. Null or empty returns an empty string.</param>
        /// <returns>Decrypted string value</returns>
        public virtual string Decrypt(string value)
        {
            // Null and empty both map to an empty string without touching the cipher, so a null
            // value comes back as empty.
            return !String.IsNullOrEmpty(value)
                       ? SymmCrypto.Decrypting(value, Key)
                       : String.Empty;
        }

        /// <summary>
        /// Reversibly encrypts a string.
        /// </summary>
        /// <param name="value">The string to encrypt. Null or empty returns an empty string.</param>
        /// <returns>Encrypted String value</returns>
        public string Encrypt(string value)
        {
            // Encrypting null or empty yields an empty string, which decrypts back to empty.
            return !String.IsNullOrEmpty(value)
                       ? SymmCrypto.Encrypting(value, Key)
                       : String.Empty;
        }
    }
}
