/*
 * XML model of a named cursor with its hotspot offset. HotSpotX and HotSpotY default to 0 and are
 * left out of the XML at that value.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;

	[XmlType("Cursor")]
	public class GuiCursor
	{
		[XmlAttribute]
		public String Name { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public Int32 HotSpotX { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public Int32 HotSpotY { get; set; }
	}
}
