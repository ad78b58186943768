/*
 * Base for serialized controls, carrying a name and panel; the XmlInclude attributes let the
 * serializer read and write the five derived control types in its place.
 */
namespace ZenlaVo.Common.DinaMap.GuiConfiguration
{
	using System.Xml.Serialization;

	[XmlInclude(typeof (GuiContextMenu))]
	[XmlInclude(typeof (GuiToolbar))]
	[XmlInclude(typeof (GuiButton))]
	[XmlInclude(typeof (GuiLabel))]
	[XmlInclude(typeof (GuiPanel))]	
	[XmlType("Control")]
	public class GuiControl
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Panel { get; set; }
	}
}
