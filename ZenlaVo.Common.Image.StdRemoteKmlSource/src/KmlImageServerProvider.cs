/*
 * Serves tiled raster imagery from a remote image server whose layers are listed in an XML catalog
 * read from the base address plus "/Catalog.aspx". Open, LoadSettings or OpenAsync load that
 * catalog and fill Layers, and the image requests depend on it being loaded first. A request turns
 * a ground extent and a view size into a zoom level and a range of tile indices, then builds one
 * ".img" address per tile. Tiles are downloaded either synchronously through the injected web
 * request factory or asynchronously with one WebClient each, and CancelRequest stops pending
 * downloads through a shared flag and the list of live clients.
 */
namespace ZenlaVo.Common.Image.StdRemoteKmlSource
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Threading;

    using ZenlaVo.Common.DinaMap.DocumentModel;
    using ZenlaVo.Common.GeoTilesService.Catalog;
    using ZenlaVo.Common.Geography;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Interfaces;
    using ZenlaVo.Common.Types.Net;
    using ZenlaVo.Common.Types.Providers;
    using ZenlaVo.Common.Types.Sources;
    using ZenlaVo.Common.Xml;

    public class KmlImageServerProvider : IRasterProvider
    {
        private const string CATALOG_URL = "/Catalog.aspx";

        /// <summary>
        /// Shared by every instance and read only by the full constructor.
        /// </summary>
        private static bool registeredSettings;

        private readonly IOpenUrlProvider openUrlProvider;

        private readonly IGeoTrfFactory geoTrfFactory;

        /// <summary>
        /// Set by CancelRequest and cleared at the start of each DoRequestImage; the tile loop
        /// checks it before every tile and stops issuing requests once it is true.
        /// </summary>
        private bool cancelled;

        /// <summary>
        /// Base addresses of the server; LoadSettings stores the single configured URL here.
        /// DoRequestImage picks one entry per outer tile index, so several entries share the load,
        /// and it falls back to Url when this is null.
        /// </summary>
        private string[] sourceUrl;

        /// <summary>
        /// Alternate base addresses that DoRequestImage uses instead of sourceUrl only when the
        /// computed level is deeper than the layer's LevelOfDetail and the array is non-empty.
        /// </summary>
        private string[] urlNoGenerated;

        /// <summary>
        /// Parsed catalog; once it is non-null, LoadKmlServerConfig returns without reloading.
        /// OnGeoDataSridInfoReadComplete replaces it on each asynchronous load.
        /// </summary>
        private GeoTilesServiceCatalog geoTilesServiceCatalog;

        /// <summary>
        /// One entry per layer name, each holding the distinct extents, with their SRID, that the
        /// catalog lists for that layer; GetExtension looks layers up here.
        /// </summary>
        private List<GeoDataSridInfo> geoDataSridInfo;

        /// <summary>
        /// Builds the blocking requests: the catalog text in GetConfig and the tile bytes in
        /// GetTile(TileData, object).
        /// </summary>
        private IHttpWebRequestFactory WebFactory { get; set; }
        /// <summary>
        /// WebClients started by the asynchronous tile paths of DoRequestImage and GetTile(string,
        /// ...), kept so that CancelRequest can cancel each one and then empty the list.
        /// </summary>
        private readonly List<System.Net.WebClient> request = new List<System.Net.WebClient>();

        public KmlImageServerProvider(IOpenUrlProvider openUrlProvider)
        {
            this.openUrlProvider = openUrlProvider;
        }

        public KmlImageServerProvider(IOpenUrlProvider openUrlProvider, IGeoTrfFactory geoTrfFactory, IHttpWebRequestFactory webFactory, IDependencyContainer container)
        {
            this.openUrlProvider = openUrlProvider;
            this.geoTrfFactory = geoTrfFactory;
            this.WebFactory = webFactory;

            // The settings type is registered as a singleton IProviderSettings at most once across
            // all instances; an exception from AddComponent is swallowed, which leaves the flag
            // false so that a later construction tries again.
            if (!registeredSettings)
            {
                try
                {
                    // Registra la infraestructura por defecto de las propiedades del proveedor y su vista
                    container.AddComponent("KmlServerProviderSettings", typeof(IProviderSettings), typeof(KmlServerProviderSettings), Lifestyle.Singleton);
                    registeredSettings = true;
                }
                catch
                {
                }
            }
        }

        public Uri Url { get; set; }

        public string Name
        {
            get
            {
                return "KmlServer";
            }
        }

        public string DisplayName
        {
            get
            {
                return "Kml Server";
            }
        }

        public bool Tiled 
        { 
            get
            {
                return true;
            } 
        }

        public int ID { get; set; }

        public string[] Layers { get; private set; }

        public RasterProviderInfo GetProviderInfo()
        {
            return new RasterProviderInfo
            {
                Name = this.Name,
                DisplayName = this.DisplayName,
                Tiled = this.Tiled
            };
        }

        /// <summary>
        /// Always replaces properties.Settings with a new settings object; the URL is copied only
        /// when Url is set.
        /// </summary>
        public void StoreSettings(RasterProviderProperties properties)
        {
            var settings = new KmlServerProviderSettings();
            properties.Settings = settings;

            if (this.Url != null)
            {
                settings.Settings.Url = this.Url.OriginalString;
            }
        }

        /// <summary>
        /// When a URL is stored, it becomes both Url and the sole entry of sourceUrl, the catalog
        /// is loaded synchronously, and Layers is filled with the catalog's layer names. Null
        /// settings or an empty URL leave the provider untouched, and the cast throws if Settings
        /// holds another type.
        /// </summary>
        public void LoadSettings(RasterProviderProperties properties)
        {
            var settings = (KmlServerProviderSettings)properties.Settings;

            // Propiedades
            if (settings != null && !string.IsNullOrEmpty(settings.Settings.Url))
            {
                this.Url = new Uri(settings.Settings.Url);
                this.sourceUrl = new[] { settings.Settings.Url };
                this.LoadKmlServerConfig();
                this.Layers = this.geoDataSridInfo.ConvertAll(geoData => geoData.ImageName).ToArray();
            }
        }

        public bool ConfigureOpen()
        {
            return this.openUrlProvider.Open(this, "Proveedor de datos raster Servidor de Imágenes Kml");
        }

        /// <summary>
        /// Returns false without any network access when Url is null; otherwise it loads the
        /// catalog at most once and fills Layers.
        /// </summary>
        public bool Open()
        {
            bool result = false;

            if (this.Url != null)
            {
                this.LoadKmlServerConfig();
                this.Layers = this.geoDataSridInfo.Select(dataSridInfo => dataSridInfo.ImageName).ToArray();

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Carga y devuelve las capas que tiene la informacion de cada capa
        /// </summary>
        /// <param name="userData">Información asociada a la carga</param>
        /// <param name="callback">Método de callback donde realizar la devolución</param>
        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Only the first base address is used; if sourceUrl is null or empty, or its first
            // entry is empty, nothing is started and callback is never invoked.
            if (this.sourceUrl != null 
                && this.sourceUrl.Length > 0 
                && !string.IsNullOrEmpty(this.sourceUrl[0]))
            {
                this.LoadGeoDataSridInfo(this.sourceUrl[0] , userData, callback);
            }
        }

        /// <summary>
        /// Devuelve la imagen correspondiente a un geoentorno
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="userData"></param>
        /// <param name="extension"></param>
        /// <param name="srid"></param>
        /// <param name="viewWidth"></param>
        /// <param name="viewHeight"></param>
        /// <param name="callback"></param>
        public void RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight, Action<RasterData> callback)
        {
            this.DoRequestImage(layerName, userData, extension, srid, viewWidth, viewHeight, callback);
        }

        /// <summary>
        /// Devuelve la imagen correspondiente a un geoentorno
        /// </summary>
        /// <param name="layerName">Nombre de la capa</param>
        /// <param name="userData">Datos del usuario</param>
        /// <param name="extension">Extensión</param>
        /// <param name="srid">Srid del mapa</param>
        /// <param name="viewWidth">Ancho de la imagen</param>
        /// <param name="viewHeight">Alto de la imagen</param>
        /// <returns>Datos de la imagen</returns>
        public RasterData[] RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            // Tiles are downloaded in parallel through GetTile(TileData, object), which yields a
            // RasterData with null bytes for any tile that fails instead of throwing.
            var tiles = this.GetUrlTiles(layerName, extension, srid, viewWidth, viewHeight);
            return tiles == null ? null : tiles.AsParallel().Select(tile => this.GetTile(tile, userData)).ToArray();
        }

        /// <summary>
        /// Computes the tile addresses and ground boxes that cover extension, without downloading
        /// anything. It returns an empty array when no catalog is loaded or when the chosen level
        /// is 1 or less, and it throws ArgumentException when the catalog has no entry for
        /// layerName at srid.
        /// </summary>
        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            var tiles = new List<TileData>();

            // Si no tiene acceso a la imagen 
            if (this.geoTilesServiceCatalog == null)
            {
                return tiles.ToArray();
            }

            var layerCatalog = this.geoTilesServiceCatalog.GetRasterLayerCatalog(layerName, srid);
            if (layerCatalog == null)
            {
                throw new ArgumentException(string.Format("Capa {0}@{1} no configurada", layerName, srid));
            }

            // cálculo del nivel
            double wResol = viewWidth / (extension.XMax - extension.XMin);
            // These are pixels per ground unit along each axis, and the larger one wins: an 800 by
            // 600 view over a 4000 by 2000 extent gives 0.2 and 0.3, so 0.3 is passed with 0 and
            // the layer's LevelOfDetail to GetZoomLevelToShrink.
            double hResol = viewHeight / (extension.YMax - extension.YMin);
            double resol = Math.Max(wResol, hResol);
            var tileManager = new GeoTileSystem(srid);
            int level = tileManager.GetZoomLevelToShrink(resol, 0, layerCatalog.LevelOfDetail);

            if (level <= 1)
            {
                ExceptionHandler.LogException(new Exception(string.Format(@"Nivel {0} erróneo", level)));
                return tiles.ToArray();
            }

            // Tiles de las esquinas
            int minTileI, maxTileI, minTileJ, maxTileJ;
            tileManager.XYToTileIJ(extension.XMin, extension.YMin, level, out minTileI, out minTileJ);
            tileManager.XYToTileIJ(extension.XMax, extension.YMax, level, out maxTileI, out maxTileJ);

            int nTilesJ = maxTileJ - minTileJ + 1; 
            int nTilesI = maxTileI - minTileI + 1;

            // The matrix is indexed [row, column], with rows following tileJ and columns following
            // tileI. Each outer iteration fills one column: i counts tileJ positions and j counts
            // tileI positions.
            var orderedTiles = new TileData[nTilesJ, nTilesI];

            int j = 0;
            for (int tileI = minTileI; tileI <= maxTileI; tileI++)
            {
                // url origen de la petición
                var baseUrl = this.Url.AbsoluteUri;

                // Reordenamos los tiles para mostrarlos en el orden contrario
                int i = 0;
                for (int tileJ = minTileJ; tileJ <= maxTileJ; tileJ++)
                {
                    // The address has the form base/raster/layer@srid/level.I.J.img, with ':' in
                    // the layer name replaced by '-'. Layer a:b at srid 25830, level 5 and tile
                    // (3, 7) gives .../raster/a-b@25830/5.3.7.img.
                    string requestUrl = string.Format(@"{0}/{1}/{2}/{3}.{4}.{5}.img", baseUrl, "raster", layerName.Replace(':', '-') + "@" + srid, level, tileI, tileJ);
                    DoubleBox groundBox = tileManager.GetGroundBox(level, tileI, tileJ);

                    var tile = new TileData { Url = requestUrl, Box = groundBox };
                    orderedTiles[i, j] = tile;
                    i++;

                    tiles.Add(tile);
                }

                j++;
            }

            return Espiral(orderedTiles, nTilesJ, nTilesI);
        }

        /// <summary>
        /// Walks mat, n rows by m columns, in a clockwise spiral from the top-left corner inward:
        /// top row rightward, right column downward, bottom row leftward, left column upward. The
        /// bounds shrink after each side, and the walk stops once n*m tiles are taken. The list is
        /// then reversed, so the result starts at the innermost tile and ends at mat[0,0]. A 2x2
        /// matrix is walked as [0,0], [0,1], [1,1], [1,0] and returned as [1,0], [1,1], [0,1],
        /// [0,0].
        /// </summary>
        private static TileData[] Espiral(TileData[,] mat, int n, int m)
        {
            int d = 1; // contador de tiles recorridos

            var vals = new List<TileData>();
            // numero de 'movimientos'.
            int limit = n * m;  

            // Fila actual, se ajusta en cada bucle
            int y = 0;

            /* limites superior e izquierdo de la espiral
            */
            int rows = 0;

            int cols = 0;
            
            // limites inferior y derecho de la espiral
            int c = n;
            int r = m;

            // d starts at 1 and grows by one per tile, so d > limit means every tile is taken; the
            // checks after each side end the walk mid-ring when the matrix is not square.
            while (d <= limit)
            {
                // Recorremos la fila superior de izquierda a derecha
                int x = cols;
                while (x < r)
                {
                    vals.Add(mat[y, x]);
                    x++;
                    d++;
                }

                // Si acabamos de salirnos del bucle, ya no tenemos tiles que recorrer
                if (d > limit)
                {
                    break;
                }

                // la fila superior ya está recorrida
                rows++;

                // x has run one past the right bound, so it steps back onto the last column. y
                // starts at the first pending row, so the top-right corner is not taken twice.
                x--;

                // la y es la primera fila pendiente
                y = rows;

                // Y se recorre la columna derecha de arriba abajo
                while (y < c)
                {
                    vals.Add(mat[y, x]);
                    y++;
                    d++;
                }

                // Si acabamos otra vez de salirnos del bucle, ya no tenemos tiles que recorrer
                if (d > limit)
                {
                    break;
                }

                // colocamos la y en la ultima fila pendiente
                r--;
                // y steps back from past the bottom to the last pending row, and x moves one
                // column left so the bottom-right corner already taken is skipped.
                y--;
                x--;

                // Recorremos la fila inferior de derecha a izquierda
                while (x >= cols)
                {
                    vals.Add(mat[y, x]);
                    x--;
                    d++;
                }

                // Si se ha salido, no hay mas que recorrer de la imagen
                if (d > limit)
                {
                    break;
                }

                // siguientes los límites 
                x++;
                // x returns to the left bound after overshooting it, y moves up so the bottom-left
                // corner is not repeated, and c drops below the finished bottom row.
                y--;

                c--;

                // Recorremos la columna izquierda de abajo a arriba
                while (y >= rows)
                {
                    vals.Add(mat[y, x]);
                    y--;
                    d++;
                }

                cols++;
                // la y es la primera fila pendiente
                y++;           
            }

            // Al estar invertida la imagen, tenemos que invertir el array también
            vals.Reverse();

            return vals.ToArray();
        }

        /// <summary>
        /// Método de petición de un tile de forma síncrona
        /// </summary>
        /// <param name="tileData">Propiedades del tile</param>
        /// <param name="userData">Datos del usuario</param>
        /// <returns>Datos del tile</returns>
        public RasterData RequestTile(TileData tileData, object userData)
        {
            return this.GetTile(tileData, userData);
        }

        /// <summary>
        /// Método de petición de un tile de forma asincrona
        /// </summary>
        /// <param name="tileData">Propiedades del tile</param>
        /// <param name="userData">Datos del usuario</param>
        /// <param name="callback">Método de callback</param>
        /// <returns>Cliente web de la petición</returns>
        public object RequestTile(TileData tileData, object userData, Action<RasterData> callback)
        {
            // The address is lowercased before the request; the returned WebClient is the caller's
            // handle for this download.
            WebClient web = new WebClient();
            web.OpenReadCompleted += OnWebTileReadCompleted;

            WebTileClientParam parameter = new WebTileClientParam();

                parameter.UserData = userData;
                parameter.TileData = tileData; 
                parameter.Callback = callback;
            
            web.OpenReadAsync(new Uri(tileData.Url.ToLower(), UriKind.Absolute), parameter);

            return web;
        }

        public DoubleBox GetExtension(string layerName, int srid)
        {
            DoubleBox boxSrid = null;

            var dInfo = this.geoDataSridInfo.FirstOrDefault(info => info.ImageName.Equals(layerName, StringComparison.InvariantCultureIgnoreCase));

            if (dInfo != null)
            {
                // The first extent is the fallback when none is stored for srid. The chosen extent
                // is then reprojected from its own SRID into srid using the
                // Mallas.ED50_Peninsula_Baleares grid; an unknown layer returns null.
                var dbSrid = dInfo.BoxSRID[0];

                foreach (var bSrid in dInfo.BoxSRID)
                {
                    if (bSrid.SRID == srid)
                    {
                        dbSrid = bSrid;
                        break;
                    }
                }

                var latLon = dbSrid.LatLonBox;

                if (srid == dbSrid.SRID)
                {
                    boxSrid = latLon;
                }
                else
                {
                    var projector = this.geoTrfFactory.CreateProjector(dbSrid.SRID, srid, Mallas.ED50_Peninsula_Baleares);
                    boxSrid = projector.Trf(latLon);
                }
            }

            return boxSrid;
        }

        public void UnloadProvider()
        {
        }

        /// <summary>
        /// Sets the flag that stops the tile loop in DoRequestImage and cancels each tracked
        /// WebClient, whose handler then reports the tile with no image data. The list is cleared
        /// afterwards, so the same clients are not cancelled twice.
        /// </summary>
        public void CancelRequest()
        {
            this.cancelled = true;

            // Cancelamos las peticiones
            foreach (var wc in this.request)
            {
                wc.CancelAsync();
            }
            this.request.Clear();
        }

        #region Private Methods

        /// <summary>
        /// Downloads the tile synchronously and, when a callback is given, passes it the result,
        /// which may carry null bytes.
        /// </summary>
        private void GetTile(TileData tile, object userData, Action<RasterData> callback)
        {
            var rData = this.GetTile(tile, userData);

            if (callback != null)
            {
                callback(rData);
            }
        }

        /// <summary>
        /// Starts an asynchronous download handled by OnWebReadCompleted and returns null at once.
        /// A RasterData with null bytes is returned only when starting the request throws, for
        /// example when the Uri constructor rejects a malformed address.
        /// </summary>
        private RasterData GetTile(string url, object userData, DoubleBox box)
        {
            // Petición asíncrona
            try
            {
                var wc = new WebClient();

                wc.OpenReadCompleted += OnWebReadCompleted;
                WebClientParam parameter = new WebClientParam();

                parameter.UserData = userData;
                parameter.Box = box;

                wc.OpenReadAsync(new Uri(url, UriKind.Absolute), parameter);

                this.request.Add(wc);
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                return new RasterData(url, userData, null, box);
            }

            return null;
        }

        /// <summary>
        /// Blocking download through the web request factory. Any caught failure gives a RasterData
        /// with the address and box but no bytes; ThreadAbortException is left unlogged.
        /// </summary>
        private RasterData GetTile(TileData tile, object userData)
        {
            try
            {
                byte[] imageBytes = this.WebFactory.Create(tile.Url).GetBytes();
                return new RasterData(tile.Url, userData, imageBytes, tile.Box);
            }
            catch (Exception exception)
            {
                if (!(exception is ThreadAbortException))
                {
                    ExceptionHandler.LogException(exception);
                }

                return new RasterData(tile.Url, userData, null, tile.Box);
            }
        }

        /// <summary>
        /// Builds geoDataSridInfo from the catalog, merging entries that share a layer name
        /// (trimmed, compared case-insensitively) into one entry whose BoxSRID lists each distinct
        /// extent. For example, a layer listed at two SRIDs becomes one entry with two boxes.
        /// </summary>
        private void LoadKmlServerConfig()
        {
            if (this.geoTilesServiceCatalog != null)
            {
                return;
            }

            this.geoDataSridInfo = new List<GeoDataSridInfo>();
            this.geoTilesServiceCatalog = this.GetGeoTilesServiceCfg();

            foreach (var layerCatalog in this.geoTilesServiceCatalog.GetAllRasterLayerCatalog())
            {
                string layerName = layerCatalog.LayerName.Trim();
                var boxSrid = GetBoxSrid(layerCatalog);

                var dataInfo = this.geoDataSridInfo.FirstOrDefault(info => info.ImageName.Equals(layerName, StringComparison.InvariantCultureIgnoreCase));
                
                // Si ya existe
                if (dataInfo != null)
                {
                    // Si ya existe el bosSrid, no añadimos nada
                    bool alreadyExists = false;
                    foreach (var extent in dataInfo.BoxSRID)
                    {
                        // Extents are compared with Equals, so an identical extent listed twice
                        // for a layer is stored once.
                        if (extent.Equals(boxSrid))
                        {
                            alreadyExists = true;
                            break;
                        }
                    }

                    // Sino, se añade
                    if (!alreadyExists)
                    {
                        dataInfo.BoxSRID.Add(boxSrid);
                    }
                }
                else // sino, creamos uno nuevo.
                {
                    dataInfo = new GeoDataSridInfo
                        {
                            BoxSRID = new List<DoubleBoxSRID> { boxSrid },
                            ImageName = layerCatalog.LayerName
                        };

                    this.geoDataSridInfo.Add(dataInfo);
                }
            }
        }

        /// <summary>
        /// A WebException from the download reaches the caller unchanged; otherwise the text is
        /// deserialized into the catalog type.
        /// </summary>
        private GeoTilesServiceCatalog GetGeoTilesServiceCfg()
        {
            // Carga del fichero Xml
            string catalogXml;
            try
            {
                catalogXml = this.GetConfig(this.Url.OriginalString + CATALOG_URL);
            }
            catch (WebException)
            {
                throw;
            }

            // Deserializador del xml
            return new XmlSerialization().Deserialize<GeoTilesServiceCatalog>(catalogXml);
        }

        private string GetConfig(string url)
        {
            return this.WebFactory.Create(url).GetString();
        }

        /// <summary>
        /// Falls back to BoxEntity.SIGPAC_EXTENSION when the catalog entry or its extension is
        /// missing, so every layer gets an extent.
        /// </summary>
        private static DoubleBoxSRID GetBoxSrid(LayerCatalog layerCatalog)
        {
            BoxEntity boxEntity = BoxEntity.SIGPAC_EXTENSION;

            if (layerCatalog != null && layerCatalog.Extension != null)
            {
                boxEntity = new BoxEntity(layerCatalog.Extension.SRID, layerCatalog.Extension.XMin, layerCatalog.Extension.YMin, layerCatalog.Extension.XMax, layerCatalog.Extension.YMax);
            }

            return new DoubleBoxSRID(boxEntity);
        }

        private delegate void GetTileHandler(TileData tile, object userData, Action<RasterData> callback);

        /// <summary>
        /// The callback and user data travel as the WebClient's user state and are read back in
        /// OnGeoDataSridInfoReadComplete.
        /// </summary>
        private void LoadGeoDataSridInfo(string url, object userData, OpenAsyncCallback callback)
        {
            var wc = new WebClient();

            wc.DownloadStringCompleted += this.OnGeoDataSridInfoReadComplete;

            WebClientInfo parameter = new WebClientInfo();
            parameter.UserData = userData;
            parameter.Callback = callback;
            
            wc.DownloadStringAsync(new Uri(url + CATALOG_URL, UriKind.Absolute), parameter);
        }

        /// <summary>
        /// Reports through the callback with Result false on cancellation, and with the download
        /// error wrapped in an ExternalException whose message is the first base address. After
        /// parsing a non-empty catalog it reports Result true; an empty response reports Result
        /// false with no exception. Layers gets each catalog layer name once, compared
        /// case-sensitively. This path sets the catalog but does not rebuild geoDataSridInfo.
        /// </summary>
        private void OnGeoDataSridInfoReadComplete(object sender, DownloadStringCompletedEventArgs e)
        {
            var parameter = (WebClientInfo)e.UserState;

            var state = new OpenAsyncState
            {
                Exception = null,
                Provider = this,
                Result = false,
                UserData = parameter.UserData
            };

            if (e.Cancelled)
            {
                parameter.Callback(state);
                return;
            }
            
            // The error is passed to the caller through the callback state.
            if (e.Error != null)
            {
                state.Exception = new ExternalException(this.sourceUrl[0], e.Error);
                parameter.Callback(state);
                return;
            }
           
            // El resultado es un un fichero xml
            if (!string.IsNullOrEmpty(e.Result))
            {
                var layers = new List<string>();
                var xmlSerialization = new XmlSerialization();
                
                this.geoTilesServiceCatalog = xmlSerialization.Deserialize<GeoTilesServiceCatalog>(e.Result);

                foreach (var layerCatalog in this.geoTilesServiceCatalog.GetAllRasterLayerCatalog())
                {
                    if (!layers.Contains(layerCatalog.LayerName))
                    {
                        layers.Add(layerCatalog.LayerName);
                    }
                }

                this.Layers = layers.ToArray();

                state.Result = true;
            }

            // Realiza el callback indicado 
            parameter.Callback(state);
        }

        /// <summary>
        /// User state for the catalog download, carrying the caller's callback and data into the
        /// completion handler.
        /// </summary>
        private class WebClientInfo
        {
            public OpenAsyncCallback Callback { get; set; }
            public object UserData { get; set; }
        }

        /// <summary>
        /// Inicia la petición de las imagenes al servidor de imágenes con error absoluto
        /// </summary>
        /// <param name="layerName">Nombre de la capa a pedir</param>
        /// <param name="userData">Información del usuario</param>
        /// <param name="extension">Recuadro a a pedir</param>
        /// <param name="srid">Id del mapa sobre el que hacer la petición</param>
        /// <param name="viewWidth">Ancho de la ventana</param>
        /// <param name="viewHeight">Alto de la ventana</param>
        /// <param name="callback">Callback que llama a la visualización para colocar la imagen</param>
        /// <returns>Array de datos de imagen; En el caso de petición asincrona siempre es null</returns>
        private RasterData[] DoRequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight, Action<RasterData> callback)
        {
            // Clears any earlier cancellation. userData must be a VisualRasterLayer, because its
            // state and progress are updated here and in OnWebReadCompleted.
            this.cancelled = false;
            var rasterLayer = (VisualRasterLayer)userData;

            var layerCatalog = this.geoTilesServiceCatalog.GetRasterLayerCatalog(layerName, srid);
            // Si no tiene acceso a la imagen 
            if (layerCatalog == null)
            {
                rasterLayer.State = LoadState.Error;
                callback(new RasterData(string.Empty, userData, null, null));
                return null;
            }

            // Lista de imagenes devueltas
            List<RasterData> rasterList = null;

            // Esta implementación es síncrona y así que necesitamos un resultado
            if (callback == null)
            {
                rasterList = new List<RasterData>();
            }
            
            // cálculo del nivel
            var tileManager = new GeoTileSystem(srid);
            double wResol = viewWidth / extension.Width;
            double hResol = viewHeight / extension.Height;
            // The smaller per-axis resolution is used here: an 800 by 600 view over 4000 by 2000
            // ground units gives 0.2 and 0.3, so 0.2 goes to GetZoomLevel.
            double resol = Math.Min(wResol, hResol);
            int level = tileManager.GetZoomLevel(resol);

            // Tiles de las esquinas
            int minTileI, maxTileI, minTileJ, maxTileJ;
            tileManager.XYToTileIJ(extension.XMin, extension.YMin, level, out minTileI, out minTileJ);
            tileManager.XYToTileIJ(extension.XMax, extension.YMax, level, out maxTileI, out maxTileJ);

            // Número de tiles
            int nTiles = (maxTileI - minTileI + 1) * (maxTileJ - minTileJ + 1);
           
            // nTiles is the product of both inclusive ranges, so 3 by 2 gives 6. Together with the
            // progress reset to 0 here, it lets each completion handler add one tile's share.
            rasterLayer.ProgressPercent = 0;

            var url = this.sourceUrl ?? new[] { this.Url.AbsoluteUri };
            if (level > layerCatalog.LevelOfDetail && this.urlNoGenerated != null && this.urlNoGenerated.Length > 0)
            {
                url = this.urlNoGenerated;
            }

            for (int i = minTileI; i <= maxTileI; i++)
            {
                // IEEERemainder rounds the quotient to the nearest integer, so it can be negative.
                // With two addresses, i = 3 gives -1, which is shifted to 1, and i = 2 gives 0, so
                // consecutive outer indices alternate between addresses.
                var complet = Math.IEEERemainder(i, url.Length);
                if (complet < 0)
                {
                    complet = complet + url.Length;
                }
                // url origen de la petición de cada fila
                var baseUrl = url[(int)complet];

                for (int j = minTileJ; j <= maxTileJ; j++)
                {
                    // Checked before each tile. In asynchronous mode it returns null and leaves
                    // started downloads to CancelRequest; in synchronous mode it returns the tiles
                    // fetched so far.
                    if (this.cancelled)
                    {
                        if (callback != null)
                        {
                            return null;
                        }
                    
                        return rasterList.ToArray();
                    }
                    
                    // url petición del servidor de imágenes
                    string requestUrl = string.Format(@"{0}/{1}/{2}/{3}.{4}.{5}.img", baseUrl, "raster", layerName.Replace(':', '-') + "@" + srid, level, i, j);
                    
                    DoubleBox groundBox = tileManager.GetGroundBox(level, i, j);

                    // asincrona
                    if (callback != null)
                    {
                        // One WebClient per tile, tracked in request; its completion runs
                        // OnWebReadCompleted with the tile's box, the tile count and the callback.
                        var wc = new WebClient();

                        wc.OpenReadCompleted += OnWebReadCompleted;

                        WebClientParam parameter = new WebClientParam();
                            parameter.UserData = userData;
                            parameter.Box = groundBox;
                            parameter.TotalTiles = nTiles;
                            parameter.Callback = callback;

                        wc.OpenReadAsync(new Uri(requestUrl, UriKind.Absolute), parameter);

                        this.request.Add(wc);
                    }
                    else
                    {
                        // Petición síncrona del tile
                        var image = this.GetTile(new TileData { Url = requestUrl, Box = groundBox }, userData);
                        // Failed synchronous tiles are added with null bytes, so the result holds
                        // one element per tile.
                        rasterList.Add(image);
                    }
                }
            }

            if (callback != null)
            {
                return null;
            }

            return rasterList.ToArray();
        }

        /// <summary>
        /// User state for each asynchronous tile download, read back in OnWebReadCompleted for
        /// progress and delivery.
        /// </summary>
        private class WebClientParam
        {
            public object UserData { get; set; }

            public DoubleBox Box { get; set; }

            public int TotalTiles { get; set; }

            public Action<RasterData> Callback { get; set; }
        }

        /// <summary>
        /// Advances progress by one tile before looking at the outcome, so cancelled and failed
        /// tiles count too. Only a percentage is stored, so the done count is recovered from it:
        /// with 4 tiles at 50%, 2 are done, the third makes 3, and the layer shows 75%. A value
        /// within 0.001 of 100 is snapped to 100 and moves RetrievingData to Ready. Any exception,
        /// including one from the callback, is swallowed.
        /// </summary>
        private static void OnWebReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                var parameter = (WebClientParam)e.UserState;

                VisualRasterLayer rasterLayer = (VisualRasterLayer)parameter.UserData;
                double totalTiles = rasterLayer.ProgressPercent * parameter.TotalTiles / 100.0;
                totalTiles = totalTiles + 1;

                rasterLayer.ProgressPercent = (totalTiles / parameter.TotalTiles) * 100.0;

                if (rasterLayer.State == LoadState.Pending)
                {
                    rasterLayer.State = LoadState.RetrievingData;
                }

                if (Math.Abs(rasterLayer.ProgressPercent - 100) < 0.001)
                {
                    rasterLayer.ProgressPercent = 100.0;

                    if (rasterLayer.State == LoadState.RetrievingData)
                    {
                        rasterLayer.State = LoadState.Ready;
                    }
                }

                // Cancelled and failed tiles still get one callback with no image data and the
                // tile's box; the RasterData address is empty on every path here.
                if (e.Cancelled)
                {
                    parameter.Callback(new RasterData(string.Empty, parameter.UserData, null, parameter.Box));
                    return;
                }
                
                // Only a layer that is still retrieving data is switched to Error.
                if (e.Error != null && rasterLayer.State == LoadState.RetrievingData)
                {
                    rasterLayer.State = LoadState.Error;
                }

                if (e.Error != null)
                {
                    parameter.Callback(new RasterData(string.Empty, parameter.UserData, null, parameter.Box));
                    return;
                }

                parameter.Callback(new RasterData(string.Empty, parameter.UserData, e.Result, parameter.Box));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// User state for the asynchronous download in RequestTile, carrying the tile so the
        /// handler can report its address and box.
        /// </summary>
        private class WebTileClientParam
        {
            public object UserData { get; set; }

            public TileData TileData { get; set; }

            public Action<RasterData> Callback { get; set; }
        }

        /// <summary>
        /// Unsubscribes itself first, so the WebClient no longer refers to this handler.
        /// Cancellation reports no image data, an error passes e.Error in the data position, and
        /// success passes the e.Result stream; exceptions from the first two callbacks are caught.
        /// </summary>
        private static void OnWebTileReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            ((WebClient)sender).OpenReadCompleted -= OnWebTileReadCompleted;

            var parameter = (WebTileClientParam)e.UserState;
            try
            {
                if (e.Cancelled)
                {
                    parameter.Callback(new RasterData(parameter.TileData.Url, parameter.UserData, null, parameter.TileData.Box));
                    return;
                }

                if (e.Error != null)
                {
                    parameter.Callback(new RasterData(parameter.TileData.Url, parameter.UserData, e.Error, parameter.TileData.Box));
                    return;
                }
            }
            catch (Exception)
            {
            }

            parameter.Callback(new RasterData(parameter.TileData.Url, parameter.UserData, e.Result, parameter.TileData.Box));
        }
        #endregion
    }
}
