/*
 * Builds a tree of WMS layers from capabilities Layer elements. Each WmsLayer reads its flags,
 * texts and styles and collects its bounding boxes by SRID, then recursively builds its child
 * layers with itself as parent. Parent links let GetAllStyles walk up the tree to gather ancestor
 * styles. A child whose construction throws ArgumentException, for example on an unparsable SRID,
 * is dropped without failing the rest of the tree. The Map* properties hold per-layer request
 * choices set after construction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Providers.Wms
{
    public class WmsLayer
    {
       #region Constructors

        /// <summary>
        /// version defaults to 1.3.0 and is passed unchanged to every child, so the whole subtree
        /// parses under one version.
        /// </summary>
        public WmsLayer(WmsLayer parent, XmlNode layerNode, string version = Wms.DEFAULT_VERSION)
        {
            Opaque = GetBoolean(layerNode, Wms.OPAQUE_ATTRIBUTE);
            Queryable = GetBoolean(layerNode, Wms.QUERYABLE_ATTRIBUTE);
            Abstract = Wms.GetChildInnerText(layerNode, Wms.ABSTRACT_NODE);
            Keywords = Wms.GetChildInnerText(layerNode, Wms.KEYWORDS_NODE);
            Name = Wms.GetChildInnerText(layerNode, Wms.NAME_NODE);
            Styles = GetStyles(layerNode);
            Title = Wms.GetChildInnerText(layerNode, Wms.TITLE_NODE);

            Parent = parent;
            // Can throw ArgumentException on an SRID that cannot be parsed; the parent's
            // GetWmsLayers catches it and skips this layer.
            Extensions = GetExtensions(layerNode, version);
            // Children receive this instance as their parent, which links the subtree back up.
            Layers = GetWmsLayers(this, layerNode, version);
            MapTransparent = Wms.DEFAULT_TRANSPARENT;
        }

        private static bool GetBoolean(XmlNode layerNode, string attribute)
        {
            // A missing attribute defaults to "0", which gives false.
            var value = GetAttributeValue(layerNode, attribute, "0");
            int intValue;
            // Numeric text is true only when it is exactly 1, so "0" and "2" are false; other text
            // goes to Convert.ToBoolean, which accepts "true" or "false" and throws
            // FormatException otherwise.
            return int.TryParse(value, out intValue) ? intValue == 1 : System.Convert.ToBoolean(value);
        }

        #endregion

        #region Properties

        public bool Opaque { get; private set; }
        public bool Queryable { get; private set; }
        public string Abstract { get; private set; }
        public string Keywords { get; private set; }
        public string Name { get; private set; }
        public List<WmsStyle> Styles { get; private set; }
        public string Title { get; private set; }
        public List<BoxEntity> Extensions { get; private set; }
        public List<WmsLayer> Layers { get; private set; }
        public WmsLayer Parent { get; set; }
        public string MapBgColor { get; set; }
        /// <summary>
        /// DefaultValue sets nothing by itself; the constructor assigns the value explicitly.
        /// </summary>
        [DefaultValue(Wms.DEFAULT_TRANSPARENT)]
        public bool MapTransparent { get; set; }
        public string MapImageFormat { get; set; }
        public string MapInfoFormat { get; set; }
        public string MapStyle { get; set; }

        /// <summary>
        /// Name when present, otherwise Title, so layers that have only a title still get an
        /// identifier.
        /// </summary>
        public string Key
        {
            get
            {
                return !string.IsNullOrEmpty(Name)
                           ? Name
                           : Title;
            }
        }

        #endregion

        #region Methods

        public List<WmsStyle> GetAllStyles()
        {
            // Own styles first, then each ancestor's from nearest to root, keeping duplicates;
            // e.g. child [A], parent [B], root [C] gives [A, B, C].
            var styles = new List<WmsStyle>(Styles);
            for (WmsLayer currentLayer = Parent; currentLayer != null; currentLayer = currentLayer.Parent)
            {
                styles.AddRange(currentLayer.Styles);
            }

            return styles;
        }

        public static List<WmsLayer> GetWmsLayers(WmsLayer parent, XmlNode xmlNode, string version)
        {
            XmlNodeList nodeList;

            nodeList = xmlNode.SelectNodes(Wms.LAYER_XPATH);

            var layers = new List<WmsLayer>(nodeList.Count);
            foreach (XmlNode node in nodeList)
            {
                try
                {
                    // An ArgumentException from building this child drops only that child and its
                    // subtree; other exceptions propagate.
                    var layer = new WmsLayer(parent, node, version);
                    layers.Add(layer);
                }
                catch (System.ArgumentException)
                {
                    /*Nothing, there is an unknown projection*/
                }
            }

            return layers;
        }

        public static Srid GetSrid(string sridValue)
        {
            // CRS:84 maps through GeoCrs; otherwise the EPSG: prefix is removed and the rest is
            // parsed as a Srid name or number, e.g. "EPSG:4326" becomes "4326". Enum.Parse accepts
            // any numeric string, even an undefined value, so only non-numeric codes throw.
            return Wms.GeoCrs.ContainsKey(sridValue)
                           ? Wms.GeoCrs[sridValue]
                           : (Srid)System.Enum.Parse(typeof(Srid), sridValue.Replace(Wms.EPSG_PREFIX, string.Empty).Trim());
        }

        #endregion

        private static List<BoxEntity> GetExtensions(XmlNode node, string version)
        {
            // Boxes from BoundingBox elements come first, at most one per SRID.
            var extensions = new List<BoxEntity>(GetBoundingBoxExtensions(node, version));

            BoxEntity latLongBoundingBoxExtension = GetGeoExtension(node, version);
            if (latLongBoundingBoxExtension != null)
            {
                // The geographic box replaces any BoundingBox already given for WGS84, so the list
                // keeps a single WGS84 entry and places it last.
                int indexOfGeo = extensions.FindIndex(box => box.SRID == (int) Srid.WGS84);
                if (indexOfGeo >= 0)
                {
                    extensions.RemoveAt(indexOfGeo);
                }

                extensions.Add(latLongBoundingBoxExtension);
            }

            return extensions;
        }

        private static BoxEntity GetGeoExtension(XmlNode xmlNode, string version)
        {
            bool isOldWms = Wms.IsOldWms(version);
            string xPath = isOldWms ? Wms.LATLONBOUNDINGBOX_XPATH : Wms.EX_GEOGRAPHICBOUNDINGBOX_XPATH;
            XmlNodeList nodeList = xmlNode.SelectNodes(xPath);
            // The XmlNodeList indexer returns null on an empty list; node is used only after the
            // count check, and only the first match counts.
            XmlNode node = nodeList[0];
            if (nodeList.Count != 0)
            {
                return isOldWms 
                    ? GetBoundingBoxExtension(node, Wms.LATLONBOUNDINGBOX_SRID) 
                    : GetGeoBoundingBoxExtension(node);
            }

            return null;
        }

        private static BoxEntity GetGeoBoundingBoxExtension(XmlNode node)
        {
            // West, south, east and north map to minx, miny, maxx and maxy, all parsed with NFI.
            double minx = double.Parse(node[Wms.WESTBOUNDLONGITUDE_ELEMENT].InnerText, Wms.NFI);
            double miny = double.Parse(node[Wms.SOUTHBOUNDLATITUDE_ELEMENT].InnerText, Wms.NFI);
            double maxx = double.Parse(node[Wms.EASTBOUNDLONGITUDE_ELEMENT].InnerText, Wms.NFI);
            double maxy = double.Parse(node[Wms.NORTHBOUNDLATITUDE_ELEMENT].InnerText, Wms.NFI);

            return new BoxEntity((int) Srid.WGS84, minx, miny, maxx, maxy);
        }

        private static IEnumerable<BoxEntity> GetBoundingBoxExtensions(XmlNode xmlNode, string version)
        {
            var nodeList = xmlNode.SelectNodes(Wms.BOUNDINGBOX_XPATH);
            var boxes = new List<BoxEntity>(nodeList.Count);
            foreach (XmlNode node in nodeList)
            {
                // The SRID attribute name, SRS or CRS, depends on the version.
                Srid srid = GetSrid(node, version);
                // A later BoundingBox whose SRID was already seen is ignored; e.g. of two
                // EPSG:4326 boxes only the first is kept.
                if (!boxes.Exists(box => box.SRID == (int) srid))
                {
                    BoxEntity box = GetBoundingBoxExtension(node, srid);
                    boxes.Add(box);
                }
            }

            return boxes;
        }

        private static BoxEntity GetBoundingBoxExtension(XmlNode node, Srid srid)
        {
            // Values are taken straight from the attributes in the order they are written, with no
            // axis swapping for any CRS.
            double minx = double.Parse(node.Attributes[Wms.MINX_ATTRIBUTE].Value, Wms.NFI);
            double miny = double.Parse(node.Attributes[Wms.MINY_ATTRIBUTE].Value, Wms.NFI);
            double maxx = double.Parse(node.Attributes[Wms.MAXX_ATTRIBUTE].Value, Wms.NFI);
            double maxy = double.Parse(node.Attributes[Wms.MAXY_ATTRIBUTE].Value, Wms.NFI);

            return new BoxEntity((int) srid, minx, miny, maxx, maxy);
        }

        private static Srid GetSrid(XmlNode node, string version)
        {
            string crsElement = Wms.GetCrsElement(version);
            string sridValue = node.Attributes[crsElement].Value;

            return GetSrid(sridValue);
        }

        /// <summary>
        /// A null node and a missing attribute both give defaultValue; WmsLegend relies on the
        /// null-node case when OnlineResource is absent.
        /// </summary>
        public static string GetAttributeValue(XmlNode node, string attributeName, string defaultValue)
        {
            string attribute = defaultValue;
            if (node != null)
            {
                XmlAttribute attr = node.Attributes[attributeName];
                attribute = attr == null ? defaultValue : attr.Value;
            }

            return attribute;
        }

        private static List<WmsStyle> GetStyles(XmlNode layerNode)
        {
            // Only direct element children whose local name is Style, so a namespace prefix does
            // not hide them.
            return layerNode.ChildNodes.Cast<XmlNode>()
                .Where(node => node.NodeType == XmlNodeType.Element && node.LocalName == Wms.STYLE_NODE)
                .Select(node => new WmsStyle(node)).ToList();
        }
    }

}
