/*
 * XML model of a Label control with text, visibility and bounds. A new label starts visible with
 * empty bounds, and Visible is written only when false.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;

	
	[XmlType("Label")]
	public class GuiLabel : GuiControl
	{
		public GuiLabel()
		{
			this.Bounds = new GuiBounds();
			this.Visible = true;
		}

		[XmlAttribute]
		public String Text { get; set; }

		[XmlAttribute]
		[DefaultValue(true)]
		public Boolean Visible { get; set; }

		public GuiBounds Bounds { get; set; }
	}
}
