/*
 * Collects writes for one section in memory and emits them to the outer writer only when disposed,
 * framed as the name, an Int32 length and then the bytes.
 */
using System.IO;

namespace Bratetia
{
	public class SectionBinaryWriter : System.IDisposable
	{
		readonly BinaryWriter bw;
		byte[] buf;
		readonly BinaryWriter mBw; 
		readonly MemoryStream mStm = new System.IO.MemoryStream (); 
		readonly string sectionName = "";
		
		public BinaryWriter SectionWriter
		{
			get { return mBw; }
		}
		
		bool disposed = false;
		
		public SectionBinaryWriter(BinaryWriter binaryWriter, string sectionName)
		{
			this.bw = binaryWriter;
			this.sectionName = sectionName;
			
			mBw = new BinaryWriter(mStm);
		}
		
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			// The disposed flag keeps a second Dispose from writing the section twice; an empty
			// section still writes its name and a zero length.
			if(!this.disposed)
			{
				bw.Write(sectionName);
				buf = mStm.ToArray();
				bw.Write(buf.Length);
				bw.Write(buf);
				
				mStm.Close();
			}
			disposed = true;
		}

		
		~SectionBinaryWriter()
		{
			Dispose(false);
		}
	}
}
