/*
 * Exposes an SQLite database with SpatiaLite geometry columns as a vector source with layers,
 * read-only saved SQL queries and edit saving. Assigning SourceUri (directly or through
 * ConnectionString) does the loading: it reads an optional XML connection config, opens the
 * database, and fills three case-insensitive caches. The caches are TableInfo per table or view,
 * LayerMetadata per table or view, and LayerMetadata per saved query; every other member reads
 * these caches, so they are only usable after that assignment. Reads build a SELECT from the
 * cached attribute list plus AsBinary of the geometry, add spatial and date conditions, and turn
 * each row into a GeometryEntity. Edits collect in each TableInfo's Store and Save writes them in
 * one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Spatialite;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Vector.OpenGis;

namespace ZenlaVo.Common.Vector.SpatiaLiteVectorSource
{
    /// <summary>
    /// Serves as the plain layer source, the editable source and the query source at once. Database
    /// stays null until SourceUri is assigned, so nearly every member depends on that assignment
    /// happening first.
    /// </summary>
    public class SpatiaLiteVectorSource : IVectorSource, ISource, IQueryVectorSource
    {
        /// <summary>
        /// openFileSource stays null with this constructor; OpenSource and OpenConnection use it,
        /// so they fit only instances built with the three-argument constructor.
        /// </summary>
        public SpatiaLiteVectorSource(IGeoTrfFactory iGeoTrfFactory, IDateTimeService iDateTimeService)
        {
            geoTrfFactory = iGeoTrfFactory;
            dateTimeService = iDateTimeService;
        }

        /// <summary>
        /// MSG_TableNotExists is a static field, so assigning it here changes the warning format
        /// for every instance in the process, not only for this one.
        /// </summary>
        public SpatiaLiteVectorSource(IGeoTrfFactory iGeoTrfFactory, IDateTimeService iDateTimeService,IOpenFileSource iOpenFileSource)
        {
            geoTrfFactory = iGeoTrfFactory;
            dateTimeService = iDateTimeService;
            openFileSource = iOpenFileSource;
            MSG_TableNotExists = "No se puede usar la {0} {1} porque no existe.";
        }

        #region Properties

        /// <summary>
        /// Optional; ReadTableInfo and the slow-query timing in the query overload of GetGeometries
        /// check it for null before logging.
        /// </summary>
        public ILogger Logger { get; set; }
        /// <summary>
        /// Set once by CreateDataBase, which returns early when a database already exists, so
        /// assigning SourceUri again reloads the caches from the same database.
        /// </summary>
        protected SpatialiteDatabase Database { get; set; }
        /// <summary>
        /// Filled from the connection's ServerVersion each time LoadDatabaseInfo runs.
        /// </summary>
        protected string Version { get; private set; }

        #endregion

        #region Load Source

        private static string MSG_Select =  "Seleccione";
        private static string MSG_SQLiteFile = "Base de datos SQLite";
        public const string FILE_EXTENSION = "sqlite";
        private static string MSG_SQLiteConnection = "Conexión a Base de datos SQLite";
        public const string CONNECTION_FILE_EXTENSION = "cnncfg";
        private static string MSG_LayerNotFound = "No se encontró la capa";
        private static string MSG_LayerWithoutIDColumn = "La capa no tiene columna ID";
        /// <summary>
        /// The single placeholder receives the row limit; the text is logged when a read returns
        /// exactly that many rows, which may mean more rows exist.
        /// </summary>
        private static string MSG_MaxGeometries = "Se ha alcanzado el máximo número de geometrías ({0}) que pueden leerse en una petición de datos.\nEs posible que haya más geometrías, pero no han podido ser leídas.\nEste valor es configurable desde Herramientas/Opciones";
        private static string MSG_ParameterCountException = "Número de parámetros incorrecto";

        /// <summary>
        /// The first placeholder gets MSG_View or MSG_Table and the second the missing name;
        /// ReadTableInfo logs it as a warning and skips that entry.
        /// </summary>
        private static string MSG_TableNotExists = "No se puede usar la {0} con geometrías {1} porque no existe.";
        private static string MSG_View = "vista";
        private static string MSG_Table = "tabla";

        /// <summary>
        /// Runs once per process, before the first instance is created or any static member is
        /// used, so the message fields go through Helpers.TranslateMessages before any of them is
        /// read.
        /// </summary>
        static SpatiaLiteVectorSource()
        {
            Helpers.TranslateMessages<SpatiaLiteVectorSource>();
        }

        /// <summary>
        /// Key passed to Int32Generator.Generate when a row has no usable ID column, in
        /// GetAttributes and GetId.
        /// </summary>
        const string spatiaLiteSqlProvider = "SpatiaLiteSQLProvider";
        /// <summary>
        /// Holds the connection string and the saved queries. LoadSpatiaLiteCfg sets it to an empty
        /// config when the source is not a connection file, so AddQuery and the other query members
        /// work against that empty list.
        /// </summary>
        private DatabaseConnectionCfg databaseConnectionCfg;
        /// <summary>
        /// Has one entry for every table and view the connection lists, including tables without
        /// geometry that ReadLayers adds with EntityType None. Lookups ignore case under the
        /// current culture.
        /// </summary>
        private readonly Dictionary<string,TableInfo> tableInfos = new Dictionary<string, TableInfo>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Shares the keys of tableInfos; being a SortedList, LayerMetadatas comes out ordered by
        /// name.
        /// </summary>
        private readonly SortedList<string, LayerMetadata> metadatas = new SortedList<string, LayerMetadata>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Kept apart from metadatas, so saved queries do not appear in Layers or LayerMetadatas;
        /// GetGeometryType and GetSqlSentence still consult them.
        /// </summary>
        private readonly SortedList<string, LayerMetadata> queryMetadatas = new SortedList<string, LayerMetadata>(StringComparer.CurrentCultureIgnoreCase);

        private Uri sourceUri;
        public Uri SourceUri
        {
            get { return sourceUri; }
            // The order matters: the config comes first because CreateDataBase takes its
            // connection string, and the database must exist before LoadDatabaseInfo opens a
            // connection. sourceUri is stored last, so a throw leaves the previous value in place.
            // A null value throws when LocalPath is read.
            set
            {
                LoadSpatiaLiteCfg(value.LocalPath);
                CreateDataBase(value.LocalPath);
                LoadDatabaseInfo();
                sourceUri = value;
            }
        }
        private readonly ZenlaVo.Common.Types.Interfaces.IGeoTrfFactory geoTrfFactory;
        private readonly ZenlaVo.Common.Types.Interfaces.IDateTimeService dateTimeService;
        private readonly ZenlaVo.Common.Types.Sources.IOpenFileSource openFileSource;

        /// <summary>
        /// Returns a new array on each call, including tables without geometry, which ReadLayers
        /// marks as not browsable.
        /// </summary>
        public LayerMetadata[] LayerMetadatas { get { return metadatas.Values.ToArray(); } }
        public TableInfo[] TableInfos { get { return tableInfos.Values.ToArray(); } }

        public string[] Layers
        {
            get
            {
                // Lists only the tables and views that geometry_columns or views_geometry_columns
                // described with a recognised geometry type.
                return tableInfos.Values.Where(tableInfo => tableInfo.EntityType != GeometryType.None).Select(tableInfo => tableInfo.TableName).ToArray();
            }
        }

        public bool OpenConnection()
        {
            // For example, title and filter become "Seleccione Conexión a Base de datos SQLite"
            // and "Conexión a Base de datos SQLite (*.cnncfg)|*.cnncfg" before any translation.
            string title = MSG_Select + " " + MSG_SQLiteConnection;
            string filter = string.Format("{0} (*.{1})|*.{1}", MSG_SQLiteConnection, CONNECTION_FILE_EXTENSION);
            return openFileSource.Open(this, title, filter, false);
        }
        /// <summary>
        /// Looks the name up as given, without GetInternalName, first among tables and views and
        /// then among saved queries; unknown names give GeometryType.None.
        /// </summary>
        public GeometryType GetGeometryType(string layerName)
        {
            TableInfo tableInfo;
            if (tableInfos.TryGetValue(layerName, out tableInfo))
                return tableInfo.EntityType;
            LayerMetadata metadata;
            return !queryMetadatas.TryGetValue(layerName, out metadata) ? GeometryType.None : metadata.EntityType;
        }
        /// <summary>
        /// Returns null when the name is not a table or view; saved queries are not found here,
        /// GetQueryMetadata serves them.
        /// </summary>
        public LayerMetadata GetMetadata(string layerName)
        {
            LayerMetadata metadata ;
            metadatas.TryGetValue(layerName, out metadata);
            return metadata;
        }
        /// <summary>
        /// Reads every matching geometry with no row limit and unions their boxes, so its cost
        /// grows with the layer; a null union gives a null result rather than an empty box.
        /// </summary>
        public BoxEntity GetExtension(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (!date.HasValue) {
                date = DateTime.Now;
            }
            TableInfo tableInfo = GetTableInfo(layerName);
            var box = DoubleBox.Union(GetGeometries(tableInfo, filter, 0, date));
            return box == null ? null : new BoxEntity(tableInfo.SRID, box);
        }
        public bool OpenSource() 
        {
            string title = MSG_Select + " " + MSG_SQLiteFile; 
            string filter = string.Format("{0} (*.{1})|*.{1}", MSG_SQLiteFile, FILE_EXTENSION);
            return openFileSource.Open(this, title, filter, false);
        }

        /// <summary>
        /// The getter gives the string the Uri was built from, not a normalised form.
        /// </summary>
        public string ConnectionString
        {
            get { return SourceUri == null ? null : SourceUri.OriginalString; }
            set
            {
                // Set before SourceUri so CreateDataBase opens the database read-only and
                // ReadLayers copies ReadOnly into every layer and attribute it builds.
                ReadOnly = true;
                SourceUri = new Uri(value);
            }
        }
        public virtual bool ReadOnly { get; set; }
        /// <summary>
        /// These leave the cached tables, metadata and database in place.
        /// </summary>
        public void UnloadSource() { }
        public void UnloadProvider() { }
        public void UnloadLayer(string layerName) { }

        #endregion

        #region IEditableVectorSource Members

        /// <summary>
        /// Returns false when the layer has no edit store, and true without opening a connection
        /// when the store reports no changes. Created rows are inserted before deletions and
        /// updates run, all in one transaction. Any failure rolls the transaction back, logs it and
        /// returns false, leaving the edits in the store so a later save can retry. An unknown
        /// layer name throws from GetTableInfo.
        /// </summary>
        public bool Save(string layerName)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            if (tableInfo.Store == null)
                return false;
            GeometryEditOperations geometryEditOperations = tableInfo.Store.GetCurrentOperations();
            if (geometryEditOperations.Changes == 0)
                return true;
            bool ok = true;
            using (ISqlConnection con = Database.OpenConnection())
            {
                using (con.BeginTransaction())
                    try
                    {
                        // The schema table supplies the column list and types used to build the
                        // INSERT and UPDATE statements and their parameters.
                        using (DataTable table = con.GetSchemaTable(tableInfo.TableName))
                        {
                            AddEntities(con, tableInfo, table, geometryEditOperations.Created);
                            DeleteEntities(con, tableInfo, table, geometryEditOperations.Deleted);
                            UpdateEntities(con, tableInfo, table, geometryEditOperations.Updated);
                        }
                        con.CommitTransaction();
                        // The written edits leave the layer's store, so a later save does not write them again.
                        tableInfo.Store.ClearAllEditSteps();
                    }
                    catch (Exception ex)
                    {
                        ok = false;
                        con.RollbackTransaction();
                        ExceptionHandler.LogException(ex);
                    }
            }
            return ok;
        }
        public void SaveAs(string layerName, string fileName, IList<IGeometryEntity> entities) { }
        public string[] GetFiles(string layerName) { return new string[0]; }

        /// <summary>
        /// Deletes the rows matching every criterion; a collection value matches any of its items.
        /// </summary>
        public void Delete(string layerName, IDictionary<string, object> criteria)
        {
            // Runs outside any transaction of this class; the name is resolved through
            // GetTableInfo, which throws when the layer is unknown.
            Database.Delete(GetTableInfo(layerName).TableName, criteria);
        }

        /// <summary>
        /// Unlike Save, a failure here is rethrown after the rollback. ToList materialises the
        /// sequence so AddEntities can test its Count and enumerate it once.
        /// </summary>
        public void Insert(string layerName, IEnumerable<IGeometryEntity> entities)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            using (ISqlConnection con = Database.OpenConnection())
            using (con.BeginTransaction())
                try
                {
                    using (DataTable table = con.GetSchemaTable(tableInfo.TableName))
                        AddEntities(con, tableInfo, table, entities.ToList());
                    con.CommitTransaction();
                }
                catch
                {
                    con.RollbackTransaction();
                    throw;
                }
        }
        public bool LayerModified(string layerName)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            // Reports only pending in-memory edits; GetTableInfo throws for an unknown name.
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.Modified;
        }

        #endregion

        #region IVectorSource Members

        /// <summary>
        /// The query box is first moved into the table's SRID when the caller uses another. The
        /// coordinates are formatted with the invariant culture so the SQL always uses a dot as the
        /// decimal separator. The spatial condition then depends on TableInfo.SpatialIndex.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, int maxGeometries, DateTime? date)
        {
            if (!date.HasValue) {
                date = DateTime.Now;
            }
            TableInfo tableInfo = GetTableInfo(layerName);
            if (srid != tableInfo.SRID)
                extension = geoTrfFactory.CreateProjector(srid, tableInfo.SRID, Mallas.ETRS89).Trf(extension);

            NumberFormatInfo format = CultureInfo.InvariantCulture.NumberFormat;
            string xmin = extension.XMin.ToString(format);
            string xmax = extension.XMax.ToString(format);
            string ymin = extension.YMin.ToString(format);
            string ymax = extension.YMax.ToString(format);
            string where;
            // Value 1: the R-tree table idx_<table>_<geom> holds one bounding box per pkid. A box
            // overlaps the query when its xmin is at most the query xmax, and so on; for a query
            // with x from 100 to 200, a row with xmin 150 and xmax 300 passes, while one with xmin
            // 250 fails.
            if (tableInfo.SpatialIndex == 1)
            {
                string tbl = tableInfo.TableIndex;
                string sql = "SELECT pkid FROM " + Database.QualifyTable(tbl) + " WHERE xmin <= " + xmax + " AND xmax >= " + xmin +
                             " AND ymin <= " + ymax + " AND ymax >= " + ymin;
                where = "ROWID IN (" + sql + ")";
            }
            else if (tableInfo.SpatialIndex == 2)
            {
                // Value 2: for table roads with geometry column geom the MBR cache table is
                // cache_roads_geom, filtered through FilterMbrIntersects on its mbr column.
                string tbl = "cache_" + tableInfo.TableName + "_" + tableInfo.GeomColumn;
                string mbr = string.Format("FilterMbrIntersects({0},{1},{2},{3})", xmin, ymin, xmax, ymax);
                string sql = "SELECT rowid FROM " + Database.QualifyTable(tbl) + " WHERE mbr = " + mbr;
                where = "ROWID IN (" + sql + ")";
            }
            else
            {
                // Without a spatial index, MBRIntersects is evaluated against the geometry of
                // every row in the table.
                string mbr = string.Format("BuildMBR({0},{1},{2},{3})", xmin, ymin, xmax, ymax);
                where = "MBRIntersects(" + mbr + ", " + tableInfo.GeomColumn + ")";
            }
            // The date condition is added for every table except the one named here.
            if(!tableInfo.TableName.Equals("T$ORTOFOTO",StringComparison.OrdinalIgnoreCase))
                where = AddDateCondition(tableInfo.Metadata, where);
            // The extension is passed on so RetrieveGeometries can drop rows whose geometry box
            // does not overlap it, since the index conditions match only by bounding rectangle.
            return RetrieveGeometries(tableInfo, where, maxGeometries,extension,date);
        }
        public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (!date.HasValue) {
                date = DateTime.Now;
            }
            TableInfo tableInfo = GetTableInfo(layerName);
            // A zero limit means GetSqlSentence adds no LIMIT clause.
            return GetGeometries(tableInfo, filter, 0, date);
        }
        public IList<IGeometryEntity> GetGeometries(string layerName, int maxGeometries, DateTime? date)
        {
            if (!date.HasValue) {
                date = DateTime.Now;
            }
            TableInfo tableInfo = GetTableInfo(layerName);
            // The WHERE text holds only the date condition, which is empty for layers without
            // temporality, so such layers return all rows up to maxGeometries.
            string where = AddDateCondition(tableInfo.Metadata, string.Empty);
            return RetrieveGeometries(tableInfo, where,maxGeometries,null,date);
        }
        /// <summary>
        /// Each criterion becomes an equality against a quoted string literal and all of them are
        /// joined with AND; for example {NAME: "O'Neil"} gives (NAME='O''Neil'). The rows come back
        /// with no shape. Their attributes are copied by position from the first
        /// AttributeInfos.Length columns, which match the order GetFieldList selects, with the
        /// geometry column last.
        /// </summary>
        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
        {
            if (!date.HasValue) {
                date = DateTime.Now;
            }
            TableInfo tableInfo = GetTableInfo(layerName);
            List<IGeometryEntity> list = new List<IGeometryEntity>();
            string where = string.Empty;
            foreach (KeyValuePair<string, string> item in criteria)
            {
                if (where != string.Empty) where += " AND ";
                where += "(" + item.Key + "='" + EscapeLiteral(item.Value) + "')";
            }
            where = AddDateCondition(tableInfo.Metadata, where);
            string sql = GetSqlSentence(tableInfo, @where, 0);
            using (SpatialiteConnection con = OpenConnection(Database))
            using (DbDataAdapter adapter = con.CreateAdapter(sql))
            using (DataTable table = new DataTable(tableInfo.TableName))
            {
                // Date parameters are bound only for temporal layers, matching when
                // AddDateCondition adds placeholders.
                if(tableInfo.Metadata.SupportsTemporality)
                    AddDateParameters(date, adapter.SelectCommand.Parameters);
                adapter.Fill(table);
                foreach (DataRow row in table.Rows)
                {
                    GeometryEntity entity = new GeometryEntity(null);
                    list.Add(entity);
                    // fill attributes
                    entity.Attributes = new object[tableInfo.Metadata.AttributeInfos.Length];
                    for (int i = 0; i < entity.Attributes.Length; i++)
                        entity.Attributes[i] = row.ItemArray[i];
                    // fill id
                    entity.ID = string.IsNullOrEmpty(tableInfo.IdColumn) ? Int32Generator.Generate(spatiaLiteSqlProvider) : Convert.ToInt64(row[tableInfo.IdColumn]);
                }
            }
            return list;
        }
        public bool DeleteGeometry(string layerName, IGeometryEntity geometryEntity)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            // DeleteGeometry, UpdateGeometry and CreateGeometry change only the layer's in-memory
            // store; nothing reaches the database until Save.
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.DeleteGeometry(geometryEntity);
        }
        public bool UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.UpdateGeometry(entity);
        }
        public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            return tableInfo == null || tableInfo.Store == null ? null : tableInfo.Store.CreateGeometry(newEntity);
        }
        /// <summary>
        /// The point is not used; the answer is the layer's SRID, or 0 when the name is not a table
        /// or view.
        /// </summary>
        public int GetSourceSridForPoint(string layerName, DoublePoint wgs84LonLatPoint)
        {
            LayerMetadata metadata;
            metadatas.TryGetValue(layerName, out metadata);
            return metadata == null ? 0 : metadata.SRID;
        }
        /// <summary>
        /// Reads the extent from the spatial index alone. Value 1 aggregates the R-tree table and
        /// value 2 aggregates the MBR cache; any other value returns null. The elapsed time logged
        /// for value 1 runs from before the connection was opened. An empty index makes MIN and MAX
        /// return NULL, which GetDouble turns into 0, giving a box from (0,0) to (0,0).
        /// </summary>
        public DoubleBox GetExtension(string layerName)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            DoubleBox box = null;
            int t1 = Environment.TickCount;
            using (ISqlConnection con = Database.OpenConnection())
                if (tableInfo.SpatialIndex == 1)
                {
                    string tbl = Database.QualifyTable(tableInfo.TableIndex);
                    string sql = "SELECT MIN(xmin) as xmin, MIN(ymin) as ymin, MAX(xmax) as xmax, MAX(ymax) as ymax FROM " + tbl;
                    using (DbCommand command = con.CreateCommand(sql))
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        int t = Environment.TickCount - t1;
                        TimeSpan time = new TimeSpan(t * TimeSpan.TicksPerMillisecond);
                        ExceptionHandler.Logger.Log("SpatiaLiteVectorSource.GetExtension {0}: {1} hh:mm:ss", tableInfo.TableName, time);
                        if (reader.Read())
                        {
                            double x1 = GetDouble(reader["xmin"]);
                            double y1 = GetDouble(reader["ymin"]);
                            double x2 = GetDouble(reader["xmax"]);
                            double y2 = GetDouble(reader["ymax"]);
                            box = new DoubleBox(x1, y1, x2, y2);
                        }
                    }
                }
                else if (tableInfo.SpatialIndex == 2)
                {
                    // Four separate scalar queries each parse the text in the mbr column with
                    // GeomFromText and take one bound.
                    string tbl = Database.QualifyTable("cache_" + tableInfo.TableName + "_" + tableInfo.GeomColumn);
                    string sql = "SELECT MIN(MbrMinX(GeomFromText(mbr))) FROM " + tbl;
                    double x1 = ReadScalarDouble(con, sql);
                    sql = "SELECT MIN(MbrMinY(GeomFromText(mbr))) FROM " + tbl;
                    double y1 = ReadScalarDouble(con, sql);
                    sql = "SELECT MAX(MbrMaxX(GeomFromText(mbr))) FROM " + tbl;
                    double x2 = ReadScalarDouble(con, sql);
                    sql = "SELECT MAX(MbrMaxY(GeomFromText(mbr))) FROM " + tbl;
                    double y2 = ReadScalarDouble(con, sql);
                    box = new DoubleBox(x1, y1, x2, y2);
                }
            return box;
        }
        public IGeometryEntity GetGeometry(string layerName, long geometryId, DateTime? date)
        {
            if (!date.HasValue) {
                date = DateTime.Now;
            }
            TableInfo tableInfo = GetTableInfo(layerName);
            // An ID lookup needs a unique integer column or a view row id found by ReadLayers,
            // otherwise this throws.
            if (string.IsNullOrEmpty(tableInfo.IdColumn))
                throw new Exception(MSG_LayerWithoutIDColumn + " (" + layerName + ")");
            // The ID is written into the SQL as a number. When several rows match, the first row
            // returned wins, and null comes back when none does.
            string where = "(" + tableInfo.IdColumn + "=" + geometryId + ")";
            where = AddDateCondition(tableInfo.Metadata,where);
            IList<IGeometryEntity> entities = RetrieveGeometries(tableInfo, where,0,null,date);
            return entities == null || entities.Count == 0 ? null : entities[0];
        }
        public override string ToString() { return "SQLite / SpatiaLite"; }

        #endregion

        #region private methods

        /// <summary>
        /// Does no work and returns true on every call.
        /// </summary>
        protected bool OpenDatabase() { return true; }

        /// <summary>
        /// Runs a saved query by name and returns an empty list when the name is unknown. The
        /// caller's values bind in order as unnamed parameters, so their count must match the
        /// placeholders in the SQL. maxRows is not added to the SQL; it only triggers the warning
        /// when the result has exactly 10000 rows.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string sourceQueryName, object[] parameters, DateTime? date)
        {
            const int maxRows = 10000;
            if (!date.HasValue) {
                date = DateTime.Now;
            }
            List<IGeometryEntity> list = new List<IGeometryEntity>();
            QueryDefinition queryDefinition = databaseConnectionCfg.GetQuery(sourceQueryName);
            if (queryDefinition == null)
                return list;
            // Finds which loaded table the query's geometry comes from, to supply the SRID and ID
            // column; it may be null.
            TableInfo tableInfo = GetGeometryTableInfo(queryDefinition);
            string sql = GetSqlSentence(queryDefinition);
            using (DataTable table = new DataTable())
            {
                using (SpatialiteConnection con = OpenConnection(Database))
                using (DbDataAdapter adapter = con.CreateAdapter(sql))
                {
                    SQLiteParameter[] parameterArray = parameters.Select(t => new SQLiteParameter{Value = t}).ToArray();
                    adapter.SelectCommand.Parameters.AddRange(parameterArray);
                    // An unresolved geometry table still gets date parameters, because the query
                    // text may reference pDate placeholders. SupportsTemporality is checked on the
                    // table's layer metadata and on the query's.
                    LayerMetadata queryMetadata = GetQueryMetadata(queryDefinition.Name);
                    if (tableInfo == null || tableInfo.Metadata.SupportsTemporality || (queryMetadata != null && queryMetadata.SupportsTemporality))
                        AddDateParameters(date, adapter.SelectCommand.Parameters);
                    try
                    {
                        // The returned watch is checked for null before use; when it is present,
                        // runs longer than one second are logged at Info with the SQL text.
                        Stopwatch watch = StopWatch.StartNew();

                        adapter.Fill(table);

                        if (watch != null)
                        {
                            watch.Stop();
                            long milli = watch.ElapsedMilliseconds;
                            if (milli > 1000 && Logger != null)
                                Logger.Log(LoggerLevel.Info, "  Sentencia SQL ({0} ms)\n  {1}", milli, sql);
                        }
                    }
                    catch (Exception ex)
                    {
                        // SQLite reports a missing parameter value only through this message text,
                        // so the check matches it and turns it into an ArgumentException with the
                        // translated message.
                        if(ex.Message.Contains("Insufficient parameters supplied to the command"))
                            throw new ArgumentException(MSG_ParameterCountException,ex);
                        else
                            throw;
                    }
                }
                if (maxRows > 0 && table.Rows.Count == maxRows)
                    ExceptionHandler.LogException(new Exception(string.Format(MSG_MaxGeometries, maxRows)));
                // process datatable
                PostGisReader reader = new PostGisReader();
                // Attributes are copied by position and the count excludes the geom column, so
                // this assumes geom is the last column of the result, as it is when the query
                // places AsBinary(...) AS geom last.
                int fieldCount = table.Columns.Count;
                bool hasGeomColumn = false;
                if (table.Columns.Contains("geom"))
                {
                    hasGeomColumn = true;
                    fieldCount--;
                }
                foreach (DataRow row in table.Rows)
                {
                    IGeometryShape geometryShape = null;
                    if (hasGeomColumn && !row.IsNull("geom"))
                    {
                        byte[] wkb = (byte[])row["geom"];
                        geometryShape = reader.Read(wkb);
                        // A WKB without an SRID (below 1) takes the SRID of the source table when
                        // one was found.
                        if (geometryShape != null && geometryShape.SRID < 1 && tableInfo != null)
                            geometryShape.SRID = tableInfo.SRID;
                    }
                    GeometryEntity entity = new GeometryEntity(geometryShape);
                    list.Add(entity);
                    // fill attributes
                    entity.Attributes = new object[fieldCount];
                    for (int i = 0; i < entity.Attributes.Length; i++)
                        entity.Attributes[i] = row.ItemArray[i];
                    // fill id
                    entity.ID = tableInfo == null || string.IsNullOrEmpty(tableInfo.IdColumn) || !table.Columns.Contains(tableInfo.IdColumn) ? Int32Generator.Generate("SpatialiteSQLProvider") : Convert.ToInt64(row[tableInfo.IdColumn]);
                }
            }
            return list;
        }

        #region Queries management

        public LayerMetadata GetQueryMetadata(string sourceQueryName)
        {
            LayerMetadata metadata;
            queryMetadatas.TryGetValue(sourceQueryName, out metadata);
            return metadata;
        }
        public string[] Queries { get { return queryMetadatas.Keys.ToArray(); } }
        /// <summary>
        /// Does nothing when no database is loaded. ReadQuery reads the result schema first and
        /// throws on invalid SQL, in which case the query is neither added to the config nor given
        /// metadata.
        /// </summary>
        public void AddQuery(string queryName, string sqlSentence)
        {
            if (Database == null)
                return;
            var qryCfg= new QueryDefinition {Name = queryName, Sql = sqlSentence};
            using (var con = (SpatialiteConnection) Database.OpenConnection())
            {
                ReadQuery(con, qryCfg);
                databaseConnectionCfg.Queries.Add(qryCfg);
            }
        }
        /// <summary>
        /// Removing an unknown name changes nothing in the queries list or the metadata.
        /// </summary>
        public void RemoveQuery(string queryName)
        {
            var qryCfg = databaseConnectionCfg.GetQuery(queryName);
            databaseConnectionCfg.Queries.Remove(qryCfg);
            queryMetadatas.Remove(queryName);
        }
        /// <summary>
        /// An unknown name is added as a new query. Otherwise the old metadata is removed, the SQL
        /// replaced and the schema reread; if that throws, the previous metadata is put back before
        /// rethrowing. The indexer on queryMetadatas throws when the config has the query but no
        /// metadata was read for it.
        /// </summary>
        public void UpdateQuery(string queryName, string newSqlSentence)
        {
            QueryDefinition def = databaseConnectionCfg.GetQuery(queryName);
            if (def == null)
            {
                AddQuery(queryName, newSqlSentence);
                return;
            }
            LayerMetadata prevMetadata = queryMetadatas[queryName];
            queryMetadatas.Remove(def.Name);
            def.Sql = newSqlSentence;
            using (var con = Database.OpenConnection())
                try
                {
                    ReadQuery(con, def);
                }
                catch (Exception)
                {
                    queryMetadatas.Add(def.Name, prevMetadata);
                    throw;
                }
        }
        public string GetSql(string queryName)
        {
            // Matching ignores case ordinally; a missing name gives null.
            return databaseConnectionCfg.Queries.Where(qry => qry.Name.Equals(queryName, StringComparison.OrdinalIgnoreCase)).Select(qry => qry.Sql).FirstOrDefault();
        }
        /// <summary>
        /// Injects the date condition into the saved SQL for temporal queries. The text is split at
        /// the first occurrence of the letters where, and only when that occurrence is past
        /// position 0, so SQL without where gets no date filter. From the remaining part, " order
        /// by" and then "group by" are cut off, the condition is appended to the where part, and
        /// the pieces are rejoined.
        /// </summary>
        private string GetSqlSentence(QueryDefinition sqlQueryDefinition)
        {
            if (string.IsNullOrEmpty(sqlQueryDefinition.Sql))
                return string.Empty;
            string sql = sqlQueryDefinition.Sql.TrimEnd(';');
            LayerMetadata metadata;
            if (queryMetadatas.TryGetValue(sqlQueryDefinition.Name, out metadata) && metadata.SupportsTemporality)
            {
                // introducimos los filtros temporales
                int indexOfWhere = sql.IndexOf("where", StringComparison.InvariantCultureIgnoreCase);
                if (indexOfWhere > 0)
                {
                    string left = sql.Remove(indexOfWhere);
                    string right = sql.Substring(indexOfWhere);
                    int indexOfOrderBy = right.IndexOf(" order by", StringComparison.InvariantCultureIgnoreCase);
                    string orderBy = string.Empty;
                    if (indexOfOrderBy > 0)
                    {
                        orderBy = right.Substring(indexOfOrderBy);
                        right = right.Remove(indexOfOrderBy);
                    }
                    // The first word after "from" is used as the table qualifier for the filter
                    // column; for "SELECT a FROM parcel p WHERE x=1 ORDER BY a" that is parcel,
                    // and the result is "SELECT a FROM parcel p WHERE x=1 AND (...) ORDER BY a".
                    var r = new Regex(@"(from\s+)(\S+)", RegexOptions.IgnoreCase);
                    string tableName = r.Match(sql).Groups[2].Value;
                   
                    string groupBy = string.Empty;
                    string[] result = Regex.Split(right, "group by", RegexOptions.IgnoreCase);
                    if (result.Length > 1)
                    {
                        right = result[0];
                        groupBy = " group by " + result[1];
                    }
                    right = AddDateCondition(metadata, right, tableName);
                    sql = left + right + groupBy + orderBy;
                }
            }
            return sql;
        }
        /// <summary>
        /// Reads the argument of the first AsBinary( in the SQL. With "AsBinary(main.roads.geom)"
        /// the parts are main, roads and geom, and roads, the second-to-last part, names the table.
        /// An argument without a dot, or a table not loaded, falls back to the first name in the
        /// query's Tables list that is a loaded table or view.
        /// </summary>
        private TableInfo GetGeometryTableInfo(QueryDefinition spatiaLiteQueryDefinition)
        {
            string sql = spatiaLiteQueryDefinition.Sql;
            if (string.IsNullOrWhiteSpace(sql))
                return null;
            int startPos = sql.IndexOf("AsBinary(", StringComparison.InvariantCultureIgnoreCase);
            if (startPos < 0)
                return null;
            int endPos = sql.IndexOf(')',startPos);
            startPos += "AsBinary(".Length;
            var table_column = sql.Substring(startPos, endPos - startPos).Split('.');
            if(table_column.Length > 1)
            {
                string tableName = table_column[table_column.Length - 2];
                TableInfo qualifiedTableInfo = FindTableInfo(tableName);
                if (qualifiedTableInfo != null) return qualifiedTableInfo;
            }
            return spatiaLiteQueryDefinition.Tables.Select(FindTableInfo).FirstOrDefault(layerInfo => layerInfo != null);
        }
        private TableInfo FindTableInfo(string layerName)
        {
            TableInfo tableInfo;
            // Display names are mapped to internal table names first, so both forms are accepted.
            tableInfos.TryGetValue(GetInternalName(layerName), out tableInfo);
            return tableInfo;
        }
        #endregion

        #region Database Utils

        private static string GetGeometryColumnName(DataTable schemaTable)
        {
            return
                schemaTable.Rows.Cast<DataRow>().Select(row => new { row, baseColumnName = row["BaseColumnName"] as string }).Select(t => new { t, columnName = t.row["ColumnName"] as string }).Where(
                    t => t.t.baseColumnName.Equals("the_geom", StringComparison.InvariantCultureIgnoreCase) || t.columnName.Equals("asbinary", StringComparison.InvariantCultureIgnoreCase) || t.columnName.Equals("geom", StringComparison.InvariantCultureIgnoreCase)).Select(t => t.columnName).FirstOrDefault();
        }
        private static SpatialiteConnection OpenConnection(ISqlDatabase db)
        {
            // The cast gives null instead of throwing if the database hands out another connection
            // type.
            return db.OpenConnection() as SpatialiteConnection;
        }
        private static IGeometryEntity GetGeometryEntity(DbDataReader reader, DataRowCollection schemaTableRows, string geomColumnName, TableInfo tableInfo)
        {
            object[] attributes = new object[string.IsNullOrEmpty(geomColumnName) ? schemaTableRows.Count : schemaTableRows.Count - 1];
            IGeometryShape geometryShape = null;
            int index = 0;
            for (int i = 0; i < schemaTableRows.Count; i++)
            {
                if (string.Equals(schemaTableRows[i]["ColumnName"] as string, geomColumnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    byte[] wkb = (byte[])reader.GetValue(i);
                    PostGisReader geometryReader = new PostGisReader();
                    geometryShape = geometryReader.Read(wkb);
                    if (geometryShape != null && geometryShape.SRID < 1 && tableInfo != null)
                        geometryShape.SRID = tableInfo.SRID;
                }
                else
                    attributes[index++] = reader.GetValue(i);
            }
            return new GeometryEntity(geometryShape) { Attributes = attributes, ID = GetId(reader, tableInfo) };
        }
        private static long GetId(IDataReader reader, TableInfo tableInfo)
        {
            using (DataTable schemaTable = reader.GetSchemaTable())
            {
                if (tableInfo != null && !string.IsNullOrEmpty(tableInfo.IdColumn) && schemaTable.Columns.Contains(tableInfo.IdColumn))
                {
                    int pos = reader.GetOrdinal(tableInfo.IdColumn);
                    if (pos >= 0)
                        return Convert.ToInt64(reader.GetValue(pos));
                }
            }
            return Int32Generator.Generate(spatiaLiteSqlProvider);
        }
        private static string EscapeLiteral(string value)
        {
            // Doubles each single quote so a value stays inside its SQL string literal: O'Neil
            // becomes O''Neil. Null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

        #region Load Database configuration

        private void LoadSpatiaLiteCfg(string filePath)
        {
            // Only an existing file with the connection file extension is read; any other path,
            // such as a .sqlite file, gets an empty config, so CreateDataBase uses the path itself
            // as the connection string.
            if (!File.Exists(filePath) || !string.Equals(Path.GetExtension(filePath).TrimStart('.'), CONNECTION_FILE_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
            {
                databaseConnectionCfg = new DatabaseConnectionCfg();
                return;
            }
            var xml = new ZenlaVo.Common.Xml.XmlSerialization();
            databaseConnectionCfg = xml.DeserializeFromFile<DatabaseConnectionCfg>(filePath);
        }

        #endregion

        #region Load Database information

        /// <summary>
        /// The steps depend on each other. ReadLayers looks up the TableInfos built from
        /// geometry_columns for SRID, type and geometry column. ReadQuery looks at the layer
        /// metadata to type its geometry. The code lists need all layer metadata. queryMetadatas is
        /// not cleared here; ReadQuery overwrites its entries by name.
        /// </summary>
        protected void LoadDatabaseInfo()
        {
            tableInfos.Clear();
            metadatas.Clear();
            using (SpatialiteConnection con = (SpatialiteConnection)Database.OpenConnection())
            {
                Version = con.ServerVersion;
                ReadGeometryColumns(con);
                ReadLayers(con);
                ReadQueries(con);
                SetCodeLists(metadatas);
            }
        }

        /// <summary>
        /// A code list is created only when its lookup table is present; when it is missing,
        /// GetCodeList gives null and the attributes listed below get a null CodeList. Tables or
        /// attributes that do not exist are skipped by SetCodeList.
        /// </summary>
        private static void SetCodeLists(IDictionary<string, LayerMetadata> metadatas)
        {
            CodeListInfo provincias = GetCodeList(metadatas, "PROVINCIA", "PROVINCIA", null, "NOMBRE");
            CodeListInfo municipios = GetCodeList(metadatas, "MUNICIPIO_SP", "MUNICIPIO", new[] {"PROVINCIA"}, "NOMBRE");
            CodeListInfo usosSigpac = GetCodeList(metadatas, "COD_USOSIGPAC", "COD_USO", null, "DESCRIPCION");
            CodeListInfo codCategoriaOlivar = GetCodeList(metadatas, "COD_CATEGORIA_OLIVAR", "COD_CATEGORIA", null, "DESCRIPCION");

            SetCodeList(metadatas, "T$POLIGONO", "PROVINCIA", provincias);
            SetCodeList(metadatas, "T$POLIGONO", "MUNICIPIO", municipios);
            SetCodeList(metadatas, "T$PARCELA", "PROVINCIA", provincias);
            SetCodeList(metadatas, "T$PARCELA", "MUNICIPIO", municipios);
            SetCodeList(metadatas, "T$RECINTO", "PROVINCIA", provincias);
            SetCodeList(metadatas, "T$RECINTO", "MUNICIPIO", municipios);
            SetCodeList(metadatas, "T$ATRIB_RECINTO", "USO_SIGPAC", usosSigpac);
            SetCodeList(metadatas, "T$ATRIB_RECINTO", "PROVINCIA", provincias);
            SetCodeList(metadatas, "T$ATRIB_RECINTO", "MUNICIPIO", municipios);
            SetCodeList(metadatas, "T$ARBOL_FS", "PROVINCIA", provincias);
            SetCodeList(metadatas, "T$ARBOL_FS", "MUNICIPIO", municipios);

            SetCodeList(metadatas, "T$OLIVO", "PROVINCIA", provincias);
            SetCodeList(metadatas, "T$OLIVO", "MUNICIPIO", municipios);
            SetCodeList(metadatas, "T$OLIVO", "CATEGORIA", codCategoriaOlivar);
            SetCodeList(metadatas, "CONTEO_OLIVAR", "PROVINCIA", provincias);
            SetCodeList(metadatas, "CONTEO_OLIVAR", "MUNICIPIO", municipios);

            SetCodeList(metadatas, "CONTEO_FS", "PROVINCIA", provincias);
            SetCodeList(metadatas, "CONTEO_FS", "MUNICIPIO", municipios);
        }

        private static CodeListInfo GetCodeList(IDictionary<string, LayerMetadata> metadatas, string table, string codeName, string[] filterCodes, string descName)
        {
            // The returned info names the lookup table, its code column, the codes it is filtered
            // by and its description column.
            return metadatas.ContainsKey(table) ? new CodeListInfo { TableName = table, CodeName = codeName, FilterCodes = filterCodes, DescName = descName } : null;
        }
        private static void SetCodeList(IDictionary<string, LayerMetadata> metadatas, string table, string attribute, CodeListInfo codeListInfo)
        {
            LayerMetadata metadata;
            if (!metadatas.TryGetValue(table, out metadata))
                return;
            AttributeInfo attributeInfo = metadata.TryGetAttributeInfo(attribute);
            if (attributeInfo != null)
                attributeInfo.CodeList = codeListInfo;
        }

        /// <summary>
        /// The config's connection string wins over the path. Its first ';'-separated part is taken
        /// as the file path; for example "a.sqlite;Version=3" gives "a.sqlite". Reading the access
        /// control list, or opening the file elsewhere, fails early when the file is missing or
        /// cannot be accessed, and any such error is rethrown as an ApplicationException naming the
        /// file.
        /// </summary>
        private void CreateDataBase(string localPath)
        {
            if (Database != null)
                return;
            string connectionString = databaseConnectionCfg != null && !string.IsNullOrEmpty(databaseConnectionCfg.ConnectionString) ? databaseConnectionCfg.ConnectionString : localPath;
            string filePath = connectionString.Split(new[]{';'})[0]; // Quitar los argumentos adicionales (password) del string de conexion al intentar acceder al fichero
            try
            {
                FileInfo fi = new FileInfo(filePath);
                // Mono has no file access control lists: there the probe opens the file to read.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    fi.GetAccessControl();
                else
                    fi.OpenRead().Dispose();
            }
            catch(Exception ex)
            {
                throw new ApplicationException(string.Format("Error al abrir el fichero {0}",filePath),ex);
            }
            Database = new SpatialiteDatabase(connectionString, ReadOnly);
        }

        /// <summary>
        /// geometry_columns describes tables. Views come from views_geometry_columns joined on
        /// f_table_name, so each view row also carries the srid, type and spatial_index_enabled of
        /// the table it is based on. That second step is skipped when the table does not exist.
        /// </summary>
        private void ReadGeometryColumns(ISqlConnection con)
        {
            const string tableName = "geometry_columns";
            string sql = "SELECT * FROM " + con.QualifyTable(tableName);
            using (DbDataAdapter adapter = con.CreateAdapter(sql))
            using (DataTable metadaTable = new DataTable(tableName))
            {
                adapter.Fill(metadaTable);
                ReadTableInfo(con, metadaTable);
            }
            if(!ExistTable(con, "views_geometry_columns",false))
                return;
            sql = "SELECT * FROM " + con.QualifyTable("views_geometry_columns") + " LEFT JOIN " + con.QualifyTable("geometry_columns") + " USING (" + con.QualifyColumn("f_table_name") + ")";
            using (DbDataAdapter adapter = con.CreateAdapter(sql))
            using (DataTable dtGemetryColumns = new DataTable(tableName))
            {
                adapter.Fill(dtGemetryColumns);
                ReadTableInfo(con, dtGemetryColumns);
            }
        }
        private static bool ExistTable(ISqlConnection con, string tableName, bool isView)
        {
            string viewOrTablename = isView ? "views" : "tables";
            // Uses the connection's "tables" or "views" schema collection and compares the names
            // ignoring case.
            using (DataTable dtCheck = con.GetSchema(viewOrTablename))
                return dtCheck.Rows.Cast<DataRow>().Any(row => string.Equals(Convert.ToString(row["table_name"]), tableName, StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// A row stands for a view when the data carries a view_name column. Each name must be
        /// unique: a second row for the same table or view, such as a table with two geometry
        /// columns, makes tableInfos.Add throw.
        /// </summary>
        private void ReadTableInfo(ISqlConnection con, DataTable dtGeometryCoumns)
        {
            foreach (DataRow row in dtGeometryCoumns.Rows)
            {
                var realTableName = Convert.ToString(row["f_table_name"]);
                var isView = dtGeometryCoumns.Columns.Contains("view_name");
                var tableName = isView ? Convert.ToString(row["view_name"]) : realTableName;
                if(!ExistTable(con, tableName, isView))
                {
                    var viewOrTable = isView ? MSG_View : MSG_Table;
                    if (Logger != null)
                        Logger.Log(LoggerLevel.Warning,MSG_TableNotExists,viewOrTable,tableName);
                    continue;
                }
                string geomColumn = Convert.ToString(row["f_geometry_column"]);
                int srid = Convert.ToInt32(row["srid"]);
                string geom_type = Convert.ToString(row["type"]).ToUpper();
                // The value selects the spatial filter later: 1 for the R-tree idx_ table, 2 for
                // the MBR cache table, anything else for a full MBRIntersects scan.
                int spatialIndexEnabled = Convert.ToInt32(row["spatial_index_enabled"]);
                GeometryType type = GeometryType.None;
                if (geom_type == "MULTIPOLYGON") type = GeometryType.MultiPolygon;
                else if (geom_type == "MULTILINESTRING") type = GeometryType.MultiLine;
                else if (geom_type == "MULTIPOINT") type = GeometryType.MultiPoint;
                else if (geom_type == "POLYGON") type = GeometryType.Polygon;
                else if (geom_type == "LINESTRING") type = GeometryType.Line;
                else if (geom_type == "POINT") type = GeometryType.Point;
                // The index name uses the real table name, so a view over table roads with column
                // geom queries idx_roads_geom. Type names not listed above leave EntityType as
                // None.
                TableInfo tableInfo = new TableInfo { TableName = tableName, TableSchema = string.Empty, TableIndex = "idx_" + realTableName + "_" + geomColumn, GeomColumn = geomColumn, SRID = srid, SpatialIndex = spatialIndexEnabled, EntityType = type };
                tableInfos.Add(tableName, tableInfo);
            }
        }
        private void ReadLayers(ISqlConnection con)
        {
            // Tables go first, then views, each creating one metadata entry keyed by its name; a
            // name appearing in both lists would make metadatas.Add throw.
            ReadLayers(con, con.GetTables(), false);
            ReadLayers(con, con.GetViews(), true);
        }
        private void ReadLayers(ISqlConnection con, IEnumerable<string> tables, bool isView)
        {
            foreach (string tableName in tables)
            {
                // Every layer starts non-saveable and non-exportable, with ReadOnly taken from the
                // source.
                LayerMetadata metadata = new LayerMetadata { InternalName = tableName, CanSave = false, CanSaveAs = false, CanConfigureLayer = false, CanExportToShape = false, CanExportToKML = false, CanExportToCroquis = false, CanOverlap = true, ReadOnly = ReadOnly };
                metadatas.Add(tableName, metadata);
                List<AttributeInfo> attributeInfos = new List<AttributeInfo>();
                TableInfo tableInfo;
                if (!tableInfos.TryGetValue(tableName, out tableInfo))
                {
                    //  NOTE: Si no esta en geometry_columns o views_geometry_columns, suponemos que es una tabla sin geometría
                    tableInfo = new TableInfo { TableName = tableName, EntityType = GeometryType.None };
                    tableInfos.Add(tableName, tableInfo);
                }
                else
                {
                    metadata.SRID = tableInfo.SRID;
                    metadata.EntityType = tableInfo.EntityType;
                }
                // Each TableInfo holds a reference to its metadata, which reading and SQL
                // generation rely on.
                tableInfo.Metadata = metadata;
                bool existsIdColumn;
                using (DataTable table = con.GetSchemaTable(tableName))
                {
                    existsIdColumn = false;
                    foreach (DataColumn column in table.Columns)
                        if (string.Compare(column.ColumnName, tableInfo.GeomColumn, true) != 0)
                        {
                            AttributeInfo attributeInfo = new AttributeInfo { Name = column.ColumnName, TypeFullName = column.DataType.ToString(), ReadOnly = ReadOnly };
                            // The first unique Int16, Int32 or Int64 column becomes the ID column
                            // and is made read-only; other unique columns are ordinary attributes.
                            if (!existsIdColumn && column.Unique)
                            {
                                if (column.DataType == typeof(Int16) || column.DataType == typeof(Int32) || column.DataType == typeof(Int64))
                                {
                                    existsIdColumn = true;
                                    tableInfo.IdColumn = column.ColumnName;
                                    attributeInfo.ReadOnly = true;
                                }
                            }
                            attributeInfos.Add(attributeInfo);
                        }
                }
                metadata.AttributeInfos = attributeInfos.ToArray();
                // A view has no unique column of its own, so its view_rowid from
                // views_geometry_columns is used when it is among the view's attributes.
                if (isView && !existsIdColumn)
                {
                    string rowId = GetRowIdName(con,tableName);
                    int index = metadata.IndexOfAttribute(rowId);
                    if (index >= 0)
                    {
                        metadata.AttributeInfos[index].ReadOnly = true;
                        tableInfo.IdColumn = rowId;
                    }
                }
                if (metadata.EntityType == GeometryType.None)
                    metadata.Browsable = false;
                // Evaluated after AttributeInfos is filled, since the temporality check works on
                // the layer's metadata.
                metadata.SupportsTemporality = Temporality.SupportsTemporality(metadata);
                if (metadata.EntityType == GeometryType.None)
                    metadata.Browsable = false;
            }
        }
        /// <summary>
        /// Returns an empty string when the view has no row in views_geometry_columns or no
        /// view_rowid value.
        /// </summary>
        private static string GetRowIdName(ISqlConnection con, string tableName)
        {
            string sql = "SELECT * FROM " + con.QualifyTable("views_geometry_columns") + " WHERE " + con.QualifyColumn("view_name") + "='" + EscapeLiteral(tableName) + "'";
            using (DbDataAdapter adapter = con.CreateAdapter(sql))
            using (DataTable viewsGeometryTable = new DataTable(tableName))
            {
                adapter.Fill(viewsGeometryTable);
                if (viewsGeometryTable.Rows.Count > 0)
                {
                    object rowId = viewsGeometryTable.Rows[0]["view_rowid"];
                    if (rowId != null)
                        return rowId.ToString();
                }
            }
            return string.Empty;
        }

        private void ReadQueries(ISqlConnection con)
        {
            if (databaseConnectionCfg == null || databaseConnectionCfg.Queries == null)
                return;
            foreach (var sql in databaseConnectionCfg.Queries)
                ReadQuery(con, sql);
        }

        /// <summary>
        /// Query metadata is always read-only. The geom column is not an attribute; it only sets
        /// the geometry type, taken from the first of the query's listed tables that has metadata.
        /// Without a geom column the query is not browsable. The indexer store lets a reread
        /// overwrite earlier metadata.
        /// </summary>
        private void ReadQuery(ISqlConnection con, QueryDefinition queryCfg)
        {
            string tableName = queryCfg.Name;

            LayerMetadata metadata = new LayerMetadata
            {
                InternalName = tableName,
                ReadOnly = true,
                CanSave = false,
                CanSaveAs = false,
                CanConfigureLayer = false,
                CanExportToShape = false,
                CanExportToKML = false,
                CanExportToCroquis = false,
                CanOverlap = true
            };
            List<AttributeInfo> attributeInfos = new List<AttributeInfo>();
            using (DataTable table = GetSchemaTableFromSql(con, queryCfg.Sql))
                foreach (DataColumn column in table.Columns)
                {
                    if (string.Compare(column.ColumnName, "geom", true) == 0)
                    {
                        //  Se supone que solo puede haber un campo "geom" de entre todos los que devuelve la consulta
                        foreach (string tableNameOfQuery in queryCfg.Tables)
                        {
                            LayerMetadata layerMetadata;
                            if (metadatas.TryGetValue(tableNameOfQuery, out layerMetadata))
                            {
                                metadata.EntityType = layerMetadata.EntityType;
                                break;
                            }
                        }
                        continue;
                    }
                    // A unique integer column is only marked read-only here; unlike tables, no ID
                    // column is recorded for queries.
                    bool isIdColumn = column.Unique && (column.DataType == typeof(Int16) || column.DataType == typeof(Int32) || column.DataType == typeof(Int64));
                    AttributeInfo attributeInfo = new AttributeInfo
                    {
                        Name = column.ColumnName,
                        TypeFullName = column.DataType.ToString(),
                    };
                    if (isIdColumn)
                        attributeInfo.ReadOnly = true;
                    attributeInfos.Add(attributeInfo);
                }
            metadata.AttributeInfos = attributeInfos.ToArray();
            metadata.SupportsTemporality = Temporality.SupportsTemporality(metadata);
            if (metadata.EntityType == GeometryType.None)
                metadata.Browsable = false;
            queryMetadatas[tableName] = metadata;
        }

        /// <summary>
        /// Reads only the result shape. The SQL is cut at the first where, which also drops any
        /// parameter placeholders in the condition, then "LIMIT 0" is appended. For example "SELECT
        /// a FROM t WHERE b=1;" becomes "SELECT a FROM t  LIMIT 0;". Empty SQL gives an empty
        /// table.
        /// </summary>
        private static DataTable GetSchemaTableFromSql(ISqlConnection con, string sql)
        {
            if(string.IsNullOrEmpty(sql))
                return new DataTable();
            int indexOfWhere = sql.IndexOf("where", StringComparison.InvariantCultureIgnoreCase);
            if (indexOfWhere > 0)
                sql = sql.Substring(0, indexOfWhere);
            sql = sql.TrimEnd(';') + " LIMIT 0;";
            using (DbDataAdapter adapterAux = con.CreateAdapter(sql))
            {
                DataTable tableAux = new DataTable();
                adapterAux.FillSchema(tableAux, SchemaType.Source);
                return tableAux;
            }
        }
        #endregion

        /// <summary>
        /// Throws with the translated not-found message instead of returning null, so callers need
        /// no null check.
        /// </summary>
        protected TableInfo GetTableInfo(string layerName)
        {
            layerName = GetInternalName(layerName);
            TableInfo tableInfo;
            if (tableInfos.TryGetValue(layerName, out tableInfo))
                return tableInfo;
            throw new Exception(MSG_LayerNotFound + " " + layerName);
        }

        /// <summary>
        /// Scans every metadata entry for a display name equal to the argument, ignoring case; with
        /// no match the name is returned unchanged and treated as the internal name.
        /// </summary>
        protected string GetInternalName(string layerName)
        {
            foreach (LayerMetadata metadata in metadatas.Values)
                if (Helpers.Compare(layerName,metadata.LayerName,true) == 0)
                    return metadata.InternalName;
            return layerName;
        }

        /// <summary>
        /// Builds the same AND-joined equality condition as GetAttributes, adds the date condition
        /// and reads the geometries.
        /// </summary>
        private IList<IGeometryEntity> GetGeometries(TableInfo tableInfo, IDictionary<string, string> criteria, int maxGeometries, DateTime? date)
        {
            string where = string.Empty;
            foreach (KeyValuePair<string, string> item in criteria)
            {
                if (where != string.Empty) where += " AND ";
                where += "(" + item.Key + "='" + EscapeLiteral(item.Value) + "')";
            }
            where = AddDateCondition(tableInfo.Metadata, where);
            return RetrieveGeometries(tableInfo, where,maxGeometries,null,date);
        }

        private string AddDateCondition(LayerMetadata layerMetadata, string @where, string filterTableName = "")
        {
            if (!layerMetadata.SupportsTemporality)
                return @where;
            if (@where != string.Empty) 
                @where += " AND ";

            if (dateTimeService != null)
            {
                var filterColumnName = dateTimeService.GetFilterColumnName();
                if (filterTableName != string.Empty)
                {
                    filterColumnName = filterTableName + "." + filterColumnName;
                }
                // This layer name clears the filter column, which sends it to the plain @pDate
                // range below.
                if (String.Equals(layerMetadata.LayerName, "ORTOFOTO_FEGA", StringComparison.OrdinalIgnoreCase))
                {
                    filterColumnName = string.Empty;
                }
                var filterValues = dateTimeService.GetAllCodes();
                if (!string.IsNullOrEmpty(filterColumnName) && filterValues != null && filterValues.Length > 0)
                {
                    @where += "(";
                    @where = filterValues.Aggregate(@where, (current, filterValue) => current + ("(" + AddDateConditionForValue(layerMetadata, filterColumnName, filterValue) + ") OR "));
                    @where += AddDateConditionForExcludeValues(layerMetadata, filterColumnName, filterValues);
                    @where += ")";
                    return @where;
                }
            }

            // Each range keeps rows that started on or before the date and have no end or end
            // after it; with suffix _x the pair is dn_initialdate_x and dn_enddate_x. The trailing
            // " AND " is trimmed afterwards, which also removes the one added to a non-empty
            // condition when no pair exists.
            string pDate = Database.QualifyParam("pDate");
            foreach(AttributeInfo attributeInfo in layerMetadata.AttributeInfos)
            {
                string dnInit = attributeInfo.Name;
                if(dnInit.StartsWith("dn_initialdate",StringComparison.InvariantCultureIgnoreCase))
                {
                    string suffix = attributeInfo.Name.Substring("dn_initialdate".Length);
                    if(layerMetadata.ExistAttribute("dn_enddate"+suffix))
                    {
                        string dnEnd = "dn_enddate"+suffix;
                        string init = Database.QualifyColumn(dnInit);
                        string end = Database.QualifyColumn(dnEnd);
                        @where += "("+init+"<="+pDate+" AND ("+end+" is NULL OR "+end+">"+pDate+")) AND ";
                    }
                }
            }
            if(@where.EndsWith(" AND "))
                @where = @where.Remove(@where.Length - " AND ".Length);
            return @where;
        }

        /// <summary>
        /// The per-code parameters are named filter&lt;code&gt; and pDate&lt;code&gt;;
        /// AddDateParameters binds them under the same names.
        /// </summary>
        private string AddDateConditionForValue(LayerMetadata metadata, string columnName, string filterValue)
        {
            string filter = Database.QualifyColumn(columnName) + "=" + Database.QualifyParam("filter" + filterValue);
            string pDate = Database.QualifyParam("pDate" + filterValue);
            foreach (AttributeInfo attributeInfo in metadata.AttributeInfos)
            {
                string dnInit = attributeInfo.Name;
                if (dnInit.StartsWith("dn_initialdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    string suffix = attributeInfo.Name.Substring("dn_initialdate".Length);
                    if (metadata.ExistAttribute("dn_enddate" + suffix))
                    {
                        string dnEnd = "dn_enddate" + suffix;
                        string init = Database.QualifyColumn(dnInit);
                        string end = Database.QualifyColumn(dnEnd);
                        filter += " AND (" + init + "<=" + pDate + " AND (" + end + " is NULL OR " + end + ">" + pDate + "))";
                    }
                }
            }
            return filter;
        }

        private string AddDateConditionForExcludeValues(LayerMetadata metadata, string columnName, string[] filterValues)
        {
            string filter = filterValues.Aggregate("(", (current, filterValue) => current + (Database.QualifyColumn(columnName) + "<>" + Database.QualifyParam("filter" + filterValue) + " AND "));
            // Strips the last " AND ", five characters; callers pass at least one code, so this
            // never reaches the opening parenthesis.
            filter = filter.Remove(filter.Length - 5);
            string pDate = Database.QualifyParam("pDate");
            foreach (AttributeInfo attributeInfo in metadata.AttributeInfos)
            {
                string dnInit = attributeInfo.Name;
                if (dnInit.StartsWith("dn_initialdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    string suffix = attributeInfo.Name.Substring("dn_initialdate".Length);
                    if (metadata.ExistAttribute("dn_enddate" + suffix))
                    {
                        string dnEnd = "dn_enddate" + suffix;
                        string init = Database.QualifyColumn(dnInit);
                        string end = Database.QualifyColumn(dnEnd);
                        filter += " AND (" + init + "<=" + pDate + " AND (" + end + " is NULL OR " + end + ">" + pDate + "))";
                    }
                }
            }
            filter += ")";
            return filter;
        }

        /// <summary>
        /// Binds date parameters only when a date is given and the layer is temporal, as
        /// AddDateCondition adds placeholders only then. A result of exactly maxGeometries rows
        /// logs the limit warning. Rows without a geometry or box are kept, and the others must
        /// overlap filterExtension when one is given. Attributes are copied by position like in
        /// GetAttributes.
        /// </summary>
        private IList<IGeometryEntity> RetrieveGeometries(TableInfo tableInfo, string @where, int maxGeometries, DoubleBox filterExtension, DateTime? date)
        {
            using (ISqlConnection con = Database.OpenConnection())
            {
                string sql = GetSqlSentence(tableInfo, @where, maxGeometries);
                using (DbDataAdapter adapter = con.CreateAdapter(sql))
                using (DataTable table = new DataTable(tableInfo.TableName))
                {
                    if (date.HasValue && tableInfo.Metadata.SupportsTemporality)
                        AddDateParameters(date, adapter.SelectCommand.Parameters);
                    adapter.Fill(table);
                    if (maxGeometries > 0 && table.Rows.Count == maxGeometries)
                        ExceptionHandler.LogException(new Exception(string.Format(MSG_MaxGeometries, maxGeometries)));
                    List<IGeometryEntity> list = new List<IGeometryEntity>();
                    foreach (DataRow row in table.Rows)
                    {
                        IGeometryShape geometryShape = null;
                        if (table.Columns["geom"] != null && !row.IsNull("geom"))
                        {
                            byte[] wkb = (byte[])row["geom"];
                            PostGisReader reader = new PostGisReader();
                            geometryShape = reader.Read(wkb);
                            if (geometryShape != null && geometryShape.SRID < 1)
                                geometryShape.SRID = tableInfo.SRID;
                        }
                        if(filterExtension != null && geometryShape != null && geometryShape.Box != null && !filterExtension.Overlaps(geometryShape.Box))
                            continue;
                        GeometryEntity entity = new GeometryEntity(geometryShape);
                        list.Add(entity);
                        // fill attributes
                        entity.Attributes = new object[tableInfo.Metadata.AttributeInfos.Length];
                        for (int i = 0; i < entity.Attributes.Length; i++)
                            entity.Attributes[i] = row.ItemArray[i];
                        // fill id
                        entity.ID = string.IsNullOrEmpty(tableInfo.IdColumn) ? Int32Generator.Generate("SpatialiteSQLProvider") : Convert.ToInt64(row[tableInfo.IdColumn]);
                    }
                    return list;
                }
            }
        }

        private void AddDateParameters(DateTime? date, DbParameterCollection dbParameterCollection, string tableName)
        {
            SQLiteParameter parameter = new SQLiteParameter("pDate", date.Value);
            dbParameterCollection.Add(parameter);
            foreach (string filterValue in dateTimeService.GetAllCodes())
            {
                parameter = new SQLiteParameter("filter"+filterValue, filterValue);
                dbParameterCollection.Add(parameter);
                DateTime dateValue = dateTimeService.GetDateTime(filterValue, date.GetValueOrDefault(DateTime.Now));
                parameter = new SQLiteParameter("pDate"+filterValue, dateValue);
                dbParameterCollection.Add(parameter);
            }
        }
        private void AddDateParameters(DateTime? date, DbParameterCollection dbParameterCollection)
        {
            SQLiteParameter parameter = new SQLiteParameter("pDate", date.Value);
            dbParameterCollection.Add(parameter);
            string[] codes = dateTimeService == null ? null : dateTimeService.GetAllCodes();
            foreach (string filterValue in codes ?? new string[0])
            {
                parameter = new SQLiteParameter("filter" + filterValue, filterValue);
                dbParameterCollection.Add(parameter);
                DateTime dateValue = dateTimeService.GetDateTime(filterValue, date.GetValueOrDefault(DateTime.Now));
                parameter = new SQLiteParameter("pDate" + filterValue, dateValue);
                dbParameterCollection.Add(parameter);
            }
        }

        /// <summary>
        /// For example, a table roads with attributes id and name and geometry column geom, a
        /// condition and a limit of 100 gives SELECT "id", "name", AsBinary(geom) AS geom FROM
        /// roads WHERE ... LIMIT 100, with quoting as QualifyColumn and QualifyTable produce it.
        /// </summary>
        private string GetSqlSentence(TableInfo tableInfo, string @where, int maxGeometries)
        {
            string sql = "SELECT " + GetFieldList(tableInfo) + " FROM " + Database.QualifyTable(tableInfo.TableName);
            if (!string.IsNullOrEmpty(@where)) sql += " WHERE " + @where;
            if (maxGeometries > 0) sql += " LIMIT " + maxGeometries;
            return sql;
        }
        /// <summary>
        /// Attribute columns come first in metadata order and the geometry last under the alias
        /// geom, which the readers look for by name.
        /// </summary>
        private string GetFieldList(TableInfo tableInfo)
        {
            string fields = string.Empty;
            foreach (AttributeInfo field in tableInfo.Metadata.AttributeInfos)
            {
                if (fields != string.Empty) fields += ", ";
                fields += Database.QualifyColumn(field.Name);
            }

            if (tableInfo.EntityType != GeometryType.None && !string.IsNullOrEmpty(tableInfo.GeomColumn))
            {
                if (fields != string.Empty) fields += ", ";
                fields += "AsBinary(" + tableInfo.GeomColumn + ") AS geom";
            }
            return fields;
        }
        private void AddEntities(ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
        {
            if (entities == null || entities.Count == 0)
                return;
            string tableName = Database.QualifyTable(tableInfo.TableName);
            string pGeom = Database.QualifyParam("pGeom");
            string fieldList = string.Empty;
            string paramList = string.Empty;
            int fieldCount = 0;
            foreach (DataColumn column in table.Columns)
                if (Helpers.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0)
                {
                    if (fieldList != string.Empty) fieldList += ",";
                    if (paramList != string.Empty) paramList += ",";
                    
                    fieldList += Database.QualifyColumn(column.ColumnName);
                    if (Helpers.Compare(column.ColumnName, tableInfo.GeomColumn, true) == 0)
                        paramList += "GeomFromWKB(" + pGeom + "," + tableInfo.SRID + ")";
                    else
                    {
                        fieldCount++;
                        paramList += Database.QualifyParam("p" + fieldCount);
                    }
                }
            string sql = "INSERT INTO " + tableName + " (" + fieldList + ") VALUES (" + paramList + ")";
            using (DbCommand command = con.CreateCommand(sql))
            {
                DbParameter pgeom = con.CreateParam(pGeom, table.Columns[tableInfo.GeomColumn], null);
                command.Parameters.Add(pgeom);
                fieldCount = 0;
                List<DbParameter> parameters = new List<DbParameter>();
                foreach (DataColumn column in table.Columns)
                    if (Helpers.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0 && Helpers.Compare(column.ColumnName, tableInfo.GeomColumn, true) != 0)
                    {
                        fieldCount++;
                        DbParameter param = con.CreateParam("p" + fieldCount, column, null);
                        command.Parameters.Add(param);
                        parameters.Add(param);
                    }
                PostGisWriter writer = new PostGisWriter{IgnoreGeometrySRID = true};
                foreach (IGeometryEntity entity in entities)
                {
                    byte[] wkb = entity.Shape == null ? null : writer.Write(entity.Shape);
                    pgeom.Value = wkb;
                    foreach (DbParameter parameter in parameters)
                        parameter.Value = tableInfo.Metadata.GetValue(entity,parameter.SourceColumn);
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Deletes by the entity ID, one execution per entity, inside the caller's transaction.
        /// </summary>
        private void DeleteEntities(ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
        {
           if (entities == null || entities.Count == 0)
                return;
            string tableName = Database.QualifyTable(tableInfo.TableName);
            string id = Database.QualifyColumn(tableInfo.IdColumn);
            string pGid = Database.QualifyParam("pGid");
            string sql = string.Format("DELETE FROM {0} WHERE {1}={2}", tableName, id, pGid);
            using (DbCommand command = con.CreateCommand(sql))
            {
                DbParameter pgid = con.CreateParam(pGid, table.Columns[tableInfo.IdColumn], null);
                command.Parameters.Add(pgid);
                foreach (IGeometryEntity entity in entities)
                {
                    pgid.Value = entity.ID;
                    command.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Quotes names through the connection rather than through Database. Every column except
        /// the ID is rewritten, geometry included, for each entity, whether or not it changed; the
        /// ID selects the row.
        /// </summary>
        private static void UpdateEntities(ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
        {
            if (entities == null || entities.Count == 0)
                return;
            string tableName = con.QualifyTable(tableInfo.TableName);
            string pgeom = con.QualifyParam("pGeom");
            string id = con.QualifyColumn(tableInfo.IdColumn);
            string pgid = con.QualifyParam("pGid");
            string fieldList = string.Empty;
            int fieldCount = 0;
            foreach (DataColumn column in table.Columns)
                if (Helpers.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0)
                {
                    if (fieldList != string.Empty) fieldList += ",";
                    fieldList += con.QualifyColumn(column.ColumnName) + "=";
                    if (Helpers.Compare(column.ColumnName, tableInfo.GeomColumn, true) == 0)
                        fieldList += "GeomFromWKB(" + pgeom + "," + tableInfo.SRID + ")";
                    else
                    {
                        fieldCount++;
                        fieldList += con.QualifyParam("p" + fieldCount);
                    }
                }
            string sql = "UPDATE " + tableName + " SET " + fieldList + " WHERE " + id + "=" + pgid;
            using (DbCommand command = con.CreateCommand(sql))
            {
                DbParameter param1 = con.CreateParam(pgeom, table.Columns[tableInfo.GeomColumn], null);
                DbParameter param2 = con.CreateParam(pgid, table.Columns[tableInfo.IdColumn], null);
                command.Parameters.Add(param1);
                command.Parameters.Add(param2);
                fieldCount = 0;
                List<DbParameter> parameters = new List<DbParameter>();
                foreach (DataColumn column in table.Columns)
                    if (Helpers.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0 && Helpers.Compare(column.ColumnName, tableInfo.GeomColumn, true) != 0)
                    {
                        fieldCount++;
                        DbParameter param = con.CreateParam("p" + fieldCount, column, null);
                        command.Parameters.Add(param);
                        parameters.Add(param);
                    }
                {
                    PostGisWriter writer = new PostGisWriter{IgnoreGeometrySRID = true};
                    foreach (IGeometryEntity entity in entities)
                    {
                        byte[] wkb = entity.Shape == null ? null : writer.Write(entity.Shape);
                        param1.Value = wkb;
                        param2.Value = entity.ID;
                        foreach (DbParameter parameter in parameters)
                            parameter.Value = tableInfo.Metadata.GetValue(entity,parameter.SourceColumn);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
        
        private static double ReadScalarDouble(ISqlConnection con, string sql)
        {
            using (DbCommand command = con.CreateCommand(sql))
                return GetDouble(command.ExecuteScalar());
        }
        private static double GetDouble(object data)
        {
            // NULL and DBNull become 0, so an empty aggregate reads as zero.
            return data == null || data == DBNull.Value ? 0 : Convert.ToDouble(data);
        }
        #endregion
    }
}
