/*
 * Exposes a SpatiaLite database file as a vector layer provider, adding edit tracking and
 * reprojection on top of the base SpatiaLite source's reads. Open points the base source at Url
 * and, unless the provider is read-only, gives each writable geometry table a PartialGeometryStore
 * that holds pending edits. Geometry and attribute reads fetch rows from the base class, merge
 * them with that table's store when there is one, and reproject shapes when a positive SRID
 * differs from the table's own. Edit-step calls fan out to every table that has a store.
 * StoreSettings and LoadSettings carry the file path and read-only flag in and out of a project.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Spatialite;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.Sources.Store;
using ZenlaVo.Common.Vector.SpatiaLiteVectorSource;

#endregion

namespace ZenlaVo.Common.Vector.Spatialite
{
    public class SpatialiteProvider : SpatiaLiteVectorSource.SpatiaLiteVectorSource, IVectorProvider,
        IEditableVectorProvider, IEditStepCapable
    {
        /// <summary>
        /// When true, Open reports success for a missing file without assigning SourceUri or
        /// creating any edit stores.
        /// </summary>
        public static bool ForceOpenAlthoughDataNotFound;
        public const string FILE_EXTENSION = "sqlite";
        private static string MSG_Select = "Seleccione";
        private static string MSG_SQLiteFile = "Base de datos SQLite";
        private static string MSG_OpenSqliteServer = "Abriendo Sqlite";
        /// <summary>
        /// Process-wide flag, so the settings component is registered with the container only by
        /// the first constructor call that succeeds; a failed registration leaves it false and the
        /// next instance tries again.
        /// </summary>
        private static bool registeredSettings;
        private readonly IGeoTrfFactory GeoTrfFactory;
        private readonly IOpenFileProvider openFileProvider;
        private readonly VectorProviderInfo providerInfo;
        private readonly IPreferencesManager preferencesManager;
        private readonly INotification notification;
        private string settingsPath = string.Empty;

        static SpatialiteProvider()
        {
            Helpers.TranslateMessages<SpatialiteProvider>();
        }

        public SpatialiteProvider(IOpenFileProvider openFileProvider, IGeoTrfFactory geoTrfFactory,
            IPreferencesManager preferencesManager, IDependencyContainer container, INotification notification,
            IDateTimeService dateTimeService)
            : base(geoTrfFactory, dateTimeService)
        {
            this.openFileProvider = openFileProvider;
            GeoTrfFactory = geoTrfFactory;
            this.preferencesManager = preferencesManager;
            this.notification = notification;
            // Name and DisplayName are constant properties, so this info object can be built
            // before anything is opened; ReadOnly and Version are filled in later through the
            // ReadOnly setter and Open.
            providerInfo = new VectorProviderInfo
            {
                Name = Name,
                DisplayName = DisplayName,
                HintAllowReselectLayers = true,
            };

            if (!registeredSettings)
            {
                // Any exception from the container is swallowed, so constructing the provider
                // never fails because of settings registration.
                try
                {
                    container.AddComponent(
                        "SpatialiteProviderSettings",
                        typeof(IProviderSettings),
                        typeof(SpatialiteProviderSettings),
                        Lifestyle.Singleton
                    );
                    registeredSettings = true;
                }
                catch
                {
                }
            }
        }

        #region IVectorProvider Members

        /// <summary>
        /// Changes go only to the layer's in-memory edit store, not to the database; unknown layers
        /// and layers without a store, such as read-only ones, are ignored silently.
        /// </summary>
        public void UpdateAttributes(string layerName, IGeometryEntity entity)
        {
            var tableInfo = GetTableInfo(layerName);
            if (null == tableInfo || null == tableInfo.Store)
            {
                return;
            }

            tableInfo.Store.UpdateGeometry(entity);
        }

        public void SaveAs(string layerName, string fileName)
        {
        }

        #endregion

        #region IEditStepCapable Members
        /// <summary>
        /// Every edit-step method below repeats this pattern: the call is forwarded to each table's
        /// store in TableInfos order, and tables without a store are skipped. With no stores at
        /// all, each call does nothing.
        /// </summary>
        public void NewEditStep(int editStepId)
        {
            foreach (var tableInfo in TableInfos)
            {
                if (null != tableInfo.Store)
                    tableInfo.Store.NewEditStep(editStepId);
            }
        }

        public void CommitEditStep(EditStepChanges changes)
        {
            foreach (var tableInfo in TableInfos)
            {
                if (null != tableInfo.Store)
                    tableInfo.Store.CommitEditStep(changes);
            }
        }

        public void CancelEditStep()
        {
            foreach (var tableInfo in TableInfos)
            {
                if (null != tableInfo.Store)
                    tableInfo.Store.CancelEditStep();
            }
        }

        public void Undo(int editStepId, EditStepChanges changes)
        {
            foreach (var tableInfo in TableInfos)
            {
                if (null != tableInfo.Store)
                    tableInfo.Store.Undo(editStepId, changes);
            }

        }

        public void Redo(int editStepId, EditStepChanges changes)
        {
            foreach (var tableInfo in TableInfos)
            {
                if (null != tableInfo.Store)
                    tableInfo.Store.Redo(editStepId, changes);
            }
        }

        public void ClearAllEditSteps()
        {
            foreach (var tableInfo in TableInfos)
            {
                if (null != tableInfo.Store)
                    tableInfo.Store.ClearAllEditSteps();
            }
        }

        public void InitializeEditSteps()
        {
            foreach (var tableInfo in TableInfos)
            {
                if (null != tableInfo.Store)
                    tableInfo.Store.InitializeEditSteps();
            }
        }

        #endregion

        #region IProvider implementation

        /// <summary>
        /// Get the name of the sqlite provider
        /// </summary>
        public string Name
        {
            get { return "Spatialite"; }
        }
        /// <summary>
        /// Get the display name of the sqlite provider
        /// </summary>
        public string DisplayName
        {
            get { return "SQLite / SpatiaLite"; }
        }

        /// <summary>
        /// The provider returns true if it uses tiles to render the layers.
        /// In the sqlite provider we return always false 
        /// </summary>
        public bool Tiled
        {
            get { return false; }
        }

        /// <summary>
        /// Returns a list with the name of the tables or layers
        /// </summary>
        public string[] Tables
        {
            // Keeps only entries whose EntityType is None, that is, tables without geometry;
            // geometry layers are not in this list.
            get { return LayerMetadatas.Where(layerMetadata => layerMetadata.EntityType == GeometryType.None).Select(layerMetadata => layerMetadata.LayerName).ToArray(); }
        }

        /// <summary>
        /// Get or sets the URL of the sqlite file
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// The id of the provider in the list of the providers (Tables list)
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets the description of the sqlite provider
        /// </summary>
        public VectorProviderInfo GetProviderInfo()
        {
            return providerInfo;
        }

        public bool ConfigureOpen()
        {
            // With the default messages the title reads "Seleccione Base de datos SQLite" and the
            // filter reads "Base de datos SQLite (*.sqlite)|*.sqlite".
            var title = MSG_Select + " " + MSG_SQLiteFile;
            var extensions = string.Format("{0} (*.{1})|*.{1}", MSG_SQLiteFile, FILE_EXTENSION);

            var result = openFileProvider.Open(this, title, extensions, false);
            // The read-only choice from the file dialog is copied whether or not the dialog
            // returned true, and goes through the ReadOnly override, so providerInfo is updated
            // too.
            ReadOnly = openFileProvider.AsReadOnly;
            return result;
        }

        public bool Open()
        {
            // A null Url or an empty local path makes Open fail before any notification is shown.
            if (Url == null)
                return false;

            var localPath = Url.LocalPath;

            if (string.IsNullOrEmpty(localPath))
                return false;

            // The using block ends the notification on every return path, the early forced-open
            // one included.
            using (notification.Begin(MSG_OpenSqliteServer))
            {
                if (ForceOpenAlthoughDataNotFound && !File.Exists(localPath))
                {
                    return true;
                }

                // SourceUri is assigned first, because Version and the TableInfos used by the
                // store setup come from the base source that this assignment points at the file.
                SourceUri = Url;

                providerInfo.Version = Version;
                CreateGeometryStoresAndLoadLayers();
                return true;
            }
        }

        public void Close()
        {
            // Database is cleared even when it was already null, so Close can be called more than
            // once.
            if (null != Database)
            {
                Database.Close();
            }

            Database = null;
        }

        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Open runs synchronously on the caller's thread, and the callback reports what Open
            // returned.
            var result = Open();
            callback(new OpenAsyncState
            {
                UserData = userData,
                Provider = this,
                Result = result
            });
        }

        public void CancelRequest()
        {
        }

        public void StoreSettings(string projectName, VectorProviderProperties properties)
        {
            // A stored path that contains "%" is still in the environment-variable form loaded by
            // LoadSettings and is saved unchanged; otherwise the path is rebuilt from Url,
            // relative to the project's folder. That branch needs a non-null Url.
            var path = settingsPath;
            if (!path.Contains("%"))
                path = Helpers.RelativePath(string.IsNullOrEmpty(projectName) ? string.Empty : Path.GetDirectoryName(projectName), Url.LocalPath);

            // Settings = { ... } is a nested object initializer, so Path and ReadOnly are set on
            // the Settings object that the new SpatialiteProviderSettings already holds; no new
            // inner object is created here.
            properties.Settings = new SpatialiteProviderSettings
            {
                Settings =
                {
                    Path = path,
                    ReadOnly = ReadOnly
                }
            };
        }

        public void LoadSettings(string projectName, VectorProviderProperties properties)
        {
            // A direct cast, so settings of another type throw InvalidCastException, while null
            // settings return early and leave the provider unchanged.
            var providerSettings = (SpatialiteProviderSettings) properties.Settings;

            if (providerSettings == null)
            {
                return;
            }

            ReadOnly = providerSettings.Settings.ReadOnly;
            // The raw path is kept before expansion, so StoreSettings can write back the "%" form
            // instead of the expanded one.
            settingsPath = providerSettings.Settings.Path;

            // For example, "%DATA%\\a.sqlite" becomes the variable's value followed by
            // "\\a.sqlite"; a null path is treated as empty.
            var path = Environment.ExpandEnvironmentVariables(settingsPath ?? string.Empty);

            var uri = Helpers.AbsolutePath(string.IsNullOrEmpty(projectName) ? string.Empty : Path.GetDirectoryName(projectName), path);

            // A path that does not form a valid URI is logged, and Url keeps whatever value it had
            // before.
            try
            {
                Url = new Uri(uri);
            }
            catch (UriFormatException e)
            {
                ExceptionHandler.LogException(new Exception("Uri incorrecta: " + uri ,e));
            }
        }

        public void AssignAlias(string internalLayerName, string alias)
        {
            // Internal names with no metadata are ignored; otherwise the alias replaces the
            // metadata's LayerName.
            var metadata = GetMetadata(internalLayerName);
            if (null != metadata)
                metadata.LayerName = alias;
        }

        public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
        {
        }

        public bool CreateLayer(LayerMetadata layerMetadata)
        {
            return false;
        }

        public DoubleBox GetTotalExtension(int srid)
        {
            // Returns the same fixed box whatever SRID is asked for; no layer data is read.
            return BoxEntity.SIGPAC_EXTENSION;
        }

        private DoubleBox GetTotalExtensionAlt(int srid)
        {
            var start = Environment.TickCount;
            // Unions the extents of the geometry tables, keeping one entry per distinct
            // TableIndex. The extents are fetched in parallel, each reprojected to srid through
            // GetExtension.
            var result = DoubleBox.Union(TableInfos.Where(IsGeometryTable)
                .Select(tableInfo => tableInfo.TableIndex).Distinct()
                .Select(tableIndex => TableInfos.First(t => t.TableIndex.Equals(tableIndex))).ToArray().AsParallel()
                .Select(table => GetExtension(table.Metadata.InternalName, srid)).ToArray());
            var stop = Environment.TickCount - start;
            // The elapsed time comes from Environment.TickCount milliseconds; for example, a
            // difference of 1500 gives a logged span of 00:00:01.5.
            var ts = new TimeSpan(stop * TimeSpan.TicksPerMillisecond);
            ExceptionHandler.Logger.Log("SpatialiteProvider.GetTotalExtension {0}: {1} hh:mm:ss", srid, ts);
            return result;
        }

        public DoubleBox GetExtension(string layerName, int srid)
        {
            // The layer name is first resolved to its internal name, because both the metadata
            // lookup and the base extent query use that name.
            layerName = GetInternalName(layerName);
            var metadata = GetMetadata(layerName);
            var result = GetExtension(layerName);
            // The native extent is in the layer's metadata SRID and is reprojected only when that
            // differs from the requested srid.
            result = TransformExtension(result, metadata.SRID, srid);
            return result;
        }

        public DoubleBox GetExtension(string layerName, int srid,
            IDictionary<string, string> criteria, DateTime? date)
        {
            // Here the source SRID is taken from the returned box itself rather than from the
            // layer metadata.
            var layerExtension = base.GetExtension(layerName, criteria, date);
            return TransformExtension(layerExtension, layerExtension.SRID, srid);
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, int srid,
            DoubleBox extension, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            // The base query is capped at the MaxGeometries preference before pending edits are
            // merged in.
            var maxGeometries = preferencesManager.Preferences.Providers.MaxGeometries;
            IList<IGeometryEntity> geometries = base.GetGeometries(layerName, srid, extension, maxGeometries, date);
            if (null != tableInfo.Store)
                geometries = tableInfo.Store.Merge(geometries, true);
            return geometries;
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid,
            DoubleBox extension, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            var geometries = GetGeometries(layerName, srid, extension, date);
            // Shapes are reprojected in place, from the table's SRID, only when srid is positive
            // and differs from it; 0 or a negative value keeps the table's coordinates.
            if (srid > 0 && tableInfo.SRID != srid)
            {
                var projector = GeoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.ETRS89);
                foreach (var geometryEntity in geometries)
                {
                    geometryEntity.Shape.ChangeSRID(projector);
                }
            }

            return geometries;
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid,
            IDictionary<string, string> criteria, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            // Unlike the extent-based overload, this query takes no MaxGeometries cap, and it
            // merges with false, the same flag GetAttributes uses.
            var geometries = base.GetGeometries(layerName, criteria, date);
            if (null != tableInfo.Store)
                geometries = tableInfo.Store.Merge(geometries, false);
            if (srid > 0 && tableInfo.SRID != srid)
            {
                var projector = GeoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.ETRS89);
                foreach (var geometryEntity in geometries)
                {
                    geometryEntity.Shape.ChangeSRID(projector);
                }
            }

            return geometries;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            // Reads all geometries through the overload below, so the cap and the store merge are
            // applied before any reprojection.
            var geometries = GetAllGeometries(layerName, date);
            if (srid > 0 && tableInfo.SRID != srid)
            {
                var projector = GeoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.ETRS89);
                foreach (var geometryEntity in geometries)
                {
                    geometryEntity.Shape.ChangeSRID(projector);
                }
            }

            return geometries;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            var maxGeometries = preferencesManager.Preferences.Providers.MaxGeometries;
            var geometries = base.GetGeometries(layerName, maxGeometries, date);
            if (null != tableInfo.Store)
                geometries = tableInfo.Store.Merge(geometries, true);
            return geometries;
        }

        public IGeometryEntity GetGeometry(string layerName, long geometryId, int srid,
            DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            var geometry = base.GetGeometry(layerName, geometryId, date);

            if (null != tableInfo.Store)
                geometry = tableInfo.Store.Merge(geometry);

            // The merge runs first, so a pending edit from the store is reprojected as well; a
            // geometry with a pending delete comes back null.
            if (geometry != null && srid > 0 && tableInfo.SRID != srid)
            {
                var projector = GeoTrfFactory.CreateProjector(tableInfo.SRID, srid, Mallas.ETRS89);
                geometry.Shape.ChangeSRID(projector);
            }

            return geometry;
        }

        public IList<IGeometryEntity> GetAttributes(string layerName,
            IDictionary<string, string> criteria, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            IList<IGeometryEntity> entities = base.GetAttributes(layerName, criteria, date);
            // Only this read checks tableInfo for null; an unknown layer still returns the base
            // result.
            if (null != tableInfo && null != tableInfo.Store)
            {
                entities = tableInfo.Store.Merge(entities, false);
            }

            return entities;
        }

        public void UnloadFile(string layerName, string file)
        {
        }

        public void AsyncSave(string layerName, Object userData, Action<VectorData> callback)
        {
        }

        public void RequestData(string layerName, Object userData,
                                DoubleBox extension, int srid, DateTime date,
                                Action<VectorData> callback)
        {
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

        #endregion 

        /// <summary>
        /// The setter mirrors the flag into providerInfo, so callers of GetProviderInfo see the
        /// current read-only state.
        /// </summary>
        public override bool ReadOnly
        {
            get
            {
                return base.ReadOnly;
            }

            set
            {
                base.ReadOnly = value;
                providerInfo.ReadOnly = value;
            }
        }
        
        protected static bool IsGeometryTable(TableInfo tableInfo)
        {
            return GeometryType.None != tableInfo.EntityType;
        }
        
        /// <summary>
        /// Equal SRIDs return the box as it is. Otherwise the box goes through a projector built
        /// with the ETRS89 grid, the same one used when reprojecting geometries.
        /// </summary>
        protected DoubleBox TransformExtension(DoubleBox extension, int fromSrid, int srid)
        {
            if (fromSrid != srid)
            {
                var projector = GeoTrfFactory.CreateProjector(fromSrid, srid, Mallas.ETRS89);
                extension = projector.Trf(extension);
            }

            return extension;
        }
        
        /// <summary>
        /// A read-only provider gets no stores, so its edit-step calls do nothing and its reads
        /// return base data unmerged. In a writable provider, only geometry tables whose metadata
        /// is not read-only get a store.
        /// </summary>
        private void CreateGeometryStoresAndLoadLayers()
        {
            if (ReadOnly)
                return;
            
            foreach (var tableInfo in TableInfos.Where(tableInfo => GeometryType.None != tableInfo.EntityType && !tableInfo.Metadata.ReadOnly))
            {
                // Each store is built from the table's metadata and SRID, so merged edits use the
                // same coordinate system as the rows read from the base source.
                tableInfo.Store = new PartialGeometryStore(0, tableInfo.Metadata, tableInfo.Metadata.SRID, GeoTrfFactory);
            }
        }
    }

    /// <summary>
    /// These two values make up what a project persists for this provider: the file path, possibly
    /// in "%" environment-variable form, and the read-only flag.
    /// </summary>
    public class SpatialiteProviderInnerSettings
    {
        public string Path { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// StoreSettings fills the inner settings through a nested initializer and does not create
    /// them, so this type relies on its generic base to supply the Settings instance.
    /// </summary>
    public class SpatialiteProviderSettings : ProviderSettings<SpatialiteProviderInnerSettings>
    {
        public SpatialiteProviderSettings()
        {
        }
    }
}
