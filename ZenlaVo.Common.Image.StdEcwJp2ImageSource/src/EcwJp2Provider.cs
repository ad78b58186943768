/*
 * Serves ECW and JPEG 2000 rasters in one of two modes: either every .ecw/.jp2 file in one folder
 * is shown as a single composite layer, or an explicit list of files is shown as one layer per
 * file. ConfigureOpen, Open and LoadSettings fill _geoInfos with the georeferencing of each image.
 * GetRasterData and GetExtension then walk that list, reprojecting each image's box to the
 * requested SRID with projectors from geoTrfFactory. Decoders are opened lazily per file and
 * cached in imageSrcs until UnloadProvider disposes them. Image and extent requests read _geoInfos
 * directly, so one of the loading methods must have filled it first.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using System.Timers;
using ZenlaVo.Common.Ecw;
using ZenlaVo.Common.Image.StdImageService;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Drawing;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using Timer = System.Timers.Timer;


namespace ZenlaVo.Common.Image.StdEcwJp2ImageSource
{
    public class EcwJp2Provider : IRasterProvider
    {
        /// <summary>
        /// Set only after AddComponent succeeds, so the settings type is registered with the
        /// container once, and a failed registration is tried again by the next instance.
        /// </summary>
        private static bool registeredSettings;
        private static string MSG_GeoFilesNotFound = "Faltan ficheros (.geo) de información geográfica para algunas imagenes";
        /// <summary>
        /// GetGeoInfos puts this text in front of the image file name plus ".geo" when an image's
        /// SRID is "0".
        /// </summary>
        private static string MSG_DefineSRID = "Necesario fijar SRID para la imagen correspondiente en el ficheros (.geo)";

        static EcwJp2Provider()
        {
            Helpers.TranslateMessages<EcwJp2Provider>();
        }

        public string ImageFolder { get; set; }
        private string ImageFolderLayerName { get; set; }
        /// <summary>
        /// Cache of one image source per image path, matched case-insensitively by GetImageSrc and
        /// disposed by UnloadProvider.
        /// </summary>
        private readonly IList<EcwJp2ImageSrc> imageSrcs = new List<EcwJp2ImageSrc>();
        private readonly IGeoTrfFactory geoTrfFactory;

        public EcwJp2Provider(IGeoTrfFactory geoTrfFactory,
                              IDependencyContainer container)
        {
            this.geoTrfFactory = geoTrfFactory;

            if (!registeredSettings)
            {
                // Any exception from registration is swallowed and registeredSettings stays false,
                // so construction never fails here.
                try
                {
                    container.AddComponent("EcwJp2ProviderSettings", typeof(IProviderSettings),
                        typeof(EcwJp2ProviderSettings), Lifestyle.Singleton);
                    registeredSettings = true;
                }
                catch { }
            }
        }

        #region IRasterProvider Members

        public int ID { get; set; }
        public Uri Url { get; set; }

        public string[] Layers { get; private set; }

        public string Name
        {
            get { return "EcwJp2"; }
        }

        public string DisplayName
        {
            get { return "Archivos Ecw/Jp2"; }
        }

        public bool Tiled
        {
            get { return false; }
        }

        public bool ConfigureOpen()
        {
            using (var formEcwList = new FormEcwList())
            {
                if (formEcwList.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The dialog supplies both the folder and the already-read geo infos, so the
                    // following Open does not scan the folder again.
                    ImageFolder = formEcwList.ImageFolder;
                    _geoInfos = formEcwList.GeoInfos;
                    return true;
                }
                else
                    return false;
            }
        }

        private IList<GeoInfo> _geoInfos;
        public bool Open()
        {
            // Folder mode: the geo list is read only if nothing was loaded yet, and the method
            // returns true even when the folder holds no images.
            if (!string.IsNullOrEmpty(ImageFolder))
            {
                if (_geoInfos == null)
                {
                    var imageFiles = GetImageFiles(ImageFolder);
                    _geoInfos = GetGeoInfos(imageFiles);
                }

                // An existing layer list is kept, so calling Open again does not rename the layer.
                // Otherwise the single layer is named after the folder's last path segment, e.g.
                // "C:\img\ortho" gives "ortho".
                if (Layers == null || Layers.Length == 0)
                {
                    Layers = new string[1];
                    Layers[0] = Path.GetFileName(ImageFolder);
                }

                return true;
            }

            // File-list mode: each layer name is the full image path, which GetImageInfo later
            // matches against.
            if (_geoInfos == null || _geoInfos.Count == 0)
                return false;
            
            Layers = new string[_geoInfos.Count];
            for (var i = 0; i < _geoInfos.Count; i++)
                Layers[i] = _geoInfos[i].ImageFile;

            return true;
        }

        public void Close()
        {
            // Only the geo list is cleared; ImageFolder, Layers and cached decoders remain. In
            // folder mode the next Open rescans the folder, while in file-list mode Open returns
            // false until LoadSettings runs again.
            _geoInfos = null;
        }

        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Runs synchronously, so the callback fires on the calling thread before OpenAsync
            // returns.
            var result = Open();
            // Result reports what Open returned.
            callback(new OpenAsyncState { UserData = userData, Provider = this, Result = result });
        }

        public void RequestImage(string layerName, object userData, DoubleBox extension,
            int srid, int viewWidth, int viewHeight,
         Action<RasterData> callback)
        {
            var rasterData = GetRasterData(layerName, extension, srid, viewWidth, viewHeight, userData);
            callback(rasterData);
        }

        public RasterData[] RequestImage(string layerName, object userData, DoubleBox extension,
            int srid, int viewWidth, int viewHeight)
        {
            var rasterData = GetRasterData(layerName, extension, srid, viewWidth, viewHeight, userData);
            return new[] { rasterData };
        }

        private RasterData GetRasterData(string layerName, DoubleBox extension,
                    int srid, int viewWidth, int viewHeight, object userData)
        {
            // In folder mode layerName only labels the result. Every image that overlaps the
            // extension is drawn into one bitmap, starting from the fully transparent pixels of a
            // new Bitmap.
            if (!string.IsNullOrEmpty(ImageFolder))
            {
                IGeoTrf projector = null;

                using (var bitmap = new Bitmap(viewWidth, viewHeight))
                {
                    foreach (var imageInfo in _geoInfos)
                    {
                        var box = new DoubleBox(imageInfo.Box);
                        var sridImage = (int)imageInfo.EnumSRID;
                        if (sridImage != srid)
                        {
                            // An image with SRID 0 cannot be reprojected, so it is skipped unless
                            // the request's SRID is also 0.
                            if (sridImage == 0) continue;

                            // A projector is reused while consecutive images share a source SRID
                            // and rebuilt when it changes, e.g. images in SRIDs A, A, B create two
                            // projectors.
                            if (projector == null || projector.FromSRID != sridImage)
                                projector = geoTrfFactory
                                    .CreateProjector(sridImage, srid, Mallas.ETRS89Longitud);

                            box = projector.Trf(box);
                        }

                        // The overlap test uses the image box already converted to the request's
                        // SRID.
                        if (extension.Overlaps(box))
                            using (var image = GetImage(imageInfo.ImageFile, srid, extension, viewWidth, viewHeight))
                            {
                                if (image == null) continue;

                                // Each rendered image already covers the whole requested extension
                                // at view size, so drawing at the origin aligns them. Later images
                                // in list order paint over earlier ones.
                                Graphics.FromImage(bitmap).DrawImage(image, new PointF(0, 0));
                            }
                    }

                    using (var ms = new MemoryStream())
                    {
                        // PNG keeps the alpha channel, so areas no image covers stay transparent.
                        bitmap.Save(ms, ImageFormat.Png);
                        return new RasterData(layerName, userData, ms.ToArray());
                    }
                }
            }
            else
            {
                var imageInfo = GetImageInfo(layerName);
                // An unknown layer yields an empty byte array rather than null or an exception.
                if (imageInfo == null) return new RasterData(layerName, userData, new byte[0]);

                using (var bitmap = GetImage(layerName, srid, extension, viewWidth, viewHeight))
                {
                    // The result is labelled with the stored path, which may differ in case from
                    // layerName because lookup ignores case.
                    if (bitmap == null) return new RasterData(imageInfo.ImageFile, userData, new byte[0]);

                    using (var ms = new MemoryStream())
                    {
                        bitmap.Save(ms, ImageFormat.Png);
                        return new RasterData(imageInfo.ImageFile, userData, ms.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the image by path, takes its cached source and lets StdImageService warp it
        /// into the requested box and SRID. Returns null for an unknown path, and the caller
        /// disposes the bitmap.
        /// </summary>
        private Bitmap GetImage(string layerName, int srid, DoubleBox box, int width, int height)
        {
            var imageInfo = GetImageInfo(layerName);
            if (imageInfo == null) return null;

            var imageSrc = GetImageSrc(imageInfo);

            return StdImageService.StdImageService.GetTransformedImage(
                srid, box, width, height, imageSrc, geoTrfFactory, InterpolationType.Quality);
        }

        /// <summary>
        /// Tiling is not offered (Tiled is false), so tile requests return null.
        /// </summary>
        public object RequestTile(TileData tileData, object userData, Action<RasterData> callback)
        {
            return null;
        }

        public DoubleBox GetExtension(string layerName, int srid)
        {
            // Builds the union of all image boxes in the request's SRID. Images with SRID 0 are
            // always skipped here, and the result is null when no image qualifies.
            if (!string.IsNullOrEmpty(ImageFolder))
            {
                DoubleBox box = null;
                IGeoTrf projector = null;
                foreach (var imageInfo in _geoInfos)
                {
                    var sridImage = (int)imageInfo.EnumSRID;
                    if (sridImage == 0) continue;

                    var boxImage = imageInfo.Box;
                    if (sridImage != srid)
                    {
                        if (projector == null || projector.FromSRID != sridImage)
                            projector = geoTrfFactory
                                .CreateProjector(sridImage, srid, Mallas.ETRS89Longitud);

                        boxImage = projector.Trf(boxImage);
                    }

                    // The first qualifying box seeds the result, and each later one is merged with
                    // DoubleBox.Union.
                    if (box == null)
                        box = boxImage;
                    else
                        box = DoubleBox.Union(box, boxImage);
                }

                return box;
            }
            else
            {
                // Single-file mode returns the stored box unchanged when the SRIDs match, or null
                // for an unknown layer.
                var imageInfo = GetImageInfo(layerName);
                if (imageInfo == null) return null;

                var sridImage = (int)imageInfo.EnumSRID;
                if (sridImage != srid)
                    return geoTrfFactory.CreateProjector(sridImage, srid, Mallas.ETRS89Longitud).Trf(imageInfo.Box);
                else
                    return imageInfo.Box;
            }
        }

        public void CancelRequest()
        {
        }

        public void UnloadProvider()
        {
            // Disposes the decoder held by each cached image source.
            foreach (var imageSrc in imageSrcs)
                if (imageSrc != null)
                    imageSrc.Dispose();
        }

        public RasterProviderInfo GetProviderInfo()
        {
            return new RasterProviderInfo { Name = Name, DisplayName = DisplayName, Tiled = Tiled };
        }

        public void StoreSettings(RasterProviderProperties properties)
        {
            // properties.Settings is replaced even when neither mode applies, leaving empty
            // settings. Folder mode takes precedence over the file list.
            var myProviderSettings = new EcwJp2ProviderSettings();
            properties.Settings = myProviderSettings;

            if (!string.IsNullOrEmpty(ImageFolder))
            {
                myProviderSettings.Settings.ImageFolder = ImageFolder;
                myProviderSettings.Settings.ImageFolderLayerName = ImageFolderLayerName;
            }
            else if (_geoInfos != null && _geoInfos.Count != 0)
            {
                var urls = _geoInfos.Select(gInfo => gInfo.ImageFile).ToList();
                myProviderSettings.Settings.Urls = urls;
            }
        }

        public void LoadSettings(RasterProviderProperties properties)
        {
            var imageFiles = new List<string>();
            // The cast throws if Settings holds another settings type; null settings leave
            // imageFiles empty.
            var providerSettings = (EcwJp2ProviderSettings)properties.Settings;

            if (providerSettings != null)
            {
                // A stored folder wins over stored Urls. A folder that no longer exists gives an
                // empty list.
                if (providerSettings.Settings.ImageFolder != null)
                {
                    ImageFolder = providerSettings.Settings.ImageFolder;
                    ImageFolderLayerName = providerSettings.Settings.ImageFolderLayerName;
                    imageFiles.AddRange(GetImageFiles(ImageFolder));
                }
                else if (providerSettings.Settings.Urls != null)
                    imageFiles.AddRange(providerSettings.Settings.Urls);
            }

            // _geoInfos is always set to a list, possibly empty, so a file-list Open after this
            // returns false rather than failing on null.
            _geoInfos = GetGeoInfos(imageFiles);
        }

        /////////////////
        //  Services

        private static IEnumerable<string> GetImageFiles(string imageFolder)
        {
            // Only the top directory is searched, and .ecw paths are listed before .jp2 paths, all
            // as full names. A missing folder returns an empty list.
            var imageFiles = new List<string>();
            var dirInfo = new DirectoryInfo(imageFolder);
            if (dirInfo.Exists)
            {
                var ecwFileInfos = dirInfo.GetFiles("*.ecw", SearchOption.TopDirectoryOnly);
                var jp2FileInfos = dirInfo.GetFiles("*.jp2", SearchOption.TopDirectoryOnly);

                imageFiles.AddRange(ecwFileInfos.Select(fileInfo => fileInfo.FullName));
                imageFiles.AddRange(jp2FileInfos.Select(fileInfo => fileInfo.FullName));
            }

            return imageFiles;
        }

        private static List<GeoInfo> GetGeoInfos(IEnumerable<string> imageFiles)
        {
            var logger = GetLogger();
            var list = new List<GeoInfo>();
            foreach (var imageFile in imageFiles)
            {
                try
                {
                    // Each file's info is added before its SRID is checked, so an image with SRID
                    // 0 stays in the list and the exception below only gets it logged. Any failure
                    // is logged when a logger resolves and that file is left out, so the method
                    // never throws.
                    var geoInfo = GeoInfo.ReadInfo(imageFile);
                    list.Add(geoInfo);
                    // The info just read is written back through GeoInfo.WriteInfo for every file
                    // that was read.
                    GeoInfo.WriteInfo(geoInfo);

                    if (geoInfo.SRID == "0")
                        throw new ApplicationException(MSG_DefineSRID + geoInfo.ImageFileName + ".geo");
                }
                catch (Exception exception)
                {
                    if (logger != null)
                        logger.Log(exception);
                }
            }

            return list;
        }

        private static ILogger GetLogger()
        {
            try
            {
                // Returns null when the container cannot resolve a logger, so callers must check
                // before logging.
                return IoC.Resolve<ILogger>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Metodos para manejar con imagenes y srcs de imagenes

        private GeoInfo GetImageInfo(string layerName)
        {
            // Matches full paths ignoring case; the first match wins and null means no such layer.
            return _geoInfos.FirstOrDefault(imageInfo =>
                    imageInfo.ImageFile.Equals(layerName, StringComparison.CurrentCultureIgnoreCase));
        }

        private EcwJp2ImageSrc GetImageSrc(GeoInfo geoInfo)
        {
            if (geoInfo == null) return null;

            // Creates the source on first request and reuses it afterwards, so each file's decoder
            // is opened at most once per provider.
            var imageSrc = imageSrcs.FirstOrDefault(
                               src => src.ImageFile.Equals(geoInfo.ImageFile, StringComparison.CurrentCultureIgnoreCase));

            if (imageSrc == null)
            {
                imageSrc = new EcwJp2ImageSrc(geoInfo);
                imageSrcs.Add(imageSrc);
            }

            return imageSrc;
        }
        #endregion

        #region ImageSrc
        /// <summary>
        /// Adapts one GeoInfo to StdImageService: SRID and Box come from the geo info, and the
        /// decoder is opened on the first GetImage and kept until Dispose.
        /// </summary>
        public class EcwJp2ImageSrc : StdImageService.StdImageService.IImageSrc, IDisposable
        {
            private readonly GeoInfo geoInfo;

            public EcwJp2ImageSrc(GeoInfo geoInfo)
            {
                this.geoInfo = geoInfo;
            }

            public int SRID
            {
                get { return (int)geoInfo.EnumSRID; }
            }

            public DoubleBox Box
            {
                get { return geoInfo.Box; }
            }

            private EcwNet ecw;
            public Bitmap GetImage(DoubleBox groundBox, int width, int height)
            {
                // Each call returns a new bitmap owned by the caller, holding the ground box
                // region scaled to width by height.
                var image = new Bitmap(width, height);
                using (var g = Graphics.FromImage(image))
                {
                    if (ecw == null)
                        ecw = new EcwNet(geoInfo.ImageFile);

                    ecw.Draw(g, groundBox.XMin, groundBox.YMin, groundBox.XMax, groundBox.YMax,
                             width, height);
                }

                return image;
            }

            public string ImageFile
            {
                get { return geoInfo.ImageFile; }
            }

            public void Dispose()
            {
                if (ecw != null)
                    ecw.Dispose();
            }
        }
        #endregion        

        /// <summary>
        /// No tile URLs are produced because the provider is not tiled.
        /// </summary>
        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid, int viewWidth, int viewHeight)
        {
            return null;
        }

        public RasterData RequestTile(TileData tileData, object userData)
        {
            return null;
        }
    }

    /// <summary>
    /// Persists either the folder together with its layer name, or the list of full image paths.
    /// </summary>
    public class EcwJp2ProviderSettings : ProviderSettings<EcwJp2ProviderSettings.InnerSettings>
    {
        public class InnerSettings
        {
            public List<string> Urls { get; set; }
            public string ImageFolder { get; set; }
            public string ImageFolderLayerName { get; set; }
        }
    }
    #pragma warning restore 1591
}
