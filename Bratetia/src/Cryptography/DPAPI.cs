using System;
using System.Security.Cryptography;
using System.Text;

namespace Bratetia.Cryptography
{
	/// <summary>
	/// Cifrado ligado al usuario o a la máquina (ProtectedData), devuelto en Base64.
	/// </summary>
	public class DPAPI
	{
		public enum KeyType
		{
			UserKey = 1,
			MachineKey
		}

		public static string Encrypt(KeyType keyType, string plainText, string entropy)
		{
			DataProtectionScope scope = keyType == KeyType.UserKey ? DataProtectionScope.CurrentUser : DataProtectionScope.LocalMachine;
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), Encoding.UTF8.GetBytes(entropy), scope));
		}
	}
}
