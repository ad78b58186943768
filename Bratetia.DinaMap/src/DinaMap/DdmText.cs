/*
 * Reads one text label record from the DDM stream: ids, an insertion point with a box built from
 * it, an angle, the label string and an application point. Both points are converted from UTM when
 * huso is non-negative.
 */
using System;
using System.Text;

namespace Bratetia.DinaMap
{
	using System.IO;
	using Bratetia.Geometry;
	using System.Collections;


	/// <summary>
	/// Represents a MAP text/label
	/// </summary>
	public class DdmText
	{
		public int IdC=-1;
		public int Id=-1;
		public ArrayList IdTema = new ArrayList();

		public XPoint PointOfInsertion; // Insert point ??.
		public XPoint PointOfApplication;
		public double Angle;
		public string Text;
		public XBox TextBox;

		public DdmText()
		{
		}

		/// <summary>
		/// Serialize DDM file
		/// </summary>
		/// <param name="brd">BinaryReader of DDM file</param>
		/// <param name="huso">DDM Huso</param>
		public void Read(BinaryReader brd, Int16 huso)
		{
			ReadTextIds(brd);
			TextBox = ReadTextBox(brd, huso);
			Angle = brd.ReadDouble();
			// The length is one byte; when that byte is 255, an Int16 follows and gives the real
			// length. So 12 reads 12 bytes, while 255 followed by 300 reads 300.
			byte l = brd.ReadByte();
            // Control campo Etiqueta mayor de 255 caracteres.
            Int16 longitud = l;
            if (longitud == 255)
            {
                longitud = brd.ReadInt16();
            }
            byte[] buffer = brd.ReadBytes(longitud);			
			for (int j=0; j<buffer.Length; j++) 
			{
				// Byte 43 is '+', which in UTF-7 begins a shifted sequence. It is swapped for 198
				// before decoding, and each 'Æ' in the decoded text is turned back into '+'.
				if (buffer[j]==43){ buffer[j]=198 ; }
			}
			System.Text.Encoding myEncoding = System.Text.Encoding.UTF7;
			Text = myEncoding.GetString(buffer , 0, buffer.Length);
			Text = Text.Replace('Æ', '+');  

            UtmProjector prj = UtmProjector.GetInstance();
			XPoint p = new XPoint(brd.ReadDouble(), brd.ReadDouble());
			if (huso >= 0){
				p = prj.UtmToGeo(p, huso);
			}
			PointOfApplication = p;
		}

		private void ReadTextIds(BinaryReader brd) 
		{
			this.Id=brd.ReadInt32();
			brd.ReadInt32();
			this.IdC = brd.ReadInt32();
		}
		/// <summary>
		/// Of the four doubles, only the first X/Y pair is used; it sets PointOfInsertion, and the
		/// returned box is built from that single point.
		/// </summary>
		private XBox ReadTextBox(BinaryReader brd, Int16 huso)
		{
			double x = brd.ReadDouble();
			double y = brd.ReadDouble();
			brd.ReadDouble();
			brd.ReadDouble();
			XPoint p = new XPoint(x, y);
			UtmProjector prj = UtmProjector.GetInstance();
			if (huso >= 0){ 
				p = prj.UtmToGeo(p, huso); 
			}
			this.PointOfInsertion = p; 
			return(new XBox(p));
		}


	}

}
