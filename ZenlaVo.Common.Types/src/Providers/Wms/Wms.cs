/*
 * Shared constants and helpers for talking to WMS servers: request URL templates, XPath queries
 * over capabilities documents, element and attribute names, and image and info MIME types.
 * Version-dependent choices are made here. Versions that compare below 1.3.0 use SRS,
 * LatLonBoundingBox and x/y pixel parameters; 1.3.0 and later use CRS, EX_GeographicBoundingBox
 * and i/j. The XPath strings match on local-name(), so capabilities documents match with or
 * without namespaces. WmsLayer, WmsStyle and WmsLegend use these helpers to parse a capabilities
 * tree into objects.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Providers.Wms
{
    public static class Wms
    {
        #region Constants

        public const string PARAMETER_SEPARATOR = "&";

        public const string VALUE_SEPARATOR = ",";
        public const string VERSION_ATTRIBUTE = "version";
        public const string VERSION_XPATH = "//@version";
        public const string VERSION_PARAMETER = "version";
        /// <summary>
        /// Also the boundary that IsOldWms compares against.
        /// </summary>
        public const string DEFAULT_VERSION = "1.3.0";

        public const string REQUEST_PARAMETER = "request";
        /// <summary>
        /// Fills the base URL, version, request name and extra parameters; e.g. base "svc",
        /// "1.3.0", GETCAPABILITIES_REQUEST_FORMAT and "" give
        /// "svc?version=1.3.0&amp;request=GetCapabilities&amp;service=WMS".
        /// </summary>
        public const string REQUEST_FORMAT = "{0}?version={1}&request={2}{3}";

        public const string GETCAPABILITIES_REQUEST = "GetCapabilities";
        /// <summary>
        /// Goes into the request slot of REQUEST_FORMAT, so the service parameter follows the
        /// request name.
        /// </summary>
        public const string GETCAPABILITIES_REQUEST_FORMAT = "GetCapabilities&service=WMS";
        public const string CAPABILITY_XPATH = "//*[local-name()='Capability']";

        /// <summary>
        /// {0} is the name of a child element of Service, such as MaxWidth or MaxHeight.
        /// </summary>
        public const string DIMENSION_XPATH_FORMAT = "//*[local-name()='Service']/*[local-name()='{0}']";

        public const string IMAGE_FORMATS_XPATH = "//*[local-name()='GetMap']/*[local-name()='Format']";
        public const string INFO_FORMATS_XPATH = "//*[local-name()='GetFeatureInfo']/*[local-name()='Format']";

        /// <summary>
        /// {0} is SRS or CRS; GetCrsXpath chooses it from the version.
        /// </summary>
        public const string CRS_XPATH_FORMAT = "//*[local-name()='Layer']/*[local-name()='{0}']";

        /// <summary>
        /// The box paths here are relative and are evaluated against a single Layer node rather
        /// than the whole document.
        /// </summary>
        public const string LATLONBOUNDINGBOX_XPATH = "LatLonBoundingBox";
        public const string EX_GEOGRAPHICBOUNDINGBOX_XPATH = "*[local-name()='EX_GeographicBoundingBox']"; 
        /// <summary>
        /// LatLonBoundingBox has no CRS attribute, so its box is tagged WGS84.
        /// </summary>
        public const Srid LATLONBOUNDINGBOX_SRID = Srid.WGS84;
        public const string BOUNDINGBOX_XPATH = "*[local-name()='BoundingBox']";

        public const string MAXHEIGHT_ELEMENT = "MaxHeight";
        public const string MAXWIDTH_ELEMENT = "MaxWidth";
        public const string SRS_ELEMENT = "SRS";
        public const string CRS_ELEMENT = "CRS";

        public const string EASTBOUNDLONGITUDE_ELEMENT = "eastBoundLongitude";
        public const string NORTHBOUNDLATITUDE_ELEMENT = "northBoundLatitude";
        public const string SOUTHBOUNDLATITUDE_ELEMENT = "southBoundLatitude";
        public const string WESTBOUNDLONGITUDE_ELEMENT = "westBoundLongitude";
        public const string MINX_ATTRIBUTE = "minx";
        public const string MINY_ATTRIBUTE = "miny";
        public const string MAXX_ATTRIBUTE = "maxx";
        public const string MAXY_ATTRIBUTE = "maxy";
        public const string EPSG_PREFIX = "EPSG:";
        public const string CRS_PREFIX = "CRS:";
        public const string CRS_84 = "CRS:84";

        public const bool DEFAULT_TRANSPARENT = true;

        public const string PNG_FORMAT = "image/png";
        public const string JPEG_FORMAT = "image/jpeg";
        public const string GIF_FORMAT = "image/gif";
        public const string HTML_FORMAT = "text/html";
        public const string PLAIN_FORMAT = "text/plain";
        public const string XML_FORMAT = "text/xml";
        public const string DEFAULT_FORMAT = PNG_FORMAT;

        /// <summary>
        /// Selects only non-empty Name children of layers, since only named layers can be requested
        /// from the server.
        /// </summary>
        public const string SELECTABLE_LAYERS_XPATH = "//*[local-name()='Layer']/*[local-name()='Name' and string-length(.) > 0]";
        /// <summary>
        /// Direct Layer children only, so GetWmsLayers descends one level at a time.
        /// </summary>
        public const string LAYER_XPATH = "*[local-name()='Layer']";

        public const string TITLE_NODE = "Title";
        public const string NAME_NODE = "Name";

        public const string ABSTRACT_NODE = "Abstract";
        public const string KEYWORDS_NODE = "Keywords";
        public const string SCALEHINT_NODE = "ScaleHint";

        public const string STYLE_NODE = "Style";

        public const string FORMAT_NODE = "Format";
        public const string LEGENDURL_NODE = "LegendURL";
        public const string ONLINERESOURCE_NODE = "OnlineResource";

        public const string OPAQUE_ATTRIBUTE = "opaque";
        public const string QUERYABLE_ATTRIBUTE = "queryable";
        public const string HEIGHT_ATTRIBUTE = "height";
        public const string WIDTH_ATTRIBUTE = "width";
        public const string HREF_ATTRIBUTE = "href";

        public const string GETMAP_REQUEST = "GetMap";
        /// <summary>
        /// Seven slots, each prefixed with &amp;, filled with already-formatted parameters and
        /// appended after the GetMap request name.
        /// </summary>
        public const string REQUEST_PARAMETERS_FORMAT = "&{0}&{1}&{2}&{3}&{4}&{5}&{6}";

        public const string STYLES_FORMAT = "styles={0}";
        public const string LAYERS_FORMAT = "layers={0}";
        public const string IMAGE_FORMAT_FORMAT = "format={0}";
        public const string TRANSPARENT_FORMAT = "transparent={0}";
        public const string BGCOLOR_FORMAT = "bgcolor={0}";
        public const string SRS_PARAMETER_FORMAT = "srs={0}";
        public const string CRS_PARAMETER_FORMAT = "crs={0}";
        public const string BBOX_FORMAT = "bbox={0},{1},{2},{3}";
        public const string SIZE_FORMAT = "width={0}&height={1}";

        public const string GETFEATUREINFO_REQUEST = "GetFeatureInfo";
        /// <summary>
        /// Takes three already-formatted parameters after the request name; the pixel part comes
        /// from GetIjParameters.
        /// </summary>
        public const string GETFEATUREINFO_REQUEST_FORMAT = "GetFeatureInfo&{0}&{1}&{2}";
        public const string QUERY_LAYERS_FORMAT = "query_layers={0}";
        public const string PIXEL_XY_FORMAT = "x={0}&y={1}";
        public const string PIXEL_IJ_FORMAT = "i={0}&j={1}";
        public const string INFO_FORMAT_FORMAT = "info_format={0}";
        public const string SERVICE_EXCEPTION_XPATH = "//*[local-name()='ServiceException']";

        #endregion

        #region Members

        /// <summary>
        /// A new NumberFormatInfo is culture-independent with "." as the decimal separator, so
        /// coordinates parse the same under any machine locale.
        /// </summary>
        public static readonly NumberFormatInfo NFI = new NumberFormatInfo();

        /// <summary>
        /// Maps CRS identifiers that are not EPSG codes to Srid values; CRS:84 is WGS84 in
        /// longitude/latitude order.
        /// </summary>
        public static readonly Dictionary<string, Srid> GeoCrs = new Dictionary<string, Srid>()
                {
                    {CRS_84, Srid.WGS84}
                };

        #endregion

        #region Methods

        public static string GetChildInnerText(XmlNode node, string childName)
        {
            // The XmlNode indexer returns the first child element with that name, or null.
            XmlElement element = node[childName];
            if (element != null)
            {
                return element.InnerText.Trim();
            }
            else
            {
                // A missing child yields an empty string rather than null, so callers need no null
                // check.
                return string.Empty;
            }
        }

        public static string GetCrsXpath(string version)
        {
            string crsElement = GetCrsElement(version);
            return string.Format(CRS_XPATH_FORMAT, crsElement);
        }

        public static string GetCrsElement(string version)
        {
            return IsOldWms(version) ? SRS_ELEMENT : CRS_ELEMENT;
        }

        public static string GetCrsParameter(string version)
        {
            // Returns the format string, not a filled parameter; the caller supplies the code.
            return IsOldWms(version) ? SRS_PARAMETER_FORMAT : CRS_PARAMETER_FORMAT;
        }

        /// <summary>
        /// Returns the format for pixel coords according to the version of the WMS
        /// </summary>
        /// <param name="version">The WMS version</param>
        /// <returns>Format for pixel coords</returns>
        public static string GetIjParameters(string version)
        {
            return IsOldWms(version) ? PIXEL_XY_FORMAT : PIXEL_IJ_FORMAT;
        }

        public static bool IsOldWms(string version)
        {
            // Plain string comparison, not numeric: "1.1.1" sorts before "1.3.0", so it is old,
            // while "1.3.0" itself compares equal and is not.
            return version.CompareTo(DEFAULT_VERSION) < 0;
        }
        #endregion
    }
}
