/*
 * Fetches the list of images a remote image server offers and downloads images from it. Setting
 * SourceUri fetches the server's metadata once per absolute URI: the new imageinfo.aspx XML, or
 * the old dispatcher's name list when that reply is empty. The result is cached in a static
 * dictionary that every instance shares. The read methods look up the current SourceUri in that
 * cache and throw when it is absent, so SourceUri must be set first. GetBitmap chooses the box for
 * the requested SRID, builds a query with signed coordinates, and decodes the reply into a Bitmap.
 * UnloadProvider empties the whole cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using ZenlaVo.Common.GeoDataServices;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Xml;

namespace ZenlaVo.Common.Image.StdRemoteImageSource
{
    public class StdRemoteImageSource : IRemoteImageSource
    {
        #region Miembros privados

        private const string MSG_NO_URI = "No se ha establecido la URI del origen de imágenes.";
        private static readonly object locker = new object();
        /// <summary>
        /// Maps each source's AbsoluteUri to its image metadata. It is static, so every instance
        /// reads and fills the same cache.
        /// </summary>
        private static readonly Dictionary<string, ImageSourceInfo> ImageSourceInfos = new Dictionary<string, ImageSourceInfo>();
        public const string IMAGEINFO_REQUEST = "imageinfo.aspx";
        public const string OLD_IMAGEINFO_REQUEST = "aspimagedispatcher.aspx?function=getimageinfo";
        public const string IMAGE_REQUEST_FORMAT = "imageserver.aspx?{0}";
        public const string OLD_IMAGE_REQUEST_FORMAT = "aspimagedispatcher.aspx?function=GETUTMBITMAP&tpc=0&{0}";
        public const string REQUESTURL_FORMAT = "{0}/{1}";
        /// <summary>
        /// The lat/lon boxes in the image metadata are in this SRID.
        /// </summary>
        public const int COORDINATES_SRID = SridInfo.WGS84;
        /// <summary>
        /// A status outside the standard codes; GetImageInfo reads a reply with this status as an
        /// empty info string instead of an error.
        /// </summary>
        public const HttpStatusCode UNKNOWN_HTTPSTATUSCODE = ((HttpStatusCode)999);

        [ThreadStatic]
        private Uri sourceUri;
        private IOpenUrlSource openUrlSource;

        /// <summary>
        /// Every HTTP call made by this class goes through this factory.
        /// </summary>
        private IHttpWebRequestFactory WebFactory { get; set; }

        #endregion

        #region Constructores

        public StdRemoteImageSource(IHttpWebRequestFactory webFactory)
        {
            WebFactory = webFactory;
        }

        public StdRemoteImageSource(IHttpWebRequestFactory webFactory, IOpenUrlSource iOpenUrlSource)
        {
            WebFactory = webFactory;
            this.openUrlSource = iOpenUrlSource;
        }

        #endregion

        #region Miembros de ISource

        public string SourceType
        {
            // Uses the runtime type name, so a subclass reports its own name.
            get { return GetType().Name; }
        }
        public Uri SourceUri
        {
            get { return sourceUri; }
            // The value must not be null, because GetSourceKey reads its AbsoluteUri. Assigning a
            // URI that is not yet cached makes network calls. An exception from those calls leaves
            // the field already set but no cache entry, so later reads throw.
            set
            {
                sourceUri = value;
                UpdateDictionary();
            }
        }
        public string[] Layers//Nombres de las Imágenes
        {
            get
            {
                // Rebuilt from the cache on every read, which means the cache key names.
                return GetLayerNames();
            }
        }
        #endregion

        #region Miembros de IImageSource
        public bool OpenConnection()
        {
            // Fails with a null reference if the instance was built with the constructor that
            // takes only the web factory.
            return openUrlSource.Open(this, String.Empty);
        }
        public GeometryType GetGeometryType(string layerName)
        {
            return GeometryType.None;
        }
        /// <summary>
        /// Obtener el sistema de referencia (SRID) adecuado para la geometría dada
        /// </summary>
        public int GetSourceSridForPoint(string imageName, DoublePoint wgs84LonLatPoint)
        {
            GeoDataSridInfo imageInfo;
            // Returns -1 for an unknown image name. Otherwise it returns the SRID of the first
            // box, in list order, that contains the point, or -1 if no box contains it.
            if (!GetImageSourceInfo(SourceUri).Images.TryGetValue(GetImageKey(imageName), out imageInfo)) return -1;
            DoubleBoxSRID result = imageInfo.BoxSRID.Find(box => box.LatLonBox.Contains(wgs84LonLatPoint));
            return result != null ? result.SRID : -1;
        }
        /// <summary>
        /// Obtiene la imagen dado su nombre, su SRID, el recuadro de referencia, el número de columnas y filas de la imagen a recuperar y el formato de la imagen
        /// </summary>
        public object GetBitmap(string imageName, int srid, DoubleBox box, int width, int height, string imageFormat)
        {
            ImageSourceInfo source = GetImageSourceInfo(SourceUri);

            Bitmap result = null;
            // The dictionary indexer throws KeyNotFoundException for an unknown image name. A
            // known image without a box for this SRID returns null instead, and makes no request.
            DoubleBoxSRID boxSrid = GetBoxSRID(source.Images[GetImageKey(imageName)], srid);
            if (boxSrid != null)
            {
                string request = GetImageRequest(SourceUri, imageName.ToUpperInvariant(), boxSrid, box, width, height, source.UsesNewFormat, imageFormat);
                result = GetBitMap(request);
            }

            return result;
        }

        public string[] GetLayerNames()
        {
            ImageSourceInfo source = GetImageSourceInfo(SourceUri);

            // These are the uppercased, trimmed cache keys, not the names exactly as the server
            // sent them.
            string[] result = new string[source.Images.Count];
            source.Images.Keys.CopyTo(result, 0);

            return result;
        }

        public List<GeoDataSridInfo> GetAllGeoDataSrid()
        {
            var imageInfo = GetImageSourceInfo(SourceUri);
            // Returns a new list, so changing it leaves the cache alone; the info objects
            // themselves are shared with the cache.
            return new List<GeoDataSridInfo>(imageInfo.Images.Values);
        }

        public void UnloadProvider()
        {
            // Clears the entries for every source URI, not just this instance's.
            lock (locker)
            {
                ImageSourceInfos.Clear();
            }
        }

        public ImageSourceInfo GetImageSourceInfo(Uri uri)
        {
            ImageSourceInfo result;
            // An entry with null Images is treated the same as a missing entry.
            if (!ImageSourceInfos.TryGetValue(GetSourceKey(uri), out result) || result.Images == null)
                throw new ApplicationException(MSG_NO_URI);

            return result;
        }

        #endregion

        #region Identificación

        public override string ToString()
        {
            return "Servidor de Imágenes";
        }

        #endregion

        #region Miembros privados

        private void UpdateDictionary()
        {
            // The key is checked once without the lock and again inside it, so a thread that
            // waited for the lock does not fetch again what another thread has just stored.
            string key = GetSourceKey(sourceUri);
            if (!ImageSourceInfos.ContainsKey(key))
            {
                lock (locker)
                {
                    if (!ImageSourceInfos.ContainsKey(key))
                    {
                        string imageInfoXml = GetImageInfo(sourceUri);
                        var images = GetImages(sourceUri, imageInfoXml);
                        // An empty info reply means GetImages used the old name list, and requests
                        // must then use the old dispatcher format.
                        bool usesNewFormat = !HelperString.IsNullOrEmpty(imageInfoXml);
                        var imageSource = new ImageSourceInfo(images, usesNewFormat);
                        ImageSourceInfos[key] = imageSource;                        
                    }
                }
            }
        }

        private static string GetSourceKey(Uri uri)
        {
            return uri.AbsoluteUri;
        }

        private static string GetImageKey(string imageName)
        {
            // Example: " ortho " becomes "ORTHO", so lookups ignore case and surrounding spaces.
            return imageName.ToUpperInvariant().Trim();
        }

        private string GetImageInfo(Uri uri)
        {
            // Stays empty when the server answers with status 999, which makes the caller fall
            // back to the old name list. Any other web error propagates.
            string result = string.Empty;
            try
            {
                string request = GetRequestUrl(uri, IMAGEINFO_REQUEST);
                result = WebFactory.Create(request).GetString();
            }
            catch (WebException ex)
            {
                var httpWebResponse = ex.Response as HttpWebResponse;
                if (httpWebResponse == null || httpWebResponse.StatusCode != UNKNOWN_HTTPSTATUSCODE)
                    throw;
                //No hay error, el status code indica que el Servidor de Imágenes existe, pero uri no es correcta.
            }

            return result;
        }

        private static string GetRequestUrl(Uri sourceUri, string request)
        {
            return string.Format(REQUESTURL_FORMAT, sourceUri.AbsoluteUri, request);
        }

        private Dictionary<string, GeoDataSridInfo> GetImages(Uri uri, string imageInfo)
        {
            // Two images whose names give the same key make ToDictionary throw ArgumentException,
            // and the URI is then not cached.
            return GetImageInfos(uri, imageInfo).ToDictionary(info => GetImageKey(info.ImageName), info => info);
        }

        private IEnumerable<GeoDataSridInfo> GetImageInfos(Uri uri, string imageInfo)
        {
            return HelperString.IsNullOrEmpty(imageInfo) ? GetOldImageInfos(uri) : GetNewImageInfos(imageInfo);
        }

        private IList<GeoDataSridInfo> GetNewImageInfos(string imageInfo)
        {
            XmlSerialization serialization = new XmlSerialization();
            List<GeoDataSridInfo> result = serialization.Deserialize<List<GeoDataSridInfo>>(imageInfo);
            // Images that arrive with no boxes get the fixed old-server list, so GetBoxSRID and
            // GetSourceSridForPoint always have boxes to search.
            foreach (GeoDataSridInfo info in result.Where(info => info.BoxSRID == null || info.BoxSRID.Count == 0))
                info.BoxSRID = GetBoxSridsForOldServers();

            return result;
        }

        private IList<GeoDataSridInfo> GetOldImageInfos(Uri uri)
        {
            string request = GetRequestUrl(uri, OLD_IMAGEINFO_REQUEST);
            // Splits on both CR and LF and drops empty pieces, so each non-blank line of the reply
            // becomes one image name.
            string[] images = WebFactory.Create(request).GetString().Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            return Array.ConvertAll(images, ConvertImageName2GeoDataSridInfo);
        }

        private static GeoDataSridInfo ConvertImageName2GeoDataSridInfo(string imageName)
        {
            return new GeoDataSridInfo { ImageName = imageName, BoxSRID = GetBoxSridsForOldServers() };
        }

        private static List<DoubleBoxSRID> GetBoxSridsForOldServers()
        {
            // Builds a fresh list of five lat/lon boxes, each paired with an SRID, on every call,
            // so no two images share one list instance.
            return new List<DoubleBoxSRID>(5)
            {
                new DoubleBoxSRID
                {
                    LatLonBox = new DoubleBox(-12, 0, -6, 90),
                    SRID = 23029
                },
                new DoubleBoxSRID
                {
                    LatLonBox = new DoubleBox(-6, 0, 0, 90),
                    SRID = 23030
                },
                new DoubleBoxSRID
                {
                    LatLonBox = new DoubleBox(0, 0, 6, 90),
                    SRID = 23031
                },
                new DoubleBoxSRID
                {
                    LatLonBox = new DoubleBox(-24, 0, -18, 90),
                    SRID = 32627
                },
                new DoubleBoxSRID
                {
                    LatLonBox = new DoubleBox(-18, 0, -12, 90),
                    SRID = 32628
                }
            };
        }

        private static DoubleBoxSRID GetBoxSRID(GeoDataSridInfo imageInfo, int srid)
        {
            // Returns the first box whose SRID matches, or null when none does.
            return imageInfo.BoxSRID.Find(box => box.SRID == srid);
        }

        private static string GetImageRequest(Uri uri, string imageName, DoubleBoxSRID boxSrid, DoubleBox box, int width, int height, bool usesNewFormat, string imageFormat)
        {
            imageName = imageName.ToUpperInvariant().Trim();
            int zone = 0;
            SridInfo sinfo = new SridInfo(boxSrid.SRID);
            // Zone stays 0 unless the box's SRID is a UTM projection.
            if (sinfo.IsUtmProjected)
            {
                zone = sinfo.UtmZone;
            }

            // These are static values shared by every caller, so they are set again just before
            // each signing.
            DoubleSignature.A = 101;
            DoubleSignature.B = 547;
            // incluimos una sencilla firma para autenticar la petición uso generico.
            double[] ds = new double[] { box.XMin, box.YMin, box.XMax, box.YMax };
            // Each value is truncated to two decimals, and the following three digits carry a
            // check number derived from that truncated value. Example: 3.14159 truncates to 314;
            // if the check number for 314 is n (0 to 998), the value sent is (314 + n/1000)/100,
            // which is 3.14 plus n/100000.
            ds = DoubleSignature.SignDoubleArr(ds);

            // The first Format fills the endpoint's {0} with the parameter template, and the
            // second fills the template's own placeholders.
            string query = String.Format(GetRequestUrl(uri, (usesNewFormat ? IMAGE_REQUEST_FORMAT : OLD_IMAGE_REQUEST_FORMAT)), "Name={0}&x1={1}&y1={2}&x2={3}&y2={4}&Width={5}&Height={6}&Zone={7}");
            string result = String.Format(CultureInfo.InvariantCulture, query, imageName, ds[0], ds[1], ds[2], ds[3], width, height, zone);
            if (!string.IsNullOrEmpty(imageFormat))
            {
                result = result + "&format=" + imageFormat;
            }

            return result;
        }

        private Bitmap GetBitMap(string request)
        {
            Bitmap result = null;
            try
            {
                using (System.IO.Stream resultStream = WebFactory.Create(request).GetStream())
                {
                    try
                    {
                        using (System.Drawing.Image streamImage = System.Drawing.Image.FromStream(resultStream))
                        {
                            // Copies the decoded image into a new Bitmap, so the result does not
                            // depend on the stream that the using block closes.
                            result = new Bitmap(streamImage);
                        }
                    }
                    catch (ArgumentException)
                    {
                        //Si no se puede crear un Bitmap con la imagen que llega, devolvemos null. Habitualmente este error se produce cuando se devuelve una página de error. 
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs any other failure, including network errors, together with the request URL
                // when an ILogger resolves, and returns null instead of throwing.
                ExceptionHandler.LogException(ex);
                var logger = IoC.Resolve<ILogger>();
                if (logger != null)
                {
                    logger.Log(LoggerLevel.Error, "Error Url Serv. Img.: {0}", request);//URL Img.
                }
            }
            return result;
        }


        public enum ImageFormat { DefaultFormat = 0, Jpg, Png, Jpeg, Gif, Bmp };

        #endregion
    }
}
