/*
 * Presents a set of shapefiles, given as semicolon-separated paths in Url, as the layers and
 * tables of an editable vector provider. Open first resolves each file's SRID, then builds one
 * ShapeFile per path and reapplies any metadata that LoadSettings restored. Most operations turn a
 * display name into an internal name with GetInternalName, then find the ShapeFile with GetFile,
 * which throws if no file matches. Reads reproject boxes and geometries whenever the requested
 * SRID differs from the file's. Edit-step calls are forwarded to every loaded file, and the
 * ReadOnly flag is kept in the shared providerInfo object.
 */
namespace ZenlaVo.Common.Vector.Sources.Shape
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Edit;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Interfaces;
    using ZenlaVo.Common.Types.Providers;

    public class ShapeProvider : IVectorProvider, IProvider, IEditableVectorProvider, IEditStepCapable
    {   
        private readonly IOpenFileProvider openFileProvider;
        private readonly INotification notification;
        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly IAssignSRIDService assignSRID;
        private readonly IGeometryLibrary geometryLibrary;
        private readonly VectorProviderInfo providerInfo;
        /// <summary>
        /// Holds one entry per path opened by Open. Open replaces the list, UnloadProvider empties
        /// it, and UnloadLayer removes single entries.
        /// </summary>
        private List<ShapeFile> shapeFiles;
        /// <summary>
        /// Holds metadata restored by LoadSettings, keyed by internal name without regard to case.
        /// It stays null until settings are loaded, and Open only reads it.
        /// </summary>
        private Dictionary<string, LayerMetadata> storedMetadatas;
        private ILogger logger;
        /// <summary>
        /// Holds the paths in the form they were stored, which may include environment variables.
        /// LoadSettings sets it; otherwise StoreSettings seeds it from the current Url on its first
        /// call.
        /// </summary>
        List<string> settingsPaths;

        static ShapeProvider()
        {
            // Static field initializers run before this body, so the MSG_ fields below already
            // hold their default texts when this type is handed to Helpers.TranslateMessages.
            Helpers.TranslateMessages<ShapeProvider>();
        }

        static string MSG_Select = "Seleccione";
        static string MSG_ShapeFiles = "Archivos SHAPE";
        static string MSG_AllFiles = "Todos los archivos";

        static string MSG_Transformed = "El archivo shape ";
        static string MSG_EndTransformed = "contiene un wkt desconocido. Sera transformado a WGS84";

        static string MSG_LayerChangeForbidden = "Sólo se permite cambiar la estructura de una capa cuando está vacía";
        static string MSG_LayerNotFound = "No se encontró la capa";

        static string MSG_Opening = "Abriendo";

        public ShapeProvider(IOpenFileProvider openFileProvider, INotification notification, IGeoTrfFactory geoTrfFactory, IAssignSRIDService assignSRID, IDependencyContainer container, IGeometryLibrary geometryLibrary, 
            ILogger logger = null, bool readOnly = false)
        {
            this.logger = logger;
            this.openFileProvider = openFileProvider;
            this.notification = notification;
            this.geoTrfFactory = geoTrfFactory;
            this.assignSRID = assignSRID;
            this.geometryLibrary = geometryLibrary;
            shapeFiles = new List<ShapeFile>();
            // ReadOnly reads and writes providerInfo.ReadOnly, so this object is the single place
            // that flag lives. ConfigureOpen and LoadSettings later overwrite it.
            providerInfo = new VectorProviderInfo() { Name = Name, DisplayName = DisplayName, HintAllowSelectLayersOnOpen = false, ReadOnly = readOnly };

            // The static flag makes registration happen at most once per process. If AddComponent
            // throws, the exception is swallowed and the flag stays false, so the next instance
            // tries again.
            if (!registeredSettings)
            {
                try { container.AddComponent("ShapeProviderSettings", typeof(IProviderSettings), typeof(ShapeProviderSettings), Lifestyle.Transient); registeredSettings = true; }
                catch { }
            }
        }

        public string Name
        {
            get { return "Shape"; }
        }

        public string DisplayName
        {
            get { return "Archivos Shape"; }
        }

        public int ID { get; set; }

        public Uri Url { get; set; }

        public string[] Layers
        {
            get
            {
                // A file counts as a layer only when it has a geometry type. Files whose type is
                // GeometryType.None are listed under Tables instead, so each loaded file appears
                // in exactly one of the two arrays.
                return (from file in shapeFiles where file.Metadata.EntityType != GeometryType.None select file.Metadata.LayerName).ToArray();
            }
        }

        public string[] Tables
        {
            get
            {
                return (from file in shapeFiles where file.Metadata.EntityType == GeometryType.None select file.Metadata.LayerName).ToArray();
            }
        }

        public string[] GetFiles(string layerName)
        {
            layerName = GetInternalName(layerName);
            // This always returns a single-element array. An unknown name makes GetFile throw an
            // ArgumentException.
            return new[] { GetFile(layerName).FileName };
        }

        public override string ToString()
        {
            return Name;
        }

        public VectorProviderInfo GetProviderInfo()
        {
            return providerInfo;
        }

        public bool Tiled
        {
            get { return false; }
        }

        public void StoreSettings(string projectName, VectorProviderProperties properties)
        {
            var fileNames = Url.LocalPath.Split(';').ToList();

            // Without loaded settings there is no stored form to keep, so the current paths become
            // the reference set, and every path is then written relative to the project.
            if (settingsPaths == null)
            {
                settingsPaths = fileNames;
            }

            // With no project name the reference folder is empty. For example, stored
            // "%DATA%\a.shp", with DATA set to C:\data, matches the current "C:\data\a.shp" and is
            // saved unchanged.
            string referencePath = string.IsNullOrEmpty(projectName) ? string.Empty : Path.GetDirectoryName(projectName);
            // Each current Url path is matched against the stored paths by its expanded form. A
            // matching stored path containing "%" keeps its environment-variable form; every other
            // path is rewritten relative to the project folder.
            var paths = fileNames.Select(fileName =>
                settingsPaths.FirstOrDefault(path => path.Contains("%") &&
                    string.Equals(Helpers.AbsolutePath(referencePath, Environment.ExpandEnvironmentVariables(path)), fileName, StringComparison.OrdinalIgnoreCase))
                ?? Helpers.RelativePath(referencePath, fileName))
                .ToList();

            // The metadata of all files, layers and tables alike, is saved so that Open can later
            // restore names, types, SRIDs and attributes.
            var metadatas = shapeFiles.Select(file => file.Metadata).ToList();

            properties.Settings = new ShapeProviderSettings()
            {
                Settings =
                {
                    Paths = paths,
                    Metadatas = metadatas,
                    ReadOnly = ReadOnly
                }
            };            
        }

        public void LoadSettings(string projectName, VectorProviderProperties properties)
        {
            var s = (ShapeProviderSettings)properties.Settings;
            // When there are no settings, Url, ReadOnly and storedMetadatas all keep their
            // previous values.
            if (s == null) return;

            ReadOnly = s.Settings.ReadOnly;

            settingsPaths = s.Settings.Paths;

            // Environment variables are expanded and each path is made absolute against the
            // project before the paths are joined with ";" into the Url that Open will split.
            var paths = settingsPaths.Select(Environment.ExpandEnvironmentVariables).ToArray();
            var urlString = Helpers.ListToString(Helpers.GetAbsolutePaths(projectName, paths), ";");
            try
            {
                Url = new Uri(urlString);
            }
            catch (UriFormatException ex)
            {
                // A malformed URI is only logged, so Url keeps its previous value and the rest of
                // the settings are still applied.
                ExceptionHandler.LogException(new Exception("Uri incorrecta: " + urlString, ex));
            }

            // ToDictionary throws if two stored metadatas share an internal name that differs only
            // in case.
            storedMetadatas = s.Settings.Metadatas.ToDictionary(m => m.InternalName, m => m, StringComparer.CurrentCultureIgnoreCase);
        }

        public bool ConfigureOpen()
        {
            var title = MSG_Select + " " + MSG_ShapeFiles;
            var filter = MSG_ShapeFiles + " (*.shp)|*.shp|" + MSG_AllFiles + " (*.*)|*.*";
            var result = openFileProvider.Open(this, title, filter, true);
            // The read-only choice is taken from the dialog provider whether or not the user
            // confirmed.
            ReadOnly = openFileProvider.AsReadOnly;
            return result;
        }

        public bool Open()
        {
            // The list is replaced before the paths are checked, so a call that returns false also
            // leaves no files loaded.
            shapeFiles = new List<ShapeFile>();
            // Paths are lower-cased, and empty segments, such as the one left by a trailing ";",
            // are dropped. This lower-cased name is the key used in transformedWkts below.
            var fileNames = Url.LocalPath.ToLowerInvariant().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (fileNames.Length == 0) return false;            

            var transformedWkts = new Dictionary<string, string>();
            var wktToWrite = new List<string>();
            // This first pass reads every SRID before any file is opened. Files whose projection
            // was reported as transformed keep their wkt, and files with SRID 0 are collected for
            // assignSRID.
            foreach (var fileName in fileNames)
            {
                bool transformed;
                string wkt;
                var srid = ReadSRID(fileName, out transformed, out wkt);
                // Dictionary.Add throws when a transformed path appears twice in Url.
                if (transformed) transformedWkts.Add(fileName, wkt);
                if (srid == 0) wktToWrite.Add(fileName);
            }

            if (wktToWrite.Count > 0)
                assignSRID.AssignSRID(wktToWrite, false);

            var messageOpening = MSG_Opening + " " + MSG_ShapeFiles;

            using (NotificationRegion r = notification.Begin(messageOpening))
            {
                foreach (var fileName in fileNames)
                {
                    messageOpening = MSG_Opening + " " + fileName;
                    r.SendMessage(messageOpening);

                    ShapeFile shapeFile;
                    if (transformedWkts.ContainsKey(fileName))
                    {
                        if (logger != null) logger.Log(LoggerLevel.Info, MSG_Transformed + " " + fileName + " " + MSG_EndTransformed);
                        // The wkt recorded in the first pass is handed to the ShapeFile only for
                        // the files flagged as transformed.
                        shapeFile = new ShapeFile(fileName, geoTrfFactory, notification, geometryLibrary, transformedWkts[fileName]);
                    }
                    else
                    {
                        shapeFile = new ShapeFile(fileName, geoTrfFactory, notification, geometryLibrary);
                    }

                    shapeFiles.Add(shapeFile);
                    // Get Settings
                    if (storedMetadatas != null)
                    {
                        LayerMetadata storedMetadata;
                        // The lookup uses the file's current LayerName, while LoadSettings keyed
                        // the dictionary by InternalName.
                        if (storedMetadatas.TryGetValue(shapeFile.Metadata.LayerName, out storedMetadata))
                        {
                            shapeFile.Metadata.InternalName = storedMetadata.InternalName;
                            shapeFile.Metadata.LayerName = storedMetadata.LayerName;
                            shapeFile.Metadata.EntityType = storedMetadata.EntityType;
                            shapeFile.Metadata.SRID = storedMetadata.SRID;
                            shapeFile.Metadata.CanOverlap = storedMetadata.CanOverlap;
                            shapeFile.Metadata.CopyOnDivide = storedMetadata.CopyOnDivide;
                            // The read-only flags come from the provider, not from the stored
                            // metadata, so the current open mode always wins.
                            shapeFile.Metadata.ReadOnly = ReadOnly;
                            shapeFile.Metadata.CanSave = !ReadOnly;
                            shapeFile.Metadata.CanConfigureLayer = !ReadOnly;

                            // Stored attribute infos replace the file's own only when both lists
                            // hold the same names with the same types. Otherwise the attributes
                            // read from the file are kept.
                            if (EqualMetadataAttributes(shapeFile.Metadata, storedMetadata))
                            {
                                shapeFile.Metadata.ClearAllAttributes();
                                foreach (var attributeInfo in storedMetadata.AttributeInfos)
                                {
                                    shapeFile.Metadata.AddAtributeInfo(attributeInfo);
                                }
                                foreach (var attributeInfo in shapeFile.Metadata.AttributeInfos)
                                {
                                    // This loop runs over the newly added infos, so each restored
                                    // attribute follows the provider's read-only mode.
                                    attributeInfo.ReadOnly = ReadOnly;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        static int ReadSRID(string fileName, out bool project, out string wkt)
        {
            // The .prj file is tried first, and only this call sets project and wkt.
            int srid = PrjFile.ReadSRID(fileName, out project, out wkt);
            if (srid == 0)
            {
                srid = SridFileSettings.ReadSRID(fileName, null);
                // A positive SRID found in the stored settings is written into the .prj file, so
                // later opens find it on the first try.
                if (srid > 0) PrjFile.WriteSRID(fileName, srid);
            }
            return srid;
        }

        static bool EqualMetadataAttributes(LayerMetadata metadata1, LayerMetadata metadata2)
        {
            // Attributes are matched by name through TryGetAttributeInfo, so order does not
            // matter. For example, {A:int, B:string} and {B:string, A:int} compare equal, while a
            // different count returns false at once.
            if (metadata1.AttributeInfos.Length != metadata2.AttributeInfos.Length) return false;

            foreach (var attributeInfo in metadata1.AttributeInfos)
            {
                var attributeInfo2 = metadata2.TryGetAttributeInfo(attributeInfo.Name);
                if (attributeInfo2 == null || Helpers.Compare(attributeInfo.TypeFullName, attributeInfo2.TypeFullName, true) != 0) return false;
            }
            return true;
        }
        // IVectorProvider ---------------------------------------

        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            // Runs synchronously on the calling thread and reports what Open returned.
            var result = Open();
            callback(new OpenAsyncState() { UserData = userData, Provider = this, Result = result });
        }

        public bool CreateLayer(LayerMetadata layerMetadata)
        {
            // This always returns false; no new layer is created here.
            return false;
        }

        public void AssignAlias(string internalLayerName, string alias)
        {
            foreach (ShapeFile f in shapeFiles)
            {
                // The first file whose InternalName matches gets the alias. An unknown name leaves
                // every file unchanged.
                if (Helpers.Compare(f.Metadata.InternalName, internalLayerName, true) == 0)
                {
                    f.Metadata.LayerName = alias;                    
                    return;
                }
            }
        }

        public void ModifyLayer(string layerName, LayerMetadata metadata)
        {
            // In read-only mode the call silently does nothing.
            if (ReadOnly) return;

            layerName = GetInternalName(layerName);
            var shape = GetFile(layerName);

            // These four values are applied before the comparison, so they never count as a
            // difference. They also stay applied even when the throw below stops the rest of the
            // change.
            shape.Metadata.LayerName = metadata.LayerName;
            shape.Metadata.CanOverlap = metadata.CanOverlap;
            shape.Metadata.CopyOnDivide = metadata.CopyOnDivide;
            shape.Metadata.ShareEdges = metadata.ShareEdges;

            if (shape.Metadata.Equals(metadata)) return;

            // A layer that already holds entities may only receive changes that
            // TolerableChangesInMetadata allows. An empty layer accepts any new type, SRID or
            // attribute list.
            if (shape.Count > 0 && !TolerableChangesInMetadata(shape.Metadata, metadata))
                throw new Exception(MSG_LayerChangeForbidden);

            shape.Metadata.EntityType = metadata.EntityType;
            shape.Metadata.SRID = metadata.SRID;
            // The attribute list is rebuilt from the incoming metadata, in its order.
            shape.Metadata.ClearAllAttributes();
            foreach (var attributeInfo in metadata.AttributeInfos)
            {
                shape.Metadata.AddAtributeInfo(attributeInfo);
            }
        }

        static bool TolerableChangesInMetadata(LayerMetadata metadata1, LayerMetadata metadata2)
        {
            // Entity type, SRID and attribute count must all be the same. After that, attributes
            // are compared position by position with ordinal string equality.
            if(metadata1.EntityType != metadata2.EntityType ||
                metadata1.SRID != metadata2.SRID ||
                metadata1.AttributeInfos.Length != metadata2.AttributeInfos.Length)
                return false;                

            for (int i = 0; i < metadata1.AttributeInfos.Length; i++)
            {
                var attributeInfo = metadata1.AttributeInfos[i];
                var attributeInfo2 = metadata2.AttributeInfos[i];

                // Renaming the attribute at index 0, or changing its type, returns false.
                // Differences in other attribute properties are tolerated.
                if (attributeInfo.Name != attributeInfo2.Name ||
                    attributeInfo.TypeFullName != attributeInfo2.TypeFullName)
                    return false; 
            }
            return true;
        }

		public void CancelRequest()
		{
		}

        public void UpdateAttributes(string layerName, IGeometryEntity values)
        {
        }
        
        public LayerMetadata GetMetadata(string layerName)
        {
            // This matches on LayerName, not InternalName, and returns null when no file matches,
            // whereas GetFile throws.
            return (from file in shapeFiles where Helpers.Compare(file.Metadata.LayerName, layerName, true) == 0 select file.Metadata).FirstOrDefault();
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

        public bool ReadOnly
        {
            get { return providerInfo.ReadOnly; }
            private set { providerInfo.ReadOnly = value; }
        }        

        public DoubleBox GetTotalExtension(int SRID)
        {
            // A null layer name makes GetExtension merge the boxes of all files.
            return GetExtension(null, SRID, null, null);
        }

        public DoubleBox GetExtension(string layerName, int SRID)
        {
            layerName = GetInternalName(layerName);
            return GetExtension(layerName, SRID, null, null);
        }

        public DoubleBox GetExtension(string layerName, int SRID, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            BoxEntity box = null;
            // A named layer's box is taken in the file's own SRID and reprojected once at the end.
            if (!string.IsNullOrEmpty(layerName))
            {
                box = GetFile(layerName).GetExtension(criteria);
            }
            else
            {
                foreach (var file in shapeFiles)
                {
                    var box2 = file.GetExtension(criteria);
                    // Each file's box is brought into the requested SRID before merging. For
                    // example, a box in SRID 1 and another in SRID 2, with 2 requested, are merged
                    // only after the first has been reprojected.
                    if (box2 != null && box2.SRID != SRID)
                        box2 = new BoxEntity(SRID, geoTrfFactory.CreateProjector(box2.SRID, SRID, Mallas.ED50).Trf(box2));
                    // A copy of the first non-null box is later expanded in place with Expand.
                    if (box == null) box = box2 == null ? null : new BoxEntity(box2.SRID, box2);
                    else if (box2 != null) box.Expand(box2);
                }
            }

            if (box != null && box.SRID != SRID)
            {
                IGeoTrf geoTrf = geoTrfFactory.CreateProjector(box.SRID, SRID, Mallas.ED50);
                box = new BoxEntity(SRID, geoTrf.Trf(box));
            }
            return box;
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, int SRID, DoubleBox extension, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            ShapeFile shapeFile = GetFile(layerName);
            // Only the query box is inverse-transformed into the file's SRID. The geometries come
            // back in the file's SRID, unlike in GetTransformedGeometries.
            if (shapeFile.SRID != SRID) extension = geoTrfFactory.CreateProjector(shapeFile.SRID, SRID, Mallas.ED50).TrfInv(extension);
            return shapeFile.GetGeometries(extension, true);
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int SRID, DoubleBox extension, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            ShapeFile shapeFile = GetFile(layerName);
            IGeoTrf geoTrf = null;
            if (shapeFile.SRID != SRID)
            {
                geoTrf = geoTrfFactory.CreateProjector(shapeFile.SRID, SRID, Mallas.ED50);
                extension = geoTrf.TrfInv(extension);
            }
            var geometries = shapeFile.GetGeometries(extension, true);
            if (geoTrf != null)
                Transform(geometries, geoTrf);
            return geometries;
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int SRID, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            ShapeFile shapeFile = GetFile(layerName);
            // Here the criteria filter is applied first, and only the matching geometries are
            // reprojected.
            var geometries = shapeFile.GetGeometries(criteria, true);
            if (shapeFile.SRID != SRID)
            {
                IGeoTrf geoTrf = geoTrfFactory.CreateProjector(shapeFile.SRID, SRID, Mallas.ED50);
                Transform(geometries, geoTrf);
            }
            return geometries;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, int SRID, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            var shapeFile = GetFile(layerName);
            var geometries = shapeFile.GetAllGeometries();
            if (shapeFile.SRID != SRID)
            {
                IGeoTrf geoTrf = geoTrfFactory.CreateProjector(shapeFile.SRID, SRID, Mallas.ED50);
                Transform(geometries, geoTrf);
            }
            return geometries;
        }

        public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            // This overload never reprojects, so geometries are returned in the file's own SRID.
            return GetFile(layerName).GetAllGeometries();
        }

        public IGeometryEntity GetGeometry(string layerName, long geometryID, int SRID, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            IGeometryEntity geometry = GetFile(layerName).GetGeometry(geometryID);
            // The projector is built from the geometry's own Shape.SRID, not the file's. The
            // entity is changed in place, and null shapes are returned as they are.
            if (geometry != null && geometry.Shape != null && geometry.Shape.SRID != SRID)
            {
                IGeoTrf geoTrf = geoTrfFactory.CreateProjector(geometry.Shape.SRID, SRID, Mallas.ED50);
                geometry.Shape.ChangeSRID(geoTrf);
            }
            return geometry;
        }

        public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date, Action<VectorData> callback)
        {            
        }

        static void Transform(IEnumerable<IGeometryEntity> geometries, IGeoTrf geoTrf)
        {
            // A null list and entities without a Shape are skipped.
            if (geometries != null)
            {
                foreach (var geometry in geometries)
                {
                    if (geometry.Shape != null) geometry.Shape.ChangeSRID(geoTrf);
                }
            }
        }

        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
        {
            layerName = GetInternalName(layerName);
            // This uses the same criteria query as GetTransformedGeometries but never reprojects.
            return GetFile(layerName).GetGeometries(criteria, true);
        }
        // IEditableVectorProvider -------------------------------

        public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity)
        {
            // In read-only mode creation returns null, and update and delete return false, without
            // reaching the file.
            if (ReadOnly) return null;
            layerName = GetInternalName(layerName);
            return GetFile(layerName).CreateGeometry(newEntity);
        }

        public bool UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            if (ReadOnly) return false;
            layerName = GetInternalName(layerName);
            return GetFile(layerName).UpdateGeometry(entity);
        }

        public bool DeleteGeometry(string layerName, IGeometryEntity entity)
        {
            if (ReadOnly) return false;
            layerName = GetInternalName(layerName);
            return GetFile(layerName).DeleteGeometry(entity);
        }

        public bool LayerModified(string layerName)
        {
            layerName = GetInternalName(layerName);
            return GetFile(layerName).Modified;
        }

        public bool Save(string layerName)
        {
            layerName = GetInternalName(layerName);
            // The result is whatever ShapeFile.Save reports. An unknown layer throws through
            // GetFile.
            return GetFile(layerName).Save();
        }

        /// <summary>
        /// As in the other file providers, saving goes through Save; nothing is done here.
        /// </summary>
        public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
        {
        }

        public void SaveAs(string layerName, string fileName)
        {
            layerName = GetInternalName(layerName);
            // The new file name goes straight to ShapeFile.SaveAs together with a null second
            // argument.
            GetFile(layerName).SaveAs(fileName, null);
        }

        public void UnloadProvider()
        {
            // Each file is unloaded before the list is cleared, so later name lookups throw
            // through GetFile.
            foreach (ShapeFile shapeFile in shapeFiles)
            {
                shapeFile.Unload();
            }
            shapeFiles.Clear();
        }

        public void UnloadFile(string layerName, string file)
        {
            layerName = GetInternalName(layerName);
            // The whole layer is unloaded through UnloadLayer, which maps the name a second time.
            UnloadLayer(layerName);
        }

        public void UnloadLayer(string layerName)
        {
            layerName = GetInternalName(layerName);
            var i = IndexOfFile(layerName);
            // An unknown name is ignored here, whereas GetFile would throw.
            if (i != -1)
            {
                shapeFiles[i].Unload();
                shapeFiles.RemoveAt(i);
            }
        }
        // IEditStepCapable --------------------------------------

        public void NewEditStep(int editStepID)
        {
            // Every edit-step call is forwarded to all loaded files in list order, tables
            // included.
            shapeFiles.ForEach((shapeFile) => shapeFile.NewEditStep(editStepID));
        }

        public void CommitEditStep(EditStepChanges changes)
        {
            shapeFiles.ForEach((shapeFile) => shapeFile.CommitEditStep(changes));
        }

        public void CancelEditStep()
        {
            shapeFiles.ForEach((shapeFile) => shapeFile.CancelEditStep());
        }

        public void Undo(int editStepID, EditStepChanges changes)
        {
            shapeFiles.ForEach((shapeFile) => shapeFile.Undo(editStepID, changes));
        }

        public void Redo(int editStepID, EditStepChanges changes)
        {
            shapeFiles.ForEach((shapeFile) => shapeFile.Redo(editStepID, changes));
        }

        public void ClearAllEditSteps() 
        {            
            shapeFiles.ForEach((shapeFile) => shapeFile.ClearAllEditSteps());
        }

        public void InitializeEditSteps()
        {            
            shapeFiles.ForEach((shapeFile) => shapeFile.InitializeEditSteps());
        }
        // Other -------------------------------------------------

        ShapeFile GetFile(string layerName)
        {
            ShapeFile shapeFile = TryGetFile(layerName);
            if (shapeFile != null) return shapeFile;
            // The thrown message joins MSG_LayerNotFound with the name that was searched for.
            throw new ArgumentException(MSG_LayerNotFound + " " + layerName);
        }

        private ShapeFile TryGetFile(string layerName)
        {
            var i = IndexOfFile(layerName);
            if (i != -1)
                return shapeFiles[i];
            return null;
        }

        int IndexOfFile(string layerName)
        {
            for (int i = 0; i < shapeFiles.Count; i++)
            {
                // The match is on ShapeFile.Name, not on metadata names, and the first
                // case-insensitive match wins.
                if (Helpers.Compare(shapeFiles[i].Name, layerName, true) == 0) return i;
            }
            return -1;
        }

        /// <summary>
        /// A display LayerName is turned into its InternalName. A name with no matching LayerName
        /// passes through unchanged, so callers may pass either form. For example, after
        /// AssignAlias("roads_v2", "Roads"), "Roads" yields "roads_v2".
        /// </summary>
        string GetInternalName(string layerName)
        {
            foreach (var file in shapeFiles)
            {
                if (Helpers.Compare(file.Metadata.LayerName, layerName, true) == 0)
                {
                    return file.Metadata.InternalName;
                }
            }
            return layerName;
        }

        /// <summary>
        /// This flag is shared by all instances and is set only after the container accepted the
        /// registration.
        /// </summary>
        static bool registeredSettings;
    }
}
