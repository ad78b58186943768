/*
 * Reads a WMS LegendURL element into its image format, pixel size and link URL.
 */
using System.Xml;

namespace ZenlaVo.Common.Types.Providers.Wms
{
    public class WmsLegend
    {
        public WmsLegend(XmlNode legendNode)
        {
            Format = Wms.GetChildInnerText(legendNode, Wms.FORMAT_NODE);

            // An absent height or width becomes 0; int.Parse still throws on text that is not an
            // integer.
            Height = int.Parse(WmsLayer.GetAttributeValue(legendNode, Wms.HEIGHT_ATTRIBUTE, 0.ToString()));

            Width = int.Parse(WmsLayer.GetAttributeValue(legendNode, Wms.WIDTH_ATTRIBUTE, 0.ToString()));

            // If OnlineResource is missing, the indexer returns null and Url becomes an empty
            // string.
            Url = WmsLayer.GetAttributeValue(legendNode[Wms.ONLINERESOURCE_NODE], Wms.HREF_ATTRIBUTE, string.Empty);
        }

        public string Format { get; private set; }

        public int Height { get; private set; }

        public int Width { get; private set; }

        public string Url { get; private set; }
    }
}
