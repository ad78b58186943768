/*
 * Talks to one WMS server over HTTP. It first loads the server's GetCapabilities XML and caches
 * the protocol version, size limits, image and info formats, supported SRIDs and the flattened
 * layer tree in properties, then sets Initialized. LoadSettings starts that load on a background
 * thread, while Open and GetExtension run it on the calling thread. After loading, GetMap and
 * GetFeatureInfo URLs are built from the cached values plus each layer's own style and format
 * settings. Image requests return an empty array until Initialized is true, and a failed tile
 * download comes back as a RasterData with null data instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

using ZenlaVo.Common.Net;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Providers.Wms;

using ZenlaVo.Common.Types.Interfaces.Viewers;

namespace ZenlaVo.Common.Image.StdRemoteWmsSource
{
    public class WmsProvider : IWmsProvider
    {
        /// <summary>
        /// Order matters: GetPreferredImageFormat returns the first entry here that the server
        /// advertises, so png wins over gif, and gif over jpeg.
        /// </summary>
        private static readonly string[] PREFERRED_IMAGE_FORMATS = { "image/png", "image/gif", "image/jpeg" };

        /// <summary>
        /// Same ordering rule as the image list, applied by GetPreferredInfoFormat to
        /// GetFeatureInfo formats.
        /// </summary>
        private static readonly string[] PREFERRED_INFO_FORMATS = { "text/html", "text/xml", "text/plain" };

        /// <summary>
        /// Filled with the unresolved layer name and the server Url by GetLayerByName.
        /// </summary>
        public static string MSG_LAYER_NOT_DEFINED = "La capa '{0}' no está definida en {1}.";

        public static string MSG_SRID_NOT_SUPPORTED = "El SRID {0} no está soportado en la capa {1}.";

        public static string MSG_WMS_REQUEST_ERROR = "Error en la petición WMS: {0}";

        /// <summary>
        /// Shared by all instances so the settings component is registered once per process; it
        /// stays false if registration throws, so the next constructor tries again.
        /// </summary>
        private static bool registeredSettings = false;

        /// <summary>
        /// Lowercased GDI+ format names such as "png" or "jpeg"; GetImageFormats keeps a server
        /// MIME type only if it contains one of them as a substring.
        /// </summary>
        private static readonly List<string> supportedImageFormats;

        private readonly ILogger logger;

        private readonly IGeoTrfFactory geoTrfFactory;

        private readonly IOpenUrlProvider openUrlProvider;

        private readonly IHttpWebRequestFactory webFactory;

        /// <summary>
        /// Set from the capabilities version; when true, GetBbox transposes boxes for SRIDs that
        /// are not UTM projections.
        /// </summary>
        private bool UseLatLon = false;

        static WmsProvider()
        {
            Helpers.TranslateMessages<WmsProvider>();

            supportedImageFormats = new List<string>
            {
                ImageFormat.Bmp.ToString().ToLowerInvariant(),
                ImageFormat.Emf.ToString().ToLowerInvariant(),
                ImageFormat.Exif.ToString().ToLowerInvariant(),
                ImageFormat.Gif.ToString().ToLowerInvariant(),
                ImageFormat.Icon.ToString().ToLowerInvariant(),
                ImageFormat.Jpeg.ToString().ToLowerInvariant(),
                ImageFormat.MemoryBmp.ToString().ToLowerInvariant(),
                ImageFormat.Png.ToString().ToLowerInvariant(),
                ImageFormat.Tiff.ToString().ToLowerInvariant(),
                ImageFormat.Wmf.ToString().ToLowerInvariant()
            };
        }

        /// <summary>
        /// Returns the default info format with null Content if not initialized or no names are
        /// given. Otherwise each name or title is resolved through GetLayerByName (unknown names
        /// throw), and the response is fetched synchronously as a string.
        /// </summary>
        public IWmsFeatureInfo GetFeatureInfo(List<string> layerNames, int x, int y, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            WmsFeatureInfo info = new WmsFeatureInfo { Format = DefaultInfoFormat };
            if (Initialized && layerNames != null && layerNames.Count > 0)
            {
                List<WmsLayer> layers = layerNames.ConvertAll(GetLayerByName);
                // Only the first layer's info format is used for the whole request.
                string infoFormat = layers[0].MapInfoFormat ?? DefaultInfoFormat;
                info.Format = infoFormat;

                string fullFeatureInfoUrl = GetFeatureInfoUrl(Url, layers, x, y, extension, srid, viewWidth, viewHeight, infoFormat);
                IWebRequest request = webFactory.Create(fullFeatureInfoUrl);
                info.Content = request.GetString();
            }
            return info;
        }

        /// <summary>
        /// Yields
        /// "&lt;url&gt;?version=V&amp;request=GetFeatureInfo&amp;query_layers=a,b&amp;&lt;pixel
        /// params&gt;&amp;info_format=F" followed by the GetMap-style parameters, where layers=
        /// names only the first layer while query_layers lists all of them.
        /// </summary>
        private string GetFeatureInfoUrl(Uri wmsUri, List<WmsLayer> layers, int x, int y, DoubleBox extension, int srid, int viewWidth, int viewHeight, string infoFormat)
        {
            List<string> names = layers.ConvertAll(layer => layer.Name);
            string joinedNames = String.Join(",", names);
            string fullRequestParameters = GetRequestParameters(layers[0], srid, extension, viewWidth, viewHeight);
            // Wms.GetIjParameters gives a version-dependent format string whose two placeholders
            // are filled with the pixel x and y.
            string featureParameters = String.Format(Wms.GetIjParameters(Version), x, y);
            string queryLayers = String.Format("query_layers={0}", joinedNames);
            string formatInfoString = String.Format("info_format={0}", infoFormat);
            string infoParameters = String.Format("GetFeatureInfo&{0}&{1}&{2}", queryLayers, featureParameters, formatInfoString);

            return String.Format(@"{0}?version={1}&request={2}{3}", wmsUri, Version, infoParameters, fullRequestParameters);
        }

        /// <summary>
        /// Version is set first because GetSrids and WmsLayer.GetWmsLayers read it. Initialized
        /// becomes true only after every property is filled, so readers that check it never see
        /// half-loaded state. Any exception propagates and leaves Initialized unchanged.
        /// </summary>
        private void LoadCapabilities()
        {
            XmlDocument capabilities = GetCapabilities(Url);
            Version = GetVersion(capabilities);

            UseLatLon = GetUseLatLon(Version);

            logger.Log("Versión WMS en '{0}': {1}", Url, Version);

            MaxHeight = GetMaxDimension(capabilities, "MaxHeight");
            MaxWidth = GetMaxDimension(capabilities, "MaxWidth");
            ImageFormats = GetImageFormats(capabilities);
            DefaultImageFormat = GetPreferredImageFormat(ImageFormats);
            InfoFormats = GetInfoFormats(capabilities);
            DefaultInfoFormat = GetPreferredInfoFormat(InfoFormats);
            Srids = GetSrids(capabilities);

            // The layer tree is parsed from the Capability element, with null as the parent of the
            // top-level layers.
            XmlNode layersNode = capabilities.SelectSingleNode("//*[local-name()='Capability']");
            List<WmsLayer> layers = WmsLayer.GetWmsLayers(null, layersNode, Version);
            WmsLayers = GetWmsLayers(layers);
            // Titles of named layers only; GetWmsLayerName maps these titles back to layer names.
            Layers = GetLayerTitles(WmsLayers).ToArray();
            logger.Log("Capas cargadas: {0}", Layers.Count());

            Initialized = true;
            // Viewers are only notified once the state is complete.
            if (ViewerCollection != null)
                ViewerCollection.Refresh(true);
        }

        private static bool GetUseLatLon(string version)
        {
            // Culture-sensitive string comparison: "1.1.1" gives false and "1.3.0" gives true.
            return version.CompareTo("1.3.0") >= 0;
        }

        /// <summary>
        /// Returns 0 when the Service element lacks the child or its text is not an integer,
        /// because TryParse writes 0 on failure; GetDimension reads 0 as no limit.
        /// </summary>
        private static int GetMaxDimension(XmlNode capabilities, string dimensionElement)
        {
            int maxDimension = 0;
            string maxWidthXpath = String.Format("//*[local-name()='Service']/*[local-name()='{0}']", dimensionElement);
            XmlNode maxWidthNode = capabilities.SelectSingleNode(maxWidthXpath);
            if (maxWidthNode != null)
                int.TryParse(maxWidthNode.InnerText, out maxDimension);
            return maxDimension;
        }

        private string GetVersion(XmlNode capabilities)
        {
            // Takes the first version attribute in document order anywhere in the response.
            XmlNode versionNode = capabilities.SelectSingleNode(@"//@version");
            bool versionNodePresent = versionNode != null;
            string version = versionNode != null ? versionNode.Value : "1.3.0";

            if (!versionNodePresent)
                logger.Log("El servicio WMS en '{0}' no tiene definida versión. Se asume la versión {1}.", Url, "1.3.0");

            return version;
        }

        /// <summary>
        /// Skips the load when capabilities are already in place; the load then runs on the thread
        /// Helpers.BeginThread starts.
        /// </summary>
        private void LoadCapabilitiesAsync()
        {
            if (!Initialized)
                Helpers.BeginThread(LoadCapabilities);
        }

        /// <summary>
        /// A ServiceException element anywhere in the response becomes an ApplicationException
        /// carrying its trimmed text.
        /// </summary>
        private XmlDocument GetCapabilities(Uri wmsServerUri)
        {
            XmlDocument xmlDoc = GetCapabilitiesXml(wmsServerUri);
            XmlNode recognizedErrorNode = xmlDoc.SelectSingleNode("//*[local-name()='ServiceException']");
            if(recognizedErrorNode != null)
                throw new ApplicationException(String.Format(MSG_WMS_REQUEST_ERROR, recognizedErrorNode.InnerText.Trim()));
            return xmlDoc;
        }

        /// <summary>
        /// Tries with version=1.3.0 first; on any failure it logs, drops that parameter so the
        /// server can answer in its own version, and tries again. A second failure is wrapped with
        /// the retried URI and the inner exception. Setting XmlResolver to null stops external DTDs
        /// and entities from being fetched.
        /// </summary>
        private XmlDocument GetCapabilitiesXml(Uri wmsServerUri)
        {
            XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
            string uri = GetCapabilitiesUri(wmsServerUri);
            try
            {
                LoadCapabilities(uri, xmlDoc);
            }
            catch(Exception ex)
            {
                string errorMessage = String.Format("El servicio WMS no ha respondido de la forma esperada a la petición '{0}'", uri);
                logger.Log(errorMessage, ex);
                // Something wrong here, let's try isolating wms version parameter
                string version = String.Format(@"version={0}&", "1.3.0");
                // For example "?version=1.3.0&request=GetCapabilities&service=WMS" becomes
                // "?request=GetCapabilities&service=WMS".
                uri = uri.Replace(version, String.Empty);
                try
                {
                    LoadCapabilities(uri, xmlDoc);
                }
                catch(Exception ex1)
                {
                    errorMessage = String.Format("El servicio WMS no ha respondido de la forma esperada a la petición '{0}'", uri);
                    throw new ApplicationException(errorMessage, ex1);
                }
            }
            return xmlDoc;
        }

        /// <summary>
        /// Load replaces any content xmlDoc held from a failed attempt, and the response stream is
        /// disposed afterwards.
        /// </summary>
        private void LoadCapabilities(string capabilitiesUri, XmlDocument xmlDoc)
        {
            IWebRequest request = webFactory.Create(capabilitiesUri);
            using(Stream stream = request.GetStream())
            {
                xmlDoc.Load(stream);
            }
        }

        private static string GetCapabilitiesUri(Uri uri)
        {
            // Gives "<url>?version=1.3.0&request=GetCapabilities&service=WMS"; the empty last
            // argument adds nothing.
            return String.Format(@"{0}?version={1}&request={2}{3}", uri, "1.3.0", "GetCapabilities&service=WMS", String.Empty);
        }

        /// <summary>
        /// Reads Format children of any GetMap element and lowercases them; "image/png" is kept
        /// because it contains "png", and "text/html" is dropped.
        /// </summary>
        private static List<string> GetImageFormats(XmlNode capabilities)
        {
            List<string> imageFormats = capabilities.SelectNodes(@"//*[local-name()='GetMap']/*[local-name()='Format']").
                Cast<XmlNode>().Select(formatNode => formatNode.InnerText.ToLowerInvariant()).
                Where(imageFormat => supportedImageFormats.Exists(imageFormat.Contains)).ToList();
            return imageFormats;
        }

        /// <summary>
        /// With no formats it returns image/png. Otherwise it returns the first preferred format
        /// found case-insensitively, else the first advertised one. For example,
        /// ["image/jpeg","image/gif"] gives "image/gif".
        /// </summary>
        private static string GetPreferredImageFormat(IList<string> imageFormats)
        {
            if(imageFormats.Count == 0)
            {
                return "image/png";
            }
            // Si el primer formato de los preferidos está soportado, devolverlo
            string preferibleImageFormat = PREFERRED_IMAGE_FORMATS.FirstOrDefault(f => imageFormats.Contains(f, StringComparer.CurrentCultureIgnoreCase));

            if (!String.IsNullOrEmpty(preferibleImageFormat))
                return preferibleImageFormat;

            return imageFormats[0];
        }

        /// <summary>
        /// Unlike GetImageFormats, no filtering is applied.
        /// </summary>
        private static List<string> GetInfoFormats(XmlNode capabilities)
        {
            List<string> imageFormats = capabilities.SelectNodes(@"//*[local-name()='GetFeatureInfo']/*[local-name()='Format']")
                .Cast<XmlNode>()
                .Select(formatNode => formatNode.InnerText.ToLowerInvariant()).ToList();

            return imageFormats;
        }

        /// <summary>
        /// Example: ["text/plain","text/xml"] gives "text/xml"; an empty list gives "text/html".
        /// </summary>
        private static string GetPreferredInfoFormat(IList<string> infoFormats)
        {
            if (infoFormats.Count == 0)
            {
                return "text/html";
            }
            // Si el primer formato de los preferidos está soportado, devolverlo
            string preferibleInfoFormat = PREFERRED_INFO_FORMATS.FirstOrDefault(f => infoFormats.Contains(f, StringComparer.CurrentCultureIgnoreCase));

            if (!String.IsNullOrEmpty(preferibleInfoFormat))
                return preferibleInfoFormat;

            return infoFormats[0];
        }

        private static List<string> GetLayerTitles(Dictionary<string, WmsLayer> layers)
        {
            return layers.Values.Where(layer => !String.IsNullOrEmpty(layer.Name)).Select(layer => layer.Title).ToList();
        }

        /// <summary>
        /// CRS elements are found with a version-dependent XPath, and each text is split on spaces
        /// because one element can hold several codes. Tokens that GetSrid rejects with
        /// ArgumentException are skipped and duplicates dropped, keeping first-seen order; Srids[0]
        /// is the source projection GetExtension falls back to.
        /// </summary>
        private List<Srid> GetSrids(XmlNode xmlNode)
        {
            string crsXpath = Wms.GetCrsXpath(Version);
            XmlNodeList crsNodes = xmlNode.SelectNodes(crsXpath);
            List<Srid> srids = new List<Srid>(crsNodes.Count);
            foreach (XmlNode crsNode in crsNodes)
            {
                foreach(string content in (crsNode.InnerText.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries)))
                {
                    try
                    {
                        Srid srid = WmsLayer.GetSrid(content);
                        if (!srids.Contains(srid))
                            srids.Add(srid);
                    }
                    catch (ArgumentException) { }
                }
            }
            return srids;
        }

        /// <summary>
        /// Flattens depth-first, each parent before its children; Dictionary.Add throws on a
        /// repeated Key anywhere in the tree, which aborts LoadCapabilities.
        /// </summary>
        private static Dictionary<string, WmsLayer> GetWmsLayers(List<WmsLayer> layers)
        {
            Dictionary<string, WmsLayer> wmsLayers = new Dictionary<string, WmsLayer>();
            layers.ForEach(layer =>
            {
                wmsLayers.Add(layer.Key, layer);
                Dictionary<string, WmsLayer> subWmsLayers = GetWmsLayers(layer.Layers);
                foreach (KeyValuePair<string, WmsLayer> data in subWmsLayers)
                {
                    wmsLayers.Add(data.Key, data.Value);
                }
            }
            );

            return wmsLayers;
        }

        /// <summary>
        /// Accepts a name or a title. It throws if initialized and not found, but returns null
        /// before initialization because the lookup is never done.
        /// </summary>
        public WmsLayer GetLayerByName(string rasterName)
        {
            string wmsName = GetWmsLayerName(rasterName);
            WmsLayer wmsLayer = null;
            if(Initialized && !WmsLayers.TryGetValue(wmsName, out wmsLayer))
                throw new ApplicationException(String.Format(MSG_LAYER_NOT_DEFINED, wmsName, Url));
            return wmsLayer;
        }

        /// <summary>
        /// Exact key match wins. Otherwise the first layer whose Title equals the input supplies
        /// its Name. Before initialization, or with no match, the input comes back unchanged.
        /// </summary>
        private string GetWmsLayerName(string rasterName)
        {
            string toReturn = rasterName;
            if (Initialized && !WmsLayers.ContainsKey(rasterName))
            {
                WmsLayer layerByTitle = WmsLayers.Values.FirstOrDefault(layer => layer.Title == rasterName);
                if (layerByTitle != null)
                    toReturn = layerByTitle.Name;
            }

            return toReturn;
        }

        /// <summary>
        /// Only stores dependencies and registers settings; no network traffic happens until
        /// LoadSettings, Open or GetExtension.
        /// </summary>
        public WmsProvider(IOpenUrlProvider openUrlProvider, IHttpWebRequestFactory webFactory, IGeoTrfFactory geoTrfFactory, ILogger logger,
            IDependencyContainer container)
        {
            this.openUrlProvider = openUrlProvider;
            this.webFactory = webFactory;
            this.geoTrfFactory = geoTrfFactory;
            this.logger = logger;

            Initialized = false;
            RegisterSettings(container);
        }

        private static void RegisterSettings(IDependencyContainer container)
        {
            if (!registeredSettings)
            {
                try
                {
                    // Any exception from the container is swallowed, and the flag stays false.
                    container.AddComponent("WmsProviderSettings", typeof(IProviderSettings), typeof(WmsProviderSettings), Lifestyle.Transient);
                    registeredSettings = true;
                }
                catch(Exception)
                {
                }
            }
        }

        /// <summary>
        /// 0 when the server declares no limit.
        /// </summary>
        public int MaxHeight
        {
            get;
            private set;
        }

        public int MaxWidth
        {
            get;
            private set;
        }

        public List<Srid> Srids
        {
            get;
            private set;
        }

        public IViewerCollection ViewerCollection
        {
            get;
            set;
        }

        public string DefaultImageFormat
        {
            get;
            private set;
        }

        public List<string> ImageFormats
        {
            get;
            private set;
        }

        public string DefaultInfoFormat
        {
            get;
            private set;
        }

        public List<string> InfoFormats
        {
            get;
            private set;
        }

        public bool Initialized
        {
            get;
            private set;
        }

        public string Version
        {
            get;
            private set;
        }

        public Dictionary<string, WmsLayer> WmsLayers
        {
            get;
            private set;
        }

        #region IRasterProvider Members

        public string DisplayName
        {
            get { return "Servidor WMS"; }
        }

        public int ID
        {
            get;
            set;
        }

        public string[] Layers
        {
            get;
            private set;
        }

        public string Name
        {
            get { return "Wms"; }
        }

        public bool Tiled
        {
            get { return false; }
        }

        /// <summary>
        /// Setting it does not reload capabilities; Open or LoadSettings must follow.
        /// </summary>
        public Uri Url
        {
            get;
            set;
        }

        public void CancelRequest()
        {
            //No hay nada que cancelar
        }

        public bool ConfigureOpen()
        {
            return openUrlProvider.Open(this, "Proveedor de datos raster Servidor WMS");
        }

        /// <summary>
        /// Returns null before initialization. A supported SRID uses the layer's box for that SRID,
        /// else walks up to the parent by name. An unsupported SRID gets the box in Srids[0] and
        /// reprojects it to the requested one. An empty SRID list triggers a synchronous reload and
        /// one retry, with any failure giving null.
        /// </summary>
        public DoubleBox GetExtension(string rasterName, int srid)
        {
            DoubleBox box = null;
            if(Initialized)
            {
                if(Srids.Contains((Srid)srid))
                {
                    WmsLayer wmsLayer;
                    string wmsName = GetWmsLayerName(rasterName);
                    if (WmsLayers.TryGetValue(wmsName, out wmsLayer))
                    {
                        box = wmsLayer.Extensions.Find(boxE => boxE.SRID == srid) ??
                            (wmsLayer.Parent != null ? GetExtension(rasterName: wmsLayer.Parent.Name, srid: srid) : null);
                    }
                }
                else
                {
                    if(Srids.Count > 0)
                    {
                        int firstSrid = (int) Srids[0];
                        box = GetExtension(rasterName, firstSrid);
                        box = geoTrfFactory.CreateProjector(firstSrid, srid).Trf(box);
                    }
                    else
                    {
                        try
                        {
                            // Reload on the calling thread; its exceptions are turned into a null
                            // result below.
                            LoadCapabilities();
                            if (Srids.Count > 0)
                                box = GetExtension(rasterName, srid);
                        }
                        catch
                        {
                            box = null;
                        }
                    }
                }
            }
            return box;
        }

        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            return null;
        }

        /// <summary>
        /// Does nothing without a non-empty Url; otherwise Uri parsing can throw before the
        /// background load begins, and the image format stored here is later replaced by
        /// LoadCapabilities.
        /// </summary>
        public void LoadSettings(RasterProviderProperties properties)
        {
            WmsProviderSettings wmsSettings = (WmsProviderSettings)properties.Settings;
            if(wmsSettings != null && !string.IsNullOrEmpty(wmsSettings.Settings.Url))
            {
                Url = new Uri(wmsSettings.Settings.Url);
                DefaultImageFormat = wmsSettings.Settings.ImageFormat;
                LoadCapabilitiesAsync();
            }
        }

        /// <summary>
        /// Loads capabilities on the calling thread, so network and XML errors reach the caller;
        /// returns false only when Url is null.
        /// </summary>
        public bool Open()
        {
            bool opened;
            if (Url != null)
            {
                LoadCapabilities();
                opened = true;
            }
            else
            {
                opened = false;
            }
            return opened;
        }

        /// <summary>
        /// Open and the callback both run on the calling thread.
        /// </summary>
        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Reports what Open returned (false when Url is null), and exceptions from loading
            // propagate to the caller without the callback running.
            var result = Open();
            OpenAsyncState state = new OpenAsyncState
            {
                UserData = userData,
                Provider = this,
                Result = result
            };
            callback(state);
        }

        /// <summary>
        /// Blocks and returns a one-element array, or an empty array before initialization.
        /// </summary>
        public RasterData[] RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            return DoRequestImage(layerName, userData, extension, srid, viewWidth, viewHeight, null);
        }

        /// <summary>
        /// Returns straight away; the callback is invoked on the thread that runs the delegate's
        /// BeginInvoke.
        /// </summary>
        public void RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight, Action<RasterData> callback)
        {
            DoRequestImage(layerName, userData, extension, srid, viewWidth, viewHeight, callback);
        }

        public RasterData RequestTile(TileData tileData, object userData)
        {
            return null;
        }

        public object RequestTile(TileData tileData, object userData, Action<RasterData> callback)
        {
            return null;
        }

        public RasterProviderInfo GetProviderInfo()
        {
            return new RasterProviderInfo
                       {
                           Name = Name,
                           DisplayName = DisplayName,
                           Tiled = Tiled
                       };
        }

        /// <summary>
        /// Always replaces properties.Settings; the URL is saved as OriginalString so the text the
        /// user entered is kept instead of the canonical form.
        /// </summary>
        public void StoreSettings(RasterProviderProperties properties)
        {
            var settings = new WmsProviderSettings();
            properties.Settings = settings;
            if (Url != null)
            {
                settings.Settings.Url = Url.OriginalString;
                settings.Settings.ImageFormat = DefaultImageFormat;
            }
        }

        public void UnloadProvider()
        {
        }

        /// <summary>
        /// Layer and SRID are checked before any request: unknown layers throw ApplicationException
        /// and unsupported SRIDs throw ArgumentException. Before initialization it returns an empty
        /// array and never calls the callback. With a callback it returns null and fetches through
        /// BeginInvoke; without one it downloads a single image.
        /// </summary>
        private RasterData[] DoRequestImage(string rasterName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight, Action<RasterData> callback)
        {
            if(!Initialized)
            {
                return new RasterData[0];
            }
            WmsLayer layer = GetLayerByName(rasterName);
            CheckSrid(srid, layer.Title);
            List<RasterData> rasterData = null;
            if (callback == null)
            {
                rasterData = new List<RasterData>();
            }
            string url = GetMapUrl(Url, layer, srid, extension, viewWidth, viewHeight);

            if (callback != null)
            {
                new GetTileHandler(GetTile).BeginInvoke(url, userData, extension, callback, null, null);
            }
            else
            {
                RasterData tile = GetTile(url, userData, extension);
                rasterData.Add(tile);
            }

            if (callback != null)
            {
                return null;
            }
            return rasterData.ToArray();
        }

        #endregion

        /// <summary>
        /// Matches the callback overload of GetTile so that overload can be started with
        /// BeginInvoke.
        /// </summary>
        private delegate void GetTileHandler(string url, object userData, DoubleBox box, Action<RasterData> callback);

        private void CheckSrid(int srid, string layerTitle)
        {
            if (!Srids.Contains((Srid)srid))
                throw new ArgumentException(String.Format(MSG_SRID_NOT_SUPPORTED, srid, layerTitle));
        }

        /// <summary>
        /// Gives
        /// "&lt;url&gt;?version=V&amp;request=GetMap&amp;layers=...&amp;styles=...&amp;format=...&amp;transparent=...&amp;&lt;crs&gt;&amp;bbox=...&amp;width=...&amp;height=...".
        /// </summary>
        private string GetMapUrl(Uri wmsUri, WmsLayer layer, int srid, DoubleBox box, int viewWidth, int viewHeight)
        {
            string requestParameters = GetRequestParameters(layer, srid, box, viewWidth, viewHeight);
            return String.Format(@"{0}?version={1}&request={2}{3}", wmsUri, Version, "GetMap", requestParameters);
        }

        /// <summary>
        /// Format falls back to DefaultImageFormat when the layer has none. bgcolor is appended
        /// only for a non-empty color, with "#" turned into "0x", so "#FF0000" becomes
        /// "bgcolor=0xFF0000".
        /// </summary>
        private string GetRequestParameters(WmsLayer layer, int srid, DoubleBox box, int viewWidth, int viewHeight)
        {
            string layers = String.Format(@"layers={0}", layer.Name);
            string styles = String.Format(@"styles={0}", layer.MapStyle);
            string format = String.Format(@"format={0}", layer.MapImageFormat ?? DefaultImageFormat);
            string transparent = String.Format(@"transparent={0}", layer.MapTransparent);
            string bgColor = String.Format(@"bgcolor={0}", layer.MapBgColor).Replace(@"#", @"0x");

            string crs = GetCrs(srid);
            String bbox = GetBbox(box, srid);
            string size = GetSize(viewWidth, viewHeight);

            string parameters = String.Format(@"&{0}&{1}&{2}&{3}&{4}&{5}&{6}", layers, styles, format, transparent, crs, bbox, size);

            if(!String.IsNullOrEmpty(layer.MapBgColor))
            {
                parameters += String.Format(@"&{0}", bgColor);
            }

            return parameters;
        }

        private static string GetFullCrs(int srid)
        {
            // 4326 gives "EPSG:4326".
            return String.Format(@"EPSG:{0}", srid);
        }

        /// <summary>
        /// Runs on the BeginInvoke thread; GetTile below never throws, so the callback always
        /// receives a result.
        /// </summary>
        private void GetTile(string url, object userData, DoubleBox box, Action<RasterData> callback)
        {
            RasterData tile = GetTile(url, userData, box);
            callback(tile);
        }

        /// <summary>
        /// Transpose is called on a copy so the caller's box is left unchanged. Numbers are
        /// formatted with the Wms.NFI provider rather than the current culture.
        /// </summary>
        private string GetBbox(DoubleBox originalBox, int srid)
        {
            DoubleBox bbox = new DoubleBox(originalBox);

            SridInfo sridInfo = new SridInfo(srid);
            if (UseLatLon && !sridInfo.IsUtmProjected)
            {
                bbox.Transpose();
            }

            return string.Format(Wms.NFI, "bbox={0},{1},{2},{3}", bbox.XMin, bbox.YMin, bbox.XMax, bbox.YMax);
        }

        /// <summary>
        /// Each side is capped by the server limit; for example viewWidth 3000 with MaxWidth 2048
        /// gives width=2048, and MaxWidth 0 leaves 3000.
        /// </summary>
        private string GetSize(int viewWidth, int viewHeight)
        {
            int height = GetDimension(viewHeight, MaxHeight);
            int width = GetDimension(viewWidth, MaxWidth);

            return String.Format(@"width={0}&height={1}", width, height);
        }

        private static int GetDimension(int value, int maxDimension)
        {
            if(maxDimension <= 0)
            {
                return value;
            }
            return Math.Min(value, maxDimension);
        }

        private string GetCrs(int srid)
        {
            string crs = GetFullCrs(srid);
            
            // Wms.GetCrsParameter gives a version-dependent format string with one placeholder for
            // the "EPSG:n" code.
            return String.Format(Wms.GetCrsParameter(Version), crs);
        }

        /// <summary>
        /// An XML content type is treated as a server error, and the ServiceException text is
        /// thrown into the catch below. Every exception is logged and turned into a RasterData with
        /// null data, so each request still yields one result.
        /// </summary>
        private RasterData GetTile(string url, object userData, DoubleBox box)
        {
            try
            {
                StdWebRequest request = webFactory.Create(url) as StdWebRequest;
                using (WebResponse response = request.GetResponse())
                {
                    using(Stream stream = request.GetResponseStream(response))
                    {
                        if (response.ContentType.Contains(@"xml"))
                        {
                            XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
                            xmlDoc.Load(stream);
                            XmlNode recognizedErrorNode = xmlDoc.SelectSingleNode("//*[local-name()='ServiceException']");
                            throw new ApplicationException(String.Format(MSG_WMS_REQUEST_ERROR, recognizedErrorNode.InnerText.Trim()));
                        }

                        byte[] data = ReadBytesFromStream(stream);
                        return new RasterData(url, userData, data, box);
                    }
                }
            }
            catch(Exception exception)
            {
                ExceptionHandler.LogException(exception);
                return new RasterData(url, userData, null, box);
            }
        }

        /// <summary>
        /// Copies 32 KB at a time until Read returns 0; the last pass writes zero bytes.
        /// </summary>
        private static byte[] ReadBytesFromStream(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = new byte[32768];
                int n;

                do
                {
                    n = stream.Read(buffer, 0, buffer.Length);
                    ms.Write(buffer, 0, n);
                } while (n > 0);

                return ms.ToArray();
            }
        }
    }
}
