/*
 * XML model of a Button control holding its text, image file, visibility, bounds and command
 * class. A new button starts with empty bounds and visible, which matches Visible's DefaultValue
 * of true.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;

	[XmlType("Button")]
	public class GuiButton : GuiControl
	{
		public GuiButton()
		{
			this.Bounds = new GuiBounds();
			this.Visible = true;
		}

		[XmlAttribute]
		public String Text { get; set; }

		[XmlAttribute("Image")]
		public String ImageFile { get; set; }	
		
		[XmlAttribute]
		[DefaultValue(true)]
		public Boolean Visible { get; set; }

		public GuiBounds Bounds { get; set; }

		[XmlElement("Command")]
		public String CommandClass { get; set; }						
	}
}
