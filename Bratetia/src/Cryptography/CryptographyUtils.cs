using System;
using System.Text;

namespace Bratetia.Cryptography
{
	/// <summary>
	/// Cifra cadenas con una clave (AES de Bratetia.Criptografia) y las devuelve en Base64, para
	/// guardarlas en preferencias y configuraciones.
	/// </summary>
	public class CryptographyUtils
	{
		public static string EncryptString(string value, string key)
		{
			return Convert.ToBase64String(Bratetia.Criptografia.Encrypt(key, Encoding.UTF8.GetBytes(value)));
		}

		public static string DecryptString(string value, string key)
		{
			return Encoding.UTF8.GetString(Bratetia.Criptografia.Decrypt(key, Convert.FromBase64String(value)));
		}

		/// <summary>A random positive 64-bit number, from the cryptographic generator.</summary>
		public static long GetPositiveRandomNumber()
		{
			byte[] bytes = new byte[8];
			using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
				rng.GetBytes(bytes);
			return BitConverter.ToInt64(bytes, 0) & long.MaxValue;
		}
	}
}
