/*
 * Reads and writes vector layers kept in Oracle Spatial tables, and turns their rows into geometry
 * entities. Setting SourceUri or ConnectionString runs LoadDatabaseInfo, which fills tableInfos
 * from the geometry-columns view and then fills metadatas from the schema's table listing. Each
 * public call maps a layer name through GetMetadata to its internal name and then to a TableInfo.
 * Reads build a SELECT that returns the geometry as WKB and may add a bounding-box filter and date
 * conditions; the rows then become GeometryEntity objects. Save writes the edits buffered in a
 * layer's Store in one transaction, while Insert and Delete write to the table directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Oracle;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Sources;
using System.Collections;

namespace ZenlaVo.Common.Vector.Oracle
{
    /// <summary>
    /// Every database call goes through Database, and only the constructor that takes an
    /// IDatabaseUserAuthentication creates it. Layer lookups depend on the two dictionaries below
    /// having been filled by LoadDatabaseInfo, or filled one layer at a time by GetDbInfo.
    /// </summary>
    public class OracleVectorSource : IVectorSource, ISource
    {
        /// <summary>
        /// CheckVersion compares this to the reported Spatial version as text with
        /// string.CompareTo, not as numbers.
        /// </summary>
        private const string MinimumVersion = "10.2";
        /// <summary>
        /// The message fields are static, so every instance shares them.
        /// </summary>
        private static string MSG_LayerNotFound = "No se encontró la capa";
        private static string MSG_CantCalcLayerExtension = "No se puede determinar la extensión de la tabla";
        /// <summary>
        /// GetExtensionFromDims reads each layer's per-dimension bounds from this view.
        /// </summary>
        public const string GeomMetadataTable = "ALL_SDO_GEOM_METADATA";
        public const string GeomMetadataOwnerColumn = "owner";
        public const string GeomMetadataTableNameColumn = "table_name";
        public const string GeomMetadataColumnNameColumn = "column_name";
        /// <summary>
        /// ReadGeometryColumns and ReadTableInfo query this view with the column names below. They
        /// keep only rows with an SRID above zero and a coordinate dimension of 2.
        /// </summary>
        public const string GeometryColumnsTable = "ALL_GEOMETRY_COLUMNS";
        public const string TableSchemaColumn = "f_table_schema";
        public const string TableNameColumn = "f_table_name";
        public const string GeometryColumn = "f_geometry_column";
        public const string GeometryTypeColumn = "geometry_type";
        public const string CoordDimensionColumn = "coord_dimension";
        public const string SridColumn = "srid";
        /// <summary>
        /// Int32Generator uses this key to make entity IDs when a table has no key column.
        /// </summary>
        private const string OracleProviderGenerator = "OracleProvider";
        /// <summary>
        /// The SELECT gives the WKB geometry this alias, and GetShape and HasGeomData read the
        /// result column by this name.
        /// </summary>
        private const string GeomColumn = "geom";
        /// <summary>
        /// The bare name binds the single query date. DateTimeService codes are appended to it to
        /// make one date parameter per code, for example pDate plus code A.
        /// </summary>
        private const string DateParameter = "pDate";
        private const string AndOperator = " AND ";
        private const string OrOperator = " OR ";
        /// <summary>
        /// The name of the parameter that holds a DateTimeService code, formed as this prefix plus
        /// the code.
        /// </summary>
        private const string FilterPrefix = "filter";
        /// <summary>
        /// This unqualified name is given to the geometry parameter in GetParameter, and Insert
        /// removes that parameter by it. It must therefore match the name that GetGeomParamName
        /// qualifies.
        /// </summary>
        private const string GeomParameter = "pGeom";
        private const string ParameterPrefix = "p";
        private const string GidParameter = "pGid";
        /// <summary>
        /// Wraps the WKB parameter into a geometry with the table's SRID. For SRID 25830 this gives
        /// sdo_geometry(, followed by the qualified pGeom, then ,25830).
        /// </summary>
        private const string WkbParamFormat = "sdo_geometry({0},{1})";
        /// <summary>
        /// Converts the geometry column to WKB in the SELECT and aliases it. With GeomColumn this
        /// gives mdsys.sdo_util.to_wkbgeometry(&lt;qualified column&gt;) geom.
        /// </summary>
        private const string WkbSelectFormat = "mdsys.sdo_util.to_wkbgeometry({0}) {1}";

        private static string MSG_MaxGeometries = "Se ha alcanzado el máximo número de geometrías ({0}) que pueden leerse en una petición de datos.\nEs posible que haya más geometrías, pero no han podido ser leídas.\nEste valor es configurable desde Herramientas/Opciones";
        private static readonly string MSG_UnsupportedVersion = "La versión de Oracle Spatial de la BD ({0}) no está soportada.";
        private static readonly string MSG_GeometryTypeUnknown = "No se puede determinar el tipo de geometría de la columna {0} en la tabla {1}.{2}. Se usará el tipo {3}.";
        private static readonly string MSG_GeometryTypeUnsupported = "El tipo de geometría de la columna {0} en la tabla {1}.{2} no está soportado.";
        private static readonly string MSG_GeometryTableUnsupported = "La tabla {0}.{1} no se ha cargado porque su columna {2} no tiene SRID o no tiene 2 dimensiones.";

        /// <summary>
        /// Setting SourceUri only stores it and reloads the database info.
        /// </summary>
        private Uri sourceUri;
        /// <summary>
        /// Set only after ReadGeometryColumns and ReadLayers both return. While it is false,
        /// TableInfos forces a reload.
        /// </summary>
        private bool dbInfoLoaded;
        /// <summary>
        /// Keyed by the table name without schema (TableSingleName) for geometry tables, and by the
        /// schema listing's name for other tables. Comparison ignores case under the current
        /// culture.
        /// </summary>
        private readonly ConcurrentDictionary<string, TableInfo> tableInfos = new ConcurrentDictionary<string, TableInfo>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Keyed by the schema listing's table name, or by the requested layer name when GetDbInfo
        /// loads a layer on demand.
        /// </summary>
        private readonly ConcurrentDictionary<string, LayerMetadata> metadatas = new ConcurrentDictionary<string, LayerMetadata>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// A static constructor runs once before the type is first used, so this call comes before
        /// any instance reads a message field.
        /// </summary>
        static OracleVectorSource()
        {
            Helpers.TranslateMessages<OracleVectorSource>();
        }

        /// <summary>
        /// The point is not used. Every point of the layer gets the layer's SRID, and an unknown
        /// layer gets 0.
        /// </summary>
        public int GetSourceSridForPoint(string layerName, DoublePoint wgs84LonLatPoint)
        {
            var metadata = GetMetadata(layerName);
            if (metadata != null)
                return metadata.SRID;
            return 0;
        }

        public LayerMetadata[] LayerMetadatas
        {
            get
            {
                return metadatas.Values.ToArray();
            }
        }

        /// <summary>
        /// The lookup tries three things in turn: the dictionary key, a linear scan comparing
        /// LayerName without case, and GetDbInfo, which queries the database and can return null. A
        /// name that is found by no step therefore costs one database round trip on every call.
        /// </summary>
        public LayerMetadata GetMetadata(string layerName)
        {
            LayerMetadata metadata;
            if (metadatas.TryGetValue(layerName, out metadata))
                return metadata;
            return metadatas.Values.FirstOrDefault(m => layerName.Equals(m.LayerName, StringComparison.CurrentCultureIgnoreCase)) ?? GetDbInfo(layerName);
        }

        /// <summary>
        /// The result comes from reading every matching geometry with no row limit (0) and uniting
        /// their boxes, so the cost grows with the number of rows. When DoubleBox.Union returns
        /// null, the method returns null instead of a BoxEntity.
        /// </summary>
        public BoxEntity GetExtension(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            TableInfo tableInfo = GetTableInfo(layerName);
            DoubleBox extension = DoubleBox.Union(GetGeometries(tableInfo, filter, 0, date));
            if (extension == null) return null;
            return new BoxEntity(tableInfo.SRID, extension);
        }

        public bool OpenSource()
        {
            return OpenDatabase();
        }

        /// <summary>
        /// The getter tolerates a missing Database. The setter reads Database.ConnectionString, so
        /// it needs Database to exist.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return Database == null ? null : Database.ConnectionString;
            }
            set
            {
                // An equal string (case ignored) does nothing. Any other value replaces the
                // connection string and reloads all table and layer info.
                if (string.Equals(Database.ConnectionString, value, StringComparison.InvariantCultureIgnoreCase)) return;
                Database.ConnectionString = value;
                LoadDatabaseInfo();
            }
        }

        /// <summary>
        /// OpenDatabase copies Database.ReadOnly here. GetBaseMetadata and GetAttributes read it
        /// only while loading, so a later change does not reach metadata that is already built.
        /// </summary>
        public virtual bool ReadOnly { get; set; }

        public void UnloadSource()
        {
        }

        public virtual void UnloadProvider()
        {
        }

        public virtual void UnloadLayer(string layerName)
        {
        }

        /// <summary>
        /// Save writes the Store's buffered edits in one transaction. It returns false when the
        /// layer has no Store and true at once when there are no changes. On any exception it rolls
        /// back, logs, returns false and leaves the Store's edits in place.
        /// </summary>
        public bool Save(string layerName)
        {
            var tableInfo = GetTableInfo(layerName);
            if (tableInfo.Store == null) return false;
            GeometryEditOperations editOperations = tableInfo.Store.GetCurrentOperations();
            if (editOperations.Changes == 0) return true;
            bool success = true;
            using (var con = Database.OpenConnection())
            {
                using (con.BeginTransaction())
                {
                    try
                    {
                        var columns = GetColumns(con, tableInfo);
                        // First throws when no column matches IdColumn, including when IdColumn is
                        // null. The catch below turns that into a false result.
                        var idColumn = columns.First(c => IsColumn(c.ColumnName, tableInfo.IdColumn));
                        // Every non-key column, so the key is never written by the insert or by
                        // the SET list of the update.
                        var comuns = columns.Where(c => !IsColumn(c.ColumnName, tableInfo.IdColumn)).ToArray();
                        //add
                        AddEntities(con, tableInfo, comuns, editOperations.Created);
                        // Creates, deletes and updates all run on the same connection inside the
                        // open transaction, so a failure in any step rolls back all three.
                        DeleteEntities(con, tableInfo, idColumn, comuns, editOperations.Deleted);
                        UpdateEntities(con, tableInfo, idColumn, comuns, editOperations.Updated);
                        con.CommitTransaction();
                        // The written edits leave the layer's store, so a later save does not write them again.
                        tableInfo.Store.ClearAllEditSteps();
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        con.RollbackTransaction();
                        ExceptionHandler.LogException(ex);
                    }
                }
            }
            return success;
        }

        public void SaveAs(string layerName, string fileName, IList<IGeometryEntity> entities)
        {
            throw new NotSupportedException();
        }

        public virtual string[] GetFiles(string layerName)
        {
            return new string[0];
        }

        /// <summary>
        /// True only when the layer has a Store whose Modified flag is set.
        /// </summary>
        public bool LayerModified(string layerName)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.Modified;
        }

        /// <summary>
        /// The box is first projected from srid into the table's SRID so that sdo_filter gets
        /// coordinates in the column's own system. For example, a box in 4326 for a table in 25830
        /// is transformed before the filter is built. A maxGeometries of 0 or less means no row
        /// limit.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, int maxGeometries, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            var tableInfo = GetTableInfo(layerName);
            extension = TransformExtension(extension, srid, tableInfo.SRID);
            string filter = GetExtensionFilter(extension, tableInfo.GeomColumn, tableInfo.SRID);
            filter = AddDateCondition(tableInfo.Metadata, filter);
            return RetrieveGeometries(tableInfo, filter, maxGeometries, extension, date);
        }

        /// <summary>
        /// Uses attribute equality criteria with no box and no row limit.
        /// </summary>
        public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            TableInfo tableInfo = GetTableInfo(layerName);
            return GetGeometries(tableInfo, filter, 0, date);
        }

        /// <summary>
        /// Builds the same WHERE clause as GetGeometries but keeps every row, including rows whose
        /// geometry is null, and passes a null shape. The SELECT still ends with the WKB column,
        /// and GetGeometryEntity drops that last value from Attributes.
        /// </summary>
        public virtual IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (!date.HasValue) date = DateTime.Now;
            var tableInfo = GetTableInfo(layerName);
            string where = GetWhere(GetColumnCriteria(tableInfo, filter));
            where = AddDateCondition(tableInfo.Metadata, where);
            using (var connection = Database.OpenConnection())
            {
                string sql = GetSqlSentence(tableInfo, where, 0);
                using (var adapter = connection.CreateAdapter(sql))
                {
                    using (var table = new DataTable(tableInfo.TableName))
                    {
                        // The date conditions that AddDateCondition put in the WHERE clause need
                        // these parameters, so both depend on the same SupportsTemporality flag.
                        if (tableInfo.Metadata.SupportsTemporality) AddDateParameters(date, adapter.SelectCommand.Parameters);
                        adapter.Fill(table);
                        return table.Rows.Cast<DataRow>().Select(row => GetGeometryEntity(null, tableInfo, row)).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Edits go only to the layer's Store and reach the database on Save. A layer with no Store
        /// returns null.
        /// </summary>
        public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity)
        {
            var tableInfo = GetTableInfo(layerName);
            if (tableInfo.Store != null) return tableInfo.Store.CreateGeometry(newEntity);
            return null;
        }

        public bool UpdateGeometry(string layerName, IGeometryEntity entity)
        {
            var tableInfo = GetTableInfo(layerName);
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.UpdateGeometry(entity);
        }

        public bool DeleteGeometry(string layerName, IGeometryEntity geometryEntity)
        {
            var tableInfo = GetTableInfo(layerName);
            return tableInfo != null && tableInfo.Store != null && tableInfo.Store.DeleteGeometry(geometryEntity);
        }

        /// <summary>
        /// Each criterion becomes "column in (...)" through GetExpression. A collection value lists
        /// its items; for example {ID: [1, 2]} gives ID in (1,2). With no criteria there is no
        /// WHERE clause and every row is deleted. Errors roll back and are rethrown.
        /// </summary>
        public void Delete(string layerName, IDictionary<string, object> criteria)
        {
            var tableInfo = GetTableInfo(layerName);
            var tableName = Database.QualifyTable(tableInfo.TableName);
            string where = GetWhere(GetColumnCriteria(tableInfo, criteria));
            if (!string.IsNullOrWhiteSpace(where)) where = string.Format("where {0}", where);
            using (var con = Database.OpenConnection())
            {
                using (con.BeginTransaction())
                {
                    try
                    {
                        string sql = string.Format("delete from {0} {1}", tableName, where);
                        using (var cmd = con.CreateCommand(sql))
                        {
                            cmd.ExecuteNonQuery();
                        }
                        con.CommitTransaction();
                    }
                    catch
                    {
                        con.RollbackTransaction();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts straight into the table in one transaction. Entities with a non-empty shape use
        /// a statement that includes the geometry; the rest use the same statement without it.
        /// entities is enumerated several times (Any, Where, Except), so it has to yield the same
        /// items each time.
        /// </summary>
        public void Insert(string layerName, IEnumerable<IGeometryEntity> entities)
        {
            if (!entities.Any()) return;
            var tableInfo = GetTableInfo(layerName);
            var tableName = Database.QualifyTable(tableInfo.TableName);
            var geomColumn = Database.QualifyColumn(tableInfo.GeomColumn);
            using (var con = Database.OpenConnection())
            {
                DataColumn[] columns = GetColumns(con, tableInfo).Where(c => !IsColumn(c.ColumnName, tableInfo.IdColumn)).ToArray();
                // Maps each qualified column name to its value text: p plus the column index for
                // attributes, and the sdo_geometry wrapper for the geometry column.
                var insertedPairs = columns.Select((column, i) =>
                    {
                        string columnName = Database.QualifyColumn(column.ColumnName);
                        string paramName = GetParamName(tableInfo, column, i);
                        return new { c = columnName, p = paramName };
                    }).ToDictionary(cp => cp.c, cp => cp.p);
                // Built from the same columns array as insertedPairs, so index i gives the same p
                // name in the SQL and in the parameter.
                var parameters = columns.Select((column, i) => GetParameter(con, tableInfo, column, i)).ToArray();
                using (con.BeginTransaction())
                {
                    try
                    {
                        string sql = string.Empty;
                        // The command starts with empty text. Each batch sets its own text and
                        // calls Prepare again.
                        using (var cmd = con.CreateCommand(sql))
                        {
                            cmd.Parameters.AddRange(parameters);
                            var entitiesWithGeom = entities.Where(Helpers.HasNonEmptyShape).ToArray();
                            if (entitiesWithGeom.Any())
                            {
                                sql = GetInsertCommand(tableName, insertedPairs);
                                cmd.CommandText = sql;
                                cmd.Prepare();
                                DbCommandExecute(tableInfo, cmd, entitiesWithGeom);
                            }
                            // Except uses the entities' default equality to find the ones without
                            // a non-empty shape.
                            var entitiesWithoutGeom = entities.Except(entitiesWithGeom).ToArray();
                            if (entitiesWithoutGeom.Any())
                            {
                                // The removed key is the geometry column qualified the same way as
                                // the dictionary keys. The parameter removal below uses the
                                // unqualified pGeom name from GetParameter. Both must be removed,
                                // or the statement and the parameter list no longer match.
                                insertedPairs.Remove(geomColumn);
                                sql = GetInsertCommand(tableName, insertedPairs);
                                cmd.CommandText = sql;
                                cmd.Parameters.RemoveAt(GeomParameter);
                                cmd.Prepare();
                                DbCommandExecute(tableInfo, cmd, entitiesWithoutGeom);
                            }
                        }
                        con.CommitTransaction();
                    }
                    catch
                    {
                        con.RollbackTransaction();
                        throw;
                    }
                }
            }
        }

        private static DataColumn[] GetColumns(ISqlConnection con, TableInfo tableInfo)
        {
            using (var schema = con.GetSchemaTable(tableInfo.TableName))
            {
                return schema.Columns.Cast<DataColumn>().ToArray();
            }
        }

        /// <summary>
        /// Keys and Values of one dictionary enumerate in the same order, so each column lines up
        /// with its value. For example {A: p0, G: sdo_geometry(...)} gives insert into T (A,G)
        /// values (p0,sdo_geometry(...)).
        /// </summary>
        private static string GetInsertCommand(string tableName, Dictionary<string, string> pairs)
        {
            var columns = string.Join(",", pairs.Keys);
            var values = string.Join(",", pairs.Values);
            return string.Format("insert into {0} ({1}) values ({2})", tableName, columns, values);
        }

        /// <summary>
        /// For each entity, every parameter on the command is refilled before the command runs, so
        /// no value carries over from the previous entity. A failure is rethrown wrapped with the
        /// table name, the entity ID and its WKT, or a placeholder when the entity has no shape.
        /// </summary>
        private void DbCommandExecute(TableInfo tableInfo, IDbCommand cmd, IEnumerable<IGeometryEntity> geometryEntities)
        {
            IGeometryEntity currentGeometryEntity = null;
            try
            {
                foreach (IGeometryEntity geometryEntity in geometryEntities)
                {
                    currentGeometryEntity = geometryEntity;
                    foreach (IDataParameter parameter in cmd.Parameters.Cast<IDataParameter>())
                    {
                        SetParameterValue(parameter, tableInfo, geometryEntity);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                var currentGeometryEntityShape = currentGeometryEntity.Shape;
                string shapeString = currentGeometryEntityShape.IsNonEmptyShape() ? currentGeometryEntityShape.ToWKT() : "sin geometría";
                throw new Exception(string.Format("Error guardando en la tabla {0} la entidad {1} ({2})", tableInfo.TableName, currentGeometryEntity.ID, shapeString), e);
            }
        }

        /// <summary>
        /// Besides opening the database, this copies the database's read-only state into ReadOnly.
        /// </summary>
        protected bool OpenDatabase()
        {
            var opened = Database.Open();
            ReadOnly = Database.ReadOnly;
            return opened;
        }

        /// <summary>
        /// Projects the box only when the SRIDs differ, passing Mallas.Europeas_3d to the projector
        /// factory. Equal SRIDs return the same box.
        /// </summary>
        protected DoubleBox TransformExtension(DoubleBox extension, int fromSrid, int srid)
        {
            if (fromSrid != srid)
            {
                extension = GeoTrfFactory.CreateProjector(fromSrid, srid, Mallas.Europeas_3d).Trf(extension);
            }
            return extension;
        }

        private IList<IGeometryEntity> GetGeometries(TableInfo tableInfo, IEnumerable<KeyValuePair<string, string>> criteria, int maxGeometries, DateTime? date)
        {
            string where = GetWhere(GetColumnCriteria(tableInfo, criteria));
            where = AddDateCondition(tableInfo.Metadata, where);
            return RetrieveGeometries(tableInfo, where, maxGeometries, null, date);
        }

        /// <summary>
        /// Each pair becomes an equality with a quoted literal whose quotes are doubled, and the
        /// pairs are joined with AND. For example {NAME: "A'B", T: "1"} gives NAME='A''B' AND
        /// T='1'. Empty criteria give an empty string.
        /// </summary>
        private static string GetWhere(IEnumerable<KeyValuePair<string, string>> criteria)
        {
            return string.Join(AndOperator, criteria.Select(pair => pair.Key + "='" + EscapeLiteral(pair.Value) + "'"));
        }

        private static string GetWhere(IEnumerable<KeyValuePair<string, object>> criteria)
        {
            return string.Join(AndOperator, criteria.Select(GetExpression));
        }

        /// <summary>
        /// Checks every key against the metadata's attribute names, ignoring case, and throws
        /// ArgumentException for the first unknown key. It returns the same sequence, which is then
        /// enumerated again. When there is no metadata, any non-empty criteria throw.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, T>> GetColumnCriteria<T>(TableInfo tableInfo, IEnumerable<KeyValuePair<string, T>> criteria)
        {
            var attributeInfos = tableInfo.Metadata == null ? null : tableInfo.Metadata.AttributeInfos;
            var columnNames = attributeInfos == null ? new List<string>() : attributeInfos.Select(info => info.Name).ToList();
            foreach (var pair in criteria)
            {
                if (!columnNames.Any(name => name != null && IsColumn(name, pair.Key)))
                    throw new ArgumentException(string.Format("La columna {0} no existe en la tabla {1}", pair.Key, tableInfo.TableName));
            }
            return criteria;
        }

        private static string GetExpression(KeyValuePair<string, object> pair)
        {
            string newValue = GetNewValue(pair.Value);
            return pair.Key + " in (" + newValue + ")";
        }

        /// <summary>
        /// A string is quoted with its quotes doubled. Any other IEnumerable is expanded item by
        /// item and joined with commas. An IFormattable value is formatted with the invariant
        /// culture, so 1.5 gives 1.5 whatever the machine culture. For example ["a", 2] gives
        /// 'a',2.
        /// </summary>
        private static string GetNewValue(object value)
        {
            var valueString = value as string;
            var valueEnumerable = value as IEnumerable;
            if (valueString == null)
            {
                return valueEnumerable == null
                           ? (value is IFormattable ? ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) : value.ToString())
                           : string.Join(",", valueEnumerable.Cast<object>().Select(GetNewValue));
            }
            return "'" + EscapeLiteral(valueString) + "'";
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Needs non-null metadata. When a DateTimeService is present, the per-code condition is
        /// used; otherwise the plain date-range condition is used. A non-empty result is ANDed onto
        /// the existing clause or becomes the whole clause.
        /// </summary>
        protected string AddDateCondition(LayerMetadata layerMetadata, string where)
        {
            if (!layerMetadata.SupportsTemporality) return where;
            var dateCondition = DateTimeService != null
                                    ? GetDateCondition(layerMetadata)
                                    : GetTemporalityCondition(layerMetadata);
            if (!string.IsNullOrWhiteSpace(dateCondition))
            {
                where = string.IsNullOrWhiteSpace(where) ? dateCondition : where + AndOperator + dateCondition;
            }
            return where;
        }

        /// <summary>
        /// Gives one branch per code, with that code's date parameter, plus a last branch for rows
        /// whose code is none of them, which uses the general pDate. For codes A and B on column T
        /// this gives ((T=filterA AND ...) OR (T=filterB AND ...) OR (T&lt;&gt;filterA AND
        /// T&lt;&gt;filterB AND ...)). It is empty when the service gives no column name or no
        /// codes.
        /// </summary>
        private string GetDateCondition(LayerMetadata layerMetadata)
        {
            var dateCondition = string.Empty;
            var filterColumnName = DateTimeService.GetFilterColumnName();
            var filterValues = DateTimeService.GetAllCodes();
            if (!string.IsNullOrWhiteSpace(filterColumnName) && filterValues != null && filterValues.Length != 0)
            {
                var conditions = filterValues.Select(filterValue => "(" + AddDateConditionForValue(layerMetadata, filterColumnName, filterValue) + ")").Concat(new[] { AddDateConditionForExcludeValues(layerMetadata, filterColumnName, filterValues) });
                dateCondition = "(" + string.Join(OrOperator, conditions) + ")";
            }
            return dateCondition;
        }

        /// <summary>
        /// One range condition per start/end column pair, joined with AND, so a row has to be
        /// current in every pair.
        /// </summary>
        private string GetTemporalityCondition(LayerMetadata layerMetadata)
        {
            var temporalityCondition = string.Empty;
            if (layerMetadata.SupportsTemporality)
            {
                var conditions = layerMetadata.TemporalityColumns.Select(pair => GetTemporalityCondition(pair.Key, pair.Value));
                temporalityCondition = string.Join(AndOperator, conditions);
            }
            return temporalityCondition;
        }

        /// <summary>
        /// A row counts as valid when its start is at or before the date and its end is null or
        /// after it. The end is exclusive, so a row whose end equals the parameter is left out.
        /// </summary>
        private string GetTemporalityCondition(string initialDateColumn, string endDateColumn, string dateParameter = DateParameter)
        {
            string valueString = Database.QualifyParam(dateParameter);
            string initialDateColumnString = Database.QualifyColumn(initialDateColumn);
            string endDateColumnString = Database.QualifyColumn(endDateColumn);
            var temporalityCondition = "(" + initialDateColumnString + "<=" + valueString +
            " AND (" + endDateColumnString + " is NULL OR " + endDateColumnString + ">" + valueString + "))";
            return temporalityCondition;
        }

        private string AddDateConditionForValue(LayerMetadata metadata, string columnName, string filterValue)
        {
            // The column must equal the filter-prefixed parameter, which AddDateParameters binds
            // to the code's own text.
            string filterDateCondition = Database.QualifyColumn(columnName) + "=" + Database.QualifyParam(FilterPrefix + filterValue);
            if (metadata.SupportsTemporality)
            {
                var dateParameter = DateParameter + filterValue;
                var temporalityConditions = metadata.TemporalityColumns.Select(pair => GetTemporalityCondition(pair.Key, pair.Value, dateParameter)).ToArray();
                filterDateCondition = filterDateCondition + AndOperator + string.Join(AndOperator, temporalityConditions);
            }
            return filterDateCondition;
        }

        private string AddDateConditionForExcludeValues(LayerMetadata metadata, string columnName, IEnumerable<string> filterValues)
        {
            var filterConditions = filterValues.Select(filterValue => Database.QualifyColumn(columnName) + "<>" + Database.QualifyParam(FilterPrefix + filterValue));
            var filterCondition = string.Join(AndOperator, filterConditions);
            if (metadata.SupportsTemporality)
            {
                var temporalityConditions = metadata.TemporalityColumns.Select(pair => GetTemporalityCondition(pair.Key, pair.Value));
                filterCondition = filterCondition + AndOperator + string.Join(AndOperator, temporalityConditions);
            }
            filterCondition = "(" + filterCondition + ")";
            return filterCondition;
        }

        /// <summary>
        /// Date parameters are bound only when a date is given and the layer supports temporality.
        /// This matches the condition AddDateCondition added to the WHERE clause. Rows with a null
        /// geometry are dropped before conversion. When the row count equals the limit, a warning
        /// is logged because more rows may exist past it.
        /// </summary>
        protected IList<IGeometryEntity> RetrieveGeometries(TableInfo tableInfo, string where, int maxGeometries, DoubleBox filterExtension, DateTime? date)
        {
            using (var connection = Database.OpenConnection())
            {
                string sql = GetSqlSentence(tableInfo, where, maxGeometries);
                using (var adapter = connection.CreateAdapter(sql))
                {
                    using (var table = new DataTable(tableInfo.TableName))
                    {
                        if (date.HasValue && tableInfo.Metadata.SupportsTemporality) AddDateParameters(date, adapter.SelectCommand.Parameters);
                        var start = Environment.TickCount;
                        ExceptionHandler.Logger.Log("OracleVectorSource.RetrieveGeometries {0}: {1}", tableInfo.TableName, sql);
                        adapter.Fill(table);
                        var elapsed = Environment.TickCount - start;
                        // Environment.TickCount counts milliseconds. Multiplying by
                        // TicksPerMillisecond gives a TimeSpan, so 1500 becomes 00:00:01.5000000.
                        var duration = new TimeSpan(elapsed * TimeSpan.TicksPerMillisecond);
                        ExceptionHandler.Logger.Log("OracleVectorSource.RetrieveGeometries {0}: {1} hh:mm:ss", tableInfo.TableName, duration);
                        if (maxGeometries > 0 && table.Rows.Count == maxGeometries)
                        {
                            ExceptionHandler.LogException(new Exception(string.Format(MSG_MaxGeometries, maxGeometries)));
                        }
                        return (from row in table.Rows.Cast<DataRow>().Where(HasGeomData)
                                let shape = GetShape(tableInfo, row)
                                select GetGeometryEntity(shape, tableInfo, row)).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// When the SELECT includes the geometry, GetFieldList puts it last, so the last item is
        /// dropped and Attributes keeps the same order as the metadata's AttributeInfos.
        /// </summary>
        private static IGeometryEntity GetGeometryEntity(IGeometryShape shape, TableInfo tableInfo, DataRow row)
        {
            return new GeometryEntity(shape)
            {
                ID = GetEntityId(tableInfo, row),
                Attributes = row.ItemArray.Take(tableInfo.EntityType != GeometryType.None && !string.IsNullOrWhiteSpace(tableInfo.GeomColumn) ? row.ItemArray.Length - 1 : row.ItemArray.Length).ToArray()
            };
        }

        /// <summary>
        /// Without a key column, each call makes a new ID from the generator, so the same row read
        /// twice gets different IDs.
        /// </summary>
        private static long GetEntityId(TableInfo tableInfo, DataRow row)
        {
            if (!string.IsNullOrWhiteSpace(tableInfo.IdColumn))
                return Convert.ToInt64(row[tableInfo.IdColumn]);
            return Int32Generator.Generate(OracleProviderGenerator);
        }

        /// <summary>
        /// Reads the aliased WKB bytes. A shape with an SRID below 1 takes the table's SRID.
        /// </summary>
        private IGeometryShape GetShape(TableInfo tableInfo, DataRow row)
        {
            var geomBytes = (byte[])row[GeomColumn];
            var shape = WkbReader.Read(geomBytes);
            if (shape != null && shape.SRID < 1)
                shape.SRID = tableInfo.SRID;
            return shape;
        }

        private static bool HasGeomData(DataRow row)
        {
            return !row.IsNull(GeomColumn);
        }

        /// <summary>
        /// The parameters are pDate, then filter plus the code for each code, then pDate plus the
        /// code with the date the service gives for that code. These names must match the ones
        /// built in GetDateCondition. Without a DateTimeService only pDate is bound.
        /// </summary>
        private void AddDateParameters(DateTime? date, DbParameterCollection dbParameterCollection)
        {
            // Reads date.Value, so the caller has to give a date. Every caller in this class
            // passes one.
            var dateParameter = new Devart.Data.Oracle.OracleParameter(DateParameter, date.Value);
            dbParameterCollection.Add(dateParameter);
            if (DateTimeService == null) return;
            var dateCodes = DateTimeService.GetAllCodes() ?? new string[0];
            var filterValueParameters = dateCodes.Select(value => new Devart.Data.Oracle.OracleParameter(FilterPrefix + value, value)).ToArray();
            dbParameterCollection.AddRange(filterValueParameters);
            // The service turns each code and the query date into that code's own date, which is
            // bound as pDate plus the code.
            var dateValueParameters = dateCodes.Select(value =>
            {
                var dateTime = DateTimeService.GetDateTime(value, date.GetValueOrDefault(DateTime.Now));
                return new Devart.Data.Oracle.OracleParameter(DateParameter + value, dateTime);
            }).ToArray();
            dbParameterCollection.AddRange(dateValueParameters);
        }

        /// <summary>
        /// With a limit, the query is wrapped and cut by rownum after ordering. For a limit of 500
        /// and key GID this gives select * from (SELECT ... order by GID) where rownum &lt;= 500,
        /// which keeps the lowest 500 IDs. Without a key column, which rows are kept is left to the
        /// database.
        /// </summary>
        private string GetSqlSentence(TableInfo tableInfo, string where, int maxGeometries)
        {
            string sql = "SELECT " + GetFieldList(tableInfo) + " FROM " + Database.QualifyTable(tableInfo.TableName);
            if (!string.IsNullOrWhiteSpace(where))
            {
                sql += " WHERE " + @where;
            }
            if (maxGeometries > 0)
            {
                string order = string.IsNullOrWhiteSpace(tableInfo.IdColumn) ? string.Empty : " order by " + tableInfo.IdColumn;
                sql = "select * from (" + sql + order + ") where rownum <= " + maxGeometries;
            }
            return sql;
        }

        /// <summary>
        /// Attribute columns come in metadata order and the WKB geometry is added last.
        /// AttributeInfos does not include the geometry column, so it is not selected twice. Needs
        /// Metadata to be non-null.
        /// </summary>
        private string GetFieldList(TableInfo tableInfo)
        {
            var fields = tableInfo.Metadata.AttributeInfos.Select(info => Database.QualifyColumn(info.Name)).ToList();
            if (tableInfo.EntityType != GeometryType.None && !string.IsNullOrWhiteSpace(tableInfo.GeomColumn))
            {
                var geomField = string.Format(WkbSelectFormat, Database.QualifyColumn(tableInfo.GeomColumn), GeomColumn);
                fields.Add(geomField);
            }
            return string.Join(", ", fields);
        }

        /// <summary>
        /// Unlike Insert, this uses one statement that always includes the geometry. An entity
        /// without a shape gets DBNull from GetGeomParameterValue, inside the sdo_geometry wrapper.
        /// </summary>
        private void AddEntities(ISqlConnection con, TableInfo tableInfo, DataColumn[] columns, ICollection<IGeometryEntity> entities)
        {
            if (entities == null || entities.Count == 0) return;
            string tableName = Database.QualifyTable(tableInfo.TableName);
            var insertedPairs = columns.Select((column, i) =>
                {
                    string columnName = Database.QualifyColumn(column.ColumnName);
                    string paramName = GetParamName(tableInfo, column, i);
                    return new { c = columnName, p = paramName };
                }).ToDictionary(cp => cp.c, cp => cp.p);
            var parameters = columns.Select((column, i) => GetParameter(con, tableInfo, column, i)).ToArray();
            string insertedColumns = string.Join(",", insertedPairs.Keys);
            string insertedValues = string.Join(",", insertedPairs.Values);
            var sql = "INSERT INTO " + tableName +
                      " (" + insertedColumns + ") VALUES (" + insertedValues + ")";
            ExceptionHandler.Logger.Log("AddEntities {0} ({1}): {2}", tableName, entities.Count(), sql);
            using (var cmd = con.CreateCommand(sql))
            {
                cmd.Parameters.AddRange(parameters);
                cmd.Prepare();
                DbCommandExecute(tableInfo, cmd, entities);
            }
        }

        /// <summary>
        /// Runs one prepared DELETE per entity, binding only the entity ID to pGid.
        /// </summary>
        private void DeleteEntities(ISqlConnection con, TableInfo tableInfo, DataColumn idColumn, IList<DataColumn> columns, ICollection<IGeometryEntity> entities)
        {
            if (entities == null || entities.Count == 0) return;
            string tableName = Database.QualifyTable(tableInfo.TableName);
            string idColumnName = Database.QualifyColumn(tableInfo.IdColumn);
            string idParamName = Database.QualifyParam(GidParameter);
            var idParameter = con.CreateParam(GidParameter, idColumn, null);
            var sql = string.Format("DELETE FROM {0} WHERE {1}={2}", tableName, idColumnName, idParamName);
            using (var cmd = con.CreateCommand(sql))
            {
                cmd.Parameters.Add(idParameter);
                cmd.Prepare();
                foreach (var entity in entities)
                {
                    idParameter.Value = entity.ID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The SET list and the parameters come from the same columns array, so parameter p plus i
        /// matches column i. The key is bound separately through pGid for the WHERE clause. Every
        /// non-key column is rewritten for each updated entity.
        /// </summary>
        private void UpdateEntities(ISqlConnection con, TableInfo tableInfo, DataColumn idColumn, IList<DataColumn> columns, ICollection<IGeometryEntity> entities)
        {
            if (entities == null || entities.Count == 0) return;
            string tableName = Database.QualifyTable(tableInfo.TableName);
            string idColumnName = Database.QualifyColumn(tableInfo.IdColumn);
            string idParamName = Database.QualifyParam(GidParameter);
            string[] setColumnParam = columns.Select((column, i) =>
                {
                    string columnName = Database.QualifyColumn(column.ColumnName);
                    string paramName = GetParamName(tableInfo, column, i);
                    return columnName + "=" + paramName;
                }).ToArray();
            var parameters = columns.Select((column, i) => GetParameter(con, tableInfo, column, i)).ToArray();
            var idParameter = con.CreateParam(GidParameter, idColumn, null);
            var sql = "UPDATE " + tableName + " SET " + string.Join(",", setColumnParam) +
                      " WHERE " + idColumnName + "=" + idParamName;
            ExceptionHandler.Logger.Log("UpdateEntities {0} ({1}): {2}", tableName, entities.Count(), sql);
            using (var cmd = con.CreateCommand(sql))
            {
                cmd.Parameters.Add(idParameter);
                cmd.Parameters.AddRange(parameters);
                cmd.Prepare();
                foreach (var entity in entities)
                {
                    idParameter.Value = entity.ID;
                    foreach (var parameter in parameters)
                    {
                        SetParameterValue(parameter, tableInfo, entity);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Ignores case with the invariant culture. The first argument is dereferenced and must not
        /// be null; a null second argument gives false.
        /// </summary>
        private static bool IsColumn(string column, string columnName)
        {
            return column.Equals(columnName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Decides by the parameter's SourceColumn. The geometry column gets WKB bytes; every other
        /// column gets the metadata's value for the entity, or DBNull when that value is null.
        /// </summary>
        private void SetParameterValue(IDataParameter p, TableInfo tableInfo, IGeometryEntity entity)
        {
            object value;
            if (!IsColumn(p.SourceColumn, tableInfo.GeomColumn))
            {
                value = tableInfo.Metadata.GetValue(entity, p.SourceColumn) ?? DBNull.Value;
            }
            else
            {
                value = GetGeomParameterValue(entity);
            }
            p.Value = value;
        }

        /// <summary>
        /// WkbWriter was set to ignore the geometry's SRID in the constructor. The SRID comes from
        /// the sdo_geometry wrapper in the SQL instead.
        /// </summary>
        private object GetGeomParameterValue(IGeometryEntity entity)
        {
            IGeometryShape shape = entity.Shape;
            if (!shape.IsNonEmptyShape()) return DBNull.Value;
            return WkbWriter.Write(shape);
        }   

        /// <summary>
        /// The geometry column gets the whole sdo_geometry expression; any other column gets the
        /// qualified p plus the index. For example index 3 gives QualifyParam("p3").
        /// </summary>
        private string GetParamName(TableInfo tableInfo, DataColumn column, int i)
        {
            return IsColumn(column.ColumnName, tableInfo.GeomColumn) ? GetGeomParamName(tableInfo) :
                   Database.QualifyParam(GetParamName(i));
        }

        private string GetGeomParamName(TableInfo tableInfo)
        {
            var paramName = Database.QualifyParam(GeomParameter);
            int srid = tableInfo.SRID;
            return string.Format(WkbParamFormat, paramName, srid);
        }

        private static string GetParamName(int i)
        {
            return ParameterPrefix + i;
        }

        /// <summary>
        /// Returns the unqualified counterpart of GetParamName, pGeom or p plus the index, so the
        /// parameter binds to the placeholder in the SQL.
        /// </summary>
        private static DbParameter GetParameter(ISqlConnection con, TableInfo tableInfo, DataColumn column, int i)
        {
            string paramName = IsColumn(column.ColumnName, tableInfo.GeomColumn) ? GeomParameter : GetParamName(i);
            return con.CreateParam(paramName, column, null);
        }

        /// <summary>
        /// Set by ReadVersion only when the scalar query returns a value.
        /// </summary>
        public string Version { get; private set; }

        public Uri SourceUri
        {
            get { return sourceUri; }
            set
            {
                sourceUri = value;
                LoadDatabaseInfo();
            }
        }

        /// <summary>
        /// Reading TableInfos can trigger a full load. Only tables with a geometry type are listed,
        /// by their name without schema.
        /// </summary>
        public virtual string[] Layers
        {
            get
            {
                return TableInfos.Where(IsGeometryTable).Select(tableInfo => tableInfo.TableSingleName).ToArray();
            }
        }

        public bool OpenConnection()
        {
            return false;
        }

        /// <summary>
        /// Looks up tableInfos by the given key only, with no internal-name mapping and no loading,
        /// and returns None for an unknown name.
        /// </summary>
        public GeometryType GetGeometryType(string layerName)
        {
            TableInfo tableInfo;
            if (tableInfos.TryGetValue(layerName, out tableInfo))
            {
                return tableInfo.EntityType;
            }
            return GeometryType.None;
        }

        protected static bool IsGeometryTable(TableInfo tableInfo)
        {
            return tableInfo.EntityType != GeometryType.None;
        }

        /// <summary>
        /// Both dictionaries are cleared first. Geometry columns are read before layers because
        /// SetMetadata and GetLayersTable use the TableInfo entries that step creates.
        /// ReadGeometryColumns logs its own errors, so loading can go on with no geometry tables.
        /// </summary>
        protected virtual void LoadDatabaseInfo()
        {
            ExceptionHandler.Logger.Log("Cargando la BD Oracle...");
            tableInfos.Clear();
            metadatas.Clear();
            using (var con = Database.OpenConnection())
            {
                ReadGeometryColumns(con);
                ReadLayers(con);
                dbInfoLoaded = true;
                ExceptionHandler.Logger.Log("Se han obtenido {0} tablas de las que {1} tienen geometrías.", tableInfos.Count.ToString(), tableInfos.Count(kvp => IsGeometryTable(kvp.Value)).ToString());
            }
        }

        /// <summary>
        /// Throws after reading when the version is missing or compares lower than MinimumVersion.
        /// </summary>
        protected void LoadVersion()
        {
            using (var con = Database.OpenConnection())
            {
                ReadVersion(con);
            }
            CheckVersion();
        }

        private void ReadVersion(ISqlConnection con)
        {
            ExceptionHandler.Logger.Log("Determinando la versión de Oracle Spatial...");
            const string sql = "select sdo_version from dual";
            using (var cmd = con.CreateCommand(sql))
            {
                var obj = cmd.ExecuteScalar();
                if (obj != null)
                {
                    Version = obj.ToString();
                }
            }
        }

        /// <summary>
        /// The comparison is textual and ordinal digits are not parsed. For example 11.2.0 compares
        /// above 10.2 and passes, while an empty result is reported with its own placeholder text.
        /// </summary>
        private void CheckVersion()
        {
            if (string.IsNullOrWhiteSpace(Version) || Version.CompareTo(MinimumVersion) < 0)
            {
                string s = string.IsNullOrWhiteSpace(Version) ? "sin versión" : Version;
                throw new Exception(string.Format(MSG_UnsupportedVersion, s));
            }
        }

        /// <summary>
        /// Each row becomes a TableInfo keyed by its name without schema. When two schemas hold a
        /// table with the same name, the later row replaces the earlier. Any failure is logged and
        /// loading continues with whatever was stored.
        /// </summary>
        private void ReadGeometryColumns(ISqlConnection con)
        {
            ExceptionHandler.Logger.Log("Obteniendo las tablas con geometrías...");
            string sql = string.Format("select {0}, {1}, {2}, {3}, {4} from {5} where {4} > 0 and {6} = 2", TableSchemaColumn, TableNameColumn, GeometryColumn, GeometryTypeColumn, SridColumn, Database.QualifyTable(GeometryColumnsTable), CoordDimensionColumn);
            using (var adapter = con.CreateAdapter(sql))
            {
                try
                {
                    using (var table = new DataTable(GeometryColumnsTable))
                    {
                        adapter.Fill(table);
                        var tableInfoArray = (from row in table.Rows.Cast<DataRow>()
                                              select GetTableInfo(row)).ToArray();
                        foreach (var tableInfo in tableInfoArray)
                        {
                            tableInfos[tableInfo.TableSingleName] = tableInfo;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex);
                }
            }
        }

        /// <summary>
        /// A null row gives an empty TableInfo, which ReadTableInfo relies on when its query finds
        /// nothing. An unsupported type is logged, but the TableInfo is still returned with type
        /// None.
        /// </summary>
        private TableInfo GetTableInfo(DataRow row)
        {
            if (row == null) return new TableInfo();
            string schemaName = Convert.ToString(row[TableSchemaColumn]);
            string tableName = Convert.ToString(row[TableNameColumn]);
            string geomName = Convert.ToString(row[GeometryColumn]);
            int srid = Convert.ToInt32(row[SridColumn]);
            GeometryType geometryType = GetGeometryType(Convert.ToInt32(row[GeometryTypeColumn]));
            if (geometryType == GeometryType.None)
            {
                ExceptionHandler.LogException(new Exception(string.Format(MSG_GeometryTypeUnsupported, geomName, schemaName, tableName)));
            }
            return new TableInfo
                {
                    TableName = Database.SchemaQualifyTable(tableName, schemaName),
                    TableSchema = schemaName,
                    TableSingleName = tableName,
                    GeomColumn = geomName,
                    SRID = srid,
                    EntityType = geometryType
                };
        }

        /// <summary>
        /// Codes 1 to 6 are cast directly to GeometryType and anything else becomes None. For
        /// example 3 gives (GeometryType)3 and 7 gives None.
        /// </summary>
        private static GeometryType GetGeometryType(int typeCode)
        {
            var geometryType = (GeometryType)typeCode;
            if (typeCode < 1 || typeCode > 6)
            {
                geometryType = GeometryType.None;
            }
            return geometryType;
        }

        /// <summary>
        /// With AsParallel, the owner and type filter may run on several threads. The foreach body,
        /// SetMetadata, runs on the enumerating thread.
        /// </summary>
        private void ReadLayers(ISqlConnection con)
        {
            string schema = con.Database.Schema;
            var startTime = Environment.TickCount;
            ExceptionHandler.Logger.Log("OracleVectorSource.ReadLayers/1: {0}", schema);
            using (DataTable table = GetLayersTable(con))
            {
                int elapsed = Environment.TickCount - startTime;
                var duration = new TimeSpan(elapsed * TimeSpan.TicksPerMillisecond);
                ExceptionHandler.Logger.Log("OracleVectorSource.ReadLayers/1 {0}: {1} hh:mm:ss", schema, duration);
                startTime = Environment.TickCount;
                ExceptionHandler.Logger.Log("OracleVectorSource.ReadLayers/2: {0} filas", table.Rows.Count);
                foreach (var row in table.Rows.Cast<DataRow>().Where(row => OracleConnection.IsValidOwner(row) && OracleConnection.IsUserType(row)).AsParallel())
                {
                    SetMetadata(row);
                }
                elapsed = Environment.TickCount - startTime;
                duration = new TimeSpan(elapsed * TimeSpan.TicksPerMillisecond);
                ExceptionHandler.Logger.Log("OracleVectorSource.ReadLayers/2 {0} filas: {1} hh:mm:ss", table.Rows.Count, duration);
            }
        }

        /// <summary>
        /// Combines the listing for the connection's schema with one listing for each known
        /// geometry table in another schema, merged into the first. The merged table is returned to
        /// the caller to dispose, while the per-schema tables are disposed here even when an error
        /// occurs.
        /// </summary>
        private DataTable GetLayersTable(ISqlConnection con)
        {
            var schema = con.Database.Schema;
            DataTable[] tables = null;
            try
            {
                DataTable allTable = con.GetSchema("Tables", new[] { schema, null });
                tables = tableInfos.Values.Where(t => !t.TableSchema.Equals(schema, StringComparison.CurrentCultureIgnoreCase))
                    .Select(t => con.GetSchema("Tables", new[] { t.TableSchema, t.TableSingleName })).ToArray();
                foreach (DataTable table in tables)
                {
                    allTable.Merge(table);
                }
                return allTable;
            }
            finally
            {
                if (!Helpers.IsNullOrEmpty(tables))
                {
                    foreach (DataTable table in tables)
                    {
                        table.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Tables without a geometry column still get a TableInfo and metadata, but their metadata
        /// is marked as not browsable. A table whose schema cannot be read gets no metadata.
        /// </summary>
        private void SetMetadata(DataRow drTable)
        {
            string layerName = drTable["name"].ToString();
            TableInfo layerInfo = GetLayerInfo(layerName);
            AttributeInfo[] attributeInfos = GetAttributeInfos(layerInfo);
            if (attributeInfos == null) return;
            LayerMetadata layerMetadata = GetBaseMetadata(layerName);
            layerInfo.Metadata = layerMetadata;
            if (layerInfo.EntityType != GeometryType.None)
            {
                layerMetadata.SRID = layerInfo.SRID;
                layerMetadata.EntityType = layerInfo.EntityType;
            }
            else
            {
                layerMetadata.Browsable = false;
            }
            layerMetadata.AttributeInfos = attributeInfos;
            layerMetadata.SupportsTemporality = Temporality.SupportsTemporality(layerMetadata);
            if (layerMetadata.SupportsTemporality)
                layerMetadata.TemporalityColumns = Temporality.GetTemporalityColumns(layerMetadata);
            metadatas[layerName] = layerMetadata;
        }

        /// <summary>
        /// Opens its own connection for each table. As a side effect it sets layerInfo.IdColumn to
        /// the first key column, which Save, GetEntityId and GetSqlSentence depend on. The geometry
        /// column is left out of the result.
        /// </summary>
        private AttributeInfo[] GetAttributeInfos(TableInfo layerInfo)
        {
            using (var connection = (OracleConnection)Database.OpenConnection())
            {
                using (DataTable table = connection.GetSchemaTable(layerInfo.TableName))
                {
                    if (table == null)
                        return null;
                    var columns = table.Columns.Cast<DataColumn>().ToArray();
                    var idColumn = columns.FirstOrDefault(connection.IsKey);
                    if (idColumn != null)
                    {
                        layerInfo.IdColumn = idColumn.ColumnName;
                    }
                    return columns.Where(column => !IsGeometryColumn(layerInfo, column))
                        .Select(column => GetAttributes(layerInfo, column)).ToArray();
                }
            }
        }

        /// <summary>
        /// A column is read-only when the source is read-only or when the column is the key.
        /// </summary>
        private AttributeInfo GetAttributes(TableInfo layerInfo, DataColumn column)
        {
            bool isIdColumn = IsColumn(column.ColumnName, layerInfo.IdColumn);
            return new AttributeInfo
                {
                    Name = column.ColumnName,
                    TypeFullName = column.DataType.ToString(),
                    MaxLength = column.MaxLength,
                    ReadOnly = ReadOnly || isIdColumn
                };
        }

        private static bool IsGeometryColumn(TableInfo layerInfo, DataColumn column)
        {
            return column.ColumnName.Equals(layerInfo.GeomColumn, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Creates a placeholder for a table that is not in the geometry view. Its TableName has no
        /// schema and its type is None.
        /// </summary>
        private TableInfo GetLayerInfo(string tableName)
        {
            TableInfo layerInfo;
            if (!tableInfos.TryGetValue(tableName, out layerInfo))
            {
                layerInfo = new TableInfo { TableName = tableName, EntityType = GeometryType.None };
                tableInfos[tableName] = layerInfo;
            }
            return layerInfo;
        }

        /// <summary>
        /// Turns off every save and export capability and sets only CanOverlap. ReadOnly follows
        /// the source's current state.
        /// </summary>
        private LayerMetadata GetBaseMetadata(string tableName)
        {
            return new LayerMetadata
            {
                InternalName = tableName,
                CanSave = false,
                CanSaveAs = false,
                CanConfigureLayer = false,
                CanExportToShape = false,
                CanExportToKML = false,
                CanExportToCroquis = false,
                CanOverlap = true,
                ReadOnly = ReadOnly
            };
        }

        /// <summary>
        /// Loads lazily when nothing is loaded yet or when a previous load did not finish.
        /// </summary>
        public TableInfo[] TableInfos
        {
            get
            {
                if (!tableInfos.Any() || !dbInfoLoaded)
                {
                    LoadDatabaseInfo();
                }
                return GetTableInfos().ToArray();
            }
        }

        protected IEnumerable<TableInfo> GetTableInfos()
        {
            return tableInfos.Values;
        }

        /// <summary>
        /// Tries the extent computed from the data first. A null result or an exception falls back
        /// to the bounds stored in the geometry metadata view, which run on the same command.
        /// </summary>
        public DoubleBox GetExtension(string layerName)
        {
            using (var con = Database.OpenConnection())
            {
                using (var command = con.CreateCommand(string.Empty))
                {
                    DoubleBox result;
                    try
                    {
                        result = GetExtensionFromTable(layerName, command)
                                 ?? GetExtensionFromDims(layerName, command);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.Logger.Log("Error al obtener la extensión: {0}", ex.Message);
                        result = GetExtensionFromDims(layerName, command);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// The table and column names are placed as quoted literals in the call. The extent comes
        /// back as WKT and its polygon's box is used. A DBNull result gives null, so the caller
        /// falls back.
        /// </summary>
        private DoubleBox GetExtensionFromTable(string layerName, IDbCommand command)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            string sql = string.Format("select mdsys.sdo_tune.extent_of('{0}','{1}').get_wkt() from dual", tableInfo.TableName, tableInfo.GeomColumn);
            command.CommandText = sql;
            DoubleBox wkbBox = null;
            var start = Environment.TickCount;
            ExceptionHandler.Logger.Log("OracleVectorSource.GetExtensionFromTable {0}: {1}", tableInfo.TableName, sql);
            object result = command.ExecuteScalar();
            var elapsed = Environment.TickCount - start;
            var duration = new TimeSpan(elapsed * TimeSpan.TicksPerMillisecond);
            ExceptionHandler.Logger.Log("OracleVectorSource.GetExtensionFromTable {0}: {1} hh:mm:ss", tableInfo.TableName, duration);
            if (!DBNull.Value.Equals(result))
            {
                wkbBox = DoublePolygon.FromWKT(result.ToString()).Box;
            }
            return wkbBox;
        }

        /// <summary>
        /// Rows are ordered by dimension name, so X comes before Y, and each row gives a lower and
        /// an upper bound. Rows X(0,100) and Y(10,50) fill values as [0,100,10,50], that is XMin,
        /// XMax, YMin, YMax. A null bound stops reading. Fewer than four values are logged and give
        /// null.
        /// </summary>
        private DoubleBox GetExtensionFromDims(string layerName, DbCommand command)
        {
            TableInfo tableInfo = GetTableInfo(layerName);
            string sql = string.Format("select d.sdo_lb, d.sdo_ub from {0} t, table(t.diminfo) d where t.table_name = '{1}' and d.sdo_dimname in ('X', 'Y') order by d.sdo_dimname", GeomMetadataTable, tableInfo.TableSingleName);
            command.CommandText = sql;
            using (var reader = command.ExecuteReader(CommandBehavior.SingleResult))
            {
                DoubleBox extension = null;
                int numValuesRead = 0;
                if (reader.HasRows)
                {
                    var values = new decimal[4];
                    while (numValuesRead < 4 && reader.Read())
                    {
                        if (reader.IsDBNull(0) || reader.IsDBNull(1)) break;
                        values[numValuesRead++] = reader.GetDecimal(0);
                        values[numValuesRead++] = reader.GetDecimal(1);
                    }
                    if (numValuesRead == 4)
                    {
                        extension = new DoubleBox
                        {
                            XMin = Convert.ToDouble(values[0]),
                            XMax = Convert.ToDouble(values[1]),
                            YMin = Convert.ToDouble(values[2]),
                            YMax = Convert.ToDouble(values[3])
                        };
                    }
                }
                if (numValuesRead != 4)
                {
                    ExceptionHandler.LogException(new Exception(MSG_CantCalcLayerExtension + " " + tableInfo.TableName));
                }
                return extension;
            }
        }

        /// <summary>
        /// The layer name is first mapped to the metadata's internal name, which may query the
        /// database. A name with no TableInfo throws.
        /// </summary>
        protected TableInfo GetTableInfo(string layerName)
        {
            layerName = GetInternalName(layerName);
            TableInfo tableInfo;
            if (tableInfos.TryGetValue(layerName, out tableInfo)) return tableInfo;
            throw new Exception(MSG_LayerNotFound + " " + layerName);
        }

        protected string GetInternalName(string layerName)
        {
            LayerMetadata metadata = GetMetadata(layerName);
            return metadata != null ? metadata.InternalName : layerName;
        }

        /// <summary>
        /// Builds an Oracle Spatial optimized rectangle from its lower-left and upper-right corners
        /// in the table's SRID. Numbers are formatted with the invariant culture so that decimals
        /// use a point, for example 1.5 rather than 1,5.
        /// </summary>
        private static string GetExtensionFilter(DoubleBox extension, string geomColumn, int srid)
        {
            var xmin = extension.XMin.ToString(CultureInfo.InvariantCulture.NumberFormat);
            var ymin = extension.YMin.ToString(CultureInfo.InvariantCulture.NumberFormat);
            var xmax = extension.XMax.ToString(CultureInfo.InvariantCulture.NumberFormat);
            var ymax = extension.YMax.ToString(CultureInfo.InvariantCulture.NumberFormat);
            return string.Format("(sdo_filter({0}, sdo_geometry(2003, {1}, null, sdo_elem_info_array(1,1003,3), sdo_ordinate_array({2},{3}, {4},{5}))) = 'TRUE')", geomColumn, srid, xmin, ymin, xmax, ymax);
        }

        /// <summary>
        /// Loads one layer on demand. Its TableInfo is stored only when it has a geometry type,
        /// while its metadata is stored under the requested name. Errors are logged and give null.
        /// </summary>
        private LayerMetadata GetDbInfo(string layerName)
        {
            LayerMetadata metadata = null;
            try
            {
                TableInfo tableInfo = ReadTableInfo(layerName);
                if (tableInfo != null)
                {
                    if (tableInfo.EntityType != GeometryType.None)
                        tableInfos[layerName] = tableInfo;
                    metadata = tableInfo.Metadata;
                    metadatas[layerName] = metadata;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
            }
            return metadata;
        }

        protected virtual TableInfo ReadTableInfo(string layerName)
        {
            using (var connection = Database.OpenConnection())
            {
                // The layer name is matched against table_name as a literal with its quotes
                // doubled, using the same SRID and dimension rules as ReadGeometryColumns. Only
                // the first matching row is used.
                string sql = string.Format("select {0}, {1}, {2}, {3}, {4} from {5} where {1}='{6}' and {3} > 0 and {7} = 2", TableSchemaColumn, TableNameColumn, GeometryColumn, GeometryTypeColumn, SridColumn, Database.QualifyTable(GeometryColumnsTable), EscapeLiteral(layerName), CoordDimensionColumn);
                using (var adapter = connection.CreateAdapter(sql))
                {
                    using (var table = new DataTable(GeometryColumnsTable))
                    {
                        adapter.Fill(table);
                        DataRow row = table.Rows.Cast<DataRow>().FirstOrDefault();
                        TableInfo tableInfo = GetTableInfo(row);
                        var metadata = GetLayerMetadata(connection, tableInfo);
                        if (metadata == null) return null;
                        tableInfo.Metadata = metadata;
                        return tableInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Requires a row for the table that passes the owner and user-type checks, and returns
        /// null otherwise. The resulting metadata is browsable and takes its type and SRID from the
        /// TableInfo.
        /// </summary>
        private LayerMetadata GetLayerMetadata(ISqlConnection connection, TableInfo tableInfo)
        {
            var restrictions = new[] { tableInfo.TableSchema, tableInfo.TableSingleName };
            using (var table = connection.GetSchema("Tables", restrictions))
            {
                DataRow row = table.Rows.Cast<DataRow>().FirstOrDefault(r => OracleConnection.IsValidOwner(r) && OracleConnection.IsUserType(r));
                if (row == null) return null;
                LayerMetadata layerMetadata = GetLayerMetadata(row);
                layerMetadata.Browsable = true;
                layerMetadata.EntityType = tableInfo.EntityType;
                layerMetadata.SRID = tableInfo.SRID;
                layerMetadata.AttributeInfos = GetAttributeInfos(tableInfo);
                layerMetadata.SupportsTemporality = Temporality.SupportsTemporality(layerMetadata);
                if (layerMetadata.SupportsTemporality)
                    layerMetadata.TemporalityColumns = Temporality.GetTemporalityColumns(layerMetadata);
                return layerMetadata;
            }
        }

        private LayerMetadata GetLayerMetadata(DataRow row)
        {
            string layerName = row["name"].ToString();
            return GetBaseMetadata(layerName);
        }

        protected OracleDatabase Database { get; private set; }

        protected IGeoTrfFactory GeoTrfFactory { get; private set; }

        private IDateTimeService DateTimeService { get; set; }

        private IWkbReader WkbReader { get; set; }

        private IWkbWriter WkbWriter { get; set; }

        /// <summary>
        /// Sets IgnoreGeometrySRID on the writer that is passed in, so any other user of that
        /// writer sees the change. This constructor leaves Database unset.
        /// </summary>
        public OracleVectorSource(IGeoTrfFactory geoTrfFactory, IWkbReader wkbReader, IWkbWriter wkbWriter, IDateTimeService dateTimeService)
        {
            GeoTrfFactory = geoTrfFactory;
            DateTimeService = dateTimeService;
            WkbReader = wkbReader;
            WkbWriter = wkbWriter;
            WkbWriter.IgnoreGeometrySRID = true;
        }

        /// <summary>
        /// Creates the OracleDatabase from the authentication, after the other constructor has set
        /// the services.
        /// </summary>
        public OracleVectorSource(IGeoTrfFactory geoTrfFactory, IWkbReader wkbReader, IWkbWriter wkbWriter, IDatabaseUserAuthentication authentication, IDateTimeService dateTimeService)
            : this(geoTrfFactory, wkbReader, wkbWriter, dateTimeService)
        {
            Database = new OracleDatabase(authentication);
        }
    }
}
