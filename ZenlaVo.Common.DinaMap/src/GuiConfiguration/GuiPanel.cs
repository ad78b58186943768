/*
 * XML model of a panel control that nests other controls, each written as a Control item in its
 * list.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

	
	[XmlType("Panel")]
	public class GuiPanel : GuiControl
	{		
		[XmlArrayItem("Control")]
		public List<GuiControl> Controls { get; set; }

		public GuiPanel()
		{
			this.Controls = new List<GuiControl>();
		}
	}
}
