/*
 * Reads one framed section from an outer BinaryReader, made of a length-prefixed name string, an
 * Int32 byte count and then that many bytes. The constructor consumes the whole frame at once.
 * SectionReader then reads only inside the copied buffer, in the order SectionBinaryWriter wrote
 * it.
 */
using System.IO;

namespace Bratetia
{
	public class SectionBinaryReader : System.IDisposable
	{
		byte[] buf;
		readonly BinaryReader mBr; 
		readonly MemoryStream mStm = new System.IO.MemoryStream (); 
		readonly string sectionName = "";
		
		public BinaryReader SectionReader
		{
			get { return mBr; }
		}
		
		public string SectionName
		{
			get { return sectionName; }
		}
		
		bool disposed = false;
		
		public SectionBinaryReader(BinaryReader binaryReader)
		{
			mBr = new BinaryReader(mStm);
			
			sectionName = binaryReader.ReadString();
			int bufLenght = binaryReader.ReadInt32();
			buf = binaryReader.ReadBytes(bufLenght);
			
			mStm = new MemoryStream(buf);
			mBr = new BinaryReader(mStm);
		}
		
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if(!this.disposed)
			{
				mStm.Close();
			}
			disposed = true;
		}

		
		~SectionBinaryReader()
		{
			Dispose(false);
		}
	}
}
