/*
 * Exposes one or more DDM map files, plus an optional Access database, as read-only vector layers.
 * Open loads each path into an XMapa kept in a dictionary keyed by full path, resolves an SRID and
 * an MDB, then builds layer metadata from the first loaded map's themes and layers and, when a
 * database is open, from its other tables. Queries resolve a TableInfo by alias or internal name
 * and walk every loaded map, building entities whose 64-bit ID packs the map number and the
 * element ID. Label fields and MDB columns are filled from an in-memory copy of each theme's
 * table. Coordinates are held in one SRID, and boxes and shapes are reprojected for callers that
 * ask in another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using StringComparer = System.StringComparer;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Vector.DDM.DinaMapTypes;
using System.ComponentModel;
using ZenlaVo.Common.Data.Sql.Access;
using ZenlaVo.Common.Data.Sql;
using ArrayList = System.Collections.IEnumerable;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using System.Data;
using System.Data.Common;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources;
using ILogger = ZenlaVo.Common.Types.Interfaces.ILogger;
using INotification = ZenlaVo.Common.Types.Interfaces.INotification;

namespace ZenlaVo.Common.Vector.DDM
{
    using StringDictionary = Dictionary<string, string>;
    using TableInfoDictionary = Dictionary<string, DDMProvider.TableInfo>;

    using DictionaryMapas = Dictionary<string, XMapa>;

    using DataSourceDictionary = Dictionary<string, string>;
    using System.Diagnostics.Contracts;

    /// <summary>
    /// Read-only provider. Open must run before any query, because queries read the map dictionary,
    /// tableInfos and metadatas that Open and the metadata builders fill. LoadSettings, when used,
    /// goes before Open so that Paths and databaseName are set.
    /// </summary>
    public class DDMProvider : IDdmProvider
    {
        /// <summary>
        /// Binds one exposed layer to its source: a theme (Tema), a layer outside any theme (Capa),
        /// or neither for a plain database table. TableName is the database table to read: "@" plus
        /// the theme name for themes, empty for capa layers, and the table's own name for plain
        /// tables.
        /// </summary>
        internal class TableInfo
        {
            public LayerMetadata Metadata { get; set; }
            public XTema Tema { get; set; }
            public XCapa Capa { get; set; }
            public string TableName { get; set; }

            /// <summary>
            /// Set only when the theme's database table has at least one column not starting with
            /// "@"; ReadAttributesFromMDB does nothing unless it is true.
            /// </summary>
            public bool HasColumnsInMDB { get; set; }
            /// <summary>
            /// Whole contents of the theme's table, loaded once in CreateLayerMetadatas and then
            /// filtered in memory for each entity.
            /// </summary>
            public DataTable DataTable { get; set; }

            public override string ToString()
            {
                return TableName;
            }
        }

        /// <summary>
        /// The messages are static fields, not constants. The static constructor hands this type to
        /// Helpers.TranslateMessages before any member is used.
        /// </summary>
        private static string MSG_Select = "Seleccione";
        private static string MSG_DDMFiles = "Archivos DDM";
        private static string MSG_MDBFile = "Seleccione el archivo MDB asociado";
        private static string MSG_MDBFiles = "Archivos MDB";
        private static string MSG_DuplicatedFileIgnored = "DDMProvider: Archivo duplicado ignorado";
        private static string MSG_FileDoesNotExist = "DDMProvider: No existe el archivo";
        private static string MSG_Reading = "Leyendo";
        private static string MSG_LayerNotFound = "No se encontró la capa";
        private static string MSG_SelectMDB = "Seleccione la base de datos asociada a los archivos DDM";
        private static string MSG_IgnoredTemaTopoArc = "Ignorado el tema con topología de arcos";
        private static string MSG_IgnoredArcsInTopoPoints = "Ignorados arcos en tema con topología de puntos";

        static DDMProvider()
        {
            Helpers.TranslateMessages<DDMProvider>();
        }

        private readonly IAssignSRIDService assignSRID;
        private readonly ISelectItem selectItem;
        private readonly ISelectFileService selectFileService;

        public DDMProvider(IOpenFileProvider openFileProvider,
                           ILogger logger,
                           INotification notification,
                           IGeoTrfFactory geoTrfFactory,
                           IAssignSRIDService assignSRID,
                           ISelectItem selectItem,
                           ISelectFileService selectFileService,
                           IDependencyContainer container)
        {
            this.openFileProvider = openFileProvider;
            this.logger = logger;
            this.notification = notification;
            this.geoTrfFactory = geoTrfFactory;
            this.assignSRID = assignSRID;
            this.selectItem = selectItem;
            this.selectFileService = selectFileService;
            // Marks the provider read-only and allows layer reselection; the ReadOnly property
            // reads the flag back from here.
            providerInfo = new VectorProviderInfo { Name = Name, DisplayName = DisplayName, HintAllowReselectLayers = true, ReadOnly = true };
            Layers = new string[0];
            Tables = new string[0];
            // Both lookups ignore case under the current culture, so names that differ only in
            // case refer to the same layer.
            metadatas = new SortedList<string, LayerMetadata>(StringComparer.CurrentCultureIgnoreCase);
            tableInfos = new TableInfoDictionary(StringComparer.CurrentCultureIgnoreCase);
            dic = new DictionaryMapas();
            // registeredSettings is static, so registration runs once per process. If AddComponent
            // throws, the exception is swallowed and the flag stays false, so the next provider
            // that is constructed tries again.
            if (!registeredSettings)
            {
                try
                {
                    container.AddComponent("DDMProviderSettings", typeof(IProviderSettings), typeof(DDMProviderSettings), Lifestyle.Transient);
                    registeredSettings = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Stored MDB path as read by LoadSettings, which may hold %VARIABLES%. StoreSettings
        /// writes it back unchanged when it contains "%".
        /// </summary>
        private string settingsMdb = string.Empty;

        public string[] Paths { get; set; }
        public int ID { get; set; }

        /// <summary>
        /// Packs all Paths into one URI joined by ";" and splits them back from LocalPath, so the
        /// file list travels as a single value.
        /// </summary>
        public Uri Url
        {
            get { return new Uri(Helpers.ListToString(Paths, ";")); }
            set { Paths = value.LocalPath.Split(';'); }
        }

        public string[] Layers { get; private set; }
        public bool Tiled { get { return false; } }
        public string[] Tables { get; private set; }
        public string Name { get { return "DDM"; } }
        public string DisplayName { get { return "Archivos DDM"; } }
        public bool ReadOnly { get { return providerInfo.ReadOnly; } }

        private static bool registeredSettings = false;

        public VectorProviderInfo GetProviderInfo()
        {
            return providerInfo;
        }

        public void StoreSettings(string projectName, VectorProviderProperties properties)
        {
            // Without an earlier LoadSettings, settingsPaths is taken from the current Paths.
            // Unless a path itself holds "%", every path then goes through the relative-path
            // branch.
            if (settingsPaths == null)
            {
                settingsPaths = Paths.ToList();
            }
            // An empty project name gives an empty reference directory for the relative paths.
            var referencePath = string.IsNullOrEmpty(projectName) ? string.Empty : Path.GetDirectoryName(projectName);
            // Each current path keeps its stored form when a stored entry holding "%" resolves to
            // it; every other path is stored relative to the project's directory.
            var storedPaths = Helpers.GetAbsolutePaths(projectName, settingsPaths.Select(Environment.ExpandEnvironmentVariables).ToArray()).ToList();
            var paths = Paths
                        .Select(fileName =>
                        {
                            var index = storedPaths.FindIndex(path => string.Equals(path, fileName, StringComparison.OrdinalIgnoreCase));
                            return index >= 0 && settingsPaths[index].Contains("%") ? settingsPaths[index] : Helpers.RelativePath(referencePath, fileName);
                        })
                        .ToList();
            // The database path is stored relative to the project unless the stored setting used
            // an environment variable; in that case its unexpanded form is kept.
            var mdb = settingsMdb ?? string.Empty;
            if (!mdb.Contains("%"))
            {
                mdb = Helpers.RelativePath(referencePath, databaseName);
            }
            properties.Settings = new DDMProviderSettings
            {
                Settings =
                {
                    MDB = mdb,
                    Paths = paths,
                }
            };
        }

        public void LoadSettings(string projectName, VectorProviderProperties properties)
        {
            // A null settings object leaves all state untouched; a non-null one of another type
            // makes this cast throw. The raw stored forms are kept in settingsPaths and
            // settingsMdb for StoreSettings, while Paths and databaseName get expanded paths
            // resolved against the project's directory.
            var settings = (DDMProviderSettings)properties.Settings;
            if (settings == null) return;
            var referencePath = string.IsNullOrEmpty(projectName) ? string.Empty : Path.GetDirectoryName(projectName);
            settingsPaths = settings.Settings.Paths;
            settingsMdb = settings.Settings.MDB;
            var localSettingsPaths = settingsPaths.Select(Environment.ExpandEnvironmentVariables).ToArray();
            var localSettingsMdb = Environment.ExpandEnvironmentVariables(settingsMdb ?? string.Empty);
            var paths = Helpers.GetAbsolutePaths(projectName, localSettingsPaths);
            databaseName = Helpers.AbsolutePath(referencePath, localSettingsMdb);
            Paths = paths.ToArray();
        }

        /// <summary>
        /// Shows a file picker filtered to *.ddm with the translated caption. Whether files were
        /// chosen is whatever openFileProvider reports.
        /// </summary>
        public bool ConfigureOpen()
        {
            var caption = MSG_Select + " " + MSG_DDMFiles;
            var filter = MSG_DDMFiles + " (*.ddm)|*.ddm";
            return openFileProvider.Open(this, caption, filter, true);
        }

        public bool Open()
        {
            // Returns false only when there are no paths. Every other route through Open returns
            // true, even when none of the files exists.
            if (Paths == null || Paths.Length == 0) return false;
            // Metadata is rebuilt on each Open, but dic is not cleared, so maps from earlier calls
            // stay loaded and keep their numbers.
            tableInfos.Clear();
            metadatas.Clear();
            // The SRID comes from a global.dmsrid file next to the first path, and 0 means none
            // was read. In that case assignSRID is asked to provide one for all paths and the file
            // is read again. If the result is still 0, 23030 is used.
            var srid = ReadSRID(Paths[0]);
            if (srid == 0)
            {
                assignSRID.AssignSRID(Paths, true);
                srid = ReadSRID(Paths[0]);
            }
            ddmSrid = srid == 0 ? 23030 : srid;
            // A null databaseName means no MDB has been chosen yet, so candidates are gathered
            // from the files' directories. An empty string, set at the end of a previous Open that
            // found no database, counts as a choice and skips the search.
            var emptyMdb = databaseName == null;
            // activeDirs holds each directory once, case-insensitively, so files that share a
            // folder scan its *.mdb files only once.
            var activeDirs = new StringDictionary(StringComparer.CurrentCultureIgnoreCase);
            var mdbFileNames = new List<string>();
            XMapa firstMapa = null;
            foreach (var fileName in Paths)
            {
                // A missing file is logged and skipped instead of failing the whole open.
                if (!File.Exists(fileName))
                {
                    var msg1 = MSG_FileDoesNotExist + " " + fileName;
                    logger.Log(LoggerLevel.Warning, msg1);
                    continue;
                }
                var fileFullName = Path.GetFullPath(fileName);
                // Files are keyed by their full path, so the same file reached through two
                // relative paths is opened once; dic is not cleared, so a file already loaded by
                // an earlier Open is not opened again, but its map is still used.
                if (dic.ContainsKey(fileFullName))
                {
                    var msg2 = MSG_DuplicatedFileIgnored + " " + fileName;
                    logger.Log(LoggerLevel.Warning, msg2);
                    if (firstMapa == null) firstMapa = dic[fileFullName];
                    continue;
                }
                if (emptyMdb)
                {
                    var dir = Path.GetDirectoryName(fileFullName);
                    if (!activeDirs.ContainsKey(dir))
                    {
                        activeDirs.Add(dir, dir);
                        mdbFileNames.AddRange(Directory.GetFiles(dir, "*.mdb"));
                    }
                }
                // The map is registered in dic before it is read. firstMapa is the map whose
                // themes and layers define every layer.
                var mapa = new XMapa();
                dic[fileFullName] = mapa;
                if (firstMapa == null) firstMapa = mapa;
                // notif is a field so that mapa_Notify can report progress and close the region.
                // The finally block detaches the handler and disposes notif only if the
                // end-of-read event has not already done so.
                notif = notification.Begin(MSG_Reading + " " + fileFullName);
                mapa.Notify += mapa_Notify;
                try
                {
                    mapa.Open(fileFullName);
                }
                finally
                {
                    mapa.Notify -= mapa_Notify;
                    if (notif != null)
                    {
                        notif.Dispose();
                        notif = null;
                    }
                }
                // maxIDMapa only grows, so each loaded map gets a distinct number starting at 1
                // within this provider. That number becomes the high 32 bits of every entity ID
                // from the map.
                mapa.IDMapa = ++maxIDMapa;
            }
            // No readable file: return with the metadata empty and no database opened.
            if (firstMapa == null) return true;
            if (emptyMdb)
            {
                // With no *.mdb beside any file, the user browses for one, starting at the first
                // map's folder. SelectMDB then takes a single candidate directly and asks the user
                // only when there are several.
                if (mdbFileNames.Count == 0)
                {
                    var fileName = SelectMDBFromDisc(Path.GetDirectoryName(firstMapa.FileName));
                    if (fileName != null) mdbFileNames.Add(fileName);
                }
                databaseName = SelectMDB(mdbFileNames);
            }
            // The database object is rebuilt on every Open, from the Jet OLE DB provider and the
            // chosen path.
            database = null;
            if (!string.IsNullOrEmpty(databaseName))
            {
                connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=False;Data Source=" + databaseName;
                database = new AccessDatabase { ConnectionString = connectionString };
            }
            else
            {
                // An empty string instead of null records "no database", so the next Open does not
                // search again.
                databaseName = "";
            }
            if (database == null)
            {
                CreateLayerMetadatas(firstMapa, null);
            }
            else
            {
                using (var con = database.OpenConnection())
                {
                    // Layer metadata must be created before table metadata, because
                    // CreateTableMetadatas skips any name already held in metadatas.
                    CreateLayerMetadatas(firstMapa, con);
                    CreateTableMetadatas(con);
                }
            }
            return true;
        }

        public void UnloadProvider()
        {
        }

        private string SelectMDBFromDisc(string root)
        {
            var msgMDBFiles = MSG_MDBFiles + " (*.mdb)|*.mdb";
            var fileNames = selectFileService.Execute(MSG_MDBFile, msgMDBFiles, root, false);
            // Anything other than exactly one chosen file, including a cancel, counts as no
            // choice.
            if (fileNames == null || fileNames.Length != 1) return null;
            return fileNames[0];
        }

        private string SelectMDB(List<string> mdbs)
        {
            // A null or empty list gives null, which Open turns into an empty databaseName.
            if (mdbs == null || mdbs.Count == 0) return null;
            if (mdbs.Count == 1) return mdbs[0];
            return selectItem.Select(null, MSG_SelectMDB, mdbs, null) as string;
        }

        /// <summary>
        /// Builds one layer for each theme of the first map and one for each layer (Capa) of that
        /// map that belongs to no theme. con is null when there is no database, and theme layers
        /// then get only the built-in and label attributes.
        /// </summary>
        private void CreateLayerMetadatas(XMapa firstMapa, ISqlConnection con)
        {
            var layers = new List<string>();
            // These four AttributeInfo objects are shared by every layer's attribute list and are
            // always its first four entries. Theme layers follow them with the label fields @ID0,
            // @ID1 and so on, then with the MDB columns.
            var IDMAttr = new AttributeInfo { Name = "@IDM", TypeFullName = "System.String", ReadOnly = true };
            var IDM1Attr = new AttributeInfo { Name = "@IDM1", TypeFullName = "System.String", ReadOnly = true };
            var IDAttr = new AttributeInfo { Name = "ID", TypeFullName = "System.Int64", ReadOnly = true };
            var EtiqAttr = new AttributeInfo { Name = "@Etiq", TypeFullName = "System.String", ReadOnly = true };
            foreach (var tema in firstMapa.Temas.Values)
            {
                var tableName = tema.Nombre;
                layers.Add(tableName);
                var type = GeometryType.None;
                // A theme's topology picks its geometry type; any other topology stays None.
                if (tema.DdmTema.Topo == Topologia.Sin_topologia)
                {
                    type = GeometryType.Polygon;
                }
                else if (tema.DdmTema.Topo == Topologia.Arcos)
                {
                    type = GeometryType.Line;
                }
                else if (tema.DdmTema.Topo == Topologia.Puntos)
                {
                    type = GeometryType.Point;
                }
                var metadata = new LayerMetadata
                                   {
                                       InternalName = tableName,
                                       EntityType = type,
                                       ReadOnly = true,
                                       CanOverlap = true,
                                       SRID = ddmSrid,
                                       CanConfigureLayer = false,
                                       CanSave = false,
                                       CanSaveAs = false,
                                       CanExportToShape = true,
                                       CanExportToKML = true,
                                       CanExportToCroquis = true,
                                   };
                var tableInfo = new TableInfo
                                    {
                                        Metadata = metadata,
                                        Tema = tema,
                                        TableName = "@" + tableName
                                    };
                // Add throws on a name already present. Two themes, or a theme and a capa, whose
                // names are equal ignoring case therefore make the whole Open fail.
                metadatas.Add(tableName, metadata);
                tableInfos.Add(tableName, tableInfo);
                var attributeInfos = new List<AttributeInfo> { IDMAttr, IDM1Attr, IDAttr, EtiqAttr };
                // NumCamposEtiq label fields become @ID0 to @ID(n-1). With 3 fields they are @ID0,
                // @ID1 and @ID2, filled later from the label split on ':'.
                for (var i = 0; i < tema.NumCamposEtiq; i++)
                {
                    var IDAttr2 = new AttributeInfo { Name = "@ID" + i, TypeFullName = "System.String", ReadOnly = true };
                    attributeInfos.Add(IDAttr2);
                }
                if (con != null)
                {
                    var columns = con.GetColumns(tableInfo.TableName);
                    foreach (var column in columns)
                    {
                        // Columns starting with "@" are left out, among them the keys
                        // ReadAttributesFromMDB filters on. Only the remaining columns become
                        // attributes.
                        if (!column.Name.StartsWith("@"))
                        {
                            var attr = new AttributeInfo
                                           {
                                               Name = column.Name,
                                               TypeFullName = column.DataType.FullName,
                                               ReadOnly = true
                                           };
                            attributeInfos.Add(attr);
                            tableInfo.HasColumnsInMDB = true;
                        }
                    }
                    if (tableInfo.HasColumnsInMDB)
                    {
                        // The table is read once here, with its schema so that column types and
                        // keys are set, and kept in memory. Each entity later picks its row from
                        // this copy instead of querying the database.
                        var sqlText = "SELECT * FROM [" + tableInfo.TableName + "]";
                        using (var cmd = con.CreateAdapter(sqlText))
                        {
                            var dataTable = new DataTable(tableInfo.TableName);
                            cmd.FillSchema(dataTable, SchemaType.Source);
                            cmd.Fill(dataTable);
                            tableInfo.DataTable = dataTable;
                        }
                    }
                }
                metadata.AttributeInfos = attributeInfos.ToArray();
            }
            foreach (var capa in firstMapa.Capas.Values)
            {
                // Only layers outside every theme become separate layers; their geometry type is
                // decided below.
                if (capa.Temas.Count > 0) continue;
                var type = GeometryType.None;
                foreach (var mapa in dic.Values)
                {
                    // This looks up every map by the first map's layer ID; maps without that layer
                    // are passed over. Arcs take precedence over texts, and the first map holding
                    // either one decides the type.
                    var capa2 = mapa.Capas.Values.FirstOrDefault(c => c.ID == capa.ID);
                    if (capa2 == null) continue;
                    if (capa2.IxA.Count > 0)
                    {
                        type = GeometryType.Line;
                        break;
                    }
                    if (capa2.IxT.Count > 0)
                    {
                        type = GeometryType.Point;
                        break;
                    }
                }
                // A layer with no arcs and no texts in any loaded map is not exposed.
                if (type == GeometryType.None) continue;
                var tableName = capa.Nombre;
                layers.Add(tableName);
                var metadata = new LayerMetadata
                                   {
                                       InternalName = tableName,
                                       EntityType = type,
                                       ReadOnly = true,
                                       CanOverlap = true,
                                       SRID = ddmSrid,
                                       CanConfigureLayer = false,
                                       CanSave = false,
                                       CanSaveAs = false,
                                       CanExportToShape = true,
                                       CanExportToKML = true,
                                       CanExportToCroquis = true,
                                   };
                // An empty TableName and no MDB columns: these layers carry only the four built-in
                // attributes.
                var tableInfo = new TableInfo
                                    {
                                        Metadata = metadata,
                                        Capa = capa,
                                        TableName = ""
                                    };
                metadatas.Add(tableName, metadata);
                tableInfos.Add(tableName, tableInfo);
                var attributeInfos = new List<AttributeInfo> { IDMAttr, IDM1Attr, IDAttr, EtiqAttr };
                metadata.AttributeInfos = attributeInfos.ToArray();
            }
            // Layers lists the theme names first, then the extra layer names, each in the order
            // the first map enumerates them.
            Layers = layers.ToArray();
        }

        /// <summary>
        /// Exposes the MDB tables and views whose names do not start with "@" as non-browsable
        /// attribute-only layers of type None. Names that already match a layer are skipped.
        /// </summary>
        private void CreateTableMetadatas(ISqlConnection con)
        {
            var tables = new List<string>();
            // This local list of table and view names hides the tableInfos field, which is reached
            // through this.tableInfos below.
            var tableInfos = new List<string>();
            tableInfos.AddRange(con.GetTables());
            tableInfos.AddRange(con.GetViews());
            foreach (var tableInfo in tableInfos)
            {
                if (!tableInfo.StartsWith("@"))
                {
                    // ContainsKey also drops a name listed both as a table and as a view, and any
                    // table named like an existing layer.
                    if (!metadatas.ContainsKey(tableInfo))
                    {
                        tables.Add(tableInfo);
                        var metadata = new LayerMetadata
                                           {
                                               InternalName = tableInfo,
                                               EntityType = GeometryType.None,
                                               ReadOnly = true,
                                               Browsable = false,
                                           };
                        var table = new TableInfo
                                        {
                                            Metadata = metadata,
                                            TableName = metadata.InternalName
                                        };
                        metadatas.Add(tableInfo, metadata);
                        this.tableInfos.Add(tableInfo, table);
                        var columns = con.GetColumns(tableInfo);
                        metadata.AttributeInfos = columns.Select(column => new AttributeInfo
                                                                               {
                                                                                   Name = column.Name,
                                                                                   TypeFullName = column.DataType.FullName,
                                                                                   ReadOnly = true
                                                                               }).ToArray();
                    }
                }
            }
            // Tables replaces the earlier list. It is set only on an Open that has a database.
            Tables = tables.ToArray();
        }

        /// <summary>
        /// Runs Open synchronously on the calling thread, then calls back with its result. An
        /// exception from Open reaches the caller, and the callback is not invoked.
        /// </summary>
        public void OpenAsync(object userData, OpenAsyncCallback callback)
        {
            var result = Open();
            callback(new OpenAsyncState { UserData = userData, Provider = this, Result = result });
        }

        /// <summary>
        /// Sets the display name that GetMetadata and GetInternalName use to resolve layers. An
        /// unknown internal name is ignored.
        /// </summary>
        public void AssignAlias(string internalLayerName, string alias)
        {
            LayerMetadata metadata;
            if (metadatas.TryGetValue(internalLayerName, out metadata))
            {
                metadata.LayerName = alias;
            }
        }

        public bool CreateLayer(LayerMetadata layerMetadata)
        {
            return false;
        }

        public void ModifyLayer(string layerName, LayerMetadata layerMetadata)
        {
        }

        /// <summary>
        /// Matches on LayerName, the alias, not on InternalName, and returns null when no alias
        /// matches.
        /// </summary>
        public LayerMetadata GetMetadata(string layerName)
        {
            return metadatas.Values.FirstOrDefault(metadata => Helpers.Compare(metadata.LayerName, layerName, true) == 0);
        }

        /// <summary>
        /// Union of the bounding rectangles of every loaded map, including maps from earlier Opens.
        /// It is taken in the DDM SRID and reprojected when srid differs. Returns null when no map
        /// is loaded.
        /// </summary>
        public DoubleBox GetTotalExtension(int srid)
        {
            if (dic.Count == 0) return null;
            XRect total = null;
            foreach (var mapa in dic.Values)
            {
                if (total == null)
                {
                    total = new XRect(mapa);
                }
                else
                {
                    total.Union(mapa);
                }
            }
            if (total == null) return null;
            DoubleBox totalBox = new DoubleBox(total.X1, total.Y1, total.X2, total.Y2);
            totalBox = TransformBox(ddmSrid, srid, totalBox);
            return totalBox;
        }

        /// <summary>
        /// The layer name is not used: every layer reports the extent of all maps.
        /// </summary>
        public DoubleBox GetExtension(string layerName, int srid)
        {
            return GetTotalExtension(srid);
        }

        public DoubleBox GetExtension(string layerName, int srid, IDictionary<string, string> criteria,
                                      DateTime? date)
        {
            // Uses the criteria search, so it builds every entity of the layer and unions the
            // boxes of those that match and have a shape. The aggregate starts from null, so the
            // first box is unioned with null.
            var tableInfo = GetTableInfo(layerName);
            var extension = FindGeometries(tableInfo, criteria).
                Where(entity => entity.Shape != null).
                Aggregate((DoubleBox)null,
                         (current, entity) => DoubleBox.Union(current, entity.Shape.Box));
            if (ddmSrid != srid)
            {
                extension = geoTrfFactory.CreateProjector(ddmSrid, srid, Mallas.UTM_ED50_Canarias).Trf(extension);
            }
            return extension;
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            // The query box is reprojected into the DDM SRID, but the returned shapes stay in the
            // DDM SRID; GetTransformedGeometries also reprojects the shapes.
            if (srid != ddmSrid)
            {
                extension = geoTrfFactory.CreateProjector(srid, ddmSrid, Mallas.UTM_ED50_Canarias).Trf(extension);
            }
            var tableInfo = GetTableInfo(layerName);
            return FindGeometries(tableInfo, extension);
        }

        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            IGeoTrf geoTrf = null;
            // When the SRIDs match, no projector is made and the shapes are returned as built.
            if (srid != ddmSrid)
            {
                geoTrf = geoTrfFactory.CreateProjector(srid, ddmSrid, Mallas.UTM_ED50_Canarias);
                extension = geoTrf.Trf(extension);
            }
            var tableInfo = GetTableInfo(layerName);
            var geometries = FindGeometries(tableInfo, extension);
            if (geoTrf != null)
            {
                geoTrf.CreateProjector(ddmSrid, srid, Mallas.UTM_ED50_Canarias);
                foreach (IGeometryEntity geometryEntity in geometries)
                {
                    geometryEntity.Shape.ChangeSRID(geoTrf);
                }
            }
            return geometries;
        }

        /// <summary>
        /// Filters every entity in every map by the criteria, then reprojects each shape from the
        /// DDM SRID to srid when the two differ.
        /// </summary>
        public IList<IGeometryEntity> GetTransformedGeometries(string layerName, int srid, IDictionary<string, string> criteria, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            var geometries = FindGeometries(tableInfo, criteria);
            if (srid != ddmSrid)
            {
                var geoTrf = geoTrfFactory.CreateProjector(ddmSrid, srid, Mallas.UTM_ED50_Canarias);
                foreach (IGeometryEntity geometryEntity in geometries)
                {
                    geometryEntity.Shape.ChangeSRID(geoTrf);
                }
            }
            return geometries;
        }

        /// <summary>
        /// Uses the total extent of all maps in srid as the query box, so every entity of the layer
        /// that overlaps it is returned.
        /// </summary>
        public IList<IGeometryEntity> GetAllGeometries(string layerName, int srid, DateTime? date)
        {
            return GetTransformedGeometries(layerName, srid, GetExtension(layerName, srid), date);
        }

        /// <summary>
        /// Same as the overload above, but in the DDM SRID, so no reprojection takes place.
        /// </summary>
        public IList<IGeometryEntity> GetAllGeometries(string layerName, DateTime? date)
        {
            return GetTransformedGeometries(layerName, ddmSrid, GetExtension(layerName, ddmSrid), date);
        }

        /// <summary>
        /// Attribute-only tables have no geometries, so they return null before the ID is decoded.
        /// </summary>
        public IGeometryEntity GetGeometry(string layerName, long geometryID, int srid, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            if (tableInfo.Metadata.EntityType == GeometryType.None) return null;
            return FindGeometry(tableInfo, geometryID);
        }

        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
        {
            var tableInfo = GetTableInfo(layerName);
            // Geometry layers are filtered in memory by exact string match. Only layers of type
            // None query the database.
            if (tableInfo.Metadata.EntityType != GeometryType.None)
            {
                return FindGeometries(tableInfo, criteria);
            }
            var result = new List<IGeometryEntity>();
            // Without a database the result is empty.
            if (database == null) return result;
            using (var con = database.OpenConnection())
            {
                var filter = string.Empty;
                // Each criterion becomes one bracketed test, joined by AND. Column names go in []
                // with ] doubled. A value goes in unquoted only when the attribute is numeric and
                // the value parses as an invariant-culture number; otherwise it is quoted with '
                // doubled. For example {NAME: O'Neil, AREA: 12.5} gives ([NAME]='O''Neil') AND
                // ([AREA]=12.5). Empty criteria give no WHERE clause.
                foreach (var pair in criteria)
                {
                    if (filter != string.Empty) filter += " AND ";
                    var column = "[" + (pair.Key ?? string.Empty).Replace("]", "]]") + "]";
                    var attributeInfo = tableInfo.Metadata.TryGetAttributeInfo(pair.Key);
                    double number;
                    if (attributeInfo != null && Helpers.TypeIsNumeric(attributeInfo.Type) &&
                        double.TryParse(pair.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        filter = filter + "(" + column + "=" + pair.Value + ")";
                    }
                    else
                    {
                        filter = filter + "(" + column + "='" + (pair.Value ?? string.Empty).Replace("'", "''") + "')";
                    }
                }
                var sql = "SELECT * FROM [" + tableInfo.TableName + "]" + (filter == string.Empty ? string.Empty : " WHERE " + filter);
                using (var cmd = con.CreateAdapter(sql))
                {
                    using (var t = new DataTable(tableInfo.TableName))
                    {
                        cmd.Fill(t);
                        foreach (DataRow row in t.Rows)
                        {
                            // Rows become entities without geometry. Values are copied by
                            // position, so the SELECT * column order must match the order of
                            // AttributeInfos, which came from GetColumns.
                            var geometryEntity = new GeometryEntity(null);
                            result.Add(geometryEntity);
                            geometryEntity.Attributes = new object[tableInfo.Metadata.AttributeInfos.Length];
                            for (int i = 0; i < geometryEntity.Attributes.Length; i++)
                            {
                                geometryEntity.Attributes[i] = row.ItemArray[i];
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the database path, when one is set, followed by every loaded DDM file, whatever
        /// the layer.
        /// </summary>
        public string[] GetFiles(string layerName)
        {
            var fileNames = new List<string>();
            if (!string.IsNullOrEmpty(databaseName))
            {
                fileNames.Add(databaseName);
            }
            fileNames.AddRange(dic.Keys);
            return fileNames.ToArray();
        }

        public void UnloadFile(string layerName, string file)
        {
        }

        public override string ToString()
        {
            return Name;
        }

        #region Privado

        /// <summary>
        /// Acts only while a notification region is open. A progress message goes out only when the
        /// percentage changes, and prevPct starts at -1 so the first report is always sent. The
        /// end-of-read event closes the region and clears notif, which tells Open's finally block
        /// not to dispose it again.
        /// </summary>
        private void mapa_Notify(object sender, XMapa.NotifyEventArgs e)
        {
            if (notif == null) return;
            switch (e.Action)
            {
                case XMapa.NotifyAction.ProgressReadDDM:
                    var currentPct = e.CurrentItem * 100 / e.MaxItems;
                    if (prevPct != currentPct)
                    {
                        var message = MSG_Reading + " " + e.FileName + " " + currentPct + " %";
                        notif.SendMessage(message);
                        prevPct = currentPct;
                    }
                    break;
                case XMapa.NotifyAction.EndReadDDM:
                    notif.Dispose();
                    notif = null;
                    break;
            }
        }

        /// <summary>
        /// Looks for global.dmsrid in the file's directory; callers treat a result of 0 as no SRID.
        /// </summary>
        private static int ReadSRID(string fileName)
        {
            string directory = Path.GetDirectoryName(fileName);
            string file = Path.Combine(directory, "global.dmsrid");
            return SridFileSettings.ReadSRID(file, null);
        }

        /// <summary>
        /// Walks every loaded map and finds the layer's theme or capa there by name. It queries
        /// that element's spatial index with the box and keeps the entities whose own box overlaps
        /// it. Entities are fully built, MDB attributes included, before the overlap test. Maps
        /// lacking the theme or capa contribute nothing.
        /// </summary>
        private List<IGeometryEntity> FindGeometries(TableInfo tableInfo, DoubleBox extension)
        {
            var result = new List<IGeometryEntity>();
            foreach (var mapa in dic.Values)
            {
                if (tableInfo.Tema != null)
                {
                    var tema = FindTema(mapa, tableInfo.Metadata.InternalName);
                    if (tema != null)
                    {
                        if (tema.DdmTema.Topo == Topologia.Sin_topologia)
                        {
                            var entities = tema.IxR.Query(extension).
                                Cast<XRecin>().
                                Select(recin => GetPolygonEntity(recin, tableInfo)).
                                Where(entity => extension.Overlaps(entity.Shape.Box));
                            result.AddRange(entities);
                        }
                        else if (tema.DdmTema.Topo == Topologia.Puntos)
                        {
                            // Point themes collect the texts of each of the theme's capas. Arcs in
                            // those capas are not returned; each such capa only produces a warning
                            // per query.
                            foreach (var capa in tema.Capas)
                            {
                                var entities = capa.IxT.Query(extension).
                                    Cast<XTexto>().
                                    Select(text => GetPointEntity(tema, text, tableInfo)).
                                    Where(entity => extension.Overlaps(entity.Shape.Box));
                                result.AddRange(entities);
                                if (capa.IxA.Count > 0)
                                {
                                    logger.Log(LoggerLevel.Warning, MSG_IgnoredArcsInTopoPoints + ": " + tema.Nombre);
                                }
                            }
                        }
                        else if (tema.DdmTema.Topo == Topologia.Arcos)
                        {
                            // Arc-topology themes never return entities; each query logs one
                            // warning per map.
                            logger.Log(LoggerLevel.Warning, MSG_IgnoredTemaTopoArc + ": " + tema.Nombre);
                            continue;
                        }
                    }
                }
                else if (tableInfo.Capa != null)
                {
                    var capa = FindCapa(mapa, tableInfo.Metadata.InternalName);
                    if (capa != null)
                    {
                        if (tableInfo.Metadata.EntityType == GeometryType.Line)
                        {
                            var entities = capa.IxA.Query(extension).
                                Cast<XArco>().
                                Select(arco => GetLineEntity(arco, tableInfo)).
                                Where(entity => extension.Overlaps(entity.Shape.Box));
                            result.AddRange(entities);
                        }
                        else if (tableInfo.Metadata.EntityType == GeometryType.Point)
                        {
                            var entities = capa.IxT.Query(extension).
                                Cast<XTexto>().
                                Select(text => GetPointEntity(null, text, tableInfo)).
                                Where(entity => extension.Overlaps(entity.Shape.Box));
                            result.AddRange(entities);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same layout as the box search, but it reads every element through QueryAll and keeps
        /// those whose attributes match all criteria, so each query builds every entity of the
        /// layer.
        /// </summary>
        private List<IGeometryEntity> FindGeometries(TableInfo tableInfo, IDictionary<string, string> criteria)
        {
            var result = new List<IGeometryEntity>();
            foreach (var mapa in dic.Values)
            {
                if (tableInfo.Tema != null)
                {
                    var tema = FindTema(mapa, tableInfo.Metadata.InternalName);
                    if (tema != null)
                    {
                        if (tema.DdmTema.Topo == Topologia.Sin_topologia)
                        {
                            var entities =
                                tema.IxR.QueryAll().Cast<XRecin>().Select(recin => Match(recin, tableInfo, criteria)).
                                    Where(entity => entity != null);
                            result.AddRange(entities);
                        }
                        else if (tema.DdmTema.Topo == Topologia.Puntos)
                        {
                            var entities = tema.Capas.SelectMany(capa => capa.IxT.QueryAll().Cast<XTexto>(),
                                                                 (capa, text) => Match(tema, text, tableInfo, criteria)).
                                Where(entity => entity != null);
                            result.AddRange(entities);
                        }
                        else if (tema.DdmTema.Topo == Topologia.Arcos)
                        {
                            logger.Log(LoggerLevel.Warning, MSG_IgnoredTemaTopoArc + ": " + tema.Nombre);
                            continue;
                        }
                    }
                }
                else if (tableInfo.Capa != null)
                {
                    var capa = FindCapa(mapa, tableInfo.Metadata.InternalName);
                    if (capa != null)
                    {
                        if (tableInfo.Metadata.EntityType == GeometryType.Line)
                        {
                            var entities =
                                capa.IxA.QueryAll().Cast<XArco>().Select(arco => Match(arco, tableInfo, criteria)).
                                    Where(entity => entity != null);
                            result.AddRange(entities);
                        }
                        else if (tableInfo.Metadata.EntityType == GeometryType.Point)
                        {
                            var entities =
                                capa.IxT.QueryAll().Cast<XTexto>().Select(text => Match(null, text, tableInfo, criteria)).
                                    Where(entity => entity != null);
                            result.AddRange(entities);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Splits the ID built by the Get*Entity methods: the low 32 bits are the element ID and
        /// the high 32 bits the map number. For example, map 2 and element 5 give 8589934597, which
        /// decodes back to mapaID 2 and entID 5. A map that is not loaded, or an element not found,
        /// gives null.
        /// </summary>
        private IGeometryEntity FindGeometry(TableInfo tableInfo, long geometryID)
        {
            int entID = (int)(geometryID & 0xFFFFFFFFL);
            int mapaID = (int)(geometryID >> 32);
            var mapa = FindMapa(mapaID);
            if (mapa == null) return null;
            if (tableInfo.Tema != null)
            {
                var tema = FindTema(mapa, tableInfo.Metadata.InternalName);
                if (tema != null)
                {
                    if (tema.DdmTema.Topo == Topologia.Sin_topologia)
                    {
                        return tema.IxR.QueryAll().
                            Cast<XRecin>().Where(recin => recin.ID == entID).
                            Select(recin => GetPolygonEntity(recin, tableInfo)).FirstOrDefault();
                    }
                    if (tema.DdmTema.Topo == Topologia.Puntos)
                    {
                        return tema.Capas.SelectMany(capa => capa.IxT.QueryAll().Cast<XTexto>(),
                                                     (capa, text) => text).
                            Where(text => text.ID == entID).Select(
                            text => GetPointEntity(tema, text, tableInfo)).FirstOrDefault();
                    }
                    if (tema.DdmTema.Topo == Topologia.Arcos)
                    {
                        logger.Log(LoggerLevel.Warning, MSG_IgnoredTemaTopoArc + ": " + tema.Nombre);
                    }
                }
            }
            else if (tableInfo.Capa != null)
            {
                var capa = FindCapa(mapa, tableInfo.Metadata.InternalName);
                if (capa != null)
                {
                    if (tableInfo.Metadata.EntityType == GeometryType.Line)
                    {
                        return capa.IxA.QueryAll().Cast<XArco>().Where(arco => arco.ID == entID).
                            Select(arco => GetLineEntity(arco, tableInfo)).FirstOrDefault();
                    }
                    if (tableInfo.Metadata.EntityType == GeometryType.Point)
                    {
                        return capa.IxT.QueryAll().Cast<XTexto>().Where(text => text.ID == entID).
                            Select(text => GetPointEntity(null, text, tableInfo)).FirstOrDefault();
                    }
                }
            }
            return null;
        }

        private GeometryEntity GetPolygonEntity(XRecin recin, TableInfo tableInfo)
        {
            // Putting IDMapa in the high half and the element ID in the low half keeps elements
            // with the same ID in different maps distinct; FindGeometry reverses the packing.
            long id = ((long)recin.Mapa.IDMapa << 32) + recin.ID;
            // The islands go in first and the outer ring is added last. GetLine builds the rings
            // with SRID 0, while the polygon itself carries ddmSrid.
            var islets = recin.ListIslas.Select(GetLine);

            var polygon = new DoublePolygon(ddmSrid, islets);

            polygon.Add(GetLine(recin));
            var metadata = tableInfo.Metadata;
            var entity = new GeometryEntity(polygon)
                             {
                                 ID = id,
                                 Attributes = new object[metadata.AttributeInfos.Length],
                             };
            // Every "@" attribute is preset to an empty string, so a label field with no value
            // reads as "" and not null. Other attributes stay null unless they are set below.
            foreach (var attr in metadata.AttributeInfos)
            {
                if (attr.Name.StartsWith("@"))
                {
                    metadata.SetValue(entity, attr.Name, "");
                }
            }
            metadata.SetValue(entity, "@IDM", recin.Mapa.IDM);
            metadata.SetValue(entity, "@IDM1", recin.Mapa.IDM1);
            metadata.SetValue(entity, "ID", id);
            // Only the first label is used. For example, a label "12:A7" with three label fields
            // sets @Etiq to "12:A7", @ID0 to "12" and @ID1 to "A7", and leaves @ID2 empty; parts
            // beyond the field count are dropped. MDB attributes are looked up by the label's own
            // ID, not the polygon's.
            if (recin.ListEtiq != null && recin.ListEtiq.Count > 0)
            {
                var text = recin.ListEtiq[0];
                var tag = text.Texto;
                metadata.SetValue(entity, "@Etiq", tag);
                var IDs = tag.Split(':');
                for (var i = 0; i < IDs.Length && i < recin.Tema.NumCamposEtiq; i++)
                {
                    metadata.SetValue(entity, "@ID" + i, IDs[i]);
                }
                ReadAttributesFromMDB(tableInfo, entity, recin.Mapa, text.ID);
            }
            return entity;
        }

        /// <summary>
        /// Line entities carry only the map keys and the packed ID; arcs have no label and no MDB
        /// lookup.
        /// </summary>
        private GeometryEntity GetLineEntity(XArco arco, TableInfo tableInfo)
        {
            long geometryID = ((long)arco.Mapa.IDMapa << 32) + arco.ID;
            var points = arco.Points.Select(p => new DoublePoint(p.X, p.Y));
            var line = new DoubleLine(ddmSrid, points);
            var metadata = tableInfo.Metadata;
            var entity = new GeometryEntity(line)
                             {
                                 ID = geometryID,
                                 Attributes = new object[metadata.AttributeInfos.Length],
                             };
            foreach (var attr in metadata.AttributeInfos)
            {
                if (attr.Name.StartsWith("@"))
                {
                    metadata.SetValue(entity, attr.Name, "");
                }
            }
            metadata.SetValue(entity, "@IDM", arco.Mapa.IDM);
            metadata.SetValue(entity, "@IDM1", arco.Mapa.IDM1);
            metadata.SetValue(entity, "ID", geometryID);
            return entity;
        }

        private GeometryEntity GetPointEntity(XTema tema, XTexto texto, TableInfo tableInfo)
        {
            long id = ((long)texto.Mapa.IDMapa << 32) + texto.ID;
            var point = new DoublePoint(ddmSrid, texto.Punto.X, texto.Punto.Y);
            var metadata = tableInfo.Metadata;
            var entity = new GeometryEntity(point)
                             {
                                 ID = id,
                                 Attributes = new object[metadata.AttributeInfos.Length],
                             };
            foreach (var attr in metadata.AttributeInfos)
            {
                if (attr.Name.StartsWith("@"))
                {
                    metadata.SetValue(entity, attr.Name, "");
                }
            }
            metadata.SetValue(entity, "@IDM", texto.Mapa.IDM);
            metadata.SetValue(entity, "@IDM1", texto.Mapa.IDM1);
            metadata.SetValue(entity, "ID", id);
            var tag = texto.Texto;
            metadata.SetValue(entity, "@Etiq", tag);
            // tema is null for capa layers. So only texts of point-topology themes split into
            // label fields and read MDB attributes; other points keep just @Etiq and the map keys.
            if (tema != null && tema.DdmTema.Topo == Topologia.Puntos)
            {
                var IDs = tag.Split(':');
                for (var i = 0; i < IDs.Length && i < tema.NumCamposEtiq; i++)
                {
                    metadata.SetValue(entity, "@ID" + i, IDs[i]);
                }
                ReadAttributesFromMDB(tableInfo, entity, texto.Mapa, texto.ID);
            }
            return entity;
        }

        private static void ReadAttributesFromMDB(TableInfo tableInfo, IGeometryEntity entity, XMapa mapa, int idsharp)
        {
            if (!tableInfo.HasColumnsInMDB) return;
            var dataTable = tableInfo.DataTable;
            if (dataTable == null || idsharp < 1) return;
            string filter = string.Format("[@IDM]='{0}' AND [@IDM1]='{1}' AND [@ID#]={2}", mapa.IDM, mapa.IDM1, idsharp);
            var rows = dataTable.Select(filter);
            if (rows.Length == 0) return;
            var row = rows[0];
            var metadata = tableInfo.Metadata;
            foreach (var attr in metadata.AttributeInfos)
            {
                if (attr.Name.StartsWith("@")) continue;
                // ID is skipped because the entity's ID attribute already holds the packed
                // geometry ID.
                if (Helpers.Compare(attr.Name, "ID", true) == 0) continue;
                metadata.SetValue(entity, attr.Name, row[attr.Name]);
            }
        }

        /// <summary>
        /// Converts a ring's points into a DoubleLine with SRID 0.
        /// </summary>
        private static DoubleLine GetLine(XPolig recin)
        {
            var points = recin.GetPoints().Select(p => new DoublePoint(p.X, p.Y));
            return new DoubleLine(0, points);
        }

        /// <summary>
        /// Each Match overload builds the entity first and returns it only when it passes the
        /// filter; callers drop the nulls.
        /// </summary>
        private IGeometryEntity Match(XRecin recin, TableInfo tableInfo, IDictionary<string, string> criteria)
        {
            var entity = GetPolygonEntity(recin, tableInfo);
            if (MatchFilter(tableInfo, entity, criteria))
            {
                return entity;
            }
            return null;
        }

        private IGeometryEntity Match(XArco arco, TableInfo tableInfo, IDictionary<string, string> criteria)
        {
            var entity = GetLineEntity(arco, tableInfo);
            if (MatchFilter(tableInfo, entity, criteria))
            {
                return entity;
            }
            return null;
        }

        private IGeometryEntity Match(XTema tema, XTexto text, TableInfo tableInfo, IDictionary<string, string> criteria)
        {
            var entity = GetPointEntity(tema, text, tableInfo);
            if (MatchFilter(tableInfo, entity, criteria))
            {
                return entity;
            }
            return null;
        }

        /// <summary>
        /// Each criterion compares the attribute's ToString() with the wanted text by exact,
        /// case-sensitive equality, and null on either side counts as "". A long ID 12 matches "12"
        /// but not "12.0". A null filter matches everything.
        /// </summary>
        private static bool MatchFilter(TableInfo tableInfo, IGeometryEntity entity, IEnumerable<KeyValuePair<string, string>> filter)
        {
            if (filter != null)
            {
                foreach (var pair in filter)
                {
                    var value = tableInfo.Metadata.GetValue(entity, pair.Key);
                    var v1 = value == null ? "" : value.ToString();
                    var v2 = pair.Value;
                    if (v1 == null) v1 = "";
                    if (v2 == null) v2 = "";
                    if (v1 != v2)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the box unchanged when both SRIDs are equal.
        /// </summary>
        private DoubleBox TransformBox(int fromSrid, int toSrid, DoubleBox box)
        {
            if (fromSrid != toSrid)
            {
                box = geoTrfFactory.CreateProjector(fromSrid, toSrid, Mallas.UTM_ED50_Canarias).Trf(box);
            }
            return box;
        }

        /// <summary>
        /// Accepts either an alias or an internal name. An unknown name throws an Exception
        /// carrying the translated not-found message.
        /// </summary>
        private TableInfo GetTableInfo(string layerName)
        {
            layerName = GetInternalName(layerName);
            TableInfo tableInfo;
            if (tableInfos.TryGetValue(layerName, out tableInfo))
            {
                return tableInfo;
            }
            throw new Exception(MSG_LayerNotFound + " " + layerName);
        }

        /// <summary>
        /// Resolves an alias to its internal name through Helpers.Compare. When no alias matches,
        /// the name is returned as given, so internal names work too.
        /// </summary>
        private string GetInternalName(string layerName)
        {
            foreach (var metadata in metadatas.Values)
            {
                if (Helpers.Compare(layerName, metadata.LayerName, true) == 0)
                {
                    return metadata.InternalName;
                }
            }
            return layerName;
        }

        /// <summary>
        /// Matches theme names ignoring case under the current culture; the first match in the map
        /// wins.
        /// </summary>
        private static XTema FindTema(XMapa mapa, string name)
        {
            return mapa.Temas.Values.FirstOrDefault(tema => tema.Nombre.Equals(name, StringComparison.CurrentCultureIgnoreCase));
        }

        private static XCapa FindCapa(XMapa mapa, string name)
        {
            return mapa.Capas.Values.FirstOrDefault(capa => capa.Nombre.Equals(name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Linear search over the loaded maps; returns null when the number belongs to no loaded
        /// map.
        /// </summary>
        private XMapa FindMapa(int mapaID)
        {
            return dic.Values.FirstOrDefault(mapa => mapa.IDMapa == mapaID);
        }

        #endregion

        private readonly IOpenFileProvider openFileProvider;
        private readonly VectorProviderInfo providerInfo;

        /// <summary>
        /// Both lookups are keyed by internal layer name; Open clears and refills them.
        /// </summary>
        private readonly TableInfoDictionary tableInfos;
        private readonly SortedList<string, LayerMetadata> metadatas;

        /// <summary>
        /// SRID of all stored coordinates, set on each Open.
        /// </summary>
        private int ddmSrid;
        private int maxIDMapa;
        private AccessDatabase database;

        /// <summary>
        /// Loaded maps keyed by full file path. Open fills it and nothing here clears it, so every
        /// query and extent covers all maps loaded so far.
        /// </summary>
        private readonly DictionaryMapas dic;

        /// <summary>
        /// Raw stored paths from the last LoadSettings, or Paths at the first StoreSettings.
        /// StoreSettings matches current paths against them by position.
        /// </summary>
        private List<string> settingsPaths;

        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly ILogger logger;
        private readonly INotification notification;

        private string databaseName;
        private string connectionString;

        /// <summary>
        /// Progress region for the file being read, shared by Open and mapa_Notify.
        /// </summary>
        private NotificationRegion notif;
        private long prevPct = -1;

        public void AsyncSave(string layerName, object userData, Action<VectorData> callback)
        {
        }

        public void UnloadLayer(string layerName)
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

        private bool _readOnly;


        public void RequestData(string layerName, object userData, DoubleBox extension, int srid, DateTime date,
                                Action<VectorData> callback)
        {
        }

        public void CancelRequest()
        {
        }
    }
}
