/*
 * Converts objects to and from XML with XmlSerializer, and colors, fonts and images to strings and
 * back. The file overloads open or create the file and pass the stream to the stream overloads.
 * Images become base64 text of their BMP encoding. SortedList contents move through ObjectPair
 * arrays in key order.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;

namespace Bratetia
{
	/// <summary>
	/// XML serialization helpers.
	/// </summary>
	public class XmlUtils
	{
		public static void XmlWrite(object o,string fileName)
		{
			using(Stream stm=File.Create(fileName))
			{
				XmlWrite(o,stm);
			}
		}

		/// <summary>
		/// Generate an XML element from any serializable object.
		/// </summary>
		public static void XmlWrite(object o,Stream stm)
		{
			// The serializer is built from the runtime type, so reading the XML back needs that
			// same type.
			XmlSerializer serializer=new XmlSerializer(o.GetType());
			serializer.Serialize(stm,o);
		}

		public static object XmlRead(Type type,string fileName)
		{
			using(Stream stm=File.OpenRead(fileName))
			{
				return XmlRead(type,stm);
			}
		}

		public static object XmlRead(Type type,Stream stm)
		{
			XmlSerializer serializer=new XmlSerializer(type);
			return serializer.Deserialize(stm);
		}
		public static string ToString(Color c)
		{
			ColorConverter converter=(ColorConverter)TypeDescriptor.GetConverter(c);
			return converter.ConvertToString(c);
		}
		public static Color ColorFromString(string s)
		{
			ColorConverter converter=(ColorConverter)TypeDescriptor.GetConverter(typeof(Color));
			return (Color)converter.ConvertFromString(s);
		}
		public static string ToString(Font f)
		{
			FontConverter converter=(FontConverter)TypeDescriptor.GetConverter(f);
			return converter.ConvertToString(f);
		}
		public static Font FontFromString(string s)
		{
			FontConverter converter=(FontConverter)TypeDescriptor.GetConverter(typeof(Font));
			return (Font)converter.ConvertFromString(s);
		}
		public static string ToString(Image bmp)
		{
			MemoryStream stm=new MemoryStream();
			// Every image is re-encoded as BMP, so its original format is not kept.
			bmp.Save(stm,ImageFormat.Bmp);
			return Convert.ToBase64String(stm.ToArray());
		}
		public static Bitmap BitmapFromString(string value)
		{
			byte[] bytes=Convert.FromBase64String(value);
			MemoryStream stm=new MemoryStream(bytes);
			// The stream stays open because a Bitmap built from a stream needs it while the Bitmap
			// is in use.
			return new Bitmap(stm);
		}

		/// <summary>
		/// Inicializa la SortedList a partir de los pares
		/// </summary>
		public static void ToSortedList(SortedList sl,ObjectPair[] opa)
		{
			sl.Clear();
			int l=opa.Length;
			for(int i=0;i<l;i++)
			{
				// Add throws on a duplicate key after the list has already been cleared and partly
				// filled.
				sl.Add(opa[i].First,opa[i].Second);
			}
		}
		public static ObjectPair[] FromSortedList(SortedList sl)
		{
			int count=sl.Count;
			ObjectPair[] opa=new ObjectPair[count];
			for(int i=0;i<count;i++)
			{
				// Reading by index walks the list in sorted key order.
				opa[i]=new ObjectPair(sl.GetKey(i),sl.GetByIndex(i));
			}
			return opa;
		}
	}
}
