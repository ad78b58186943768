/*
 * XML-serializable rectangle, written as Left, Top, Width and Height attributes of a Bounds
 * element, used to place buttons and labels.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
	using System;
	using System.Xml.Serialization;

	
	[XmlType("Bounds")]
	public class GuiBounds
	{
		[XmlAttribute]
		public Int32 Left { get; set; }
		
		[XmlAttribute]
		public Int32 Top { get; set; }

		[XmlAttribute]
		public Int32 Width { get; set; }

		[XmlAttribute]
		public Int32 Height { get; set; }
	}
}
