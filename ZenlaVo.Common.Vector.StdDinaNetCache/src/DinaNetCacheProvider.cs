/*
 * Exposes a read-only vector cache, whose folder paths are carried in Url as one local path joined
 * by ';', through the IVectorProvider interface. Open fills the metadatas list from a lazily
 * created StdDinaNetCacheVectorSource, and the layer and table lists, aliasing, metadata lookup
 * and name translation all read that list, so they rely on Open having run. Geometry queries
 * either reproject the extent and call the source directly, or hand VectorService a
 * GeoDataSourceInfo carrying the same source instance. StoreSettings and LoadSettings turn Url
 * into a list of project-relative paths and back. Close drops both the list and the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.GeoDataServices;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.StdDinaNetCacheVectorSource;

namespace ZenlaVo.Common.Vector.StdDinaNetCache
{
    public class DinaNetCacheProvider : IVectorProvider
    {
        /// <summary>
        /// When true, Open catches any exception raised while reading the source and still returns
        /// true, keeping whatever metadata was added before the failure.
        /// </summary>
        public static bool ForceOpenAlthoughDataNotFound = false;
        static string MSG_InvalidUri = "Uri incorrecta:";
        static string MSG_SelectFolder = "Seleccione la carpeta dónde están situados los archivos que componen el caché DinaNet.";
        /// <summary>
        /// Sent as ProviderClass in every GeoDataSourceInfo passed to VectorService.
        /// </summary>
        const string SourceClassName = "DinaNetCacheVectorSource";

        /// <summary>
        /// Static and shared by all instances; it is set only after AddComponent returns, so
        /// registration is retried by later instances until one call succeeds.
        /// </summary>
        static bool registeredSettings = false;
        readonly ISelectDirectoryProvider selectDirectoryProvider;
        readonly IGeoTrfFactory geoTrfFactory;
        readonly VectorProviderInfo providerInfo;
        /// <summary>
        /// Null until Open runs and null again after Close.
        /// </summary>
        List<LayerMetadata> metadatas;
        /// <summary>
        /// Created by GetSource from the Url current at that moment; a later change to Url does not
        /// reach it until Close clears this field.
        /// </summary>
        StdDinaNetCacheVectorSource.StdDinaNetCacheVectorSource dinaNetCacheVectorSource;

        static DinaNetCacheProvider()
        {
            Helpers.TranslateMessages<DinaNetCacheProvider>();
        }

        public DinaNetCacheProvider(ISelectDirectoryProvider selectDirectoryProvider, IGeoTrfFactory geoTrfFactory, IVectorService vectorService, IDependencyContainer container)
        {
            this.selectDirectoryProvider = selectDirectoryProvider;
            this.geoTrfFactory = geoTrfFactory;
            this.VectorService = vectorService;
            ReadOnly = true;
            this.providerInfo = new VectorProviderInfo
            {
                Name = Name,
                DisplayName = DisplayName,
                HintAllowReselectLayers = true,
                ReadOnly = ReadOnly,
                SupportsTemporality = true
            };

            //No usamos container.RegisterIfNotRegistered, porque nos interesa mantener el error que informa si la dependencia NO existe
            //  realmente es un problema de la aplicación y no de cada componente no haber introducido la relación. Es mas eficiente registrarlas
            //  todas a partir de una referencia de dependencias común que atravesando los componentes uno a uno. De esa manera el registro de
            //  cada componente no cambia aunque si tiene que añadir una relación adicional que no se utiliza en todas las aplicaciones
            if (!registeredSettings)
            {
                // Any exception from AddComponent is swallowed, and registeredSettings then stays
                // false.
                try
                {
                    container.AddComponent("DinaNetCacheProviderSettings", typeof(IProviderSettings), typeof(DinaNetCacheProviderSettings), Lifestyle.Transient);
                    registeredSettings = true;
                }
                catch
                {
                    //la interfaz ya se ha registrado
                }
            }
        }

        public int ID { get; set; }

        public Uri Url { get; set; }

        public string[] Layers
        {
            get
            {
                // Entries with a defined geometry type are layers, those with
                // GeometryType.None are tables. Together the two lists cover every metadata
                // entry.
                return metadatas.Where(metadata => metadata.EntityType != GeometryType.None).Select(metadata => metadata.LayerName).ToArray();
            }
        }

        public bool Tiled => false;

        public string[] Tables
        {
            get
            {
                // Complement of Layers: only entries whose EntityType is GeometryType.None.
                return metadatas.Where(metadata => metadata.EntityType == GeometryType.None).Select(metadata => metadata.LayerName).ToArray();
            }
        }

        public string Name => "DinaNetCache";

        public string DisplayName => "Cache DinaNet";

        public override string ToString()
        {
            return Name;
        }

        public VectorProviderInfo GetProviderInfo()
        {
            return providerInfo;
        }

        public void StoreSettings(string projectName, VectorProviderProperties properties)
        {
            // A LocalPath holding two folders joined by ';' yields two entries, each made relative
            // to the project before storing.
            var urls = Url.LocalPath.Split(';');
            properties.Settings = new DinaNetCacheProviderSettings
            {
                Settings = { Paths = Helpers.GetRelativePaths(projectName, urls) }
            };
        }

        public void LoadSettings(string projectName, VectorProviderProperties properties)
        {
            // A null Settings returns early and leaves Url unchanged.
            var settings = (DinaNetCacheProviderSettings)properties.Settings;
            if (settings == null)
                return;

            // Inverse of StoreSettings: the paths are made absolute again and rejoined with ';'
            // into one Uri string.
            var sUri = Helpers.ListToString(Helpers.GetAbsolutePaths(projectName, settings.Settings.Paths), ";");
            try
            {
                Url = new Uri(sUri);

            }
            catch (UriFormatException ex)
            {
                // On a malformed string the error is logged and Url keeps its previous value.
                ExceptionHandler.LogException(new Exception($"{MSG_InvalidUri} {sUri}", ex));
            }
        }

        public bool ConfigureOpen()
        {
            return selectDirectoryProvider.Open(this, MSG_SelectFolder);
        }

        public bool CreateLayer(LayerMetadata layerMetadata)
        {
            return false;
        }

        public void AssignAlias(string internalLayerName, string alias)
        {
            foreach (var m in metadatas)
            {
                // Matches on InternalName ignoring case and renames only the first hit; an unknown
                // name changes nothing. The alias becomes the LayerName that Layers, Tables,
                // GetMetadata and GetInternalName work with.
                if (Helpers.Compare(m.InternalName, internalLayerName, true) == 0)
                {
                    m.LayerName = alias;
                    return;
                }
            }
        }

        public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
        {
        }

        public void Close()
        {
            metadatas = null;
            // Dropping the source makes the next GetSource build a new one from the current Url.
            dinaNetCacheVectorSource = null;
        }

        public bool Open()
        {
            if (Url == null)
                return false;

            // A new list on each Open keeps repeated opens from piling up duplicate entries.
            metadatas = new List<LayerMetadata>();
            try
            {
                // GetSource reuses an existing source, so reopening without Close reads the source
                // built from the earlier Url.
                var source = GetSource();
                metadatas.AddRange(source.LayerMetadatas);
            }
            catch (System.Exception)
            {
                if (!ForceOpenAlthoughDataNotFound)
                    throw;
            }
            return true;
        }

        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Runs synchronously, and the callback reports what Open() returned (false when Url is
            // null).
            var result = Open();
            callback(new OpenAsyncState { UserData = userData, Provider = this, Result = result });
        }

        public void CancelRequest()
        {
        }

        public LayerMetadata GetMetadata(string layerName)
        {
            // Case-insensitive match on LayerName; returns null when no entry matches.
            return metadatas.FirstOrDefault(metadata => Helpers.Compare(metadata.LayerName, layerName, true) == 0);
        }

        public IList<AttributeVisualizationInfo> GetAttributesVisualization(string layerName)
        {
            return null;
        }

        public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid)
        {
            return null;
        }

        public object RequestTile(TileData tileData, object userData, Action<VectorData> callback)
        {
            return null;
        }

        public bool ReadOnly { get; private set; }

        public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
        {
        }

        public void UnloadProvider()
        {
            // Creates the source first if none exists yet, then unloads it.
            GetSource().UnloadProvider();
        }

        public void UnloadLayer(string layerName)
        {
        }

        public string[] GetFiles(string layerName)
        {
            return null;
        }

        public void UnloadFile(string layerName, string file)
        {
        }

        public DoubleBox GetTotalExtension(int srid)
        {
            // An empty layer name stands for the whole source rather than one layer.
            var gdsi = GetGeoDataSourceInfo(string.Empty);
            return VectorService.GetExtension(gdsi, srid, null, null);
        }

        public DoubleBox GetExtension(string layerName, int srid)
        {
            // Public names are mapped to internal names before any source or service call; the
            // same step opens every layer-based query below.
            layerName = GetInternalName(layerName);
            var gdsi = GetGeoDataSourceInfo(layerName);
            return VectorService.GetExtension(gdsi, srid, null, null);
        }

        public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var gdsi = GetGeoDataSourceInfo(layerName);
            return VectorService.GetExtension(gdsi, srid, criteria, date);
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            layerName = GetInternalName(layerName);

            var source = GetSource();

            //Proyectamos la extensión de consulta a ETRS89
            var extETRS89 = extension;
            // The query extent is brought into SridInfo.WGS84, using the Mallas.ETRS89 grid,
            // unless it is already in that srid, so the source can choose a projection from its
            // center point.
            if (srid != SridInfo.WGS84)
            {
                extETRS89 = geoTrfFactory.CreateProjector(srid, SridInfo.WGS84, Mallas.ETRS89).Trf(extension);
            }

            //Calculamos la proyección del caché que se debe utilizar
            var srcSrid = source.GetSourceSridForPoint(layerName, extETRS89.Center);
            // A negative result means the source reports no projection for that point, and the
            // query returns null instead of geometries.
            if (srcSrid < 0)
                return null;
            // The caller's extent is reprojected into the source srid with that srid's grid; the
            // source is then queried with srcSrid, not the caller's srid.
            if (srcSrid != srid)
            {
                var mallaSrc = SridInfo.GetMalla(srcSrid, true);
                extension = geoTrfFactory.CreateProjector(srid, srcSrid, mallaSrc).Trf(extension);
            }
            return source.GetGeometries(layerName, srcSrid, extension, 0, date);
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var gdsi = GetGeoDataSourceInfo(layerName);
            // Unlike GetGeometries, both overloads leave reprojection to VectorService.
            return VectorService.GetTransformedData(gdsi, srid, extension, date);
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var gdsi = GetGeoDataSourceInfo(layerName);
            return VectorService.GetTransformedData(gdsi, srid, criteria, date);
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
        {
            return null;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
        {
            return null;
        }

        public IGeometryEntity GetGeometry(string layerName, long geometryId, int srid, DateTime? date)
        {
            return null;
        }

        public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
        {
        }

        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            // Attribute queries skip VectorService and go straight to the source.
            return GetSource().GetAttributes(layerName, criteria, date);
        }

        StdDinaNetCacheVectorSource.StdDinaNetCacheVectorSource GetSource()
        {
            // Lazy creation: the first caller's moment fixes which Url the source uses.
            if (dinaNetCacheVectorSource == null)
            {
                dinaNetCacheVectorSource = new StdDinaNetCacheVectorSource.StdDinaNetCacheVectorSource(geoTrfFactory)
                {
                    SourceUri = Url
                };
            }
            return dinaNetCacheVectorSource;
        }

        GeoDataSourceInfo GetGeoDataSourceInfo(string layerName)
        {
            // A new info object is built per call; DataSource is whatever the field holds, which
            // is null until GetSource has run.
            return new GeoDataSourceInfo
            {
                SourceLayerName = layerName,
                ProviderClass = SourceClassName,
                SourceUri = Url,
                DataSource = dinaNetCacheVectorSource
            };
        }

        string GetInternalName(string layerName)
        {
            foreach (var m in metadatas)
            {
                // Ignores case; a name with no match is returned unchanged, so internal names
                // passed in also work.
                if (string.Compare(m.LayerName, layerName, true) == 0)
                {
                    return m.InternalName;
                }
            }
            return layerName;
        }

        /// <summary>
        /// Assigned once in the constructor and used by the extent and transformed-geometry
        /// queries.
        /// </summary>
        private readonly IVectorService VectorService;
    }
}
