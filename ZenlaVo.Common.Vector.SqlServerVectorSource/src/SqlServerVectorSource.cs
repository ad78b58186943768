/*
 * Presents SQL Server tables that have geometry columns, and named SQL queries from a connection
 * configuration file, as read/write vector layers. Setting SourceUri, setting ConnectionString or
 * calling OpenSource fills the caches. ReadGeometryColumns first builds a TableInfo for each row
 * of geometry_columns. ReadLayers then adds a LayerMetadata and attribute list for each schema
 * table and merges in any geometry info already found. ReadQueries builds query metadata from each
 * query's column shape. Reads build a SELECT from the cached attribute list plus a WKB geometry
 * column and add spatial, attribute and date filters; edits collect in a table's Store until Save
 * writes them in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Sources;
using IVectorSource = ZenlaVo.Common.Types.Sources.IVectorSource;
using Mallas = ZenlaVo.Common.Types.Interfaces.Mallas;
using Helpers = ZenlaVo.Common.Types.Helpers;

namespace ZenlaVo.Common.Vector.SqlServerVectorSource
{
    /// <summary>
    /// Serves both plain layers (tables) and query layers through the same connection. Most layer
    /// lookups go through GetTableInfo, which throws for unknown names, so callers must pass names
    /// loaded by LoadDatabaseInfo.
    /// </summary>
    public class SqlServerVectorSource : IVectorSource, IQueryVectorSource
    {
        private readonly IGeoTrfFactory geoTrfFactory;
        /// <summary>
        /// Keyed by table name only, without schema, comparing case-insensitively in the current
        /// culture. After ReadLayers it holds every schema table, including those without geometry,
        /// which keep GeometryType.None.
        /// </summary>
        private readonly Dictionary<string, TableInfo> tableInfos = new Dictionary<string, TableInfo>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// One entry per table from the "Tables" schema collection except geometry_columns and
        /// spatial_ref_sys. Because it is a SortedList, LayerMetadatas and GetInternalName see
        /// entries in key order.
        /// </summary>
        private readonly SortedList<string, LayerMetadata> metadatas = new SortedList<string, LayerMetadata>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// LoadDatabaseInfo does not clear this list. ReadQuery replaces entries by name, and only
        /// RemoveQuery or UpdateQuery removes them.
        /// </summary>
        private readonly SortedList<string, LayerMetadata> queryMetadatas = new SortedList<string, LayerMetadata>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Starts as an empty configuration and is replaced whole when SourceUri loads a file; it
        /// supplies the connection string and the query definitions.
        /// </summary>
        private DatabaseConnectionCfg databaseConnectionCfg = new DatabaseConnectionCfg();
        private Uri sourceUri;
        /// <summary>
        /// May be null when a caller passes null; AddDateCondition and AddDateParameters check it
        /// before use.
        /// </summary>
        private readonly IDateTimeService dateTimeService;
        /// <summary>
        /// Only the constructor taking an IOpenFileSource sets this field, and OpenConnection
        /// depends on it.
        /// </summary>
        private readonly IOpenFileSource openFileSource;
        /// <summary>
        /// Created by each constructor; CreateDataBase only replaces it when it is null, otherwise
        /// it just changes its connection string.
        /// </summary>
        protected SqlServerDatabase Database { get; private set; }


        /// <summary>
        /// Builds a database object with no authentication argument; no caches are filled until a
        /// source URI or connection string is set.
        /// </summary>
        public SqlServerVectorSource(IGeoTrfFactory iGeoTrfFactory, IDateTimeService iDateTimeService)
        {
            geoTrfFactory = iGeoTrfFactory;
            dateTimeService = iDateTimeService;
            Database = new SqlServerDatabase();
        }

        /// <summary>
        /// The only constructor that keeps an open-file source, so only instances built here can
        /// use OpenConnection.
        /// </summary>
        public SqlServerVectorSource(IGeoTrfFactory iGeoTrfFactory, IDatabaseUserAuthentication authentication,
                                     //Proveedor Origen para mostrar el dialogo de seleccion de conexion
                                     IOpenFileSource iOpenFileSource, IDateTimeService iDateTimeService)
        {
            geoTrfFactory = iGeoTrfFactory;
            Database = new SqlServerDatabase(authentication);
            dateTimeService = iDateTimeService;
            openFileSource = iOpenFileSource;
        }

        /// <summary>
        /// Same as the previous constructor but without a file-selection source.
        /// </summary>
        public SqlServerVectorSource(IGeoTrfFactory iGeoTrfFactory, IDatabaseUserAuthentication authentication,
                                     IDateTimeService iDateTimeService)
        {
            geoTrfFactory = iGeoTrfFactory;
            dateTimeService = iDateTimeService;
            Database = new SqlServerDatabase(authentication);
        }


        #region Propiedades

        /// <summary>
        /// The setter order matters: the configuration file must be read before CreateDataBase can
        /// take its connection string, and the caches can only be reloaded once the database points
        /// at that string.
        /// </summary>
        public Uri SourceUri
        {
            get
            {
                return sourceUri;
            }
            set
            {
                sourceUri = value;
                // LocalPath turns a file URI into a disk path. A missing file throws
                // ApplicationException here, after sourceUri has already changed but before the
                // database or caches are touched.
                LoadSqlCfg(sourceUri.LocalPath);
                CreateDataBase();
                LoadDatabaseInfo();
            }
        }

        /// <summary>
        /// Returns a fresh array on each call, ordered by internal name because metadatas is
        /// sorted.
        /// </summary>
        public LayerMetadata[] LayerMetadatas
        {
            get
            {
                List<LayerMetadata> vectorLayerMetadata = new List<LayerMetadata>(metadatas.Values);
                return vectorLayerMetadata.ToArray();
            }
        }

        /// <summary>
        /// Order follows the dictionary, not the table names, and a new array is made on each call.
        /// </summary>
        public TableInfo[] TableInfos
        {
            get
            {
                List<TableInfo> vectorLayerMetadata = new List<TableInfo>(tableInfos.Values);
                return vectorLayerMetadata.ToArray();
            }
        }

        /// <summary>
        /// Only tables that geometry_columns gave a known geometry type are listed; attribute-only
        /// tables remain reachable by name through GetTableInfo.
        /// </summary>
        public string[] Layers
        {
            get
            {
                List<string> layers = new List<string>();
                foreach (TableInfo tableInfo in TableInfos)
                {
                    if (tableInfo.EntityType != GeometryType.None)
                    {
                        layers.Add(tableInfo.TableName);
                    }
                }

                return layers.ToArray();
            }
        }

        /// <summary>
        /// Builds the dialog title and filter and hands this source to the open-file source,
        /// returning its result. With the messages shown below the filter reads "Conexión a Base de
        /// datos (*.cnncfg)|*.cnncfg".
        /// </summary>
        public bool OpenConnection()
        {
            string title = MSG_Select + " " + MSG_ConnectionFile;
            string filter = string.Format("{0} (*.{1})|*.{1}", MSG_ConnectionFile, FILE_EXTENSION);
            return openFileSource.Open(this, title, filter, false);
        }

     
        /// <summary>
        /// Looks at tables first and at query metadata second, and returns None when neither has
        /// the name. The name is not mapped through GetInternalName, so it must be the internal
        /// name.
        /// </summary>
        public GeometryType GetGeometryType(string layerName)
        {
            TableInfo tableInfo;
            if (tableInfos.TryGetValue(layerName, out tableInfo))
            {
                return tableInfo.EntityType;
            }
            LayerMetadata metadata;
            if (queryMetadatas.TryGetValue(layerName, out metadata))
            {
                return metadata.EntityType;
            }
            return GeometryType.None;
        }

        /// <summary>
        /// Returns null for an unknown name; only table metadata is searched, not query metadata.
        /// </summary>
        public LayerMetadata GetMetadata(string layerName)
        {
            LayerMetadata metadata;
            metadatas.TryGetValue(layerName, out metadata);
            return metadata;
        }

        /// <summary>
        /// Computes the extent by reading every matching row with no row limit and joining the
        /// boxes of all shapes. Returns null when no row has a shape; the box is tagged with the
        /// table's SRID.
        /// </summary>
        public BoxEntity GetExtension(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            // A missing date means the current local time, which then selects the rows valid now
            // in temporal tables.
            if (!date.HasValue) date = DateTime.Now;
            TableInfo tableInfo = GetTableInfo(layerName);
            IList<IGeometryEntity> entities = GetGeometries(tableInfo, filter, 0, date);
            DoubleBox doubleBox = null;

            foreach (IGeometryEntity entity in entities)
            {
                if (entity.Shape != null)
                {
                    doubleBox = DoubleBox.Union(doubleBox, entity.Shape.Box);
                }
            }
            if (doubleBox == null)
            {
                return null;
            }
            return new BoxEntity(tableInfo.SRID, doubleBox);
        }

        #endregion Propiedades

        #region Creacion

        /// <summary>
        /// When the database fails to open, returns false and leaves the caches as they were.
        /// </summary>
        public bool OpenSource()
        {
            if (!OpenDatabase())
                return false;
            LoadDatabaseInfo();
            return true;
        }

        /// <summary>
        /// The getter returns null when there is no database object.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                if (Database == null)
                    return null;
                return Database.ConnectionString;
            }
            set
            {
                // A value equal to the current one, ignoring case, does nothing; any other value
                // is assigned and all table and layer caches are rebuilt at once.
                if (string.Equals(Database.ConnectionString, value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                Database.ConnectionString = value;
                LoadDatabaseInfo();
            }
        }

        /// <summary>
        /// Set from the database in OpenDatabase. ReadLayers copies it into every table metadata
        /// and attribute, so it must be set before LoadDatabaseInfo runs for those to match.
        /// </summary>
        public virtual bool ReadOnly { get; set; }

        public void UnloadSource()
        {
        }

        public void UnloadProvider()
        {
        }

        public void UnloadLayer(string layerName)
        {
        }

        /// <summary>
        /// Copies the database's read-only state even when the open fails, then returns whether it
        /// connected.
        /// </summary>
        protected bool OpenDatabase()
        {
            bool connected = Database.Open();
            ReadOnly = Database.ReadOnly;
            return connected;
        }


        #region Queries
        /// <summary>
        /// Obtiene las entidades geométricas de una consulta
        /// </summary>
        /// <param name="sourceQueryName">nombre de la query</param>
        /// <param name="parameters">Valores de los parametros ordenados por su posición en la query original</param>
        /// <param name="date">Registros en el Instante <paramref name="date"/></param>
        /// <returns>Lista de entidades geométricas asociadas a la query</returns>
        public IList<IGeometryEntity> GetGeometries(string sourceQueryName, object[] parameters, DateTime? date)
        {
            // Runs a named query from the configuration and turns each result row into a geometry
            // entity.
            IList<IGeometryEntity> geometries = new List<IGeometryEntity>();

            // An unknown query name gives an empty list rather than null or an exception.
            QueryDefinition queryDef = databaseConnectionCfg.GetQuery(sourceQueryName);
            if (null == queryDef) return geometries;

            // Finds the table behind the query's geometry so decoded shapes get its SRID and rows
            // get its id column; this may be null.
            TableInfo geoTableInfo = GetGeometryTableInfo(queryDef);

            string sql = GetSqlSentence(queryDef);

            using (var con = Database.OpenConnection())
            {
                using (var cmd = con.CreateCommand(sql))
                {
                    // Each value is bound by index. When the SQL contains "@param" plus the index,
                    // it is bound by that name and null becomes DBNull. Otherwise only non-null
                    // values are added as unnamed parameters. Example: SQL "... WHERE a=@param0"
                    // with values {5, null} binds @param0=5 and skips the second value.
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // Los parámetros con nombre @paramN presentes en la query se asocian por nombre
                        string paramName = "@param" + i;
                        if (sql.Contains(paramName))
                        {
                            var namedParam = new System.Data.SqlClient.SqlParameter(paramName, parameters[i] ?? DBNull.Value);
                            cmd.Parameters.Add(namedParam);
                        }
                        else if (parameters[i] != null)
                        {
                            var param = new System.Data.SqlClient.SqlParameter
                                            {
                                                Value = parameters[i]
                                            };
                            cmd.Parameters.Add(param);
                        }
                    }
                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            // A null schema table gives an empty result list.
                            DataTable schemaTable = reader.GetSchemaTable();
                            if (schemaTable != null)
                            {
                                // The geometry column is found once per query from the schema,
                                // then reused for every row.
                                string geomColumn = GetGeometryColumnName(schemaTable);
                                while (reader.Read())
                                {
                                    IGeometryEntity entity = GetGeometryEntity(reader, schemaTable.Rows, geomColumn,
                                                                               geoTableInfo);
                                    geometries.Add(entity);
                                }
                            }
                        }

                    }
                    catch(Exception ex)
                    {
                        // An error whose message contains this text is rethrown as an
                        // ArgumentException carrying the parameter-count message, with the
                        // original as inner exception. Any other error is rethrown unchanged with
                        // its stack.
                        if (ex.Message.Contains("Debe declarar la variable"))
                        {
                           throw new ArgumentException(MSG_ParameterCountException, ex); 
                        }
                        throw;
                    }
                    
                }
            }
            return geometries;
        }

        /// <summary>
        /// Returns null for an unknown query name.
        /// </summary>
        public LayerMetadata GetQueryMetadata(string sourceQueryName)
        {
            LayerMetadata metadata;
            queryMetadatas.TryGetValue(sourceQueryName, out metadata);
            return metadata;
        }

        /// <summary>
        /// Names come back in the sorted key order of queryMetadatas.
        /// </summary>
        public string[] Queries
        {
            get
            {
                List<string> vectorLayerMetadata = new List<string>();
                foreach (var metadata in queryMetadatas.Keys)
                {
                    vectorLayerMetadata.Add(metadata);
                }
                return vectorLayerMetadata.ToArray();
            }
        }

        /// <summary>
        /// Registra una consulta en la base de datos
        /// </summary>
        /// <param name="queryName">Nombre de la consulta</param>
        /// <param name="sqlSentence">Consulta</param>
        public void AddQuery(string queryName, string sqlSentence)
        {
            // Does nothing without a database object. ReadQuery runs before the definition is
            // stored, so a query whose schema cannot be read throws and is never added. An
            // existing name is not checked: the definition is appended again and its metadata
            // replaced.
            if (null == Database) return;

            QueryDefinition query = new QueryDefinition { Name = queryName, Sql = sqlSentence };

            using (var con = Database.OpenConnection())
            {
                ReadQuery(con, query);
                databaseConnectionCfg.Queries.Add(query);
            }
        }

        /// <summary>
        /// Elimina una consulta en la base de datos
        /// </summary>
        /// <param name="queryName">Nombre de la consulta</param>
        public void RemoveQuery(string queryName)
        {
            // Removes the definition from the configuration and the metadata by name; removing an
            // absent key from the SortedList does nothing.
            QueryDefinition query = databaseConnectionCfg.GetQuery(queryName);
            databaseConnectionCfg.Queries.Remove(query);
            queryMetadatas.Remove(queryName);
        }
        
        /// <summary>
        /// Actualiza una consulta a la base de datos, si no existe la añade
        /// </summary>
        /// <param name="queryName">Nombre de la consulta a actualizar</param>
        /// <param name="newSqlSentence">Nueva definición sql de la query</param>
        public void UpdateQuery(string queryName, string newSqlSentence)
        {
            // An unknown name is handed to AddQuery, so this method both adds and updates.
            QueryDefinition query = databaseConnectionCfg.GetQuery(queryName);
            //si la consulta es nueva, se añade
            if(null == query)
            {
                AddQuery(queryName, newSqlSentence);
                return;
            }

            //Backup de los metadatos porque se supone que la query el correcta y puede ser restaurada
            LayerMetadata backupMetadata = queryMetadatas[queryName];
            queryMetadatas.Remove(query.Name);

            // The new SQL is written into the stored definition before it is tested, and it stays
            // there even if ReadQuery fails; only the metadata is put back.
            query.Sql = newSqlSentence;
            using (var con = Database.OpenConnection())
            {
                try
                {
                    ReadQuery(con, query);
                }
                catch (Exception) //Si hay algún error al leer la nueva query, se restaura la antigua
                {
                    // ReadQuery assigns its metadata only at its end, so after a failure the key
                    // is absent and Add cannot hit a duplicate.
                    queryMetadatas.Add(query.Name, backupMetadata);
                    throw;
                }
            }
        }
        #endregion

        #endregion


        #region Apertura
        /// <summary>
        /// Replaces the whole connection configuration with the deserialized file, including its
        /// connection string and query list.
        /// </summary>
        private void LoadSqlCfg(string filePath)
        {
            if (!File.Exists(filePath))
                throw new ApplicationException("No se encontró el fichero " + filePath);
            var xmlSerialization = new Xml.XmlSerialization();
            databaseConnectionCfg = xmlSerialization.DeserializeFromFile<DatabaseConnectionCfg>(filePath);
        }

        /// <summary>
        /// The order matters. Geometry columns are read first so ReadLayers can merge each table's
        /// SRID and type into its metadata. Queries are read last, after the layer caches are
        /// rebuilt. Query metadata is not cleared here.
        /// </summary>
        protected void LoadDatabaseInfo()
        {
            tableInfos.Clear();
            metadatas.Clear();
            using (var con = Database.OpenConnection())
            {
                ReadGeometryColumns(con);
                ReadLayers(con);
                ReadQueries(con);
            }
        }

        /// <summary>
        /// The database object is made only when there is none; otherwise it takes the new
        /// connection string and keeps the authentication given to the constructor.
        /// </summary>
        private void CreateDataBase()
        {
            // Unlike the ConnectionString setter, this compares with ordinary case-sensitive
            // equality, so a change in case alone also resets the string.
            if (Database == null || Database.ConnectionString != databaseConnectionCfg.ConnectionString)
            {
                if (Database == null)
                    Database = new SqlServerDatabase();
                Database.ConnectionString = databaseConnectionCfg.ConnectionString;
            }
        }

        private void ReadGeometryColumns(ISqlConnection con)
        {
            // geometry_columns supplies schema, table, geometry column, SRID and type for each
            // spatial table.
            string sql = "SELECT * FROM " + Database.QualifyTable("geometry_columns");
            using (var adapter = con.CreateAdapter(sql))
            {
                using (DataTable table = new DataTable("geometry_columns"))
                {
                    //es posible que no existan algunas columnas en la tabla geometry_columns
                    //estas se pierden en la transacción pero el programa puede continuar
                    try
                    {
                        // If the table cannot be read, no TableInfo is made here. Every table then
                        // gets type None in ReadLayers and is left out of Layers.
                        adapter.Fill(table);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    
                    foreach (DataRow row in table.Rows)
                    {
                        string tableSchema = Convert.ToString(row["f_table_schema"]);
                        string tableName = Convert.ToString(row["f_table_name"]);
                        string geomColumn = Convert.ToString(row["f_geometry_column"]);
                        int srid = Convert.ToInt32(row["srid"]);
                        // Upper-casing lets any case of the type name match, so "polygon" maps to
                        // Polygon.
                        string typeName = Convert.ToString(row["type"]).ToUpper();

                        // Type names outside this list stay None, so that table is hidden
                        // from Layers.
                        GeometryType entityType = GeometryType.None;
                        if (typeName == "MULTIPOLYGON")
                            entityType = GeometryType.MultiPolygon;
                        else if (typeName == "MULTILINESTRING")
                            entityType = GeometryType.MultiLine;
                        else if (typeName == "MULTIPOINT")
                            entityType = GeometryType.MultiPoint;
                        else if (typeName == "POLYGON")
                            entityType = GeometryType.Polygon;
                        else if (typeName == "LINESTRING")
                            entityType = GeometryType.Line;
                        else if (typeName == "POINT")
                            entityType = GeometryType.Point;

                        TableInfo tableInfo = new TableInfo
                        {
                            TableName = tableName,
                            TableSchema = tableSchema,
                            GeomColumn = geomColumn,
                            SRID = srid,
                            EntityType = entityType
                        };
                        // The key is the table name alone, so two rows with the same name,
                        // compared ignoring case, make Dictionary.Add throw an ArgumentException.
                        tableInfos.Add(tableName, tableInfo);
                    }
                }
            }
        }


        private void ReadLayers(ISqlConnection con)
        {
            // Reads ordinary tables through the "Tables" schema collection of the connection.
            ReadLayers(con, "Tables");
        }

        private void ReadLayers(ISqlConnection con, string collectionName)
        {
            using (DataTable dataTable = con.GetSchema(collectionName))
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    string layerInternalName = row["table_name"].ToString();
                    // Both metadata tables are skipped by case-insensitive name so they never
                    // become layers.
                    if (string.Compare(layerInternalName, "geometry_columns", true) != 0
                        && string.Compare(layerInternalName, "spatial_ref_sys", true) != 0)
                    {
                        // Table layers start with saving and all exports switched off, overlap
                        // allowed, and the source's read-only state.
                        LayerMetadata metadata = new LayerMetadata
                        {
                            InternalName = layerInternalName,
                            CanSave = false,
                            CanSaveAs = false,
                            CanConfigureLayer = false,
                            CanExportToShape = false,
                            CanExportToKML = false,
                            CanExportToCroquis = false,
                            CanOverlap = true,
                            ReadOnly = ReadOnly
                        };
                        // A second table with the same name, ignoring case, makes SortedList.Add
                        // throw.
                        metadatas.Add(layerInternalName, metadata);
                        List<AttributeInfo> attributeInfos = new List<AttributeInfo>();
                        TableInfo tableInfo;
                        // A table absent from geometry_columns gets a TableInfo with type None and
                        // no geometry column. A known table instead passes its SRID and type into
                        // the metadata.
                        if (!tableInfos.TryGetValue(layerInternalName, out tableInfo))
                        {
                            tableInfo = new TableInfo
                            {
                                TableName = layerInternalName,
                                EntityType = GeometryType.None
                            };
                            tableInfos.Add(layerInternalName, tableInfo);
                        }
                        else
                        {
                            metadata.SRID = tableInfo.SRID;
                            metadata.EntityType = tableInfo.EntityType;
                        }
                        // Reads later use this link to reach the attribute list and the
                        // temporality flag.
                        tableInfo.Metadata = metadata;

                        using (DataTable schemaTable = con.GetSchemaTable(layerInternalName))
                        {
                            foreach (DataColumn dataColumn in schemaTable.Columns)
                            {
                                // Only the table's geometry column is left out of the attribute
                                // list. For tables without geometry GeomColumn is null, so every
                                // column is kept.
                                if (String.Compare(dataColumn.ColumnName, tableInfo.GeomColumn, true) != 0)
                                {
                                    bool readOnly = false;
                                    // A unique short, int or long column becomes the id column and
                                    // is read-only. If several qualify, the last one in column
                                    // order wins.
                                    if (dataColumn.Unique)
                                    {
                                        if (dataColumn.DataType == typeof(short) ||
                                            dataColumn.DataType == typeof(int) ||
                                            dataColumn.DataType == typeof(long))
                                        {
                                            readOnly = true;
                                            tableInfo.IdColumn = dataColumn.ColumnName;
                                        }
                                    }
                                    AttributeInfo attributeInfo = new AttributeInfo
                                    {
                                        Name = dataColumn.ColumnName,
                                        TypeFullName = dataColumn.DataType.ToString(),
                                        ReadOnly = ReadOnly | readOnly
                                    };

                                    attributeInfos.Add(attributeInfo);
                                }
                            }
                        }
                        // Attribute order is schema column order. GetFieldList selects in this
                        // order and reads copy row values by position, so the two must stay in
                        // step.
                        metadata.AttributeInfos = attributeInfos.ToArray();
                        metadata.SupportsTemporality = Temporality.SupportsTemporality(metadata);
                        // Tables with no geometry type are kept but marked not browsable.
                        if (metadata.EntityType == GeometryType.None)
                            metadata.Browsable = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Lee las queries desde la configuración de la conexión
        /// </summary>
        /// <param name="con">Conexión para obtener los metadatos</param>
        private void ReadQueries(ISqlConnection con)
        {
            // A configuration with no query list loads no query metadata.
            if (null == databaseConnectionCfg || null == databaseConnectionCfg.Queries)
                return;
            foreach (var query in databaseConnectionCfg.Queries)
            {
                ReadQuery(con, query);
            }
        }

        /// <summary>
        /// Lee una query para obtener la informacion de los campos de la tabla
        /// </summary>
        /// <param name="con">Conexión para obtener los metadatos</param>
        /// <param name="queryCfg">configuración de la query</param>
        private void ReadQuery(ISqlConnection con, QueryDefinition queryCfg)
        {
            // Builds read-only metadata for one query from the columns its SQL returns.
            string internalName = queryCfg.Name;
            // EntityType is not assigned here, so the Browsable check below depends on
            // LayerMetadata's own default.
            LayerMetadata metadata = new LayerMetadata
            {
                InternalName = internalName,
                ReadOnly = true,
                CanSave = false,
                CanSaveAs = false,
                CanConfigureLayer = false,
                CanExportToShape = false,
                CanExportToKML = false,
                CanExportToCroquis = false,
                CanOverlap = true
            };
            List<AttributeInfo> attributeinfos = new List<AttributeInfo>();
            DataTable schemaTable = GetSchemaTableFromSql(con, queryCfg.Sql);
            foreach (DataColumn dataColumn in schemaTable.Columns)
            {
                // Query results drop a column literally named geom, ignoring case, whereas table
                // layers drop the table's own geometry column name.
                if (0 != String.Compare(dataColumn.ColumnName, "geom", true))
                {
                    bool readOnly = false;
                    if (dataColumn.Unique)
                    {
                        if (dataColumn.DataType == typeof(short) ||
                            dataColumn.DataType == typeof(int) ||
                            dataColumn.DataType == typeof(long))
                        {
                            readOnly = true;
                        }
                    }
                    // ReadOnly is set only for unique integer columns; other columns keep
                    // AttributeInfo's default.
                    AttributeInfo attributeInfo = new AttributeInfo
                    {
                        Name = dataColumn.ColumnName,
                        TypeFullName = dataColumn.DataType.ToString(),
                    };
                    if (readOnly)
                        attributeInfo.ReadOnly = true;
                    attributeinfos.Add(attributeInfo);
                }
                          
            }
            metadata.AttributeInfos = attributeinfos.ToArray();
            metadata.SupportsTemporality = Temporality.SupportsTemporality(metadata);
            if (metadata.EntityType == GeometryType.None)
                metadata.Browsable = false;
            // The indexer adds or replaces, so reloading the same query does not throw.
            queryMetadatas[internalName] = metadata;
        }

        /// <summary>
        /// Devuelve un DataTable con la misma estructura que la query que se pasa como parámetro
        /// </summary>
        /// <param name="con">Conexión abierta</param>
        /// <param name="sql">Consulta que se analizará (no se hacen validaciones)</param>
        private static DataTable GetSchemaTableFromSql(ISqlConnection con, string sql)
        {
            // Empty SQL gives a table with no columns, which leads to metadata with no attributes.
            if (string.IsNullOrEmpty(sql)) 
                return new DataTable();

            //Eliminar las clausulas where
            var index = sql.IndexOf("where", StringComparison.InvariantCultureIgnoreCase);
            if (index > 0)
            {
                sql = sql.Substring(0, index);
            }

            //Quitar distinct, cambiar select * por 0
            const string select = "select";
            // Only SQL that starts with "select" is rewritten. The first "distinct" is removed,
            // then "TOP 0" is put after select. Example: "select distinct a from t" becomes
            // "select  a from t" and then "select TOP 0  a from t".
            index = sql.IndexOf(select, StringComparison.InvariantCultureIgnoreCase);
            if (index == 0)
            {
                int distinctIndex = sql.IndexOf("distinct", StringComparison.InvariantCultureIgnoreCase);
                if (distinctIndex >= 0)
                {
                    sql = sql.Remove(distinctIndex, "distinct".Length);
                }
                sql = "select TOP 0" + sql.Substring(select.Length); //Se elimina el select y se añade para mostrar 0 registros
            }

            using (var adapter = con.CreateAdapter(sql))
            {
                var table = new DataTable();
                // FillSchema with SchemaType.Source fills column types and key or unique flags
                // without rows; ReadQuery relies on those flags.
                adapter.FillSchema(table, SchemaType.Source);
                return table;
            }
        }

        #endregion Apertura

        #region Almacenamiento
        /// <summary>
        /// Writes the edits pending in the layer's store and reports whether they were written.
        /// </summary>
        public bool Save(string layerName)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            // A layer with no edit store cannot be saved and returns false.
            if (tableInfo.Store == null)
                return false; //la capa no tienes operaciones de edición

            GeometryEditOperations cambios = tableInfo.Store.GetCurrentOperations();
            // With nothing pending, returns true without opening a connection.
            if (cambios.Changes == 0)
                return true; //no hay cambios que guardar

            bool returnValue = true;
            using (var con = Database.OpenConnection())
            {
                // Inserts, then deletes, then updates, all in one transaction, so a failure in any
                // step rolls back every step. On failure the error is logged, false is returned
                // and the edit steps are kept.
                using (con.BeginTransaction())
                {
                    try
                    {
                        // The table's current column list drives the INSERT and UPDATE statements
                        // built below.
                        using (DataTable dataTable = con.GetSchemaTable(tableInfo.TableName))
                        {
                            AddEntities(con, tableInfo, dataTable, cambios.Created);
                            DeleteEntities(con, tableInfo, dataTable, cambios.Deleted);
                            UpdateEntities(con, tableInfo, dataTable, cambios.Updated);
                        }
                        con.CommitTransaction();
                        // The written edits leave the layer's store, so a later save does not write them again.
                        tableInfo.Store.ClearAllEditSteps();
                    }
                    catch (Exception ex)
                    {
                        returnValue = false;
                        con.RollbackTransaction();
                        ExceptionHandler.LogException(ex);
                        return returnValue;
                    }
                }
            }
            return returnValue;
        }
        #endregion Almacenamiento

        #region Generales
        public string[] GetFiles(string layerName)
        {
            // A database layer has no files on disk, so the list is always empty.
            return new string[0];
        }

        public void SaveAs(string layerName, string fileName, IList<IGeometryEntity> entities)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deletes the rows matching every criterion; a collection value matches any of its items.
        /// </summary>
        public void Delete(string layerName, IDictionary<string, object> criteria)
        {
            // Maps the layer name to its table, which throws for an unknown layer, then passes the
            // criteria to the database object.
            Database.Delete(GetTableInfo(layerName).TableName, criteria);
        }

        /// <summary>
        /// Writes rows straight to the table in one transaction, bypassing the edit store. The
        /// entities are copied into a list because AddEntities needs a count.
        /// </summary>
        public void Insert(string layerName, IEnumerable<IGeometryEntity> entities)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            using (var con = Database.OpenConnection())
            {
                using (con.BeginTransaction())
                {
                    try
                    {
                        using (DataTable dataTable = con.GetSchemaTable(tableInfo.TableName))
                            AddEntities(con, tableInfo, dataTable, new List<IGeometryEntity>(entities));
                        con.CommitTransaction();
                    }
                    catch
                    {
                        // A failed insert is rolled back and the exception is rethrown to the
                        // caller, unlike Save, which returns false.
                        con.RollbackTransaction();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the layer has an edit store that reports changes; an unknown layer still
        /// throws inside GetTableInfo.
        /// </summary>
        public bool LayerModified(string layerName)
        {
            var tableInfo = GetTableInfo(layerName);
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.Modified;
        }


        #endregion Generales



        #region Entidades
        /// <summary>
        /// Reads the rows of a layer whose geometry meets a box, given in the caller's SRID.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, int maxGeometries, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            TableInfo tableInfo = GetTableInfo(layerName);
            // A box in another SRID is projected into the table's SRID before the query and the
            // later overlap test.
            if (srid != tableInfo.SRID)
            {
                extension = geoTrfFactory.CreateProjector(srid, tableInfo.SRID, Mallas.Nad27_Unknown).Trf(extension);
            }

            // Invariant formatting keeps '.' as the decimal mark, which the WKT text needs
            // whatever the current culture.
            NumberFormatInfo numberFormatInfo = CultureInfo.InvariantCulture.NumberFormat;
            string ymin = extension.YMin.ToString(numberFormatInfo);
            string xmin = extension.XMin.ToString(numberFormatInfo);
            string xmax = extension.XMax.ToString(numberFormatInfo);
            string ymax = extension.YMax.ToString(numberFormatInfo);

            // Builds a closed rectangle from the box corners. Example: box (0,0)-(10,5) gives
            // POLYGON((0 0, 10 0, 10 5 ,0 5,0 0 )) with the table SRID. Filter() is SQL Server's
            // index-based test and may return extra rows; RetrieveGeometries narrows them by box
            // overlap.
            var where = "(" + tableInfo.GeomColumn + ".Filter(" +
                        "geometry::STGeomFromText('POLYGON((" + xmin + " " + ymin + ", " + xmax + " " + ymin + ", " + xmax + " " + ymax + " ," + xmin + " " + ymax + "," + xmin + " " + ymin + " ))'," + tableInfo.SRID + ")" +
                        ") =1)";
          
            where = AddDateCondition(tableInfo.Metadata, @where);
            // The projected box is passed on so each row's shape box can be checked in memory.
            return RetrieveGeometries(tableInfo, @where, maxGeometries, extension, date);
        }

        /// <summary>
        /// Reads rows whose columns equal the given values, with no row limit.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            var tableInfo = GetTableInfo(layerName);
            return GetGeometries(tableInfo, filter, 0, date);
        }

        /// <summary>
        /// Reads up to maxGeometries rows, or all rows when it is 0, applying only the date
        /// condition.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, int maxGeometries, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            TableInfo tableInfo = GetTableInfo(layerName);
            string where = AddDateCondition(tableInfo.Metadata, "");
            return RetrieveGeometries(tableInfo, @where, maxGeometries, null, date);
        }

        /// <summary>
        /// Reads attribute values only; each returned entity has a null shape.
        /// </summary>
        public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            TableInfo tableInfo = GetTableInfo(layerName);
            var geometries = new List<IGeometryEntity>();
            string where = "";

            // Builds the same equality filter as the private GetGeometries, with single quotes
            // doubled in values.
            foreach (var pair in filter)
            {
                if (where != "")
                    where += " AND ";
                where += "(" + Database.QualifyColumn(pair.Key) + "='" + (pair.Value ?? "").Replace("'", "''") + "')";
            }

            where = AddDateCondition(tableInfo.Metadata, @where);
            string sql = GetSqlSentence(tableInfo, @where, 0);

            using (var con = Database.OpenConnection())
            {
                using (var adapter = con.CreateAdapter(sql))
                {
                    using (var table = new DataTable(tableInfo.TableName))
                    {
                        // Date parameters are bound only for temporal layers; the date is never
                        // null here because it was filled above.
                        if (tableInfo.Metadata.SupportsTemporality)
                        {
                            AddDateParameters(date, adapter.SelectCommand.Parameters);
                        }
                        adapter.Fill(table);
                        foreach (DataRow row in table.Rows)
                        {
                            GeometryEntity dnGeometria = new GeometryEntity((IGeometryShape)null);
                            geometries.Add(dnGeometria);
                            // Copies the first N row values, N being the attribute count. The
                            // geometry column comes last in the field list, so it is never among
                            // them.
                            dnGeometria.Attributes = new object[tableInfo.Metadata.AttributeInfos.Length];
                            for (int i = 0; i < dnGeometria.Attributes.Length; i++)
                            {
                                dnGeometria.Attributes[i] = row.ItemArray[i];
                            }
                            // Uses the id column when the table has one; otherwise the id comes
                            // from Int32Generator.
                            dnGeometria.ID = (string.IsNullOrEmpty(tableInfo.IdColumn) ? Int32Generator.Generate("SQLServerProvider") : Convert.ToInt64(row[tableInfo.IdColumn]));
                        }
                    }
                }
            }
            return geometries;
        }

        /// <summary>
        /// Marks the deletion in the layer's store only; the database changes at Save. Returns
        /// false without a store.
        /// </summary>
        public bool DeleteGeometry(string layerName, IGeometryEntity geometryEntity)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.DeleteGeometry(geometryEntity);
        }

        /// <summary>
        /// Records the change in the layer's store only; Save writes it later.
        /// </summary>
        public bool UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.UpdateGeometry(entity);
        }

        /// <summary>
        /// Returns whatever the store gives back, or null when the layer has no edit store.
        /// </summary>
        public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            if (tableInfo.Store != null)
            {
                return tableInfo.Store.CreateGeometry(newEntity);
            }
            return null;
        }

        #endregion Entidades

        /// <summary>
        /// The point is not used; the SRID comes from the layer's metadata by internal name, and 0
        /// means the layer is unknown.
        /// </summary>
        public int GetSourceSridForPoint(string layerName, DoublePoint wgs84LonLatPoint)
        {
            LayerMetadata metadata;
            metadatas.TryGetValue(layerName, out metadata);
            if ( metadata != null) 
                return metadata.SRID;       
            return 0;
        }

        /// <summary>
        /// Reads the extent from the bounding box of the table's spatial index tessellation rather
        /// than from the rows, so a table without a spatial index returns null.
        /// </summary>
        public DoubleBox GetExtension(string layerName)
        {

            TableInfo tableInfo = GetTableInfo(layerName);
            // Subquery that finds the table's object id by name, with single quotes in the name
            // doubled.
            var objId =
                "SELECT " + Database.QualifyColumn("object_id") + " FROM " + Database.QualifyTable("sys") + "." +
                Database.QualifyTable("tables") + " WHERE " + Database.QualifyColumn("name") + " = '" + (tableInfo.TableName ?? "").Replace("'", "''") + "'";
            var sql =
                "SELECT " + Database.QualifyColumn("bounding_box_xmin") + ", " + Database.QualifyColumn("bounding_box_ymin") + ", " +
                Database.QualifyColumn("bounding_box_xmax") + ", " + Database.QualifyColumn("bounding_box_ymax") + " FROM  " +
                Database.QualifyTable("sys") + "." + Database.QualifyTable("spatial_index_tessellations") + " where " + Database.QualifyColumn("object_id") + "=(" +
                objId + ")";
            using (var con = Database.OpenConnection())
            {
                double xmin, ymin, xmax, ymax;
                using (var adapter = con.CreateAdapter(sql))
                {
                    using (var table = new DataTable(tableInfo.TableName))
                    {
                        adapter.Fill(table);
                        // No tessellation row means no spatial index was found, and null is
                        // returned.
                        if (table.Rows.Count < 1)
                        {
                            return null;
                        }
                        // The four values are cast straight to double.
                        xmin = (double)table.Rows[0]["bounding_box_xmin"];
                        ymin = (double)table.Rows[0]["bounding_box_ymin"];
                        xmax = (double)table.Rows[0]["bounding_box_xmax"];
                        ymax = (double)table.Rows[0]["bounding_box_ymax"];
                    }
                }
                return new DoubleBox(xmin, ymin, xmax, ymax);
            }
        }

        /// <summary>
        /// Reads one row by id value; a layer without an id column throws, and no match returns
        /// null.
        /// </summary>
        public IGeometryEntity GetGeometry(string layerName, long geometryId, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            var tableInfo = GetTableInfo(layerName);
            if (string.IsNullOrEmpty(tableInfo.IdColumn))
            {
                throw new Exception(MSG_LayerWithoutIDColumn + " (" + layerName + ")");
            }

            // The id is put into the SQL as a number. Example: id column gid and id 42 give
            // "(gid=42)", joined with any date condition.
            var where = "(" + tableInfo.IdColumn + "=" + geometryId + ")";
            where = AddDateCondition(tableInfo.Metadata, where);

            IList<IGeometryEntity> geometries = RetrieveGeometries(tableInfo, where, 0, null, date);
            if (geometries == null || geometries.Count == 0)
                return null;
            return geometries[0];
        }

        #region Caracteristicas
        public override string ToString()
        {
            return "SqlServer";
        }

        #endregion Caracteristicas
        #region Metodos Protegidos

        /// <summary>
        /// Maps a display name to its internal name first, then throws a generic Exception with the
        /// not-found message if no table matches.
        /// </summary>
        protected TableInfo GetTableInfo(string layerName)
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
        /// Scans all metadata for a LayerName equal to the given name, ignoring case, and returns
        /// its InternalName. A name with no match is returned as is, so internal names also work.
        /// </summary>
        protected string GetInternalName(string layerName)
        {
            foreach (LayerMetadata metadata in metadatas.Values)
            {
                if (Helpers.Compare(metadata.LayerName, layerName, true) == 0)
                {
                    return metadata.InternalName;
                }
            }
            return layerName;
        }

        /// <summary>
        /// Each pair becomes (qualified column='value'), joined with AND; single quotes are doubled
        /// and null compares with an empty string. Example: {name: "O'Neil"} gives (name
        /// column='O''Neil'). An empty dictionary gives no attribute condition.
        /// </summary>
        private IList<IGeometryEntity> GetGeometries(TableInfo tableInfo, IDictionary<string, string> criteria, int maxGeometries, DateTime? date)
        {
            string where = "";
            foreach (KeyValuePair<string, string> pair in criteria)
            {
                if (where != "")
                    where += " AND ";
                where += "(" + Database.QualifyColumn(pair.Key) + "='" + (pair.Value ?? "").Replace("'", "''") + "')";
            }

            where = AddDateCondition(tableInfo.Metadata, @where);
            return RetrieveGeometries(tableInfo, @where, maxGeometries, null, date);
        }

        private string AddDateCondition(LayerMetadata layerMetadata, string where)
        {
            if (!layerMetadata.SupportsTemporality)
            {
                return where;
            }
            if (where != "")
                where += " AND ";

            //Cambio para soportar el servicio de fecha
            if (dateTimeService != null)
            {
                string columnName = dateTimeService.GetFilterColumnName();
                var codes = dateTimeService.GetAllCodes();
                // Both a filter column name and at least one code are needed; otherwise the plain
                // @pDate pairs are used.
                if (!string.IsNullOrEmpty(columnName) && codes != null && codes.Length > 0)
                {
                    where += "(";
                    foreach (var code in codes)
                    {
                        where += "(" + AddDateConditionForValue(layerMetadata, columnName, code) + ") OR ";
                    }
                    where += AddDateConditionForExcludeValues(layerMetadata, columnName, codes);
                    where += ")";
                    return where;
                }
            }

            // The parameter name matches the "pDate" parameter that AddDateParameters adds.
            string date = Database.QualifyParam("pDate");
            foreach (AttributeInfo attributeInfo in layerMetadata.AttributeInfos)
            {
                var columnName = attributeInfo.Name;
                string suffix;
                // The text after dn_initialdate pairs it with an end column. Example:
                // dn_initialdate_x goes with dn_enddate_x, and a start column without its matching
                // end is ignored.
                if (columnName.StartsWith("dn_initialdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    suffix = attributeInfo.Name.Substring("dn_initialdate".Length);
                    //También existe la fecha de fin
                    if (layerMetadata.ExistAttribute("dn_enddate" + suffix))
                    {
                        var endDate = "dn_enddate" + suffix;
                        var initialDate = Database.QualifyColumn(columnName);
                        var finalDate = Database.QualifyColumn(endDate);
                        where += "(" + initialDate + "<=" + date + " AND (" + finalDate + " is NULL OR " + finalDate + ">" + date + ")) AND ";
                    }
                }
            }
            // Removes the trailing AND left by the last pair or by an existing condition when no
            // pair was found.
            if (where.EndsWith(" AND "))
                where = where.Remove(where.Length - " AND ".Length);
            return where;
        }

        private string AddDateConditionForValue(LayerMetadata metadata, string columnName, string filterValue)
        {
            string filter = Database.QualifyColumn(columnName) + "=" + Database.QualifyParam("filter" + filterValue);
            string date = Database.QualifyParam("pDate" + filterValue);
            foreach (AttributeInfo attributeInfo in metadata.AttributeInfos)
            {
                string columnName1 = attributeInfo.Name;

                if (columnName1.StartsWith("dn_initialdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    string suffix = attributeInfo.Name.Substring("dn_initialdate".Length);
                    //También existe la fecha de fin
                    if (metadata.ExistAttribute("dn_enddate" + suffix))
                    {
                        var endDate = "dn_enddate" + suffix;
                        var initialDate = Database.QualifyColumn(columnName1);
                        var finalDate = Database.QualifyColumn(endDate);
                        filter += " AND (" + initialDate + "<=" + date + " AND (" + finalDate + " is NULL OR " + finalDate + ">" + date + "))";
                    }
                }
            }

            return filter;
        }

        private string AddDateConditionForExcludeValues(LayerMetadata metadata, string columnName, string[] filterValues)
        {
            string filter = "(";
            foreach (var value in filterValues)
            {
                filter += Database.QualifyColumn(columnName) + "<>" + Database.QualifyParam("filter" + value) + " AND ";
            }
            // Trims the last AND; the caller passes this method only a non-empty code list.
            filter = filter.Remove(filter.Length - " AND ".Length);
            string date = Database.QualifyParam("pDate");
            foreach (AttributeInfo attributeInfo in metadata.AttributeInfos)
            {
                string columnName1 = attributeInfo.Name;
                if (columnName1.StartsWith("dn_initialdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    string suffix = attributeInfo.Name.Substring("dn_initialdate".Length);
                    //También existe la fecha de fin
                    if (metadata.ExistAttribute("dn_enddate" + suffix))
                    {
                        var endDate = "dn_enddate" + suffix;
                        var initialDate = Database.QualifyColumn(columnName1);
                        var finalDate = Database.QualifyColumn(endDate);
                        filter += " AND (" + initialDate + "<=" + date + " AND (" + finalDate + " is NULL OR " + finalDate + ">" + date + "))";
                    }
                }
            }
            filter += ")";
            return filter;
        }

        /// <summary>
        /// Runs the built SELECT and turns each row into an entity, dropping shapes whose box
        /// misses filterExtension when one is given.
        /// </summary>
        private IList<IGeometryEntity> RetrieveGeometries(TableInfo tableInfo, string where, int maxGeometries, DoubleBox filterExtension, DateTime? date)
        {

            using (var con = Database.OpenConnection())
            {
                string sql = GetSqlSentence(tableInfo, where, maxGeometries);

                using (var adapter = con.CreateAdapter(sql))
                {
                    using (var dataTable = new DataTable(tableInfo.TableName))
                    {
                        // Date parameters are bound only when a date is given and the layer is
                        // temporal, matching the condition AddDateCondition added.
                        if (date.HasValue && tableInfo.Metadata.SupportsTemporality)
                        {
                            AddDateParameters(date, adapter.SelectCommand.Parameters);
                        }

                        adapter.Fill(dataTable);

                        // Reaching exactly the limit is only logged as a message; the rows read
                        // are still returned.
                        if (maxGeometries > 0 && dataTable.Rows.Count == maxGeometries)
                        {
                            ExceptionHandler.LogException(new Exception(string.Format(MSG_MaxGeometries, maxGeometries)));
                        }
                        var geometries = new List<IGeometryEntity>();
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            IGeometryShape geomShape = null;
                            // The alias geom comes from GetFieldList; its WKB is decoded, and a
                            // shape without a positive SRID takes the table's SRID.
                            if (!dataRow.IsNull("geom"))
                            {
                                var wkb = (byte[])dataRow["geom"];
                                geomShape = new OpenGis.PostGisReader().Read(wkb);
                                if (geomShape != null && geomShape.SRID < 1)
                                {
                                    geomShape.SRID = tableInfo.SRID;
                                }
                            }

                            DoubleBox geomShapeBox = null;
                            if (geomShape != null)
                            {
                                geomShapeBox = geomShape.Box;
                            }
                            // Rows are kept when no box is given, when they have no shape, or when
                            // their shape box overlaps the box.
                            if (filterExtension == null || geomShapeBox == null || filterExtension.Overlaps(geomShapeBox))
                            {
                                var geometry = new GeometryEntity(geomShape);
                                geometries.Add(geometry);
                                // Attribute values are copied by position; the geometry column
                                // comes last, so it is never copied.
                                geometry.Attributes = new object[tableInfo.Metadata.AttributeInfos.Length];
                                for (int i = 0; i < geometry.Attributes.Length; i++)
                                {
                                    geometry.Attributes[i] = dataRow.ItemArray[i];
                                }
                                geometry.ID = (string.IsNullOrEmpty(tableInfo.IdColumn) ? Int32Generator.Generate("SQLServerProvider") : Convert.ToInt64(dataRow[tableInfo.IdColumn]));
                            }
                        }
                        return geometries;
                    }
                }
            }
        }

        /// <summary>
        /// Adds pDate with the given date, which must not be null. For each service code it adds
        /// filterX with the code and pDateX with the service's date for that code.
        /// </summary>
        private void AddDateParameters(DateTime? date, System.Data.Common.DbParameterCollection dbParameterCollection)
        {
            var val = new System.Data.SqlClient.SqlParameter("pDate", date.Value);
            dbParameterCollection.Add(val);

            // A null service or null code list adds only pDate.
            foreach (string code in (dateTimeService != null ? dateTimeService.GetAllCodes() : null) ?? new string[0])
            {
                val = new System.Data.SqlClient.SqlParameter("filter" + code, code);
                dbParameterCollection.Add(val);

                var paramDate = dateTimeService.GetDateTime(code, date.GetValueOrDefault(DateTime.Now));
                val = new System.Data.SqlClient.SqlParameter("pDate" + code, paramDate);
                dbParameterCollection.Add(val);
            }

        }

        /// <summary>
        /// Genera una sentencia sql para obtener los datos de la capa
        /// </summary>
        /// <param name="tableInfo">información de la tabla</param>
        /// <param name="where">filtro</param>
        /// <param name="maxGeometries">máximo números de geometrías a incluir en la consulta</param>
        /// <returns>sentencia sql</returns>
        private string GetSqlSentence(TableInfo tableInfo, string @where, int maxGeometries)
        {
            string sql;
            // A positive limit adds TOP. Example: 500 gives "SELECT TOP 500 <fields> FROM
            // <table>", and 0 selects every row.
            if (maxGeometries > 0)
            {
                sql = "SELECT TOP " + maxGeometries + " " + GetFieldList(tableInfo) + " FROM " + (Database.QualifyTable(tableInfo.TableName));
            }
            else
            {
                sql = "SELECT " + GetFieldList(tableInfo) + " FROM " + Database.QualifyTable(tableInfo.TableName);
            }
            var sqlWhere = "";
            // A non-empty condition is appended after WHERE; an empty one leaves the SELECT
            // unfiltered.
            if (!string.IsNullOrEmpty(@where))
            {
                if (string.IsNullOrEmpty(sqlWhere))
                {
                    sqlWhere += " WHERE " + @where;
                }
                else
                {
                    sqlWhere += " AND " + @where;
                }
                sql += sqlWhere;
            }
            return sql;

        }

        /// <summary>
        /// Obtiene la lista de atributos de la capa
        /// </summary>
        /// <param name="tableInfo">información de la tabla</param>
        /// <returns>Lista de atributos</returns>
        private string GetFieldList(TableInfo tableInfo)
        {
            // Lists attribute columns in metadata order, then, for geometry tables, the geometry
            // as WKB under the alias geom. Example: attributes id and name with geometry column
            // shape give "id, name, shape.STAsBinary() AS geom", each name qualified.
            var sb = new StringBuilder();
            foreach (AttributeInfo metaAttributeInfo in tableInfo.Metadata.AttributeInfos)
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(Database.QualifyColumn(metaAttributeInfo.Name));
            }
            if (tableInfo.EntityType != GeometryType.None
                && !string.IsNullOrEmpty(tableInfo.GeomColumn))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(Database.QualifyColumn(tableInfo.GeomColumn)).Append(".STAsBinary() AS ").Append("geom");
            }
            return sb.ToString();
        }
        #endregion Metodos Protegidos

        #region Editado
        private void AddEntities(ZenlaVo.Common.Data.Sql.ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
        {
            if (entities == null || entities.Count == 0)
                return;

            var qualifiedTableName = Database.QualifyTable(tableInfo.TableName);
            string geomParamName = Database.QualifyParam("pGeom");
            string columns = "";
            string paramString = "";
            var paramSeq = 0;

            foreach (DataColumn column in table.Columns)
            {
                // The id column is left out so the database supplies its value.
                if (string.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0)
                {
                    if (columns != "")
                        columns += ",";
                    if (paramString != "")
                        paramString += ",";
                    columns += Database.QualifyColumn(column.ColumnName);
                    if (string.Compare(column.ColumnName, tableInfo.GeomColumn, true) == 0)
                    {
                        paramString += "geometry::STGeomFromWKB(" + geomParamName + "," + tableInfo.SRID + ")";
                    }
                    else
                    {
                        paramSeq += 1;
                        paramString += Database.QualifyParam("p" + paramSeq);
                    }
                }
            }
            var sql = "INSERT INTO " + qualifiedTableName + " (" + columns + ") VALUES (" + paramString + ")";
            using (var cmd = con.CreateCommand(sql))
            {
                // A second pass over the same columns makes p1..pN in the same order, so each
                // parameter name matches the placeholder built above.
                var geomParam = con.CreateParam(geomParamName, table.Columns[tableInfo.GeomColumn], null);
                cmd.Parameters.Add(geomParam);
                paramSeq = 0;
                var dataParams = new List<System.Data.Common.DbParameter>();
                foreach (DataColumn column in table.Columns)
                {
                    if (string.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0 &&
                        string.Compare(column.ColumnName, tableInfo.GeomColumn, true) != 0)
                    {
                        paramSeq += 1;
                        var dataParam = con.CreateParam("p" + paramSeq, column, null);
                        cmd.Parameters.Add(dataParam);
                        dataParams.Add(dataParam);
                    }
                }

                // The SRID is left out of the WKB because the SQL supplies the table's SRID.
                var postGisWriter = new OpenGis.PostGisWriter { IgnoreGeometrySRID = true };
                foreach (IGeometryEntity entity in entities)
                {
                    // An entity without a shape sends a null geometry value.
                    byte[] wkb = entity.Shape != null ? postGisWriter.Write(entity.Shape) : null;
                    geomParam.Value = wkb;
                    foreach (System.Data.Common.DbParameter dataParam in dataParams)
                    {
                        // Each value is looked up by the parameter's SourceColumn, and a missing
                        // value becomes DBNull.
                        dataParam.Value = tableInfo.Metadata.GetValue(entity, dataParam.SourceColumn) ?? DBNull.Value;
                    }
                    // Execute the command.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs one DELETE per entity, matching the id column to the entity's ID; the statement and
        /// parameter are reused for every entity.
        /// </summary>
        private void DeleteEntities(ZenlaVo.Common.Data.Sql.ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
        {
            if (entities == null || entities.Count == 0)
                return;

            var qualifiedTableName = Database.QualifyTable(tableInfo.TableName);
            string qualifiedColumnName = Database.QualifyColumn(tableInfo.IdColumn);
            var idParamName = Database.QualifyParam("pGid");
            var sql = string.Format("DELETE FROM {0} WHERE {1}={2}", qualifiedTableName, qualifiedColumnName, idParamName);
            using (var cmd = con.CreateCommand(sql))
            {
                var idParam = con.CreateParam(idParamName, table.Columns[tableInfo.IdColumn], null);
                cmd.Parameters.Add(idParam);

                foreach (IGeometryEntity entity in entities)
                {
                    idParam.Value = entity.ID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void UpdateEntities(ZenlaVo.Common.Data.Sql.ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
        {
            if (entities == null || entities.Count == 0)
                return;

            var qualifiedTableName = Database.QualifyTable(tableInfo.TableName);
            var geomParamName = Database.QualifyParam("pGeom");
            string qualifiedColumnName = Database.QualifyColumn(tableInfo.IdColumn);
            var idParamName = Database.QualifyParam("pGid");

            var setString = "";
            var paramSeq = 0;
            foreach (DataColumn column in table.Columns)
            {
                if (string.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0)
                {
                    if (setString != "")
                        setString += ",";
                    setString += Database.QualifyColumn(column.ColumnName) + "=";
                    if (string.Compare(column.ColumnName, tableInfo.GeomColumn, true) == 0)
                    {
                        setString += "geometry::STGeomFromWKB(" + geomParamName + "," + tableInfo.SRID + ")";
                    }
                    else
                    {
                        paramSeq += 1;
                        setString += Database.QualifyParam("p" + paramSeq);
                    }
                }
            }
            var sql = "UPDATE " + qualifiedTableName + " SET " + setString +
                      " WHERE " + qualifiedColumnName + "=" + idParamName;

            using (var cmd = con.CreateCommand(sql))
            {
                // The geometry and id parameters are made from the table's own columns before the
                // numbered data parameters are added.
                var geomParam = con.CreateParam(geomParamName, table.Columns[tableInfo.GeomColumn], null);
                var idParam = con.CreateParam(idParamName, table.Columns[tableInfo.IdColumn], null);
                cmd.Parameters.Add(geomParam);
                cmd.Parameters.Add(idParam);
                paramSeq = 0;
                var dataParams = new List<System.Data.Common.DbParameter>();
                foreach (DataColumn column in table.Columns)
                {
                    if (string.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0 &&
                        string.Compare(column.ColumnName, tableInfo.GeomColumn, true) != 0)
                    {
                        paramSeq += 1;
                        var dataParam = con.CreateParam("p" + paramSeq, column, null);
                        cmd.Parameters.Add(dataParam);
                        dataParams.Add(dataParam);
                    }
                }


                var postGisWriter = new OpenGis.PostGisWriter { IgnoreGeometrySRID = true };
                foreach (IGeometryEntity entity in entities)
                {
                    byte[] wkb = entity.Shape != null ? postGisWriter.Write(entity.Shape) : null;
                    geomParam.Value = wkb;
                    idParam.Value = entity.ID;
                    foreach (System.Data.Common.DbParameter dataParam in dataParams)
                    {
                        dataParam.Value = tableInfo.Metadata.GetValue(entity, dataParam.SourceColumn) ?? DBNull.Value;
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion Editado

        #region Statics
        /// <summary>
        /// Returns the query's SQL, or an empty string when it is null or empty.
        /// </summary>
        private static string GetSqlSentence(QueryDefinition sqlQueryDefinition)
        {
            if (!string.IsNullOrEmpty(sqlQueryDefinition.Sql))
            {
                return sqlQueryDefinition.Sql;
            }
            return "";
        }

        /// <summary>
        /// Finds the source table from the text inside STGeomFromWKB( or else STAsBinary(, up to
        /// the next ')', split on '.'. When there are several parts, the second-to-last is the
        /// table. Example: "STAsBinary(roads.shape)" gives roads. Otherwise the first of the
        /// query's listed tables is used, and GetTableInfo throws for an unknown name.
        /// </summary>
        private TableInfo GetGeometryTableInfo(QueryDefinition sqlQueryDefinition)
        {
            string sql = sqlQueryDefinition.Sql;
            var startText = "STGeomFromWKB(";
            var indexStart = sql.IndexOf(startText, StringComparison.InvariantCultureIgnoreCase);
            if (indexStart < 0)
            {
                startText = "STAsBinary(";
                indexStart = sql.IndexOf(startText, StringComparison.InvariantCultureIgnoreCase);
            }
            if (indexStart < 0)
            {
                return null;
            }
            var indexEnd = sql.IndexOf(')', indexStart);
            indexStart += startText.Length;
            var geomColumn = sql.Substring(indexStart, indexEnd - indexStart).Split('.');

            if (geomColumn.Length > 1)
            {
                string tableName = geomColumn[geomColumn.Length - 2];
                return GetTableInfo(tableName);
            }
            else
            {
                foreach (string table in sqlQueryDefinition.Tables)
                {
                    TableInfo tableInfo = GetTableInfo(table);
                    if (tableInfo != null)
                    {
                        return tableInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the result name of the first column whose base column is the_geom, or whose
        /// result name is st_asbinary or geom, ignoring case; null when none matches.
        /// </summary>
        private static string GetGeometryColumnName(DataTable schemaTable)
        {
            foreach (DataRow row in schemaTable.Rows)
            {
                string columnName = row["BaseColumnName"] as string;
                var actualColumnName = row["ColumnName"] as string;
                if ((0 == string.Compare(columnName, "the_geom", StringComparison.InvariantCultureIgnoreCase)) ||
                    (0 == string.Compare(actualColumnName, "st_asbinary", StringComparison.InvariantCultureIgnoreCase)) ||
                    (0 == string.Compare(actualColumnName, "geom", StringComparison.InvariantCultureIgnoreCase)))
                {
                    return actualColumnName;
                }
            }
            return null;
        }

        /// <summary>
        /// Decodes the geometry column and puts the other values into the attribute array in column
        /// order. The array is one shorter when a geometry column was named; a NULL geometry gives
        /// a null shape.
        /// </summary>
        private static IGeometryEntity GetGeometryEntity(System.Data.Common.DbDataReader reader, DataRowCollection schemaTableRows, string geomColumnName, TableInfo tableInfo)
        {
            object[] attributes;
            if (string.IsNullOrEmpty(geomColumnName))
                attributes = new object[schemaTableRows.Count];
            else
                attributes = new object[schemaTableRows.Count - 1];
            IGeometryShape geomShape = null;
            int j = 0;
            for (int i = 0; i < schemaTableRows.Count; i++)
            {
                if (0 == string.Compare(schemaTableRows[i]["ColumnName"] as string, geomColumnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // A NULL geometry (DBNull) leaves the shape null.
                    var wkb = reader.IsDBNull(i) ? null : (byte[])reader.GetValue(i);
                    geomShape = wkb == null ? null : new OpenGis.PostGisReader().Read(wkb);
                    if (geomShape != null && geomShape.SRID < 1 && null != tableInfo)
                    {
                        geomShape.SRID = tableInfo.SRID;
                    }
                }
                else
                {
                    attributes[j++] = reader.GetValue(i);
                }
            }
            return new GeometryEntity(geomShape) { Attributes = attributes, ID = GetId(reader, tableInfo) };
        }

        /// <summary>
        /// Devuelve un valor que indica el identificador de la entidad geométrica
        /// </summary>
        /// <param name="reader">Registro de datos</param>
        /// <param name="tableInfo">información de la tabla</param>
        /// <returns>El identificador de los datos</returns>
        private static long GetId(System.Data.Common.DbDataReader reader, TableInfo tableInfo)
        {
            // Reads the schema again for each row and uses the id column only when the table has
            // one and it is among the result columns; otherwise the id comes from Int32Generator.
            DataTable schemaTable = reader.GetSchemaTable();
            if ((null != tableInfo) && (!string.IsNullOrEmpty(tableInfo.IdColumn)) &&
                (null != schemaTable) && (ContainsColumn(schemaTable, tableInfo.IdColumn)))
            {
                int i = reader.GetOrdinal(tableInfo.IdColumn);
                if (i >= 0)
                {
                    return Convert.ToInt64(reader.GetValue(i));
                }
            }
            return Int32Generator.Generate("SQLServerProvider");
        }

        /// <summary>
        /// Compares the ColumnName of each schema row ignoring case.
        /// </summary>
        private static bool ContainsColumn(DataTable schemaTable, string columnName)
        {
            foreach (DataRow row in schemaTable.Rows)
            {
                if (0 == string.Compare(row["ColumnName"] as string, columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        #region Messages

        private static string MSG_Select = "Seleccione";
        private static string MSG_ConnectionFile = "Conexión a Base de datos";
        /// <summary>
        /// Used as the file filter in OpenConnection's file-selection dialog.
        /// </summary>
        public const string FILE_EXTENSION = "cnncfg";
        #endregion Messages

        #region Translatable messages
        private static string MSG_LayerNotFound = "No se encontró la capa";
        private static string MSG_LayerWithoutIDColumn = "La capa no tiene columna ID";
        private static string MSG_MaxGeometries = "Se ha alcanzado el máximo número de geometrías ({0}) que pueden leerse en una petición de datos.\nEs posible que haya más geometrías, pero no han podido ser leídas.\nEste valor es configurable desde Herramientas/Opciones";
        private static string MSG_ParameterCountException = "Número de parámetros incorrecto";
        /// <summary>
        /// The message fields are static and not readonly; this constructor passes the type to
        /// Helpers.TranslateMessages after their initializers have run and before any instance uses
        /// them.
        /// </summary>
        static SqlServerVectorSource()
        {
            Helpers.TranslateMessages<SqlServerVectorSource>();
        }
        #endregion Translatable messages
        #endregion Statics


    }
}
