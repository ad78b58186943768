using System.IO;
using System.Security.Cryptography;
using System.Security.Permissions;
using System;
using System.Text;


namespace Bratetia
{
	/// <summary>
	/// Password-based AES encryption and the two-byte-per-character text conversion used by the RSA
	/// key helpers.
	/// </summary>
	public class Criptografia
	{
		/// <summary>
		/// Encripta un arreglo de bytes con un password que usa el algoritmo Rijndael AES.
		/// </summary>
		/// <returns>El arreglo de bytes encriptados.</returns>
		public static byte[] Encrypt (string password, byte[] bytesToEncode)
		{
			// generar un valor aleatorio para inicializar el password
			RandomNumberGenerator rng = RandomNumberGenerator.Create();
			// A new random 16-byte salt per call means the same input never gives the same output.
			byte[] salt = new byte[16];
			rng.GetBytes(salt);

			// Create a Rijndael which we'll use to actually encrypt our buffer.
			Rijndael aes = Rijndael.Create();

			// PasswordDeriveBytes class derives a key from a password and salt.
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt);
			// inicializar la llave a partir del porcesamiento de pbd
			byte[] bytesEncrKey = pdb.GetBytes(32);
			// setear el key del algoritmo
			aes.Key = bytesEncrKey;

			MemoryStream msPlainBytes = new MemoryStream();
			MemoryStream msEncrBytes = new MemoryStream();
  
			msPlainBytes.Write(bytesToEncode, 0, bytesToEncode.Length);
			msPlainBytes.Seek(0, SeekOrigin.Begin);

			//Create a CryptoStream object, and attach it to the MemoryStream.
			CryptoStream encrypt_stream = new CryptoStream(msPlainBytes, 
				aes.CreateEncryptor(), 
				CryptoStreamMode.Read);
  
			// escribir los bytes de inicializacion y vector de inicializacion primero
			msEncrBytes.Write(salt , 0, salt .Length);
			// Output layout: 16 salt bytes, then the IV, then the ciphertext; Decrypt reads them
			// back in this order.
			msEncrBytes.Write(aes.IV , 0, aes.IV.Length);

			//Stream through and let CryptoStream handle the encryption stuff for us.
			int cnt;
    
			int kBuffSize = 1024;
			byte[] buff = new byte[kBuffSize];
			// Reading from the CryptoStream pulls plaintext through the encryptor; a zero-byte
			// read ends the loop after the final padded block.
			do 
			{
				cnt = encrypt_stream.Read(buff, 0, kBuffSize);
				msEncrBytes.Write(buff, 0, cnt);
			} while (cnt > 0);

			byte[] encryptedData = msEncrBytes.ToArray();

			encrypt_stream.Close();

			return encryptedData;
		}

		public static byte[] Decrypt (string password, byte[] bytesToDecode)
		{

			// Create a Rijndael which we'll use to actually decrypt our buffer.
			Rijndael aes = Rijndael.Create();

			MemoryStream stInDecript = new MemoryStream();
			stInDecript.Write(bytesToDecode, 0, bytesToDecode.Length);

			MemoryStream stOutDecompress = new MemoryStream();
			// Must match the 16-byte salt written by Encrypt.
			byte[] kInitSalt = new byte[16];
			byte[] kInitRijnIV = new byte[aes.IV.Length];

			stInDecript.Seek(0, SeekOrigin.Begin);

			// sacar los bytes de inicializacion de la llave y del vector de inicializacion 
			stInDecript.Read(kInitSalt, 0, kInitSalt.Length);
			stInDecript.Read(kInitRijnIV, 0, kInitRijnIV.Length);
    
			// PasswordDeriveBytes class derives a key from a password and salt.
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, kInitSalt);
			// inicializar la llave a partir del porcesamiento de pbd
			byte[] bytesEncrKey = pdb.GetBytes(32);
			// setear el key del algoritmo
			aes.Key = bytesEncrKey;

			// The IV read from the header replaces the random one, so the decryptor matches the
			// encryptor.
			aes.IV = kInitRijnIV;

			//Create a CryptoStream object, and attach it to the MemoryStream.
			CryptoStream decrypt_stream = new CryptoStream(stOutDecompress, 
				aes.CreateDecryptor(), 
				CryptoStreamMode.Write);
  
			//Stream through and let CryptoStream handle the encryption stuff for us.
			int kBuffSize = 1024;
			byte[] buff = new byte[kBuffSize];
			long kCount;
			do 
			{
				kCount = stInDecript.Read(buff, 0, kBuffSize);
				decrypt_stream.Write(buff, 0, (int)kCount);
			} while (kCount > 0);

			// Writes the last block and removes padding; a wrong password or altered data
			// typically throws here.
			decrypt_stream.FlushFinalBlock();
			// Close our streams.
			decrypt_stream.Close();
			
			// detecto el Msg desencriptado
			byte[] destrBuf = stOutDecompress.ToArray();

			return destrBuf;
		}

		internal static void GetRijndaelFromPassword (string password, byte[] salt, ref Rijndael aes)
		{
			// PasswordDeriveBytes class derives a key from a password and salt.
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt);
			// inicializar la llave a partir del porcesamiento de pbd
			byte[] bytesEncrKey = pdb.GetBytes(32);
			// setear el key del algoritmo
			aes.Key = bytesEncrKey;
		}

		/// <summary>
		/// Convierte un string en un arreglo de bytes. 
		/// </summary>
		public static byte[] ConvertStringToByteArray (string str)
		{
			MemoryStream ms = new MemoryStream();
			// Each char becomes 2 bytes in machine byte order, e.g. "AB" gives 4 bytes.
			for (int i=0; i < str.Length; i++)
			{
				ms.Write(BitConverter.GetBytes(str[i]), 0, 2);
			}
			return ms.ToArray();
		}

		/// <summary>
		/// Convierte un arreglo de bytes en un string. 
		/// </summary>
		public static string ConvertByteArrayToString (byte[] buffBytes)
		{
			StringBuilder sb = new StringBuilder();
			// Expects an even length; an odd trailing byte makes ToChar throw.
			for (int i=0; i < buffBytes.Length; i+=2)
			{
				sb.Append(BitConverter.ToChar(buffBytes, i));
			}

			return sb.ToString();
		}
	}
}
