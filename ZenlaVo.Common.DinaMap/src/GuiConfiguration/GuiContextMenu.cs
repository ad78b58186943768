/*
 * XML model of a context menu control: a named control holding a list of items, empty by default.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

	[XmlType("ContextMenu")]
	public class GuiContextMenu : GuiControl
	{
		[XmlElement("Item")]
		public List<GuiItem> Items { get; set; }

		public GuiContextMenu()
		{
			this.Items = new List<GuiItem>();
		}
	}
}
