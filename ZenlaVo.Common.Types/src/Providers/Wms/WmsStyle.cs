/*
 * Reads a WMS Style element into its name, title, abstract and optional legend; missing text
 * children become empty strings.
 */
using System.Xml;

namespace ZenlaVo.Common.Types.Providers.Wms
{
    public class WmsStyle
    {
        public WmsStyle(XmlNode styleNode)
        {
            Abstract = Wms.GetChildInnerText(styleNode, Wms.ABSTRACT_NODE);
            Name = Wms.GetChildInnerText(styleNode, Wms.NAME_NODE);
            Title = Wms.GetChildInnerText(styleNode, Wms.TITLE_NODE);

            XmlElement legendNode = styleNode[Wms.LEGENDURL_NODE];
            // Legend stays null when there is no LegendURL child; only the first one is read.
            if (legendNode != null)
            {
                Legend = new WmsLegend(legendNode);
            }
        }

        public string Abstract { get; private set; }

        public WmsLegend Legend { get; private set; }

        public string Name { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// Returns Title, so a style converted to text appears by its title, which may be empty.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
