/*
 * Downloads the tiles of a configured raster layer and draws them onto a bitmap, through three
 * calls made in order. getConfigLayers, or LoadRasterConfigs, requests the server configuration
 * and fills DiRasterCfg, which maps a layer name to CRS codes and their settings. LoadImages
 * indexes that dictionary, asks the server which tile range covers a box and starts a
 * ThreadPoolTilesImages download, kept in ctpTiles. PaintImages then draws those tiles and clears
 * ctpTiles, so each load is painted at most once. Name, ServerUrl and Images are shown in a
 * property grid.
 */
namespace Bratetia.Image.KML
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.IO;
    using System.Net;
    using Bratetia.SimpleControls;
    using Bratetia.CoordinateSystem;
    using Bratetia.Geometry;
    using System.Globalization;    

    /// <summary>
    /// Settings for one layer, filled from one Layer element of the configuration reply; the same
    /// instance is stored under every crs listed in that element.
    /// </summary>
    public class structure_RasterLayerCfg
    {
        public string SourceLayerName;
        public string DataFormat;
    }
    
    public class KmlImageProvider : Bratetia.Globalization.GlobalizedObject
    {

        private readonly List<TileImageEntry> _Tiles = new List<TileImageEntry>();

        internal Bratetia.Data.DataConfiguration dataConfig;
        private const string BBOX_REQUEST_FORMAT = "{0}/{1}/{2}{3}/{4}/{5}/{6}/{7}/{8}/{9}.xml";

        string cURL = String.Empty;
        public string URL_KML_Server { set { cURL = value; } }
        string cName = String.Empty;
        string cUrlServer = String.Empty;
        KmlImageCollection cImages = new KmlImageCollection();

        public KmlImageProvider()
            : base()
        {
        }

        /// <summary>
        /// Static, so all providers share it; Inicializar appends its entries here on every
        /// getConfigLayers call.
        /// </summary>
        public static System.Collections.Generic.List<String> PREDEFINED_SRSIDs = new List<string>(8);
        /// <summary>
        /// Holds the one pending tile load between LoadImages, which sets it, and PaintImages,
        /// which clears it.
        /// </summary>
        private ThreadPoolTilesImages ctpTiles;
        /// <summary>
        /// Layer name in lower case, then CRS code as written, then settings; built by
        /// LoadCfgCapabilities, and null from the start of getConfigLayers until parsing succeeds.
        /// </summary>
        private Dictionary<string, Dictionary<string, structure_RasterLayerCfg>> cDiRasterCfg;
        public override string ToString()
        {
        	if (String.IsNullOrEmpty(Name))
                return base.ToString();
            
        	return Name;
        }
        
        /// <summary>
        /// Linear search by exact, case-sensitive name; returns the first match or null when none
        /// matches.
        /// </summary>
        internal KmlImage FindImageByName(string name)
        {
            foreach (KmlImage image in Images)
            {
                if (image.Name == name)
                    return image;
            }

            return null;
        }

        [Browsable(true), Category("Atributos"), Description("Nombre asignado al servidor KML"), DisplayName("1 - Nombre")]
        public string Name
        {
            get { return cName; }
            // Surrounding spaces are dropped; a null value throws NullReferenceException from
            // Trim.
            set { cName = value.Trim(); }
        }
        [Browsable(true), Category("Atributos"), Description("Dirección Url del servidor KML"), DisplayName("2 - Dirección Url")]
        public string ServerUrl
        {
            get { return cUrlServer; }
            set { cUrlServer = value.Trim(); }
        }
        [Browsable(false)]
        public Dictionary<string, Dictionary<string, structure_RasterLayerCfg>> DiRasterCfg{get { return cDiRasterCfg;} set { cDiRasterCfg = value;}}

        [Browsable(true), DisplayName("3 - Imágenes"), Category("Atributos"), Editor(typeof(CustomCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)), Description("Lista de imágenes WMS seleccionadas")]
        public KmlImageCollection Images { get { return cImages; } set { cImages = value; } }
        public bool ShouldSerializeRasters() { return Images.Count > 0; }

        #region KmlImages

        /// <summary>
        /// Asks the server for the tile range that covers Bbox in the given UTM zone, then queues
        /// the tile downloads that PaintImages later draws. DiRasterCfg must already be loaded and
        /// hold layerName in lower case, as LoadCfgCapabilities stores it; otherwise the lookup
        /// throws. The method either returns true or throws.
        /// </summary>
        public bool LoadImages(string layerName, XBox Bbox, Int16 zone, 
                               Bitmap bmp)
        {
            bool result=true;
            // en-US formatting uses a dot as decimal separator whatever the current culture, so
            // 431250.5 is sent as 431250.5 and not 431250,5; the same culture parses the numbers
            // in the reply.
            CultureInfo Inv = new CultureInfo("en-US");
            try
            {
                AppInfo.Log("KmlImageProvider LoadImages para " + layerName);
                Dictionary<string, structure_RasterLayerCfg> filteredDic = DiRasterCfg[layerName];
                string responseFromServer = String.Empty;
                // The box and zone select the SRS; its ID is split at ':' and the second part
                // becomes the CRS code, so an ID of the form xxx:25830 gives 25830. An ID without
                // a colon throws IndexOutOfRangeException, which the catch below turns into a
                // plain Exception.
                Bratetia.Image.WMS.SRS srsInfo = Bratetia.Image.WMS.SRS.GetSRS(new UtmBox(Bbox, zone));
                string valorWS = srsInfo.ID;
                string[] stringCrace = valorWS.Split(':');
                string crs = stringCrace[1];
                string requestURL;
                // A CRS that the configuration does not list for this layer skips the request:
                // ctpTiles keeps whatever it held and true is returned.
                if(filteredDic.ContainsKey(crs))
                {
                    // Placeholder {2} is never used, so the arguments after it fill {3} onward.
                    // {4} and {5} carry the "crs" prefix and the code, joined by an encoded colon.
                    string curPattern = "{0}/{1}/json2suelos.aspx?bbox={3}&crs={4}%3A{5}&minx={6}&miny={7}&maxx={8}&maxy={9}&w={10}&h={11}";
                    // The bitmap size is sent as w and h, so a 512 x 384 bitmap adds &w=512&h=384;
                    // the box corners follow as minx, miny, maxx and maxy.
                    requestURL = String.Format(curPattern, cUrlServer, "KMLOpen.aspx", layerName, layerName, "crs", stringCrace[1], Bbox.X1.ToString(Inv), Bbox.Y1.ToString(Inv),
                                               Bbox.X2.ToString(Inv), Bbox.Y2.ToString(Inv), bmp.Width.ToString(Inv), bmp.Height.ToString(Inv));

                    HttpWebRequest hwr = (HttpWebRequest)HttpWebRequest.Create(requestURL);
                    // Cachea la petición de la imagen en la caché disponible
                    hwr.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.CacheIfAvailable);
                    using (Bratetia.Network.UrlRequestEx request = new Bratetia.Network.UrlRequestEx(hwr, requestURL, (Func<NetworkCredential>)null))
                    {
                        // Lets the UI thread handle pending window messages before the request
                        // blocks, and again after the tiles are queued.
                        System.Windows.Forms.Application.DoEvents();
                        AppInfo.Log("request KLM WMS para: " + layerName);
                        // Necessary on the .NET compact framework in order to avoid exceptions
                        request.KeepAlive = false;
                        // The result was exceeding the connection limit so increse the number of connections
                        request.Request.ServicePoint.ConnectionLimit = 1000;

                        // Retrieve the response headers 
                        System.Net.WebResponse response = request.GetResponse();


                        // Get the stream containing content returned by the server.
                        using (System.IO.Stream dataStream = response.GetResponseStream())
                        {
                            // Open the stream using a StreamReader for easy access.
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(dataStream))
                            {
                                // Read the content.
                                responseFromServer = reader.ReadToEnd();
                            }
                        }
                        // The reply counts as an error only if it contains the report tag text;
                        // any other reply must be XML whose root's direct children carry the tile
                        // box values.
                        if (!responseFromServer.Contains("ServiceExceptionReport"))
                        {

                            System.IO.StringReader srProccess = new System.IO.StringReader(responseFromServer);
                            // With XmlResolver null the reader does not fetch external DTDs or
                            // entities named in the reply.
                            XmlReader vdataTable = new XmlTextReader(srProccess) { XmlResolver = null };
                            var tileInfoElements = from streetresults in XElement.Load(vdataTable).Elements()
                                      select streetresults;

                            // Children not named in the switch are ignored, and a missing one
                            // leaves its field at zero; a Level above 255 or non-numeric text
                            // throws from Convert.
                            TileInfoBox stTileInfoBox = new TileInfoBox();

                            foreach (XElement elem in tileInfoElements)
                            {
                                switch (elem.Name.ToString())
                                {
                                    case "Level": stTileInfoBox.Level = System.Convert.ToByte(elem.Value); break;
                                    case "IMin": stTileInfoBox.IMin = System.Convert.ToInt32(elem.Value); break;
                                    case "IMax": stTileInfoBox.IMax = System.Convert.ToInt32(elem.Value); break;
                                    case "JMin": stTileInfoBox.JMin = System.Convert.ToInt32(elem.Value); break;
                                    case "JMax": stTileInfoBox.JMax = System.Convert.ToInt32(elem.Value); break;
                                    case "XMin": stTileInfoBox.XMin = System.Convert.ToDouble(elem.Value, Inv); break;
                                    case "XMax": stTileInfoBox.XMax = System.Convert.ToDouble(elem.Value, Inv); break;
                                    case "YMin": stTileInfoBox.YMin = System.Convert.ToDouble(elem.Value, Inv); break;
                                    case "YMax": stTileInfoBox.YMax = System.Convert.ToDouble(elem.Value, Inv); break;
                                }
                            }

                            // Replaces any earlier loader that was never painted. Load only queues
                            // work items and returns without waiting, so the tiles keep arriving
                            // while the caller goes on to PaintImages.
                            ctpTiles = new ThreadPoolTilesImages(ServerUrl, stTileInfoBox, layerName, stringCrace[1], Bbox, ref bmp);
                            ctpTiles.Load();
                        }
                        else
                        {
                            // Everything from the report's opening tag to the end of the reply
                            // becomes the exception message.
                            string extractTag = responseFromServer.Substring(responseFromServer.IndexOf("<ServiceExceptionReport"), responseFromServer.Length - responseFromServer.IndexOf("<ServiceExceptionReport"));
                            throw new Exception(extractTag);
                        }
                        System.Windows.Forms.Application.DoEvents();
                    }

                }
            }
            catch (Exception err)
            {
                AppInfo.Log("ERROR LoadImages para " + layerName + "\n");
                result=false;

                // Only the message is carried over, so the caller does not get the original
                // exception type or stack trace.
                throw new Exception(err.Message);

            }

            return result;

        }
        /// <summary>
        /// Draws the tiles of the last LoadImages call through g, or does nothing when no load is
        /// pending. ctpTiles is cleared even when Paint throws, so each load is painted at most
        /// once.
        /// </summary>
        public void PaintImages(Graphics g, Bitmap bmp, bool isTransparent)
        {
            try
            {
                if (ctpTiles!=null)
                {
                    ctpTiles.Paint(g, bmp);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                ctpTiles = null;
            }
        }

        /// <summary>
        /// Downloads the layer configuration and stores the parsed dictionary in DiRasterCfg;
        /// request and parse errors propagate to the caller.
        /// </summary>
        public void getConfigLayers()
        {
            KmlImageProvider.Inicializar();
            // The configuration is asked for as a request to the server, with the service, as the
            // WMS capabilities are.
            String ConfigURL = String.Format("{0}?request={1}&service={2}", this.ServerUrl, "getConfigCapabilities", "WMS");
            // Cleared before the request, so after a failure DiRasterCfg is null and a later
            // LoadImages fails on its lookup instead of using the old configuration.
            DiRasterCfg = null;
             try
            {
                using (Bratetia.Network.UrlRequestEx request = new Bratetia.Network.UrlRequestEx(ConfigURL, "GET", 10000, ConfigURL, (Func<NetworkCredential>)null))
                {
                    // Necessary on the .NET compact framework in order to avoid exceptions:
                    request.KeepAlive = false;
                    // The result was exceeding the connection limit so increse the number of connections:
                    request.Request.ServicePoint.ConnectionLimit = 1000;
                    // Retrieve the response headers 
                    System.Net.WebResponse response = request.GetResponse();

                    // Get the stream containing content returned by the server.
                    using (System.IO.Stream dataStream = response.GetResponseStream())
                    {
                        // Open the stream using a StreamReader for easy access.
                        string responseFromServer = String.Empty;
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(dataStream))
                        {
                            // Read the content.
                            responseFromServer = reader.ReadToEnd();
                        }
                        DiRasterCfg = LoadCfgCapabilities(responseFromServer);
                        

                   }
                }
            }
             catch(Exception ex)
             {throw ex;}
        }

        /// <summary>
        /// Reads root, then ConfigCapabilities, then Layer elements, each with Name, SourceName,
        /// Format and any number of crs children. Layer names are lowercased, CRS keys are kept as
        /// written, and a Layer with no crs child is not stored. For a layer that appears twice, a
        /// CRS already present keeps its first settings. E.g. Name Suelos with crs 25830 and 4258
        /// gives suelos mapped to 25830 and 4258, both pointing at one settings object. A Layer
        /// missing Name, SourceName or Format throws NullReferenceException.
        /// </summary>
        private Dictionary<string, Dictionary<string, structure_RasterLayerCfg>> LoadCfgCapabilities(string responseFromServer)
        {
            Dictionary<string, Dictionary<string, structure_RasterLayerCfg>> diRasterCfg = new Dictionary<string, Dictionary<string, structure_RasterLayerCfg>>();
            try
            {
                System.IO.StringReader configProccess = new System.IO.StringReader(responseFromServer);
                XmlReader vdataConfig = new XmlTextReader(configProccess) { XmlResolver = null };
                var layerElements = from configresults in XElement.Load(vdataConfig).Elements("ConfigCapabilities").Elements("Layer")
                          select configresults;
                foreach (var e in layerElements)
                {
                    string layerName = e.Element("Name").Value.ToString().ToLower();
                    structure_RasterLayerCfg oConfigLayer = new structure_RasterLayerCfg();
                    oConfigLayer.SourceLayerName = e.Element("SourceName").Value.ToString();
                    oConfigLayer.DataFormat = e.Element("Format").Value.ToString();
                    foreach (var t in e.Elements("crs"))
                    {
                        string crsKey = t.Value.ToString();
                        if (diRasterCfg.ContainsKey(layerName))
                        {
                            Dictionary<string, structure_RasterLayerCfg> dicLayer = diRasterCfg[layerName];
                            if (!dicLayer.ContainsKey(crsKey))
                                dicLayer.Add(crsKey, oConfigLayer);
                        }
                        else
                        {
                            Dictionary<string, structure_RasterLayerCfg> dicLayer = new Dictionary<string, structure_RasterLayerCfg>();
                            dicLayer.Add(crsKey, oConfigLayer);
                            diRasterCfg.Add(layerName, dicLayer);
                        }
                    }
                }
                configProccess.Dispose();
                configProccess = null;
                vdataConfig.Close();
                vdataConfig = null;
            }
            catch (Exception err) 
            { throw err; }
            return diRasterCfg;
        }

        /// <summary>
        /// Appends thirteen fixed identifiers of the form crs:code without clearing the list first.
        /// </summary>
        private static void Inicializar()
        {
            PREDEFINED_SRSIDs.Add("crs:4258");
            PREDEFINED_SRSIDs.Add("crs:23029");
            PREDEFINED_SRSIDs.Add("crs:23030");
            PREDEFINED_SRSIDs.Add("crs:23031");
            PREDEFINED_SRSIDs.Add("crs:25829");
            PREDEFINED_SRSIDs.Add("crs:25830");
            PREDEFINED_SRSIDs.Add("crs:25831");
            PREDEFINED_SRSIDs.Add("crs:32627");
            PREDEFINED_SRSIDs.Add("crs:32628");
            PREDEFINED_SRSIDs.Add("crs:32629");
            PREDEFINED_SRSIDs.Add("crs:3857");
            PREDEFINED_SRSIDs.Add("crs:900913");
            PREDEFINED_SRSIDs.Add("crs:904613");
        }
        /// <summary>
        /// Requests the configuration from the server on every call and returns the new dictionary.
        /// </summary>
        internal Dictionary<string, Dictionary<string, structure_RasterLayerCfg>> LoadRasterConfigs()
        {
            this.getConfigLayers();
            return DiRasterCfg;
        }
        #endregion KmlImages

        private class TileImageEntry
        {
            internal readonly RectangleF Bounds;
            internal readonly Bitmap Tile;

            public TileImageEntry(Bitmap tile, RectangleF bounds)
            {
                Bounds = bounds;
                Tile = tile;
            }
        }
    }
}
