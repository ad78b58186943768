/*
 * Loads a croquis XML file into a DataSet, reading the schema from a .xsd beside the file when
 * there is one. Each table with a DN_GEOM column becomes a GeometryStore of multipolygons in SRID
 * 4326. Queries reproject search boxes and results between 4326 and the requested SRID. Edits and
 * edit-step calls are forwarded to the stores. Saving rebuilds one table from its store and writes
 * the whole DataSet back out. Url must be set, through ConfigureOpen or LoadSettings, before Open
 * runs, and SaveAs depends on the DataSet that Open loaded. Settings store file paths relative to
 * the project, except paths that contain environment variables.
 */
namespace ZenlaVo.Common.Vector.Sources.Croquis
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Shape;
    using Store;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Edit;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Interfaces;
    using ZenlaVo.Common.Types.Providers;

    /// <summary>
    /// The croquis provider's settings: its file and read-only choice, kept as the shape
    /// provider keeps them.
    /// </summary>
    public class CroquisProviderSettings : ProviderSettings<ShapeProviderInnerSettings>
    {
    }

    /// <summary>
    /// Declaration sketch files (DN_GEOM text, as CroquisFileIO writes them, with their .xsd
    /// beside): every table of the file with a DN_GEOM column is a polygon layer in 4326, held in
    /// a GeometryStore. Saving rewrites that table and keeps the rest of the file.
    /// </summary>
    public class CroquisProvider : IVectorProvider, IEditableVectorProvider, IEditStepCapable
    {
        /// <summary>
        /// This column holds the geometry text; tables without it are not turned into layers.
        /// </summary>
        private const string GeometryColumn = "DN_GEOM";
        /// <summary>
        /// This attribute is always marked read-only and as the surface in the layer metadata.
        /// </summary>
        private const string SurfaceAttribute = "DN_SURFACE";
        private const int CroquisSrid = SridInfo.WGS84;

        /// <summary>
        /// These fields are not readonly. Their initial values are set before the static
        /// constructor runs Helpers.TranslateMessages for this type.
        /// </summary>
        private static string MSG_SelectXmlFile = "Seleccionar archivo XML";
        private static string MSG_XmlFiles = "Archivos CROQUIS";
        private static string MSG_LayerNotFound = "No se encontró la capa";

        private readonly IOpenFileProvider openFileProvider;
        private readonly INotification notification;
        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly IGeometryLibrary geometryLibrary;
        private readonly VectorProviderInfo providerInfo;
        /// <summary>
        /// Holds one store per geometry table, in table order. Layers and every per-layer call look
        /// up entries here.
        /// </summary>
        private List<GeometryStore> stores = new List<GeometryStore>();
        /// <summary>
        /// Keeps the whole file as it was read, including tables that are not layers, so that
        /// SaveAs can write it back.
        /// </summary>
        private DataSet dataSet;
        /// <summary>
        /// Holds the paths exactly as stored in the project settings, so StoreSettings can write
        /// back paths that contain environment variables unchanged. It stays null until settings
        /// are loaded or stored.
        /// </summary>
        private List<string> settingsPaths;
        /// <summary>
        /// This flag is shared by all instances. It is set only when AddComponent succeeds, so a
        /// failed registration is tried again by the next instance.
        /// </summary>
        private static bool registeredSettings;

        static CroquisProvider()
        {
            Helpers.TranslateMessages<CroquisProvider>();
        }

        public CroquisProvider(IOpenFileProvider openFileProvider, INotification notification, IGeoTrfFactory geoTrfFactory,
            IDependencyContainer container, IGeometryLibrary geometryLibrary, bool readOnly = false)
        {
            this.openFileProvider = openFileProvider;
            this.notification = notification;
            this.geoTrfFactory = geoTrfFactory;
            this.geometryLibrary = geometryLibrary;
            providerInfo = new VectorProviderInfo { Name = Name, DisplayName = DisplayName, HintAllowSelectLayersOnOpen = false, ReadOnly = readOnly };

            if (!registeredSettings)
            {
                // Any exception from the registration is swallowed, and registeredSettings stays
                // false.
                try { container.AddComponent("CroquisProviderSettings", typeof(IProviderSettings), typeof(CroquisProviderSettings), Lifestyle.Transient); registeredSettings = true; }
                catch { }
            }
        }

        public string Name
        {
            get { return "Croquis"; }
        }

        public string DisplayName
        {
            get { return "Archivos Croquis"; }
        }

        public bool Tiled
        {
            get { return false; }
        }

        public int ID { get; set; }

        public Uri Url { get; set; }

        /// <summary>
        /// These names reflect any alias set through AssignAlias.
        /// </summary>
        public string[] Layers
        {
            get { return stores.Select(store => store.Metadata.LayerName).ToArray(); }
        }

        public string[] Tables
        {
            get { return new string[0]; }
        }

        public bool ReadOnly
        {
            // ReadOnly is stored in providerInfo, so the object that GetProviderInfo returns
            // always shows the current value.
            get { return providerInfo.ReadOnly; }
            private set { providerInfo.ReadOnly = value; }
        }

        public VectorProviderInfo GetProviderInfo()
        {
            return providerInfo;
        }

        public override string ToString()
        {
            return Name;
        }

        public bool ConfigureOpen()
        {
            var result = openFileProvider.Open(this, MSG_SelectXmlFile, MSG_XmlFiles + " (*.xml)|*.xml", false);
            // ReadOnly is taken from the file provider's choice whether or not Open returned true.
            ReadOnly = openFileProvider.AsReadOnly;
            return result;
        }

        public void StoreSettings(string projectName, VectorProviderProperties properties)
        {
            // Url may hold several paths joined by ';'. When no settings have been loaded, the
            // current file names are used as the stored paths.
            var fileNames = Url.LocalPath.Split(';').ToList();
            if (settingsPaths == null)
                settingsPaths = fileNames;
            string referencePath = string.IsNullOrEmpty(projectName) ? string.Empty : Path.GetDirectoryName(projectName);
            // Stored paths and current file names are paired by position, and Zip stops at the
            // shorter list. A stored path containing '%' is kept as written. Any other path is
            // made relative to the project's folder, or to an empty reference path when there is
            // no project name.
            var paths = settingsPaths.Zip(fileNames, (path, fileName) => path.Contains("%") ? path : Helpers.RelativePath(referencePath, fileName)).ToList();
            properties.Settings = new CroquisProviderSettings { Settings = { Paths = paths, ReadOnly = ReadOnly } };
        }

        public void LoadSettings(string projectName, VectorProviderProperties properties)
        {
            var settings = properties.Settings as CroquisProviderSettings;
            // Settings of any other type are ignored, and the provider state is left unchanged.
            if (settings == null)
                return;
            ReadOnly = settings.Settings.ReadOnly;
            settingsPaths = settings.Settings.Paths;
            // Environment variables are expanded only for building Url; settingsPaths keeps them
            // unexpanded.
            var paths = settingsPaths.Select(Environment.ExpandEnvironmentVariables).ToArray();
            var urlString = Helpers.ListToString(Helpers.GetAbsolutePaths(projectName, paths), ";");
            try
            {
                // If the string is not a valid URI, the error is logged and Url keeps its previous
                // value.
                Url = new Uri(urlString);
            }
            catch (UriFormatException ex)
            {
                ExceptionHandler.LogException(new Exception("Uri incorrecta: " + urlString, ex));
            }
        }

        /// <summary>
        /// Reads the file with the schema beside it (without one every column is text).
        /// </summary>
        public bool Open()
        {
            // Existing stores are unloaded first, so opening again does not produce duplicate
            // layers. The DataSet is also replaced.
            UnloadProvider();
            var fileName = Url.LocalPath;
            // With constraints off, rows that break the schema's keys or constraints still load.
            dataSet = new DataSet { EnforceConstraints = false };
            var schemaFile = Path.ChangeExtension(fileName, ".xsd");
            if (File.Exists(schemaFile))
                dataSet.ReadXmlSchema(schemaFile);
            // A DTD in the file makes reading throw, and no external resource is resolved.
            using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                dataSet.ReadXml(reader, XmlReadMode.Auto);

            foreach (DataTable table in dataSet.Tables)
            {
                // Tables without the geometry column stay in the DataSet and are written back
                // unchanged by SaveAs.
                if (!table.Columns.Contains(GeometryColumn))
                    continue;
                // Every layer is declared as a multipolygon in 4326, and it can be saved only when
                // the provider is not read-only.
                var metadata = new LayerMetadata
                {
                    InternalName = table.TableName,
                    EntityType = GeometryType.MultiPolygon,
                    SRID = CroquisSrid,
                    ReadOnly = ReadOnly,
                    CanSave = !ReadOnly,
                    CanSaveAs = false,
                    CanExportToShape = true,
                    CanExportToKML = true
                };
                foreach (DataColumn column in table.Columns)
                {
                    // Columns mapped as Hidden are left out of the layer's attributes.
                    if (column.ColumnName == GeometryColumn || column.ColumnMapping == MappingType.Hidden)
                        continue;
                    var isSurface = column.ColumnName == SurfaceAttribute;
                    metadata.AddAtributeInfo(new AttributeInfo { Name = column.ColumnName, TypeFullName = column.DataType.FullName, MaxLength = column.MaxLength, ReadOnly = ReadOnly || isSurface, IsSurface = isSurface });
                }
                // Each store gets a fresh ID from Int32Generator under the "CroquisFiles" key.
                var store = new GeometryStore(Int32Generator.Generate("CroquisFiles"), metadata, CroquisSrid, geoTrfFactory, notification, geometryLibrary);
                // ReadGeometry logs a line it can't read and gives null for it; line numbers
                // start at 1.
                var line = 0;
                store.AddOriginalItems(table.Rows.Cast<DataRow>().Select(row => CroquisGeometry.ReadGeometry(row, metadata, ++line)).Where(entity => entity != null).ToList());
                stores.Add(store);
            }
            return true;
        }

        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Open runs on the caller's thread, and the callback is invoked before OpenAsync
            // returns, always with Result set to true.
            Open();
            callback(new OpenAsyncState { UserData = userData, Provider = this, Result = true });
        }

        public void CancelRequest()
        {
        }

        public bool CreateLayer(LayerMetadata layerMetadata)
        {
            // This provider does not support creating layers.
            return false;
        }

        public void AssignAlias(string internalLayerName, string alias)
        {
            // The alias is matched against the internal name only, ignoring case; an unknown name
            // does nothing.
            var store = stores.FirstOrDefault(s => Helpers.Compare(s.Metadata.InternalName, internalLayerName, true) == 0);
            if (store != null)
                store.Metadata.LayerName = alias;
        }

        public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
        {
        }

        public LayerMetadata GetMetadata(string layerName)
        {
            // Only LayerName is matched here, and the method returns null when there is no match,
            // unlike GetStore, which throws.
            return stores.Select(store => store.Metadata).FirstOrDefault(metadata => Helpers.Compare(metadata.LayerName, layerName, true) == 0);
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

        public DoubleBox GetTotalExtension(int srid)
        {
            return GetExtension(null, srid, null, null);
        }

        public DoubleBox GetExtension(string layerName, int srid)
        {
            return GetExtension(layerName, srid, null, null);
        }

        /// <summary>
        /// A null or empty layer name gives the extent of every layer; null when there is none.
        /// </summary>
        public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            // When a layer is named, GetStore throws if it does not exist. Stores whose extent is
            // null are skipped before the union.
            var boxes = (string.IsNullOrEmpty(layerName) ? stores : new List<GeometryStore> { GetStore(layerName) })
                .Select(store => store.GetExtension(criteria)).Where(box => box != null).ToArray();
            var result = DoubleBox.Union(boxes);
            if (result == null || srid == CroquisSrid)
                return result;
            // The 4326 box is reprojected with the Malla2009 grid only when another SRID is
            // requested.
            return geoTrfFactory.CreateProjector(CroquisSrid, srid, Mallas.Malla2009).Trf(result);
        }

        /// <summary>
        /// The search box is taken into 4326; the geometries stay in 4326.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            // The search box is reprojected into 4326 here, so the store always searches in its
            // own SRID.
            if (srid != CroquisSrid)
                extension = geoTrfFactory.CreateProjector(srid, CroquisSrid, Mallas.Malla2009).Trf(extension);
            return GetStore(layerName).GetGeometries(extension, true);
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            // The geometries come back in 4326 and are then reprojected in place to the requested
            // SRID.
            return Transform(GetGeometries(layerName, srid, extension, date), srid);
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            return Transform(GetStore(layerName).GetGeometries(criteria, true), srid);
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
        {
            // This overload reprojects to the requested SRID, while the overload without srid
            // returns the geometries in 4326.
            return Transform(GetAllGeometries(layerName, date), srid);
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
        {
            return GetStore(layerName).GetAllGeometries(true);
        }

        public IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date)
        {
            var geometry = GetStore(layerName).GetGeometry(geometryID, true);
            if (geometry != null)
                Transform(new[] { geometry }, srid);
            return geometry;
        }

        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
        {
            return GetStore(layerName).GetGeometries(criteria, true);
        }

        public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
        {
        }

        public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity entity)
        {
            // When the provider is read-only, it returns null without calling GetStore, so an
            // unknown layer name does not throw in that case.
            return ReadOnly ? null : GetStore(layerName).CreateGeometry(entity);
        }

        public bool UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            // The && short-circuits, so a read-only provider returns false without looking up the
            // layer.
            return !ReadOnly && GetStore(layerName).UpdateGeometry(entity);
        }

        public void UpdateAttributes(string layerName, IGeometryEntity entity)
        {
        }

        public bool DeleteGeometry(string layerName, IGeometryEntity entity)
        {
            return !ReadOnly && GetStore(layerName).DeleteGeometry(entity);
        }

        public bool LayerModified(string layerName)
        {
            return GetStore(layerName).Modified;
        }

        public bool Save(string layerName)
        {
            // This always returns true; any failure in SaveAs surfaces as an exception.
            SaveAs(layerName, Url.LocalPath);
            return true;
        }

        /// <summary>
        /// Writes the layer's table from the store and the rest of the file as it was read,
        /// ISO-8859-1 and without the schema, as CroquisFileIO does.
        /// </summary>
        public void SaveAs(string layerName, string fileName)
        {
            var store = GetStore(layerName);
            // The table is found by the layer's internal name in the DataSet that Open read, so
            // Open must have run first.
            var table = dataSet.Tables[store.Metadata.InternalName];
            // Clearing the table first means deleted geometries disappear from the file. In the
            // new rows, any column that CroquisGeometry.Save does not fill keeps the column's
            // default.
            table.Rows.Clear();
            foreach (var entity in store.GetAllGeometries(false))
            {
                var row = table.NewRow();
                CroquisGeometry.Save(entity, row, store.Metadata);
                table.Rows.Add(row);
            }
            // File.Create overwrites the target. Every table in the DataSet is written, not only
            // this layer's.
            using (var stream = File.Create(fileName))
            using (var writer = new XmlTextWriter(stream, Encoding.GetEncoding("ISO-8859-1")))
            {
                writer.Formatting = Formatting.Indented;
                // This writes an XML declaration with standalone="yes".
                writer.WriteStartDocument(true);
                dataSet.WriteXml(writer, XmlWriteMode.IgnoreSchema);
            }
            // Modified is reset only after the file has been written and closed, so an exception
            // leaves the layer marked as modified.
            store.Modified = false;
        }

        public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
        {
        }

        public void UnloadProvider()
        {
            // The DataSet is kept; only the stores are unloaded and removed.
            stores.ForEach(store => store.Unload());
            stores.Clear();
        }

        public void UnloadLayer(string layerName)
        {
            // GetStore throws for an unknown layer. The layer's table stays in the DataSet, so a
            // later SaveAs of another layer still writes it.
            var store = GetStore(layerName);
            store.Unload();
            stores.Remove(store);
        }

        public string[] GetFiles(string layerName)
        {
            // Every layer comes from the same file, so the layer name is ignored.
            return new[] { Url.LocalPath };
        }

        public void UnloadFile(string layerName, string file)
        {
            UnloadLayer(layerName);
        }

        public void InitializeEditSteps()
        {
            // Each edit-step call is sent to every store, so the stores' steps stay in step across
            // layers.
            stores.ForEach(store => store.InitializeEditSteps());
        }

        public void NewEditStep(int editStepID)
        {
            stores.ForEach(store => store.NewEditStep(editStepID));
        }

        public void CommitEditStep(EditStepChanges changes)
        {
            stores.ForEach(store => store.CommitEditStep(changes));
        }

        public void CancelEditStep()
        {
            stores.ForEach(store => store.CancelEditStep());
        }

        public void Undo(int editStepID, EditStepChanges changes)
        {
            stores.ForEach(store => store.Undo(editStepID, changes));
        }

        public void Redo(int editStepID, EditStepChanges changes)
        {
            stores.ForEach(store => store.Redo(editStepID, changes));
        }

        public void ClearAllEditSteps()
        {
            stores.ForEach(store => store.ClearAllEditSteps());
        }

        /// <summary>
        /// Finds a layer by its name or its internal name, ignoring case.
        /// </summary>
        private GeometryStore GetStore(string layerName)
        {
            // A match on LayerName wins over a match on InternalName. So if one layer's alias
            // equals another layer's internal name, the aliased layer is returned.
            var store = stores.FirstOrDefault(s => Helpers.Compare(s.Metadata.LayerName, layerName, true) == 0)
                        ?? stores.FirstOrDefault(s => Helpers.Compare(s.Metadata.InternalName, layerName, true) == 0);
            if (store == null)
                throw new ArgumentException(MSG_LayerNotFound + " " + layerName);
            return store;
        }

        private IList<IGeometryEntity> Transform(IList<IGeometryEntity> geometries, int srid)
        {
            // Shapes are reprojected in place and the same list is returned; entities without a
            // non-empty shape are left as they are.
            if (srid == CroquisSrid)
                return geometries;
            // A single projector is created and reused for every geometry in the list.
            var geoTrf = geoTrfFactory.CreateProjector(CroquisSrid, srid, Mallas.Malla2009);
            foreach (var geometry in geometries.Where(geometry => geometry.HasNonEmptyShape()))
                geometry.Shape.ChangeSRID(geoTrf);
            return geometries;
        }
    }
}
