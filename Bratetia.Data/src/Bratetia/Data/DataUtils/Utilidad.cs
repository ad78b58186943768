using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using Bratetia.Cryptography;

namespace Bratetia.Data.DataUtils
{
	/// <summary>
	/// Summary description for Utilidad.
	/// </summary>
	public class Utilidad
	{
		private const string CIPHER_KEY = "CIPHER_KEY_PLACEHOLDER";
		public Utilidad()
		{
		}
		
		/// <summary>
		/// Only fileIn is passed on; fileOut is not used here.
		/// </summary>
		public static void compressFile(string fileIn,string fileOut)
		{
			ICSharpCode.SharpZipLib.Tfc.FileCompress f=new ICSharpCode.SharpZipLib.Tfc.FileCompress();
			f.CompressFile(fileIn);
		}


		/// <summary>
		/// Obtiene un Codigo Unico de Objeto
		/// </summary>
		/// <returns></returns>
		public static long DameNumeroAleatorio()
		{
			// Used as a unique object identifier, as in LayerGroup ids.
			return CryptographyUtils.GetPositiveRandomNumber();
		}


		/// <summary>
		/// Obtiene un número aleatorio de 32 bits
		/// </summary>
		/// <returns></returns>
		public static int DameNumeroAleatorio32()
		{
			int nRes;
			System.Security.Cryptography.RandomNumberGenerator GLOB_aleatorio = System.Security.Cryptography.RandomNumberGenerator.Create();
			// Eight bytes are filled but only the first four are read as an Int32.
			Byte[] aB = new Byte[8];
			GLOB_aleatorio.GetBytes(aB);
			MemoryStream memStr = new MemoryStream(aB);
			BinaryReader binReader = new BinaryReader(memStr);
			nRes= binReader.ReadInt32();
			// a negative value would be useless as an id or oid
			if(nRes<0)
				nRes=-nRes;
			return nRes;
		}		
	}
}
