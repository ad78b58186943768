/*
 * Adapts a remote image server to the raster provider interface. It keeps one URL with any ".aspx"
 * path segments removed, passes it to a remote image source resolved by name, and reads layer
 * names and extents from that source. Images come from a fresh StdImageService that reprojects
 * them into the requested SRID. Settings store and load only that URL. The provider is not tiled,
 * so the tile members return null. Url must be set before Open, Request, RequestImage or
 * GetExtension can do anything useful.
 */
using System;
using System.Linq;
using ZenlaVo.Common.GeoDataServices;
using ZenlaVo.Common.Types.Drawing;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Image.StdImageService;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Sources;

namespace ZenlaVo.Common.Image.StdRemoteImageSource
{
    /// <summary>
    /// Extensión para proveer de imágenes a una fuente de imágenes
    /// </summary>
    public class ImageServerProvider : IRasterProvider
    {
        #region Miembros privados
        /// <summary>
        /// Shows the URL dialog in ConfigureOpen, and is given this provider so it can set Url.
        /// </summary>
        private readonly IOpenUrlProvider openUrlProvider;
        /// <summary>
        /// Resolves the named remote image source here, and is passed to each StdImageService that
        /// Request creates.
        /// </summary>
        private readonly IDependencyResolver resolver;
        /// <summary>
        /// Shared by the image service in Request and the WGS84 projection in GetExtension.
        /// </summary>
        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly IRemoteImageSource imageSource;
        /// <summary>
        /// Always holds the value after RemoveAspx, because the Url setter is the only place that
        /// writes it.
        /// </summary>
        private Uri _url;
        /// <summary>
        /// Static, so one successful registration covers every instance in the process.
        /// </summary>
        private static bool registeredSettings;
        #endregion

        #region Constructores

        /// <summary>
        /// Constructor
        /// </summary>
        public ImageServerProvider(IOpenUrlProvider openUrlProvider, IGeoTrfFactory geoTrfFactory, IDependencyResolver resolver, IDependencyContainer container)
        {
            this.openUrlProvider = openUrlProvider;
            this.resolver = resolver;
            this.geoTrfFactory = geoTrfFactory;
            // The URL reaches this component only through its SourceUri property, which Open,
            // LoadSettings and UnloadProvider set before they use it.
            imageSource = resolver.Resolve<IRemoteImageSource>("RemoteImageSource");

            //Registramos las settings
            if (!registeredSettings)
            {
                // Any failure is swallowed and the flag stays false, so the next constructor tries
                // to register again.
                try
                {
                    container.AddComponent("ImageServerProviderSettings", typeof(IProviderSettings), typeof(ImageServerProviderSettings), ZenlaVo.Common.Types.Interfaces.Lifestyle.Singleton);
                    registeredSettings = true;
                }
                catch { }
            }
        }
        #endregion

        #region Miembros de IProvider

        /// <summary>
        /// Identificador de porveedor
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Lista con los nombres de capas disponibles
        /// </summary>
        public string[] Layers { get; private set; }
        /// <summary>
        /// Nombre
        /// </summary>
        public string Name
        {
            get { return "ImageServer"; }
        }
        /// <summary>
        /// DisplayName
        /// </summary>
        public string DisplayName
        {
            get { return "Servidor de Imágenes Remoto"; }//Remote Image Server
        }
        /// <summary>
        /// Si es teselado
        /// </summary>
        public bool Tiled
        {
            get { return false; }
        }
        /// <summary>
        /// Fuente de imágenes
        /// </summary>
        public Uri Url
        {
            get { return _url; }
            // The value must not be null, because RemoveAspx reads its AbsoluteUri.
            set { _url = RemoveAspx(value); }
        }

        #endregion

        #region Métodos IProvider
        private Uri RemoveAspx(Uri value)
        {
            if (!value.AbsoluteUri.ToLowerInvariant().Contains(".aspx")) return value;

            return new Uri(value.Scheme + "://" + value.Authority + String.Join(String.Empty, value.Segments.Where(s => !s.EndsWith(".aspx"))));
        }

        /// <summary>
        /// Carries only the name, the display name and the tiled flag, and no URL or layers.
        /// </summary>
        public RasterProviderInfo GetProviderInfo()
        {
            RasterProviderInfo result = new RasterProviderInfo
                                            {
                                                Name = this.Name,
                                                DisplayName = this.DisplayName,
                                                Tiled = this.Tiled
                                            };

            return result;
        }

        /// <summary>
        /// Replaces whatever object properties.Settings held with a new one. The URL is written
        /// only when Url is set, so an unopened provider stores settings with no URL.
        /// </summary>
        public void StoreSettings(RasterProviderProperties properties)
        {
            ImageServerProviderSettings imageServerProviderSettings = new ImageServerProviderSettings();
            properties.Settings = imageServerProviderSettings;
            if (Url != null)
                imageServerProviderSettings.Settings.Url = Url.AbsoluteUri;
        }

        /// <summary>
        /// The direct cast throws if Settings holds another settings type. Null settings or an
        /// empty URL leave the current Url and source unchanged.
        /// </summary>
        public void LoadSettings(RasterProviderProperties properties)
        {
            ImageServerProviderSettings imageServerProviderSettings = (ImageServerProviderSettings)properties.Settings;
            if (imageServerProviderSettings != null)
            {
                if (!String.IsNullOrEmpty(imageServerProviderSettings.Settings.Url))
                {
                    Url = RemoveAspx(new Uri(imageServerProviderSettings.Settings.Url));
                    imageSource.SourceUri = Url;
                }
            }
        }
        /// <summary>
        /// Realiza el proceso de configuración para abrir el proveedor
        /// </summary>
        public bool ConfigureOpen()
        {
            // The outcome depends entirely on the URL provider, which receives this instance and a
            // dialog title.
            return openUrlProvider.Open(this, "Proveedor de datos raster Servidor de Imágenes");//Image Server Raster Data Provider
        }
        /// <summary>
        /// Abre el proveedor
        /// </summary>
        public bool Open()
        {
            // Returns false without touching the source when no Url is set. Errors raised while
            // the source reads layer names propagate as exceptions instead of becoming false.
            var result = false;
            if (Url != null)
            {
                imageSource.SourceUri = Url;
                Layers = imageSource.GetLayerNames();
                result = true;
            }

            return result;
        }
        /// <summary>
        /// Realiza la operación de open de forma asíncrona
        /// </summary>
        /// <param name="userData">Datos del usuario</param>
        /// <param name="callback">Callback a llamar una vez terminada la operación</param>
        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Runs synchronously on the caller's thread, so the callback fires before this method
            // returns. If Open throws, the callback is never called.
            var result = Open();
            callback(new OpenAsyncState { UserData = userData, Provider = this, Result = result });
        }

        /// <summary>
        /// Recupera la imagen definida por el box, que puede tener distintas proyecciones
        /// Esta petición la usa la fuente ImageSource, no viene de la capa
        /// </summary>
        public byte[] Request(string layerName, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            // Names the same "RemoteImageSource" provider class that the constructor resolves, so
            // the image service reads from the same kind of source, at this provider's URL.
            GeoDataSourceInfo source = new GeoDataSourceInfo
            {
                SourceLayerName = layerName,
                ProviderClass = "RemoteImageSource",
                SourceUri = Url
            };
            var imageService = new StdImageService.StdImageService(resolver, geoTrfFactory);
            // A new service is built for each call, and it uses nearest-neighbour interpolation
            // when it reprojects.
            return imageService.GetTransformedImageData(source, srid, extension, viewWidth, viewHeight, InterpolationType.Nearest);
        }

        public RasterData[] RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            // Wraps the single synchronous result in a one-element array.
            var imageData = GetRasterData(layerName, extension, srid, viewWidth, viewHeight, userData);
            return new[] { imageData };
        }

        public void RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight, Action<RasterData> callback)
        {
            var imageData = GetRasterData(layerName, extension, srid, viewWidth, viewHeight, userData);
            // The callback runs on the caller's thread before this method returns.
            callback(imageData);
        }

        private RasterData GetRasterData(string layerName, DoubleBox extension, int srid, int viewWidth, int viewHeight, object userData)
        {
            byte[] request = Request(layerName, extension, srid, viewWidth, viewHeight);
            // Url must be set here, because its OriginalString tags the returned data and a null
            // Url throws.
            return new RasterData(Url.OriginalString, userData, request, null);
        }

        //No tiled so no urls
        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            return null;
        }
        /// <summary>
        /// There are no tiles to fetch, because the provider is not tiled.
        /// </summary>
        public RasterData RequestTile(TileData tileData, object userData)
        {
            return null;
        }
        public object RequestTile(TileData tileData, object userData, Action<RasterData> callback)
        {
            return null;
        }
        public DoubleBox GetExtension(string layerName, int srid)
        {
            // Stays null unless the server uses the new info format, the uppercased layer name is
            // known, and the layer has a box for the requested SRID. Old-format servers therefore
            // always give null.
            DoubleBox result = null;
            ImageSourceInfo imageSourceInfo = imageSource.GetImageSourceInfo(this.Url);
            GeoDataSridInfo geoDataSridInfoValue;
            if (imageSourceInfo.UsesNewFormat && imageSourceInfo.Images.TryGetValue(layerName.ToUpperInvariant(), out geoDataSridInfoValue))
            {
                DoubleBoxSRID doubleBoxSRID = geoDataSridInfoValue.BoxSRID.FirstOrDefault(boxSRID => boxSRID.SRID == srid);
                if (doubleBoxSRID != null)
                {
                    // The box stored for each SRID is in WGS84 lat/lon. It is returned unchanged
                    // when WGS84 is requested, and is otherwise projected from WGS84 into the
                    // requested SRID with the Malla2009 grid.
                    DoubleBox box = doubleBoxSRID.LatLonBox;
                    result = (srid == StdRemoteImageSource.COORDINATES_SRID) ?
                        result = box :
                        result = geoTrfFactory.CreateProjector(StdRemoteImageSource.COORDINATES_SRID, srid, Mallas.Malla2009).Trf(box);
                }
            }

            return result;
        }

        public void UnloadProvider()
        {
            // Sets the URL first, so the source acts on this provider's server rather than on
            // whatever URL it held before.
            imageSource.SourceUri = Url;
            imageSource.UnloadProvider();
        }

        /// <summary>
        /// Does nothing, because every request here has already finished when its method returns.
        /// </summary>
        public void CancelRequest()
        {
        }
        #endregion
    }
}
