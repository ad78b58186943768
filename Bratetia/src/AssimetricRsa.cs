using System;
using System.Security.Cryptography;
using System.IO;

namespace Bratetia
{
	/// <summary>
	/// Wraps one RSA key pair, with helpers to store it password-encrypted and to encrypt, decrypt,
	/// sign and verify.
	/// </summary>
	public class AssimetricRsa
	{
		RSA rsa;

		public AssimetricRsa ()
		{
			rsa = RSA.Create();
		}

		public void SetKey (string key)
		{
			// A fresh instance replaces the old key entirely, so a public-only XML string leaves
			// no private key behind.
			rsa = RSA.Create();
			rsa.FromXmlString(key);
		}

		/// <summary>
		/// The bytes must come from GetEncodedPublicPrivateByteArray with the same password; the
		/// XML is decoded two bytes per character.
		/// </summary>
		public void SetKeyFromEncodedByteArray (string password, byte[] encodedKeyBytes)
		{
			// desencriptar el arreglo
			byte[] bytesKey = Criptografia.Decrypt(password, encodedKeyBytes);

			// convertir el arreglo de bytes en un string XML que servira para inicializar el RSA
			string strKey = Criptografia.ConvertByteArrayToString(bytesKey);

			// inicializar el RSA
			rsa.FromXmlString(strKey);
		}

		public void SetKeyFromEncodedString (string password, string encodedKey)
		{
			// convertir el string codificado en base 64 en un arreglo de bytes codificado con RSA
			byte[] bytesKey = Convert.FromBase64String(encodedKey);

			// utilizar la sobrecarga del metodo que carga una llave a partir de un arreglo de bytes codificado con RSA
			this.SetKeyFromEncodedByteArray(password, bytesKey);

		}

		/// <summary>
		/// Includes the private key, so the result is protected only by the password.
		/// </summary>
		public byte[] GetEncodedPublicPrivateByteArray (string password)
		{
			// extraer llave publica y privada en forma de un string XML
			string publicPrivateKey = rsa.ToXmlString(true);

			// codificar este string en un arreglo de bytes
			byte[] encodedKey = Criptografia.ConvertStringToByteArray(publicPrivateKey);

			// encriptar el arreglo de bytes
			return Criptografia.Encrypt(password, encodedKey);
		}

		public string GetEncodedPublicPrivateString (string password)
		{
			// extraer el arreglo de bytes encriptado
			byte[] bytesKey = this.GetEncodedPublicPrivateByteArray(password);
			
			// retornar el arreglo codificado con base 64 que ya es un string
			return Convert.ToBase64String(bytesKey);
		}

		public string GetPublicKeyString
		{
			get
			{
				// extraer llave publica en forma de un string XML
				return rsa.ToXmlString(false);
			}
		}

		public string PublicPrivateKeyString
		{
			get
			{
				// extraer llave publica y privada en forma de un string XML
				return rsa.ToXmlString(true);
			}
		}

		public byte[] Encrypt (byte[] bytesToEncrypt)
		{
			// A provider is rebuilt on every call from exported parameters; only the public part
			// is needed to encrypt.
			RSACryptoServiceProvider rsa2 = new RSACryptoServiceProvider();
			rsa2.ImportParameters(rsa.ExportParameters(false));
			// PKCS#1 v1.5 padding (false); input length is limited by the key size.
			return rsa2.Encrypt(bytesToEncrypt, false);
		}

		public byte[] Decrypt (byte[] bytesToEncrypt)
		{
			RSACryptoServiceProvider rsa2 = new RSACryptoServiceProvider();
			// Needs the private key; throws if only a public key was loaded.
			rsa2.ImportParameters(rsa.ExportParameters(true));
			return rsa2.Decrypt(bytesToEncrypt, false);
		}

		public byte[] Sign (byte[] data)
		{
			RSACryptoServiceProvider rsa2 = new RSACryptoServiceProvider();
			rsa2.ImportParameters(rsa.ExportParameters(true));
			SHA1 sha = SHA1.Create();
			// The string is the OID of SHA-1, which must match the hash computed on the line
			// before; CheckSign uses the same pair.
			return rsa2.SignHash(sha.ComputeHash(data), "1.3.14.3.2.26");
		}

		public bool CheckSign (byte[] data, byte[] sign)
		{
			RSACryptoServiceProvider rsa2 = new RSACryptoServiceProvider();
			rsa2.ImportParameters(rsa.ExportParameters(false));
			SHA1 sha = SHA1.Create();
			return rsa2.VerifyHash(sha.ComputeHash(data), "1.3.14.3.2.26", sign); 
		}

		public byte[] Sign (string data)
		{
			// Text is signed as two bytes per character, so signer and verifier must both use this
			// conversion.
			byte[] bytes = Criptografia.ConvertStringToByteArray(data);
			return Sign(bytes);
		}
		public bool CheckSign (string data, byte[] sign)
		{
			byte[] bytes = Criptografia.ConvertStringToByteArray(data);
			return CheckSign(bytes, sign);
		}




	}
}
