/*
 * Reads a WMS server's capabilities and builds GetMap request URLs from them. ReadCapabilities
 * fetches the capabilities XML from ServerUrl and takes the version and default namespace from the
 * root element. It then picks the image format and information formats and collects per-layer
 * data, with every query binding the prefix "wms" to that namespace. BuildMapUrl later combines
 * ImageFormat, Version, a WmsImage's name and transparency, a box's coordinates and a size. SRS
 * turns the box's datum and UTM zone into the spatial reference identifier that the URL sends.
 */
using System;
using System.IO;
using System.Xml;
using Bratetia.Data;
using Bratetia.Geometry;
using System.Drawing;
using Bratetia.Network;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using Bratetia.CoordinateSystem;

using System.Drawing.Design;
using Bratetia.Globalization;
using Bratetia.SimpleControls;

namespace Bratetia.Image.WMS
{
    public class WmsImageProvider : GlobalizedObject
    {
        #region Constantes
        /// <summary>
        /// Placeholders are filled by string.Format. Because request yields
        /// "{url}?request={query}", getMapStr and getCapabilitiesService supply everything after
        /// "request=".
        /// </summary>
        const string
            descendantFormat = @"descendant::wms:GetMap/wms:Format",
            descendantInfoFormat = @"descendant::wms:GetFeatureInfo/wms:Format",
            bbox = @"bbox={0},{1},{2},{3}",
            imageJpeg = @"image/jpeg",
            textHtml = @"text/html",
            formatStr = @"format={0}",
            getCapabilities = @"GetCapabilities",
            getCapabilitiesService = @"GetCapabilities&service=WMS",
            getMap = @"GetMap",
            getMapStr = @"GetMap&{0}&{1}&{2}&{3}&{4}&{5}&{6}&{7}",
            layers = @"layers={0}",
            nameTag = @"Name",
            request = @"{0}?request={1}",
            versionFormat = @"version={0}",
            descendant = @"descendant::Layer/Layer",
            descendant2 = @"descendant//ab:Layer",
            descendantSRS = @"descendant::SRS",
            descendantHttpCRS = @"//wms:CRS",
            descendantBoundingBox = @"wms:BoundingBox",
            descendantLayer = @"//wms:Layer",
            rootWMT_MS_Capabilities = "WMT_MS_Capabilities",
            rootWMS_Capabilities = "WMS_Capabilities",
            widthHeight = @"width={0}&height={1}",
            srs = @"srs={0}",
            crs = @"CRS={0}",
            styles = @"styles={0}",
            transparent = @"transparent={0}",
            TitleFieldName = "Title";
        #endregion

        #region Atributos

        /// <summary>
        /// Set from the capabilities root's version attribute; getLayersInfo and BuildMapUrl branch
        /// on its exact string value.
        /// </summary>
        private string version;

        //Configuración del dataset
        internal DataConfiguration dataConfiguration;

        /// <summary>
        /// Namespace URI bound to the prefix "wms" in every capabilities query;
        /// getXmlnsFromRootNode replaces it from the root's xmlns attribute.
        /// </summary>
        private string xmlns = string.Empty;

        /// <summary>
        /// Format sent in GetMap; each ReadCapabilities call replaces it with the result of
        /// getDefaultFormatImage.
        /// </summary>
        private string imageFormat = imageJpeg;
        private List<string> infoFormat = new List<string>();

        private string name = string.Empty;
        private string serverUrl = string.Empty;

        private WmsImageCollection images = new WmsImageCollection();

        /// <summary>
        /// A newly built NumberFormatInfo is culture-independent, so bbox coordinates use '.' as
        /// the decimal separator whatever the current culture is.
        /// </summary>
        private static readonly System.Globalization.NumberFormatInfo InvariantNumberFormat = new System.Globalization.NumberFormatInfo();
        /// <summary>
        /// Candidates are checked in array order against the server's GetMap formats, so an earlier
        /// entry wins over a later one.
        /// </summary>
        private static readonly string[] ImageFormat_Priority = new string[] { "IMAGE_FORMAT_1", "IMAGE_FORMAT_2", imageJpeg };
        /// <summary>
        /// Checked in order against the GetFeatureInfo formats; every entry found is kept, in this
        /// order.
        /// </summary>
        private static readonly string[] InfoFormat_Priority = new string[] { textHtml, "INFO_FORMAT_2", "INFO_FORMAT_3" };

        #endregion

        #region Constructores

        public WmsImageProvider()
        {
            
        }

        #endregion

        #region Métodos sobrecargados

        public override string ToString()
        {
            if (String.IsNullOrEmpty(Name)) return base.ToString();
            return Name;
        }
        #endregion

        #region Métodos públicos internos

        /// <summary>
        /// Order matters: getXmlnsFromRootNode runs first because the format and layer queries bind
        /// "wms" to Xmlns and getLayersInfo branches on Version. The result maps each layer name to
        /// a one-entry dictionary. Its key is the layer's queryable attribute value, and its value
        /// lists the layer's style names, or the document's SRS/CRS entries when the layer has no
        /// named style.
        /// </summary>
        internal Dictionary<string, Dictionary<string, List<string>>> ReadCapabilities()
        {
            var doc = getCapabilitiesXmlFromServer(ServerUrl);
           
            getXmlnsFromRootNode(doc);
            ImageFormat = getDefaultFormatImage(doc);
            infoFormat = getFormatInfo(doc);

            return getLayersInfo(doc);
        }

        #endregion

        #region Métodos privados

        /// <summary>
        /// The priority list is the outer loop, so the result is the first priority entry found as
        /// a substring of any lowercased GetMap Format text. For example, a server listing
        /// "image/png" and "image/jpeg" gives "image/jpeg" when no earlier entry matches. If
        /// nothing matches, imageJpeg is returned.
        /// </summary>
        private string getDefaultFormatImage(XmlNode node)
        {
            // The node has to be the XmlDocument itself; its NameTable backs the namespace
            // manager.
            XmlDocument doc = (XmlDocument)node;
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("wms", Xmlns);

            var nodeList = node.SelectNodes(descendantFormat, nsmgr);
            if (nodeList != null)
            foreach (string format in ImageFormat_Priority)
            {
                foreach (XmlNode item in nodeList)
                {
                    if (item.InnerText.ToLowerInvariant().Contains(format))
                    {
                        return format;
                    }
                }
            }
            return imageJpeg;
            
        }

        /// <summary>
        /// Collects, in priority order and without duplicates, every InfoFormat_Priority entry
        /// found as a substring of a lowercased GetFeatureInfo Format. A server offering
        /// "text/html" and "text/plain" yields just "text/html" unless other entries also match.
        /// </summary>
        private List<string> getFormatInfo(XmlNode node)
        {
            var ListaFormatosInfo = new List<string>();
            XmlDocument doc = (XmlDocument)node;
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("wms", Xmlns);

            var nodeList = node.SelectNodes(descendantInfoFormat, nsmgr);
            if (nodeList != null)
                foreach (string format in InfoFormat_Priority)
                {
                    foreach (XmlNode item in nodeList)
                    {
                        if (item.InnerText.ToLowerInvariant().Contains(format))
                        {
                            if (!ListaFormatosInfo.Contains(format))
                            {
                                ListaFormatosInfo.Add(format);
                            }
                        }
                    }
                }
            // With no match, the result is a one-item list holding text/html, so the list returned
            // here is never empty.
            if (ListaFormatosInfo.Count == 0)
            {
                ListaFormatosInfo.Add(textHtml);
            }
            return ListaFormatosInfo;
        }

        /// <summary>
        /// Takes every wms:Layer that has a wms:Style child and skips any that lacks a Name child.
        /// Two layers with the same trimmed name make Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<string>>> getLayersInfo(XmlNode node)
        {
            XmlDocument doc = (XmlDocument)node;
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("wms", Xmlns);
            // Identifiers gathered from the whole document; layers without a named style get this
            // list.
            List<string> defaultSrs = new List<string>();
            XmlNodeList nodeList;
            // The CRS query resolves its "wms" prefix through the namespace manager.
            if (version != "1.0.0")
                nodeList = node.SelectNodes(descendantHttpCRS, nsmgr);
            else
                nodeList = node.SelectNodes(descendantSRS, nsmgr);
            // One SRS or CRS element may hold several identifiers. Splitting on tab, newline,
            // carriage return and space turns "EPSG:23030 EPSG:25830" into two entries, and
            // adjacent separators add empty strings.
            foreach (XmlNode srsNode in nodeList)
            {
                var splitChar = "\t\n\r ".ToCharArray();
                var srsSplit = srsNode.InnerText.Split(splitChar);
                defaultSrs.AddRange(srsSplit);
            }

            XmlNodeList list = node.SelectNodes(@"//wms:Layer[wms:Style]", nsmgr);
            if (list!=null)
            {
                Dictionary<string, Dictionary<string, List<string>>> layersInfo = new Dictionary<string, Dictionary<string, List<string>>>(list.Count);
                foreach (XmlNode layerNode in list)
                {
                    XmlNode nodeTitle = layerNode["Title"];
                    XmlNode nameNode = layerNode["Name"];

                    var actualSrsList = new List<string>();
                    if (nameNode!=null)
	                {
		                string name = nameNode.InnerText.Trim();
                        XmlAttributeCollection atributosNodo = layerNode.Attributes;
                        XmlAttribute attrQueryable = (XmlAttribute)atributosNodo.GetNamedItem("queryable");
                        XmlNodeList styleList =  layerNode.SelectNodes(@"wms:Style/wms:Name",nsmgr);
                        
                        Dictionary<string, List<string>> tempDic = new Dictionary<string, List<string>>();
                        if (styleList.Count>0)
                        {
                            foreach (XmlNode style in styleList)
                            {
                                // For version 1.0.0 the entry is the Title of the Style element
                                // that holds this Name; for other versions it is the style's Name
                                // text.
                                if (version == "1.0.0")
                                {
                                    actualSrsList.Add(style.ParentNode["Title"].InnerText);
                                }
                                else
                                {
                                    actualSrsList.Add(style.InnerText);
                                }
                            }
                            
                        }
                        else 
                        {
                            actualSrsList.AddRange(defaultSrs);
                        }
                        // The attribute's value becomes the single key, e.g. "1" for
                        // queryable="1". Without the attribute, the key is the literal
                        // "queryable".
                        if(attrQueryable!=null)
                        {
                            string queryable = attrQueryable.Value;
                            tempDic.Add(queryable, actualSrsList);    
                        }
                        else
                        {
                            tempDic.Add("queryable",actualSrsList);
                        }
                        layersInfo.Add(name, tempDic);

	                }
                    
                } 
                return layersInfo;
            }
            return new Dictionary<string, Dictionary<string, List<string>>>(0);

        }

        /// <summary>
        /// Either root name is accepted. When neither is present, Version and Xmlns keep their
        /// previous values. A root that is found must carry a version attribute, and a missing
        /// xmlns attribute sets Xmlns to the empty string.
        /// </summary>
        private void getXmlnsFromRootNode(XmlNode node)
        {

            XmlElement nodeTemp;

            // Cargo los atributos del nodo obtenido
            if ((nodeTemp = node[rootWMT_MS_Capabilities]) == null)
                nodeTemp = node[rootWMS_Capabilities];
            if (nodeTemp != null)
            {
                XmlAttributeCollection attr = nodeTemp.Attributes;
                XmlAttribute versionAttr = (XmlAttribute)attr.GetNamedItem("version");
                XmlAttribute xmlnsAttr = (XmlAttribute)attr.GetNamedItem("xmlns");
                Version = versionAttr.Value;
                if (xmlnsAttr != null)
                    Xmlns = xmlnsAttr.Value;
                else
                    Xmlns = "";
                
            }
        }
        
        /// <summary>
        /// Reads the whole response into a string before parsing. Any exception from the request,
        /// the read or the parse is shown in a message box, and the document is returned without
        /// content, so callers get an XmlDocument rather than an exception.
        /// </summary>
        private static XmlDocument getCapabilitiesXmlFromServer(string serverUrl)
        {
            var capabilitiesQueryString = setCapabilitiesQueryString(serverUrl);

            var document = new XmlDocument();
            try
            {
                using (var request = new UrlRequestEx(capabilitiesQueryString, "GET", 15000, capabilitiesQueryString, null))
                {
                    using (var response = request.GetResponse())
                    {
                        using (var memStream = response.GetResponseStream())
                        {
                            var xmlResponse = string.Empty;
                            using (var streamReader = new StreamReader(memStream))
                            {
                                xmlResponse = streamReader.ReadToEnd();
                            }

                            var reader = new StringReader(xmlResponse);
                            var xmlSettings = new XmlReaderSettings();
                            // With no resolver, external resources named in the response are not
                            // fetched. Allowing DTDs lets responses that carry a DOCTYPE load.
                            xmlSettings.XmlResolver = null;
                            xmlSettings.ProhibitDtd = false;
                            XmlReader xmlReader = XmlReader.Create(reader, xmlSettings);
                            document.Load(xmlReader);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + Environment.NewLine + "Serivicio no válido");
            }

            return document;
        }

        /// <summary>
        /// Drops everything from the first "?" before appending the fixed query, so "a/wms?map=x"
        /// becomes "a/wms?request=GetCapabilities&amp;service=WMS" and the original parameters are
        /// not sent.
        /// </summary>
        private static string setCapabilitiesQueryString(string serverUrl)
        {
            if (serverUrl.Contains("?"))
            {
                serverUrl = serverUrl.Substring(0, serverUrl.IndexOf("?"));
            }
            return string.Format(request, serverUrl, getCapabilitiesService);
        }

        #endregion

        #region Métodos públicos internos no sobrecargados

        /// <summary>
        /// Linear scan with an exact, case-sensitive comparison; returns the first image whose Name
        /// equals imageName, or null when none does.
        /// </summary>
        internal WmsImage FindImageByName(string imageName)
        {
            foreach (WmsImage image in Images)
            {
                if (image.Name == imageName)
                    return image;
            }
            return null;
        }

        /// <summary>
        /// Fills getMapStr in a fixed order: layers, empty styles, format, SRS or CRS, bbox, size,
        /// version, transparent. For example, image "roads", format "image/jpeg", version "1.1.1",
        /// an ED50 zone-30 box and a 256×256 size give
        /// "{ServerUrl}?request=GetMap&amp;layers=roads&amp;styles=&amp;format=image/jpeg&amp;srs=EPSG:23030&amp;bbox=…&amp;width=256&amp;height=256&amp;version=1.1.1&amp;transparent=False".
        /// </summary>
        internal string BuildMapUrl(WmsImage iwi, UtmBox box, Rectangle dataSourceSize)
        {
            string sLayers = string.Format(layers, iwi.Name);
            string sTransparent = string.Format(transparent, iwi.Transparent);
            string sStyles = string.Format(styles, string.Empty);
            string sImageFormat = string.Format(formatStr, ImageFormat);
            // Throws when the box's datum or zone has no entry in the SRS table.
            SRS SRS_ = SRS.GetSRS(box);
            string systemCoord = string.Empty;
            // Versions up to 1.1.1 name the parameter srs; any other version string, null
            // included, uses CRS.
            if (Version == "1.0.0" || Version == "1.1.0" || Version == "1.1.1")
            {
                systemCoord = string.Format(srs, SRS_.ID);
            }
            else
            {
                systemCoord = string.Format(crs, SRS_.ID);
            }
            string sBox = string.Format(InvariantNumberFormat, bbox, box.X1, box.Y1, box.X2, box.Y2);
            string sWidthHeight = string.Format(widthHeight, dataSourceSize.Width, dataSourceSize.Height);
            string sVersion = string.Format(versionFormat, Version);
            string sQuery = string.Format(getMapStr, sLayers, sStyles, sImageFormat, systemCoord, sBox, sWidthHeight, sVersion, sTransparent);
            return string.Format(request, ServerUrl, sQuery);
        }

        #endregion


        #region 
        [Browsable(true),
        Category("Atributos"),
        Description("Nombre asignado al servidor WMS"),
        DisplayName("1 - Nombre")]
        public string Name
        {
            get { return name; }
            set { name = value.Trim(); }
        }

        [DisplayName("2 - Dirección Url"),
        Category("Atributos"),
        Description("Dirección Url del servidor WMS"),
        Browsable(true)]
        public string ServerUrl
        {
            get { return serverUrl; }
            set
            {
                // A trailing "?" causes removal from the first "?" onward, so "a/wms?x=1?" becomes
                // "a/wms"; the remainder is then trimmed.
                if (value.EndsWith("?"))
                {
                    value = value.Remove(value.IndexOf("?"));
                }
                serverUrl = value.Trim();
            }
        }

        [Browsable(false)]
        public string ImageFormat
        {
            get { return imageFormat; }
            set { imageFormat = value; }
        }

        [Browsable(false)]
        public List<string> InfoFormat
        {
            get { return infoFormat; }
            set { infoFormat = value; }
        }

        [Browsable(false)]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        [Browsable(false)]
        public string Xmlns
        {
            get { return xmlns; }
            set { xmlns = value; }
        }

        [DisplayName("3 - Imágenes"),
        Category("Atributos"),
        Browsable(true),
        Editor(typeof(CustomCollectionEditor), typeof(UITypeEditor)),
        Description("Lista de imágenes WMS seleccionadas")]
        public WmsImageCollection Images
        {
            get { return images; }
            set { images = value; }
        }

        public bool ShouldSerializeRasters()
        {
            return Images.Count > 0;
        }
        
        #endregion
    }


    /// <summary>
    /// Maps a datum and UTM zone to a spatial reference identifier. The integer key is the datum's
    /// base code plus the zone: ED50 (23000) with zone 30 gives 23030, the key of the EPSG:23030
    /// entry.
    /// </summary>
    public class SRS
    {
        internal readonly int Key;
        public readonly string ID;
        internal readonly Datum Datum;
        internal readonly short Zone;

        /// <summary>
        /// Built on first access through SrsTable and DictionaryDatum, and not changed after
        /// loading.
        /// </summary>
        private static Dictionary<int, SRS> _Dictionary;
        private static Dictionary<string, ushort> _DictionaryDatum;

        internal SRS(string id, Datum datum, short fusoUtm)
        {
            ID = id;
            Datum = datum;
            Zone = fusoUtm;
            Key = ComputeSrsKey(datum, fusoUtm);
        }

        internal static Dictionary<int, SRS> SrsTable
        {
            get
            {
                if (_Dictionary == null)
                    LoadDictionaryIdSrs();

                return _Dictionary;
            }
        }

        /// <summary>
        /// Accepts zones 1 to 60 inclusive; 0 or 61 throws ArgumentOutOfRangeException.
        /// </summary>
        internal static void ValidateZone(short fuseUTM)
        {
            if (fuseUTM < 1 || fuseUTM > 60)
            {
                throw new ArgumentOutOfRangeException("fuseUTM", fuseUTM,
                    "El valor está fuera del rango permitido [1,60].");
            }
        }

        /// <summary>
        /// Checks the zone range first, then the datum name, then looks up the table. A valid pair
        /// that is missing from the table, such as WGS84 zone 33 (key 32633), throws
        /// KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public static SRS GetSRS(UtmBox utmBox)
        {
            int srsKey = ComputeSrsKey(utmBox.Datum, utmBox.Zone);
            return GetSrsByKey(srsKey);
        }

        internal static int ComputeSrsKey(Datum datum, short fuseUTM)
        {
            ValidateZone(fuseUTM);
            return GetDatumCode(datum) + fuseUTM;
        }

        /// <summary>
        /// Matches datum.Name exactly and case-sensitively against ED50, WGS84 and ETRS89.
        /// </summary>
        internal static ushort GetDatumCode(Datum datum)
        {
            ushort datumCode;
            if (!DictionaryDatum.TryGetValue(datum.Name, out datumCode))
                throw new ArgumentOutOfRangeException("datum.Name", datum.Name,
                    "Datum no permitido, usar ED50, WGS84 o ETRS89.");
            return datumCode;
        }

        internal static SRS GetSrsByKey(int integerID)
        {
            return SrsTable[integerID];
        }

        private static Dictionary<string, ushort> DictionaryDatum
        {
            get
            {
                if (_DictionaryDatum == null)
                    LoadDictionaryDatum();
                return _DictionaryDatum;
            }
        }

        private static void LoadDictionaryDatum()
        {
            _DictionaryDatum = new Dictionary<string, ushort>(2);
            _DictionaryDatum.Add("ED50", 23000);
            _DictionaryDatum.Add("WGS84", 32600);
            _DictionaryDatum.Add("ETRS89", 25800);
        }

        /// <summary>
        /// Holds ED50 zones 29–31 and WGS84 and ETRS89 zones 27–31, thirteen entries in all. The
        /// constructor computes each key, so a second SRS with the same datum and zone would make
        /// Add throw.
        /// </summary>
        private static void LoadDictionaryIdSrs()
        {
            _Dictionary = new Dictionary<int, SRS>(8);
            SRS srsED50_29 = new SRS("EPSG:23029", UtmProjector.DatumED50, 29);
            SRS srsED50_30 = new SRS("EPSG:23030", UtmProjector.DatumED50, 30);
            SRS srsED50_31 = new SRS("EPSG:23031", UtmProjector.DatumED50, 31);
            _Dictionary.Add(srsED50_29.Key, srsED50_29);
            _Dictionary.Add(srsED50_30.Key, srsED50_30);
            _Dictionary.Add(srsED50_31.Key, srsED50_31);

            SRS srsWGS84_27 = new SRS("EPSG:32627", UtmProjector.DatumWGS84, 27);
            SRS srsWGS84_28 = new SRS("EPSG:32628", UtmProjector.DatumWGS84, 28);
            SRS srsWGS84_29 = new SRS("EPSG:32629", UtmProjector.DatumWGS84, 29);
            SRS srsWGS84_30 = new SRS("EPSG:32630", UtmProjector.DatumWGS84, 30);
            SRS srsWGS84_31 = new SRS("EPSG:32631", UtmProjector.DatumWGS84, 31);
            _Dictionary.Add(srsWGS84_27.Key, srsWGS84_27);
            _Dictionary.Add(srsWGS84_28.Key, srsWGS84_28);
            _Dictionary.Add(srsWGS84_29.Key, srsWGS84_29);
            _Dictionary.Add(srsWGS84_30.Key, srsWGS84_30);
            _Dictionary.Add(srsWGS84_31.Key, srsWGS84_31);

            SRS srsETRS89_27 = new SRS("EPSG:25827", UtmProjector.DatumETRS89, 27);
            SRS srsETRS89_28 = new SRS("EPSG:25828", UtmProjector.DatumETRS89, 28);
            SRS srsETRS89_29 = new SRS("EPSG:25829", UtmProjector.DatumETRS89, 29);
            SRS srsETRS89_30 = new SRS("EPSG:25830", UtmProjector.DatumETRS89, 30);
            SRS srsETRS89_31 = new SRS("EPSG:25831", UtmProjector.DatumETRS89, 31);
            _Dictionary.Add(srsETRS89_27.Key, srsETRS89_27);
            _Dictionary.Add(srsETRS89_28.Key, srsETRS89_28);
            _Dictionary.Add(srsETRS89_29.Key, srsETRS89_29);
            _Dictionary.Add(srsETRS89_30.Key, srsETRS89_30);
            _Dictionary.Add(srsETRS89_31.Key, srsETRS89_31);
        }
    }
}
