using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZenlaVo.Common.Types.Cryptography
{
    /// <summary>
    /// Cifrado simétrico de textos con una clave de texto. La clave y el vector inicial del
    /// algoritmo se derivan de la clave; el texto cifrado se devuelve en Base64.
    /// </summary>
    public class SymmCrypto
    {
        /// <summary>
        /// Algoritmos simétricos disponibles
        /// </summary>
        public enum SymmProvEnum
        {
            DES,
            RC2,
            Rijndael,
            TripleDES
        }

        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("ZenlaVo.SymmCrypto");
        private const int Iterations = 1000;

        private readonly SymmProvEnum provider;

        public SymmCrypto(SymmProvEnum provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Cifra <paramref name="source"/> con <paramref name="key"/>
        /// </summary>
        /// <returns>Texto cifrado en Base64</returns>
        public string Encrypting(string source, string key)
        {
            using (var algorithm = CreateAlgorithm(key))
            using (var encryptor = algorithm.CreateEncryptor())
            {
                var input = Encoding.UTF8.GetBytes(source);
                return Convert.ToBase64String(Transform(encryptor, input));
            }
        }

        /// <summary>
        /// Descifra <paramref name="source"/> (Base64) con <paramref name="key"/>
        /// </summary>
        /// <exception cref="CryptographicException">La clave no es la del cifrado</exception>
        public string Decrypting(string source, string key)
        {
            using (var algorithm = CreateAlgorithm(key))
            using (var decryptor = algorithm.CreateDecryptor())
            {
                var input = Convert.FromBase64String(source);
                return Encoding.UTF8.GetString(Transform(decryptor, input));
            }
        }

        private static byte[] Transform(ICryptoTransform transform, byte[] input)
        {
            using (var output = new MemoryStream())
            {
                using (var stream = new CryptoStream(output, transform, CryptoStreamMode.Write))
                {
                    stream.Write(input, 0, input.Length);
                    stream.FlushFinalBlock();
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Algoritmo del proveedor con la clave (del mayor tamaño admitido) y el vector inicial
        /// derivados de <paramref name="key"/>
        /// </summary>
        private SymmetricAlgorithm CreateAlgorithm(string key)
        {
            SymmetricAlgorithm algorithm;
            switch (provider)
            {
                case SymmProvEnum.DES:
                    algorithm = DES.Create();
                    break;
                case SymmProvEnum.RC2:
                    algorithm = RC2.Create();
                    break;
                case SymmProvEnum.TripleDES:
                    algorithm = TripleDES.Create();
                    break;
                default:
                    algorithm = Rijndael.Create();
                    break;
            }
            algorithm.Mode = CipherMode.CBC;
            algorithm.Padding = PaddingMode.PKCS7;
            int keySize = 0;
            foreach (var size in algorithm.LegalKeySizes)
                keySize = Math.Max(keySize, size.MaxSize);
            using (var derive = new Rfc2898DeriveBytes(key, Salt, Iterations))
            {
                algorithm.Key = derive.GetBytes(keySize / 8);
                algorithm.IV = derive.GetBytes(algorithm.BlockSize / 8);
            }
            return algorithm;
        }
    }
}
