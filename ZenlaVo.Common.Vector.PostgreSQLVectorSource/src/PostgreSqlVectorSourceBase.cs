/*
 * Exposes a PostgreSQL/PostGIS database, described by an XML connection file, as a vector source:
 * tables and views become layers, and the named SQL queries in the file become read-only query
 * layers. Setting SourceUri loads the file and creates the database object. LoadDatabaseInfo then
 * reads the PostGIS version, geometry_columns, table and view schemas, and the queries into the
 * tableInfos, metadatas and queryMetadatas caches, which every later read and write looks up.
 * Reads build SELECT statements that return the geometry as WKB aliased geom, add bounding-box,
 * attribute and temporal conditions, and decode shapes with PostGisReader. Edits are held in each
 * layer's Store until Save writes them in one transaction; derived classes override how table
 * names are listed, split and joined.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Postgre;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Vector.OpenGis;
using ZenlaVo.Common.Xml;

namespace ZenlaVo.Common.Vector.PostgreSQLVectorSource
{
	public abstract class PostgreSqlVectorSourceBase : IVectorSource, ISource, IQueryVectorSource
	{
		#region Fields
		/// <summary>
		/// Extension of connection files; OpenConnection builds the file-dialog filter from it.
		/// </summary>
		public const string FILE_EXTENSION = "cnncfg";

		private Uri sourceUri;
		private static string MSG_Select = "Seleccione";
		private static string MSG_ConnectionFile = "Conexión a Base de datos";
		private static string MSG_LayerNotFound = "No se encontró la capa";
		/// <summary>
		/// Formatted with the row limit as {0} by RetrieveGeometries when a read returns exactly
		/// that many rows.
		/// </summary>
		private static string MSG_MaxGeometries = "Se ha alcanzado el máximo número de geometrías ({0}) que pueden leerse en una petición de datos.\nEs posible que haya más geometrías, pero no han podido ser leídas.\nEste valor es configurable desde Herramientas/Opciones";
		private static string MSG_ParameterCountException = "Número de parámetros incorrecto";
		private static string MSG_LayerWithoutIDColumn = "La capa no tiene columna ID";
 		private static string MSG_CantCalcLayerExtension = "Imposible calcular la extensión de la tabla";

 		/// <summary>
 		/// One entry per table or view, keyed by the full name from GetTableFullName or the name
 		/// from GetTableNames, compared case-insensitively. Tables that are not in geometry_columns
 		/// are kept with EntityType None. LoadDatabaseInfo clears the dictionary and refills it.
 		/// </summary>
 		private readonly Dictionary<string, TableInfo> tableInfos = new Dictionary<string, TableInfo>(StringComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Layer metadata for each table and view read by ReadLayers. The sorted list keeps
		/// LayerMetadatas ordered by name. It is cleared and refilled together with tableInfos.
		/// </summary>
		private readonly SortedList<string, LayerMetadata> metadatas = new SortedList<string, LayerMetadata>(StringComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Metadata for each configured query, keyed by query name. LoadDatabaseInfo does not clear
		/// it. ReadQuery overwrites an entry by name.
		/// </summary>
		private readonly SortedList<string, LayerMetadata> queryMetadatas = new SortedList<string, LayerMetadata>(StringComparer.CurrentCultureIgnoreCase);

		/// <summary>
		/// Optional. When null, AddDateCondition uses the single pDate condition and
		/// AddDateParameters adds only pDate.
		/// </summary>
		private readonly IDateTimeService dateTimeService;

		/// <summary>
		/// Holds the connection string and the query definitions. LoadPostgreSqlCfg replaces it;
		/// AddQuery, RemoveQuery and UpdateQuery edit its Queries list in memory.
		/// </summary>
		private DatabaseConnectionCfg databaseConnectionCfg = new DatabaseConnectionCfg();
		/// <summary>
		/// Only the three-argument constructor sets this field. OpenConnection needs it.
		/// </summary>
		private readonly IOpenFileSource openFileSource;

		/// <summary>
		/// Names that GetTableNames leaves out of the layer list, compared ignoring case. The field
		/// is protected so derived classes can change the list.
		/// </summary>
		protected string[] ReservedPostGisObjects ={"geography_columns", "geometry_columns", "raster_columns", "raster_overviews", "spatial_ref_sys"};
		#endregion

		#region Constructor
		protected PostgreSqlVectorSourceBase(IGeoTrfFactory iGeoTrfFactory, IDateTimeService iDateTimeService) 
		{
			GeoTrfFactory = iGeoTrfFactory;
			dateTimeService = iDateTimeService;
		}
		/// <summary>
		/// Chains to the two-argument constructor and adds the file opener that OpenConnection
		/// uses.
		/// </summary>
		protected PostgreSqlVectorSourceBase(IGeoTrfFactory iGeoTrfFactory, IOpenFileSource iOpenFileSource, IDateTimeService iDateTimeService) : this(iGeoTrfFactory, iDateTimeService) 
		{
			openFileSource = iOpenFileSource;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Created by CreateDataBase or set by a derived class. Most members dereference it without
		/// a null check, so it must be set before they run.
		/// </summary>
		public IPostgreSqlDatabase Database { get; protected set; }
		public IGeoTrfFactory GeoTrfFactory { get; private set; }

		/// <summary>
		/// Filled by ReadVersion from PostGIS_Lib_Version() on each LoadDatabaseInfo.
		/// </summary>
		public string Version { get; private set; }

		public Uri SourceUri 
		{ 
			get { return sourceUri; }
			// The order matters here. The file must be loaded before CreateDataBase reads its
			// connection string, and the database must exist before LoadDatabaseInfo opens a
			// connection. A missing file throws ApplicationException before anything else changes.
			set
			{
				sourceUri = value;
				LoadPostgreSqlCfg(sourceUri.LocalPath);
				CreateDataBase();
				LoadDatabaseInfo();
			}
		}

		public LayerMetadata[] LayerMetadatas
		{
			get { return metadatas.Values.ToArray(); }
		}

		public TableInfo[] TableInfos
		{
			get { return tableInfos.Values.ToArray(); }
		}

		/// <summary>
		/// Only tables with a known geometry type are listed. Plain tables, views and
		/// geometry_columns rows of unmapped types are left out.
		/// </summary>
		public string[] Layers
		{
			get { return TableInfos.Where(tableInfo => tableInfo.EntityType != GeometryType.None).Select(tableInfo => tableInfo.TableName).ToArray(); }
		}

		public string ConnectionString
		{
			get { return Database == null ? null : Database.ConnectionString; }
			// Dereferences Database, so the setter needs a database. A value equal to the current
			// one, ignoring case, changes nothing. Any other value reloads every table and query.
			set
			{
				if (string.Equals(Database.ConnectionString, value, StringComparison.InvariantCultureIgnoreCase)) return;
				Database.ConnectionString = value;
				LoadDatabaseInfo();
			}
		}

		/// <summary>
		/// Copied from the database by OpenDatabase and stamped into each layer's metadata when
		/// ReadLayers runs. A change made afterwards reaches metadata only at the next
		/// LoadDatabaseInfo.
		/// </summary>
		public bool ReadOnly { get; set; }
		public string[] Queries { get { return queryMetadatas.Keys.ToArray(); } }
		#endregion
		#region TableInfos

		#region ISourceBase Members

		public bool OpenConnection()
		{
			var title = MSG_Select + " " + MSG_ConnectionFile;
			var filter = string.Format("{0} (*.{1})|*.{1}", MSG_ConnectionFile, FILE_EXTENSION);
			// The filter comes out as "Conexión a Base de datos (*.cnncfg)|*.cnncfg". The opener
			// receives this source, so picking a file sets SourceUri.
			return openFileSource.Open(this, title, filter, false);
		}
		#endregion

		#region IVectorSource Members
		/// <summary>
		/// Checks tables first, then queries, and returns None for any other name. The name is used
		/// as given, not resolved through GetInternalName.
		/// </summary>
		public GeometryType GetGeometryType(string layerName)
		{
			TableInfo info;
			if (tableInfos.TryGetValue(layerName, out info))
			{
				return info.EntityType;
			}

			LayerMetadata metadata;
			if (queryMetadatas.TryGetValue(layerName, out metadata))
			{
				return metadata.EntityType;
			}

			return GeometryType.None;
		}

		/// <summary>
		/// Returns null for unknown names. Only table and view metadata is searched, not query
		/// metadata.
		/// </summary>
		public LayerMetadata GetMetadata(string layerName)
		{
			LayerMetadata layerMetadata;
			metadatas.TryGetValue(layerName, out layerMetadata);
			return layerMetadata;
		}

		public BoxEntity GetExtension(string layerName, IDictionary<string, string> filter, DateTime? date)
		{
			if (date == null) date = DateTime.Now;
			var tableInfo = GetTableInfo(layerName);
			// Reads every row matching the filter (0 means no LIMIT) and unions the boxes of the
			// non-null shapes. The null seed leaves res null when no row has a shape.
			var res = GetGeometries(tableInfo, filter, 0, date).Where(entity => entity.Shape != null).Aggregate<IGeometryEntity, DoubleBox>(null, (current, entity) => DoubleBox.Union(current, entity.Shape.Box));
			if (res == null) return null;
			// The box is tagged with the table's SRID, since shapes are read in the table's own
			// coordinates.
			return new BoxEntity(tableInfo.SRID, res);
		}

		public bool OpenSource()
		{
			// When initialization fails, the cached tables and queries are left as they were.
			if (!OpenDatabase())
			{
				return false;
			}
			LoadDatabaseInfo();
			return true;
		}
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
		/// Returns false when the layer has no edit store, and true when the store holds no
		/// changes. Otherwise created, deleted and updated entities are written in that order in
		/// one transaction. On any exception the transaction is rolled back, the error is logged
		/// and false is returned. The store keeps its edits in that case, so a later save tries
		/// them again.
		/// </summary>
		public bool Save(string layerName)
		{
			var tableInfo = GetTableInfo(layerName);

			if (tableInfo == null || tableInfo.Store == null) return false;
			var geometryEditOperations = tableInfo.Store.GetCurrentOperations();

			if (geometryEditOperations.Changes == 0)
			{
				return true;
			}
			var ok = true;
			using (var conn = Database.OpenConnection())
			{
				using (conn.BeginTransaction())
				{
					try
					{
						// The schema table supplies the column list and types that the insert and
						// update statements and their parameters are built from.
						using (var dbSchemaTable = conn.GetSchemaTable(tableInfo.TableName))
						{
							AddEntities(conn, tableInfo, dbSchemaTable, geometryEditOperations.Created);
							DeleteEntities(conn, tableInfo, dbSchemaTable, geometryEditOperations.Deleted);
							UpdateEntities(conn, tableInfo, dbSchemaTable, geometryEditOperations.Updated);
						}
						conn.CommitTransaction();
						// The written edits leave the layer's store, so a later save does not write them again.
						tableInfo.Store.ClearAllEditSteps();
					}
					catch (Exception exception)
					{
						ok = false;
						conn.RollbackTransaction();
						ExceptionHandler.LogException(exception);
					}
				}
			}
			return ok;
		}
		public string[] GetFiles(string layerName)
		{
			// No files back a database layer.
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
			// Runs directly against the database and bypasses the layer's edit store, so neither
			// Save nor LayerModified sees the change.
			Database.Delete(GetTableInfo(layerName).TableName, criteria);
		}

		/// <summary>
		/// Writes at once in its own transaction, unlike CreateGeometry, which only records the
		/// edit in the store. After a rollback the exception is rethrown, whereas Save logs it and
		/// returns false. The entities are put in a list because AddEntities needs a collection
		/// with a Count.
		/// </summary>
		public void Insert(string layerName, IEnumerable<IGeometryEntity> entities)
		{
			var tableInfo = GetTableInfo(layerName);
			using (var conn = Database.OpenConnection())
			{
				using (conn.BeginTransaction())
				{
					try
					{
						using (var dbSchemaTable = conn.GetSchemaTable(tableInfo.TableName))
						{
							AddEntities(conn, tableInfo, dbSchemaTable, entities.ToList());
						}
						conn.CommitTransaction();
					}
					catch
					{
						conn.RollbackTransaction();
						throw;
					}
				}
			}
		}
		public bool LayerModified(string layerName)
		{
			var tableInfo = GetTableInfo(layerName);

			return tableInfo != null && tableInfo.Store != null && tableInfo.Store.Modified;
		}

		/// <summary>
		/// Only the search box is reprojected, from srid into the table's SRID. The shapes come
		/// back in the table's SRID. The box is used twice: in SQL, and again by RetrieveGeometries
		/// to drop shapes whose own box does not overlap it.
		/// </summary>
		public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, int maxGeometries, DateTime? date)
		{
			if (date == null) date = DateTime.Now;
			var tableInfo = GetTableInfo(layerName);

			if (srid != tableInfo.SRID)
			{
				// Converts from the requested SRID to the table's SRID, with
				// Mallas.Utm_Etrs89_Peninsula_IslasOriental passed as the grid argument.
				var projector = GeoTrfFactory.CreateProjector(srid, tableInfo.SRID, Mallas.Utm_Etrs89_Peninsula_IslasOriental);
				extension = projector.Trf(extension);
			}
			var formatInfo = CultureInfo.InvariantCulture.NumberFormat;
			// Numbers are formatted with the invariant culture so the decimal separator is always
			// a dot. For example, extent (1.5, 2, 3, 4) on SRID 25830 gives ST_SetSRID('BOX3D(1.5
			// 2,3 4)'::box3d,25830).
			var box3D = string.Format("ST_SetSRID('BOX3D({0} {1},{2} {3})'::box3d,{4})",
									  extension.XMin.ToString(formatInfo),
									  extension.YMin.ToString(formatInfo),
									  extension.XMax.ToString(formatInfo),
									  extension.YMax.ToString(formatInfo), tableInfo.SRID);

			// && is the PostGIS bounding-box overlap operator, so this predicate can use the
			// spatial index on the geometry column.
			var where = tableInfo.GeomColumn + " && " + box3D;
			where = AddDateCondition(tableInfo.Metadata, where);
			return RetrieveGeometries(tableInfo, where, maxGeometries, extension, date);
		}

		public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date)
		{
			if (date == null) date = DateTime.Now;
			var tableInfo = GetTableInfo(layerName);
			return GetGeometries(tableInfo, filter, 0, date);
		}

		/// <summary>
		/// Runs the same SELECT as a geometry read but builds entities with no shape. Each value is
		/// copied by position for as many columns as the metadata has attributes. This works
		/// because GetFieldList puts all attribute columns first and the geometry last.
		/// </summary>
		public IList<IGeometryEntity> GetAttributes(string layerName, IDictionary<string, string> criteria, DateTime? date)
		{
			if (date == null) date = DateTime.Now;
			var tableInfo = GetTableInfo(layerName);
			var geometryes = new List<IGeometryEntity>();
			var where = string.Empty;
			// Each pair becomes (column=value), and the pairs are joined with AND. For example,
			// {Name: O'Neil} gives the qualified Name column = 'O''Neil'. An empty dictionary
			// gives only the date condition, or no WHERE at all.
			foreach (var p in criteria)
			{
				if (where != string.Empty)
				{
					where += " AND ";
				}
				where += "(" + QualifyFilterColumn(tableInfo.Metadata, p.Key) + "=" + QuoteValue(p.Value) + ")";
			}
			where = AddDateCondition(tableInfo.Metadata, where);
			var sql = GetSqlSentence(tableInfo, where, 0);
			using (var conn = Database.OpenConnection())
			{
				using (var adapter = conn.CreateAdapter(sql))
				{
					using (var table = new DataTable(tableInfo.TableName))
					{
						// The date parameters are needed only when AddDateCondition has put
						// references to them into the WHERE clause.
						if (tableInfo.Metadata.SupportsTemporality) 
							AddDateParameters(date, adapter.SelectCommand.Parameters);
						adapter.Fill(table);
						foreach (DataRow row in table.Rows)
						{
							var geometryEntity = new GeometryEntity(null);
							geometryes.Add(geometryEntity);
							geometryEntity.Attributes = new object[tableInfo.Metadata.AttributeInfos.Length];
							for (var j = 0; j < ((object[]) geometryEntity.Attributes).Length; j++)
								   ((object[]) geometryEntity.Attributes)[j] = row.ItemArray[j];
							// Without an ID column, each row gets a value from Int32Generator, so
							// the IDs differ between reads.
							geometryEntity.ID = string.IsNullOrEmpty(tableInfo.IdColumn) ? Int32Generator.Generate("PostgreSQLProvider") : Convert.ToInt64(row[tableInfo.IdColumn]);
						}
					}
				}
			}
			return geometryes;
		}
		public bool DeleteGeometry(string layerName, IGeometryEntity geometryEntity)
		{
			var tableInfo = GetTableInfo(layerName);

			// False when the layer has no store. Otherwise the store records the deletion, and
			// Save writes it to the database later.
			return tableInfo != null && tableInfo.Store != null && tableInfo.Store.DeleteGeometry(geometryEntity);
		}

		public bool UpdateGeometry(string layerName, IGeometryEntity entity)
		{
			var tableInfo = GetTableInfo(layerName);
			return tableInfo != null && tableInfo.Store != null && tableInfo.Store.UpdateGeometry(entity);
		}

		/// <summary>
		/// Returns null when the layer has no store. The entity is only added to the store; Save
		/// inserts it later.
		/// </summary>
		public IGeometryEntity CreateGeometry(string layerName, IGeometryEntity newEntity)
		{
			var tableInfo = GetTableInfo(layerName);

			if (tableInfo != null && tableInfo.Store != null)
				return tableInfo.Store.CreateGeometry(newEntity);
			return null;
		}

		/// <summary>
		/// The point is not used. The layer's SRID is returned, or 0 for a name without table or
		/// view metadata.
		/// </summary>
		public int GetSourceSridForPoint(string layerName, DoublePoint wgs84LonLatPoint)
		{
			LayerMetadata layerMetadata;
			metadatas.TryGetValue(layerName, out layerMetadata);
			return layerMetadata == null ? 0 : layerMetadata.SRID;
		}
		#endregion

		#region IQueryVectorSource Members
		/// <summary>
		/// Runs a named query from the connection file. An unknown name gives an empty list. The
		/// metadata comes from the geometry table the SQL points at, when one is found, and
		/// otherwise from the query's own metadata. That choice decides whether date parameters are
		/// bound.
		/// </summary>
		public IList<IGeometryEntity> GetGeometries(string sourceQueryName, object[] parameters, DateTime? date)
		{
			var geometryEntities = new List<IGeometryEntity>();
			
			var sqlQueryDefinition = databaseConnectionCfg.GetQuery(sourceQueryName);
			if (sqlQueryDefinition == null)
			{
				return geometryEntities;
			}
			var tableInfo = GetGeometryTableInfo(sqlQueryDefinition);
			LayerMetadata layerMetadata;
			if (tableInfo != null)
			{
				layerMetadata = tableInfo.Metadata;
			}else
			{
				queryMetadatas.TryGetValue(sourceQueryName, out layerMetadata);
			}
			var sql = GetSqlSentence(sqlQueryDefinition);
			var namedParameters = new List<Devart.Data.PostgreSql.PgSqlParameter>();
			// Each @paramN in the SQL is renamed to the database's parameter syntax and bound by
			// name; null values become DBNull. For example, parameters {5, "a"} with "id=@param0"
			// bind param0=5. "a" is left for the positional binding below. The caller's array is
			// changed in place.
			for (var i = 0; i < parameters.Length; i++)
			{
				// The lookahead keeps @param1 from matching inside @param10.
				var pattern = "@param" + i + @"(?!\d)";
				if (Regex.IsMatch(sql, pattern))
				{
					var paramName = "param" + i;
					var qualifiedName = Database.QualifyParam(paramName);
					sql = Regex.Replace(sql, pattern, m => qualifiedName);
					namedParameters.Add(new Devart.Data.PostgreSql.PgSqlParameter(paramName, parameters[i] ?? DBNull.Value));
					// A consumed slot is set to null so the positional pass skips it. Any null
					// that the caller passed for a placeholder not found in the SQL is skipped
					// too.
					parameters[i] = null;
				}
			}
			using (var conn = Database.OpenConnection())
			{
				using (var command = conn.CreateCommand(sql))
				{
					command.Parameters.AddRange(namedParameters.ToArray());
					// Values not matched to a placeholder are added as unnamed parameters, in
					// array order.
					var pgSqlParameters = parameters.Where(p => p != null).Select(p => new Devart.Data.PostgreSql.PgSqlParameter{ Value = p}).ToArray();
					command.Parameters.AddRange(pgSqlParameters);
					// Only when a date is given and the metadata is temporal. GetSqlSentence has
					// then already added the matching conditions.
					if (date != null && layerMetadata != null && layerMetadata.SupportsTemporality)
					{
						AddDateParameters(date, command.Parameters);
					}
					try
					{
						using (var reader = command.ExecuteReader())
						{
							var schemaTable = reader.GetSchemaTable();
							if (schemaTable != null)
							{
								// The geometry column is found from the reader's schema, so query
								// SQL may name it the_geom, geom or leave it as st_asbinary.
								var geomColumnName = GetGeometryColumnName(schemaTable);
								while (reader.Read())
								{
									var geometryEntity = GetGeometryEntity(reader, schemaTable.Rows, geomColumnName, tableInfo);
									geometryEntities.Add(geometryEntity);
								}
							}
						}
					}catch(Exception ex)
					{
						// A server error whose message contains that missing-column text is
						// rethrown as an ArgumentException with the parameter-count message. Any
						// other error is rethrown unchanged.
						if (ex.Message.Contains("no existe la columna «"))
						{
							throw new ArgumentException(MSG_ParameterCountException, ex);
						}
						throw;
					}
				}
			}
			return geometryEntities;
		}

		public LayerMetadata GetQueryMetadata(string sourceQueryName)
		{
			LayerMetadata metadata;
			queryMetadatas.TryGetValue(sourceQueryName, out metadata);
			return metadata;
		}
		/// <summary>
		/// Does nothing without a database. The column metadata is read before the definition is
		/// stored, so a statement that fails to run is never added. An existing name gets its
		/// metadata overwritten and a second entry in the Queries list.
		/// </summary>
		public void AddQuery(string queryName, string sqlSentence)
		{
			if (Database == null) return;
			
			var queryCfg = new QueryDefinition
			{
				Name = queryName,
				Sql = sqlSentence
			};
			using (var conn = Database.OpenConnection())
			{
				ReadQuery(conn, queryCfg);
				databaseConnectionCfg.Queries.Add(queryCfg);
			}
		}

		/// <summary>
		/// Removes the definition and its metadata. An unknown name leaves both collections as they
		/// were.
		/// </summary>
		public void RemoveQuery(string queryName)
		{
			var queryCfg = databaseConnectionCfg.GetQuery(queryName);

			databaseConnectionCfg.Queries.Remove(queryCfg);
			queryMetadatas.Remove(queryName);
		}

		/// <summary>
		/// An unknown name is added as a new query. For a known name, the old metadata is removed
		/// before rereading. It is put back if ReadQuery throws, and the exception is rethrown.
		/// </summary>
		public void UpdateQuery(string queryName, string newSqlSentence)
		{
			var queryCfg =  databaseConnectionCfg.GetQuery(queryName);
			if(queryCfg == null)
			{
				AddQuery(queryName,newSqlSentence);
				return;
			}
			// The indexer throws KeyNotFoundException when a definition exists but has no metadata
			// entry.
			var previousMetadata = queryMetadatas[queryName];
			queryMetadatas.Remove(queryCfg.Name);
			queryCfg.Sql = newSqlSentence;
			using (var conn = Database.OpenConnection())
			{
				try
				{
					ReadQuery(conn, queryCfg);
				}
				catch (Exception)
				{
					queryMetadatas.Add(queryCfg.Name, previousMetadata);
					throw;
				}
			}
		}
		#endregion

		#region ICachedVectorSource Members
		public IList<IGeometryEntity> GetGeometries(string layerName, int maxGeometries, DateTime? date)
		{
			if (date == null) date = DateTime.Now;
			var tableInfo = GetTableInfo(layerName);
			// Passing string.Empty yields either just the date condition or no WHERE clause. A
			// maxGeometries of 0 adds no LIMIT.
			var where = AddDateCondition(tableInfo.Metadata, string.Empty);
			return RetrieveGeometries(tableInfo, where, maxGeometries, null, date); 
		}

		public DoubleBox GetExtension(string layerName)
		{
			var tableInfo = GetTableInfo(layerName);
			// ST_Estimated_extent works from table statistics rather than scanning every row, so
			// the box is approximate. The call needs the schema and table name as separate
			// arguments.
			var sql = string.Format("SELECT ST_Estimated_extent('{0}','{1}','{2}')", tableInfo.TableSchema, tableInfo.TableSingleName, tableInfo.GeomColumn);
			string boxStr;
			try
			{
				using (var conn = Database.OpenConnection())
				{
					using (var comm = conn.CreateCommand(sql))
					{
						var str = comm.ExecuteScalar();
						// A null result, such as a table with no statistics, gives null. A failed
						// query is logged with the table name and also gives null.
						if (str == null) return null;
						boxStr = str.ToString();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.LogException(new Exception(MSG_CantCalcLayerExtension + " " + tableInfo.TableName, ex));
				return null;
			}
			return ParseBox(boxStr);
		}

		/// <summary>
		/// Throws when the layer has no ID column. Otherwise it reads the rows with that ID and
		/// returns the first one, or null when none match.
		/// </summary>
		public IGeometryEntity GetGeometry(string layerName, long geometryId, DateTime? date)
		{
			if (date == null) date = DateTime.Now;
			var tableInfo = GetTableInfo(layerName);
			if(string.IsNullOrEmpty(tableInfo.IdColumn))
			{
				throw new Exception(MSG_LayerWithoutIDColumn + " (" + layerName + ")");
			}
			// geometryId is a long, so it is written directly into the SQL without quoting.
			var where = "(" + tableInfo.IdColumn + "=" + geometryId + ")"; 
			where = AddDateCondition(tableInfo.Metadata, where);
			var features = RetrieveGeometries(tableInfo, where, 0, null, date);
			if (features == null || features.Count == 0) return null;
			return features[0];
		}
		#endregion

		#region ISource Members
		public override string ToString()
		{
			return "PostgreSQL / PostGIS";
		}
		#endregion
		#region IProvider Members
		#endregion
		#endregion

		public bool OpenDatabase()
		{
			// ReadOnly is copied even when initialization fails, so it always reflects the
			// database object.
			var ok = Database.Initialize();
			ReadOnly = Database.ReadOnly;
			return ok;
		}

		/// <summary>
		/// The connection file must exist; it is deserialized from XML into a new configuration
		/// that replaces the old one.
		/// </summary>
		private void LoadPostgreSqlCfg(string filePath)
		{
			if (!File.Exists(filePath))
			{
				throw new ApplicationException("No se encontró el fichero " + filePath);
			}
			var serializer = new XmlSerialization();
			databaseConnectionCfg = serializer.DeserializeFromFile<DatabaseConnectionCfg>(filePath);
		}

		/// <summary>
		/// Runs the steps in a fixed order. Geometry columns are read before layers because
		/// ReadLayers looks each table up in tableInfos to pick up its SRID and type. Query
		/// metadata is not cleared; ReadQuery overwrites it entry by entry.
		/// </summary>
		public void LoadDatabaseInfo()
		{
			tableInfos.Clear();
			metadatas.Clear();
			using (var conn = Database.OpenConnection())
			{
				ReadVersion(conn);
				ReadGeometryColumns(conn);
				ReadLayers(conn);
				ReadQueries(conn);
			}
		}

		/// <summary>
		/// An existing database object is reused when its connection string equals the file's.
		/// Otherwise a new PostgreSQLDatabase replaces it, and its Initialize is left to
		/// OpenDatabase.
		/// </summary>
		private void CreateDataBase()
		{
			if (Database == null || Database.ConnectionString != databaseConnectionCfg.ConnectionString)
			{
				var postgreSqlConnection = new PostgreSQLDatabase
				                           	{
				                           		ConnectionString = databaseConnectionCfg.ConnectionString
				                           	};
				Database = postgreSqlConnection;
			}
		}

		#region Geometries
		/// <summary>
		/// Builds a TableInfo for each geometry_columns row. Rows whose SRID is below 1 are skipped
		/// with a warning. Types outside the six mapped names, such as GEOMETRY, stay None and
		/// never appear in Layers. The key comes from GetTableFullName, and Dictionary.Add throws
		/// if two rows give the same key.
		/// </summary>
		private void ReadGeometryColumns(ISqlConnection con)
		{
			var sentence = "SELECT * FROM " + con.Database.QualifyTable("geometry_columns");
			using (var adapter = con.CreateAdapter(sentence))
			{
				using (var layersDataTable = new DataTable("geometry_columns"))
				{
					adapter.Fill(layersDataTable);
					foreach (DataRow row in layersDataTable.Rows)
					{
						var shemaName = Convert.ToString(row["f_table_schema"]);
						var tableName = Convert.ToString(row["f_table_name"]);
						var srid = Convert.ToInt32(row["srid"]);
						if (srid < 1)
						{
							ExceptionHandler.Logger.Log(LoggerLevel.Warning, "No se cargará {0}.{1} porque su SRID en {2} es {3}.", shemaName, tableName, "geometry_columns", srid);
							continue;
						}
						var geomCol = Convert.ToString(row["f_geometry_column"]);
						var colDim = Convert.ToInt32(row["coord_dimension"]);
						// Upper-casing lets the switch match the type whatever its case in the
						// catalog.
						var type = Convert.ToString(row["type"]).ToUpper();
						var geomType = GeometryType.None;
						switch (type)
						{
							case "MULTIPOLYGON":
								geomType = GeometryType.MultiPolygon;
								break;

							case "MULTILINESTRING":
								geomType = GeometryType.MultiLine;
								break;

							case "MULTIPOINT":
								geomType = GeometryType.MultiPoint;
								break;

							case "POLYGON":
								geomType = GeometryType.Polygon;
								break;

							case "LINESTRING":
								geomType = GeometryType.Line;
								break;

							case "POINT":
								geomType = GeometryType.Point;
								break;
						}
						var fullTableName = GetTableFullName(shemaName, tableName);
						var layerInfo = new TableInfo
						{
							TableName = fullTableName,
							TableSingleName = tableName,
							TableSchema = shemaName,
							GeomColumn = geomCol,
							CoordDimension = colDim,
							SRID = srid,
							EntityType = geomType
						};
						tableInfos.Add(fullTableName, layerInfo);
					}
				}
			}
		}

		/// <summary>
		/// Tables are read before views. Dictionary and sorted-list Add calls throw if a name shows
		/// up in both.
		/// </summary>
		private void ReadLayers(ISqlConnection con)
		{
			ReadLayers(con, "Tables");
			ReadLayers(con, "Views");
		}

		/// <summary>
		/// Creates one metadata entry per table or view, with saving and exporting switched off. A
		/// name not found in geometry_columns gets a TableInfo with type None, so it is hidden and
		/// kept out of Layers. Geometry tables take their SRID and type from geometry_columns.
		/// </summary>
		private void ReadLayers(ISqlConnection con, string collectionName)
		{
			foreach (var tableName in GetTableNames(con, collectionName))
			{
				var metadata = new LayerMetadata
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
				metadatas.Add(tableName, metadata);
				var attrs = new List<AttributeInfo>();
				TableInfo tableInfo;
				if (!tableInfos.TryGetValue(tableName, out tableInfo))
				{
					var schemaName = GetTableSchema(tableName);
					var singleTableName = GetTableName(tableName);
					tableInfo = new TableInfo
					{
						TableSchema = schemaName,
						TableName = tableName,
						TableSingleName = singleTableName,
						EntityType = GeometryType.None
					};
					tableInfos.Add(tableName, tableInfo);
				}else
				{
					metadata.SRID = tableInfo.SRID;
					metadata.EntityType = tableInfo.EntityType;
				}
				tableInfo.Metadata = metadata;

				// Attribute order follows the schema's column order. GetFieldList selects the
				// columns in that order, which lets readers copy values by position.
				using (var dbSchemaTable = con.GetSchemaTable(tableName))
				{
					foreach (DataColumn column in dbSchemaTable.Columns)
					{
						// For tables without geometry, GeomColumn is null. The comparison is then
						// never 0, so every column is kept.
						if (string.Compare(column.ColumnName, tableInfo.GeomColumn, true) != 0)
						{
							var id = false;
							// A unique short, int or long column becomes the ID. If several
							// qualify, the last one wins, and each of them is marked read-only.
							if (column.Unique)
							{
								if (column.DataType == typeof (short) || column.DataType == typeof (int) ||
								    column.DataType == typeof (long))
								{
									id = true;
									tableInfo.IdColumn = column.ColumnName;
								}
							}
							var attr = new AttributeInfo
							{
								Name = column.ColumnName,
								TypeFullName = column.DataType.ToString(),
								ReadOnly = ReadOnly || id
							};
							attrs.Add(attr);
						}
					}
				}
				metadata.AttributeInfos = attrs.ToArray();
				// Temporality.SupportsTemporality inspects the finished attribute list, so it must
				// run after AttributeInfos is set.
				metadata.SupportsTemporality = Temporality.SupportsTemporality(metadata);
				if (metadata.EntityType == GeometryType.None)
					metadata.Browsable = false;
			}
		}

		private string[] GetTableNames(ISqlConnection con, string collectionName)
		{
			using (var tableList = GetSchema(con, collectionName))
			{
				var rows = tableList.Rows.Cast<DataRow>();
				var Good = GetTableNames(rows);
				// Names are sorted with the default string ordering, so layers load in name order.
				return Good.OrderBy(name => name).ToArray();
			}
		}

		protected virtual IEnumerable<string> GetTableNames(IEnumerable<DataRow> rows)
		{
			// Takes each row's name value and leaves out the reserved PostGIS objects, ignoring
			// case. Derived classes can override this to filter names differently.
			return rows.Select(r => r["name"].ToString()).Where(name => !ReservedPostGisObjects.Contains(name, StringComparer.InvariantCultureIgnoreCase));
		}

		protected virtual DataTable GetSchema(ISqlConnection con, string collectionName)
		{
			return con.GetSchema(collectionName);
		}
		/// <summary>
		/// Default: the name is used unchanged as the single table name.
		/// </summary>
		protected virtual string GetTableName(string name)
  		{
  			return name;
  		}

		/// <summary>
		/// Default: the schema is ignored, so geometry_columns keys match the plain names from
		/// GetTableNames.
		/// </summary>
		protected virtual string GetTableFullName(string schema, string name)
		{
			return name;
		}

		/// <summary>
		/// Default: every table is placed in the database's own schema.
		/// </summary>
		protected virtual string GetTableSchema(string name)
		{
			return Database.Schema;
		}
		#endregion

		#region Queries
		/// <summary>
		/// A configuration without queries leaves queryMetadatas untouched.
		/// </summary>
		private void ReadQueries(ISqlConnection con)
		{
			if (databaseConnectionCfg == null || databaseConnectionCfg.Queries == null)
			{
				return;
			}
			foreach (var queryCfg in databaseConnectionCfg.Queries)
			{
				ReadQuery(con, queryCfg);
			}
		}

		/// <summary>
		/// Query layers are always read-only, with saving and exporting switched off. Columns named
		/// geom are left out of the attributes whatever the real geometry column is. EntityType is
		/// not set here, so the Browsable test sees whatever LayerMetadata starts with.
		/// </summary>
		private void ReadQuery(ISqlConnection con, QueryDefinition queryCfg)
		{
			var name = queryCfg.Name;
			var metadata = new LayerMetadata
			               	{
			               		InternalName = name,
			               		ReadOnly = true,
			               		CanSave = false,
			               		CanSaveAs = false,
			               		CanConfigureLayer = false,
			               		CanExportToShape = false,
			               		CanExportToKML = false,
			               		CanExportToCroquis = false,
			               		CanOverlap = true
			               	};
			var attrs = new List<AttributeInfo>();
			var schemaTable = GetSchemaTableFromSql(con, queryCfg.Sql);
			foreach (DataColumn column in schemaTable.Columns)
			{
				if (string.Compare(column.ColumnName, "geom", true) != 0)
				{
					var id = (column.Unique && (column.DataType == typeof (short) || column.DataType == typeof (int) ||
					                            column.DataType == typeof (long)));
					var attr = new AttributeInfo
					           	{
					           		Name = column.ColumnName,
					           		TypeFullName = column.DataType.ToString()
					           	};
					if (id)
					{
						attr.ReadOnly = true;
					}
					attrs.Add(attr);
				}
			}
			metadata.AttributeInfos = attrs.ToArray();
			metadata.SupportsTemporality = Temporality.SupportsTemporality(metadata);
			if (metadata.EntityType == GeometryType.None)
				metadata.Browsable = false;
			queryMetadatas[name] = metadata;
		}

		private static DataTable GetSchemaTableFromSql(ISqlConnection con, string sql)
		{
			// Empty SQL gives an empty table, so the query gets no attributes.
			if (string.IsNullOrEmpty(sql)) return new DataTable();
			var indexOfWhere = sql.IndexOf("where", StringComparison.InvariantCultureIgnoreCase);
			// Everything from the first "where", in any case, is dropped, so placeholders in the
			// condition need no values. For example, "SELECT a, geom FROM t WHERE a=@param0;"
			// becomes "SELECT a, geom FROM t  LIMIT 0;".
			if (indexOfWhere > 0) sql = sql.Substring(0, indexOfWhere);
			sql = sql.TrimEnd(';') + " LIMIT 0;";
			using (var adapter = con.CreateAdapter(sql))
			{
				var dataTable = new DataTable();
				// FillSchema with LIMIT 0 returns column names, types and uniqueness without
				// reading any rows.
				adapter.FillSchema(dataTable, SchemaType.Source);
				return dataTable;
			}
		}
		#endregion

		public TableInfo GetTableInfo(string layerName)
		{
			// Display names are turned into internal names first, so callers may pass either. An
			// unknown name throws instead of returning null.
			layerName = GetInternalName(layerName);
			TableInfo tableInfo;
			if (tableInfos.TryGetValue(layerName, out tableInfo)) return tableInfo;
			throw new Exception(MSG_LayerNotFound + " " + layerName);
		}

		/// <summary>
		/// Scans every metadata entry for a LayerName equal to the argument, comparing with the
		/// ignore-case flag set. Without a match the argument comes back unchanged, which makes
		/// internal names work too.
		/// </summary>
		public virtual string GetInternalName(string layerName)
		{
			foreach (var metadata in metadatas.Values)
			{
				if (Helpers.Compare(metadata.LayerName, layerName, true) == 0)
				{
					return metadata.InternalName;
				}
			}
			return layerName;
		}

		#region Geometries
		/// <summary>
		/// Builds (column='value') pairs joined by AND, adds the date condition, and reads without
		/// a spatial filter. maxGeometries 0 means no LIMIT.
		/// </summary>
		private IList<IGeometryEntity> GetGeometries(TableInfo tableInfo, IEnumerable<KeyValuePair<string, string>> criteria, int maxGeometries, DateTime? date)
		{
			var where = string.Empty;
			foreach (var p in criteria)
			{
				if (where != string.Empty)
				{
					where += " AND ";
				}
				where += "(" + QualifyFilterColumn(tableInfo.Metadata, p.Key) + "=" + QuoteValue(p.Value) + ")";
			}
			where = AddDateCondition(tableInfo.Metadata, where);
			return RetrieveGeometries(tableInfo, where, maxGeometries, null, date);
		}

		private static string QuoteValue(string value)
		{
			// Null becomes the empty literal ''. Embedded single quotes are doubled, so O'Neil is
			// written as 'O''Neil'.
			return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
		}

		private string QualifyFilterColumn(LayerMetadata metadata, string columnName)
		{
			// Uses the attribute's stored spelling when a name matches ignoring case, and
			// otherwise the name as given. Either way the result is qualified by the database.
			var attribute = metadata == null || metadata.AttributeInfos == null ? null :
				metadata.AttributeInfos.FirstOrDefault(a => string.Equals(a.Name, columnName, StringComparison.InvariantCultureIgnoreCase));
			return Database.QualifyColumn(attribute != null ? attribute.Name : columnName);
		}
		#endregion

		#region Where Builder
		private string AddDateCondition(LayerMetadata layerMetadata, string where)
		{
			// Tables without temporality get the WHERE text back unchanged.
			if(!layerMetadata.SupportsTemporality)
			{
				return where;
			}
			
			// An existing condition is joined to the date condition with AND.
			if (where != string.Empty)
			{
				where += " AND ";
			}
			
			// Nuevo método de Temporalidad basado en interfaz IDateTimeService
			
			if (dateTimeService != null)
			{
				var filterColumnName = dateTimeService.GetFilterColumnName();
				var filterValues = dateTimeService.GetAllCodes();
				
				// With codes, each code c adds a branch (column=filterc AND ranges checked against
				// pDatec). A final branch covers rows whose column matches none of the codes and
				// checks them against pDate. For codes {1,2} this gives ((…filter1…) OR
				// (…filter2…) OR (column<>filter1 AND column<>filter2 AND …)).
				if (!string.IsNullOrEmpty(filterColumnName) && filterValues != null && filterValues.Length > 0)
				{
					where += "(";
 					where = filterValues.Aggregate(where, (current, filterValue) => current + ("(" + AddDateConditionForValue(layerMetadata, filterColumnName, filterValue) + ") OR "));
					where += AddDateConditionForValues(layerMetadata, filterColumnName, filterValues);
					where += ")";
					return where;
				}
			}
			
			// Método de Temporalidad original
			
			var date = Database.QualifyParam("pDate");
			// Fallback: each dn_initialdateX attribute that has a matching dn_enddateX adds
			// (initial<=pDate AND (end is NULL OR end>pDate)). The end is exclusive and a null end
			// means still valid.
			foreach (var column in layerMetadata.AttributeInfos)
			{
				String colFullName = column.Name;
				if (colFullName.StartsWith("dn_initialdate", StringComparison.InvariantCultureIgnoreCase))
				{
					var suffix = column.Name.Substring("dn_initialdate".Length);
					if (layerMetadata.ExistAttribute("dn_enddate" + suffix))
					{
						var enddatecolumn = "dn_enddate" + suffix;
						var initialdatecolumn = Database.QualifyColumn(colFullName);
						var finaldatecolumn = Database.QualifyColumn(enddatecolumn);
						where += "(" + initialdatecolumn + "<=" + date + " AND (" + finaldatecolumn + " is NULL OR " + finaldatecolumn + ">" + date + ")) AND ";
					}
				}
			}
			//Elimino el AND que es se ha colado al final
			if (where.EndsWith(" AND "))
				where = where.Remove(where.Length - " AND ".Length);
			return where;
		}

		// Añade un where de validez de datos para un único filterValue
		// Nuevo método de Temporalidad basado en interfaz IDateTimeService
		// Necesario para la sintaxis "OR" de la clausula Where;

		private string AddDateConditionForValue(LayerMetadata metadata, string columnName, string filterValue)
		{
			// For code 7 this gives column=filter7, followed by one AND range per date-column
			// pair, checked against pDate7. The parameter names must match those that
			// AddDateParameters creates.
			string where = Database.QualifyColumn(columnName) + "=" + Database.QualifyParam("filter" + filterValue);
			var date = Database.QualifyParam("pDate" + filterValue);

			foreach (var column in metadata.AttributeInfos)
			{
				String colFullName = column.Name;
				if (colFullName.StartsWith("dn_initialdate", StringComparison.InvariantCultureIgnoreCase))
				{
					var suffix = column.Name.Substring("dn_initialdate".Length);
					if (metadata.ExistAttribute("dn_enddate" + suffix))
					{
						var enddatecolumn = "dn_enddate" + suffix;
						var initialdatecolumn = Database.QualifyColumn(colFullName);
						var finaldatecolumn = Database.QualifyColumn(enddatecolumn);
						where += " AND (" + initialdatecolumn + "<=" + date + " AND (" + finaldatecolumn + " is NULL OR " + finaldatecolumn + ">" + date + "))";
					}
				}
			}
			return where;
		}
		
		// Añade una sentecnia "where" por omisión; 
		// Nuevo método de Temporalidad basado en interfaz IDateTimeService
		// Necesario para la sintaxis "and" de la clausula Where.
		private string AddDateConditionForValues(LayerMetadata metadata, string columnName, IEnumerable<string> filterValues)
		{
			// The aggregate opens with "(" and adds column<>filterX AND for each code. Remove then
			// cuts the final five-character " AND ". Codes {1,2} give "(column<>filter1 AND
			// column<>filter2". The caller guarantees at least one code.
			string where = filterValues.Aggregate("(", (current, filterValue) => current + (Database.QualifyColumn(columnName) + "<>" + Database.QualifyParam("filter" + filterValue) + " AND "));
			where = where.Remove(where.Length - 5);

			var date = Database.QualifyParam("pDate");
			foreach (var column in metadata.AttributeInfos)
			{
				String colFullName = column.Name;
				if (colFullName.StartsWith("dn_initialdate", StringComparison.InvariantCultureIgnoreCase))
				{
					var suffix = column.Name.Substring("dn_initialdate".Length);
					if (metadata.ExistAttribute("dn_enddate" + suffix))
					{
						var enddatecolumn = "dn_enddate" + suffix;
						var initialdatecolumn = Database.QualifyColumn(colFullName);
						var finaldatecolumn = Database.QualifyColumn(enddatecolumn);
						where += " AND (" + initialdatecolumn + "<=" + date + " AND (" + finaldatecolumn + " is NULL OR " + finaldatecolumn + ">" + date + "))";
					}
				}
			}
			where += ")";
			return where;
		}

		#endregion

		#region Retrieve
		/// <summary>
		/// Runs the SELECT and decodes the WKB in the geom alias. Shapes without an SRID get the
		/// table's SRID. When filterExtension is set, shapes whose box misses it are dropped; null
		/// shapes and shapes without a box are kept. Attributes are copied by position, and the ID
		/// comes from the ID column or Int32Generator.
		/// </summary>
		private IList<IGeometryEntity> RetrieveGeometries(TableInfo tableInfo, string where, int maxGeometries, DoubleBox filterExtension, DateTime? date)
		{
			using (var conn = Database.OpenConnection())
			{
				//La consulta tiene que ir en "select * from table o fields from table"
				var sql = GetSqlSentence(tableInfo, where, maxGeometries);
				using (var adapter = conn.CreateAdapter(sql))
				{
					using (var table = new DataTable(tableInfo.TableName))
					{
						if (date != null && tableInfo.Metadata.SupportsTemporality)
						{
							AddDateParameters(date, adapter.SelectCommand.Parameters);
						}
						adapter.Fill(table);
						// A result of exactly maxGeometries rows may have been cut off by LIMIT.
						// That is logged as a warning, and the rows read are still returned.
						if (maxGeometries > 0 && table.Rows.Count == maxGeometries)
						{
							ExceptionHandler.LogException(new Exception(string.Format(MSG_MaxGeometries, maxGeometries)));
						}
						var features = new List<IGeometryEntity>();
						foreach (DataRow row in table.Rows)
						{
							IGeometryShape shape = null;
							if (!row.IsNull("geom"))
							{
								var bytes = (byte[]) row["geom"];
								var reader = new PostGisReader();
								shape = reader.Read(bytes);
								if (shape != null && shape.SRID < 1)
								{
									shape.SRID = tableInfo.SRID;
								}
							}
							// The extent check repeats the SQL bounding-box test against each
							// decoded shape's own box.
							if (filterExtension == null || shape == null || shape.Box == null || filterExtension.Overlaps(shape.Box))
							{
								var geometryEntity = new GeometryEntity(shape);
								features.Add(geometryEntity);
								geometryEntity.Attributes = new object[tableInfo.Metadata.AttributeInfos.Length];

								for (var j = 0; j < ((object[]) geometryEntity.Attributes).Length; j++)
									((object[]) geometryEntity.Attributes)[j] = row.ItemArray[j];
								geometryEntity.ID = string.IsNullOrEmpty(tableInfo.IdColumn) ? Int32Generator.Generate("PostgreSQLProvider") : Convert.ToInt64(row[tableInfo.IdColumn]);
							}
						}                        
						return features;
					}
				}
			}
		}

		/// <summary>
		/// Always adds pDate, which needs a non-null date; every caller supplies one. For each
		/// service code c it adds filterc with the code as value and pDatec with the service's date
		/// for that code. These names match the ones AddDateCondition writes.
		/// </summary>
		private void AddDateParameters(DateTime? date, DbParameterCollection dbParameterCollection)
		{
			var dateParam = new Devart.Data.PostgreSql.PgSqlParameter("pDate", date.Value);
			dbParameterCollection.Add(dateParam);

			var codes = dateTimeService == null ? null : dateTimeService.GetAllCodes();
			if (codes == null) return;

            foreach (var longCode in codes)
            {
                dateParam = new Devart.Data.PostgreSql.PgSqlParameter("filter" + longCode, longCode);
                dbParameterCollection.Add(dateParam);

                var date2 = dateTimeService.GetDateTime(longCode, date.GetValueOrDefault(DateTime.Now));
                dateParam = new Devart.Data.PostgreSql.PgSqlParameter("pDate" + longCode, date2);
                dbParameterCollection.Add(dateParam);
            }
		}

		private string GetSqlSentence(TableInfo tableInfo, string where, int maxGeometries)
		{
			// The columns come from GetFieldList, so the positions match the attribute order that
			// RetrieveGeometries and GetAttributes rely on.
			var sql = "SELECT " + GetFieldList(tableInfo) + " FROM " + Database.QualifyTable(tableInfo.TableName);
			if (!string.IsNullOrEmpty(where))
			{
				sql += " WHERE " + where;
			}
			// Values of 0 or below add no LIMIT.
			if (maxGeometries > 0) sql += " LIMIT " + maxGeometries;
			return sql;
		}

		/// <summary>
		/// Lists the qualified attribute columns in metadata order, then the geometry as
		/// ST_AsBinary(...) AS geom, but only for typed layers. The readers fetch it by the fixed
		/// name geom.
		/// </summary>
		private string GetFieldList(TableInfo tableInfo)
		{
			var res = string.Empty;
			foreach (var column in tableInfo.Metadata.AttributeInfos)
			{
				if (res != string.Empty)
				{
					res += ", ";
				}
				res += Database.QualifyColumn(column.Name);
			}
			if (tableInfo.EntityType != GeometryType.None && !string.IsNullOrEmpty(tableInfo.GeomColumn))
			{
				if (res != string.Empty)
				{
					res += ", ";
				}
				res += "ST_AsBinary(" + tableInfo.GeomColumn + ") AS geom";
			}
			return res;
		}
		#endregion

		#region Save
		/// <summary>
		/// Builds a single INSERT covering every schema column except the ID. The geometry goes
		/// through ST_GeomFromWKB with the table's SRID; the other columns get p1..pN in schema
		/// order. Columns gid(ID), name, the_geom, code give (name,the_geom,code) VALUES (p1,
		/// ST_GeomFromWKB(pGeom,srid), p2). The command then runs once per entity, with the same
		/// parameters refilled each time.
		/// </summary>
		private void AddEntities(ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
		{
			if (entities == null || entities.Count == 0)
			{
				return;
			}
			var tableName = Database.QualifyTable(tableInfo.TableName);
			var pGeomName = Database.QualifyParam("pGeom");
			var cols = string.Empty;
			var vals = string.Empty;
			var i = 0;
			foreach (DataColumn column in table.Columns)
			{
				if (string.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0)
				{
					if (cols != string.Empty)
					{
						cols += ",";
					}
					if (vals != string.Empty)
					{
						vals += ",";
					}
					cols += Database.QualifyColumn(column.ColumnName);
					if (string.Compare(column.ColumnName, tableInfo.GeomColumn, true) == 0)
						vals += "ST_GeomFromWKB(" + pGeomName + "," + tableInfo.SRID + ")";
					else
					{
						i++;
						vals += Database.QualifyParam("p" + i);
					}
				}
			}
			var sql = "INSERT INTO " + tableName + " (" + cols + ") VALUES (" + vals + ")";
			using (var command = con.CreateCommand(sql))
			{
				var geomParameter = con.CreateParam(pGeomName, table.Columns[tableInfo.GeomColumn], null);
				command.Parameters.Add(geomParameter);
				// The numbering restarts and skips the same columns as the SQL loop, so p1..pN
				// line up with the placeholders.
				i = 0;
				var fieldParameters = new List<DbParameter>();
				foreach (DataColumn column in table.Columns)
				{
					if (string.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0 &&
						string.Compare(column.ColumnName, tableInfo.GeomColumn, true) != 0)
					{
						i++;
						var param = con.CreateParam("p" + i, column, null);
						command.Parameters.Add(param);
						fieldParameters.Add(param);
					}
				}
				var writer = new PostGisWriter();
				foreach (var entity in entities)
				{
					// An entity without a shape is written with a null geometry parameter.
					var bytes = entity.Shape == null ? null : writer.Write(entity.Shape);
					geomParameter.Value = bytes;
					foreach (var param in fieldParameters)
					{
						// Each value is looked up in the entity through the parameter's
						// SourceColumn.
						param.Value = tableInfo.Metadata.GetValue(entity, param.SourceColumn);
					}
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Runs one DELETE per entity, matching the ID column against the entity's ID, with a
		/// single parameter reused each time.
		/// </summary>
		private void DeleteEntities(ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
		{
			if (entities == null || entities.Count == 0)
			{
				return;
			}
			var tableName = Database.QualifyTable(tableInfo.TableName);
			var idColumn = Database.QualifyColumn(tableInfo.IdColumn);
			var pIdName = Database.QualifyParam("pGid");
			var sql = string.Format("DELETE FROM {0} WHERE {1}={2}", tableName, idColumn, pIdName);
			using (var command = con.CreateCommand(sql))
			{
				var idParameter = con.CreateParam(pIdName, table.Columns[tableInfo.IdColumn], null);
				command.Parameters.Add(idParameter);
				foreach (var entity in entities)
				{
					idParameter.Value = entity.ID;
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Builds SET pairs like AddEntities: ST_GeomFromWKB for the geometry and p1..pN for the
		/// other non-ID columns. The row is matched by the ID column against pGid, and the
		/// statement runs once per entity.
		/// </summary>
		private void UpdateEntities(ISqlConnection con, TableInfo tableInfo, DataTable table, ICollection<IGeometryEntity> entities)
		{
			if (entities == null || entities.Count == 0)
			{
				return;
			}
			var tableName = Database.QualifyTable(tableInfo.TableName);
			var pGeomName = Database.QualifyParam("pGeom");
			var idColumn = Database.QualifyColumn(tableInfo.IdColumn);
			var pIdName = Database.QualifyParam("pGid");
			var valuePairs = string.Empty;
			var i = 0;
			foreach (DataColumn column in table.Columns)
			{
				if (string.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0)
				{
					if (valuePairs != string.Empty)
					{
						valuePairs += ",";
					}
					valuePairs += Database.QualifyColumn(column.ColumnName) + "=";
					if (string.Compare(column.ColumnName, tableInfo.GeomColumn, true) == 0)
						valuePairs += "ST_GeomFromWKB(" + pGeomName + "," + tableInfo.SRID + ")";
					else
					{
						i++;
						valuePairs += Database.QualifyParam("p" + i);
					}
				}
			}
			var sql = "UPDATE " + tableName + " SET " + valuePairs + " WHERE " + idColumn + "=" + pIdName;
			using (var command = con.CreateCommand(sql))
			{
				var geomParameter = con.CreateParam(pGeomName, table.Columns[tableInfo.GeomColumn], null);
				var idParameter = con.CreateParam(pIdName, table.Columns[tableInfo.IdColumn], null);
				command.Parameters.Add(geomParameter);
				command.Parameters.Add(idParameter);
				i = 0;
				var fieldParameters = new List<DbParameter>();
				foreach (DataColumn column in table.Columns)
				{
					if (string.Compare(column.ColumnName, tableInfo.IdColumn, true) != 0 && 
						string.Compare(column.ColumnName, tableInfo.GeomColumn, true) != 0) 
					{
						i++;
						var param = con.CreateParam("p" + i, column, null);
						command.Parameters.Add(param);
						fieldParameters.Add(param);
					}
				}
				var writer = new PostGisWriter();
				foreach (var entity in entities)
				{
					var bytes = entity.Shape == null ? null : writer.Write(entity.Shape);
					geomParameter.Value = bytes;
					idParameter.Value = entity.ID;
					foreach (var param in fieldParameters)
					{
						param.Value = tableInfo.Metadata.GetValue(entity, param.SourceColumn);
					}
					command.ExecuteNonQuery();
				}
			}
		}

        #endregion

        #region Queries
		/// <summary>
		/// Trailing semicolons are trimmed so conditions can be appended. The temporal condition is
		/// added only when the query's metadata exists and supports temporality.
		/// </summary>
		private string GetSqlSentence(QueryDefinition sqlQueryDefinition)
		{
			if(string.IsNullOrEmpty(sqlQueryDefinition.Sql)) return string.Empty;
            var sql = sqlQueryDefinition.Sql.TrimEnd(';');
			LayerMetadata layerMetadata;
			if(queryMetadatas.TryGetValue(sqlQueryDefinition.Name, out layerMetadata))
			{
				if (layerMetadata.SupportsTemporality)
				{
					AddDateParameter(layerMetadata, ref sql);
				}
			}
			return sql;
		}

		/// <summary>
		/// Only SQL with a "where" after the first character is changed. It is split into the text
		/// before WHERE, the condition, and any " order by" tail, and the date condition is
		/// appended to the condition. "SELECT * FROM t WHERE a=1 ORDER BY b" becomes "SELECT * FROM
		/// t WHERE a=1 AND (…) ORDER BY b". SQL without WHERE gets no date filter.
		/// </summary>
		private void AddDateParameter(LayerMetadata layerMetadata, ref string sql)
		{
			var indexOfWhere = sql.IndexOf("where", StringComparison.InvariantCultureIgnoreCase);
			if (indexOfWhere > 0)
			{
				var beforeWhere = sql.Remove(indexOfWhere);
				var fromWhere = sql.Substring(indexOfWhere);
				var indexOfOrderBy = fromWhere.IndexOf(" order by", StringComparison.InvariantCultureIgnoreCase);
				string orderBy = string.Empty;
				if(indexOfOrderBy > 0)
				{
					orderBy = fromWhere.Substring(indexOfOrderBy);
					fromWhere = fromWhere.Remove(indexOfOrderBy);
				}
				fromWhere = AddDateCondition(layerMetadata, fromWhere);
                sql = beforeWhere + fromWhere + orderBy;
			}
		}

		/// <summary>
		/// Uses the text from the first ST_AsBinary( up to the next ")". A dotted name takes its
		/// second-to-last part as the table, so ST_AsBinary(public.roads.geom) gives roads.
		/// Otherwise the first of the definition's Tables that resolves is used, or null.
		/// </summary>
		private TableInfo GetGeometryTableInfo(QueryDefinition postgreSqlQueryDefinition)
		{
			var sqlSelect = postgreSqlQueryDefinition.Sql;
			var indexOf = sqlSelect.IndexOf("ST_AsBinary(", StringComparison.InvariantCultureIgnoreCase);
			if (indexOf < 0) return null;
			var indexOfEndColumnName = sqlSelect.IndexOf(')', indexOf);
			indexOf += "ST_AsBinary(".Length;
			var columnName = sqlSelect.Substring(indexOf, indexOfEndColumnName - indexOf);
			var parts = columnName.Split('.');
			if (parts.Length > 1)
			{
				var tableName = parts[parts.Length - 2];
				var qualifiedTableInfo = FindTableInfo(tableName);
				if (qualifiedTableInfo != null) return qualifiedTableInfo;
			}
			return postgreSqlQueryDefinition.Tables.Select(FindTableInfo).FirstOrDefault(layerInfo => layerInfo != null);
		}

		private TableInfo FindTableInfo(string layerName)
		{
			TableInfo tableInfo;
			// Resolves display names via GetInternalName; an unknown name gives null rather than
			// throwing.
			tableInfos.TryGetValue(GetInternalName(layerName), out tableInfo);
			return tableInfo;
		}

		private static string GetGeometryColumnName(DataTable schemaTable)
		{
 			// Picks the first column whose base column is the_geom or whose name is st_asbinary or
 			// geom, ignoring case. When none matches the result is null, and every column becomes
 			// an attribute.
 			return schemaTable.Rows.Cast<DataRow>()
 					.Select(row => new {row, baseColumnName = row["BaseColumnName"] as string})
 					.Select(p => new {p.row, baseColumnName = p.baseColumnName, columnName = p.row["ColumnName"] as string})
 					       .Where(p => string.Equals(p.baseColumnName, "the_geom", StringComparison.InvariantCultureIgnoreCase) ||
 					                   string.Equals(p.columnName, "st_asbinary", StringComparison.InvariantCultureIgnoreCase) ||
 					                   string.Equals(p.columnName, "geom", StringComparison.InvariantCultureIgnoreCase)).Select(p => p.columnName)
 					       .FirstOrDefault();
		}

		private static IGeometryEntity GetGeometryEntity(DbDataReader reader, DataRowCollection schemaTableRows, string geomColumnName, TableInfo tableInfo)
		{
			// The geometry column, when present, is left out of the attributes. Four columns
			// including the geometry give three values, kept in reader order.
			var values = new object[string.IsNullOrEmpty(geomColumnName) ? schemaTableRows.Count : schemaTableRows.Count - 1];
			IGeometryShape shape = null;
			var index = 0;
			for (var i = 0; i < schemaTableRows.Count; i++)
			{
				if (string.Equals(schemaTableRows[i]["ColumnName"] as string, geomColumnName, StringComparison.InvariantCultureIgnoreCase))
				{
					var bytes = reader.IsDBNull(i) ? null : (byte[]) reader.GetValue(i);
					var r = new PostGisReader();
					shape = bytes == null ? null : r.Read(bytes);
					if (shape != null && shape.SRID < 1 && tableInfo != null)
					{
						shape.SRID = tableInfo.SRID;
					}
				} else
				{
					values[index++] = reader.GetValue(i);
				}
			}
			var geometryEntity = new GeometryEntity(shape);
			geometryEntity.Attributes = values;
			geometryEntity.ID = GetId(reader, tableInfo);
			return geometryEntity;
		}

		/// <summary>
		/// Uses the table's ID column only when the reader's schema contains it. Otherwise an ID
		/// comes from Int32Generator, which always happens for queries with no geometry table.
		/// </summary>
		private static long GetId(IDataReader reader, TableInfo tableInfo)
		{
			var schemaTable = reader.GetSchemaTable();
			if (tableInfo != null && !string.IsNullOrEmpty(tableInfo.IdColumn) && schemaTable != null &&
			    schemaTable.Rows.Cast<DataRow>().Any(row => string.Equals(row["ColumnName"] as string, tableInfo.IdColumn, StringComparison.InvariantCultureIgnoreCase)))
			{
				var idIndex = reader.GetOrdinal(tableInfo.IdColumn);
				if (idIndex >= 0)
				{
					return Convert.ToInt64(reader.GetValue(idIndex));
				}
			}
			return Int32Generator.Generate("PostgreSQLProvider");
		}
		#endregion

		/// <summary>
		/// Text not starting with "BOX(" gives null. "BOX(1 2,3 4)" is cut to "1 2,3 4", the comma
		/// becomes a space, and the four numbers are parsed with the invariant culture as xmin,
		/// ymin, xmax, ymax.
		/// </summary>
		private static DoubleBox ParseBox(string str)
		{
			if (!str.StartsWith("BOX(")) return null;
			str = str.Substring(4, str.Length - 5);
			str = str.Replace(',', ' ');
			var parts = str.Split(' ');
			var formatInfo = CultureInfo.InvariantCulture.NumberFormat;
			var xMin = double.Parse(parts[0], formatInfo);
			var yMin = double.Parse(parts[1], formatInfo);
			var xMax = double.Parse(parts[2], formatInfo);
			var yMax = double.Parse(parts[3], formatInfo);
			return new DoubleBox(xMin, yMin, xMax, yMax);
		}

		/// <summary>
		/// A null result leaves Version at its previous value.
		/// </summary>
		private void ReadVersion(ISqlConnection con)
        {
            var sentence = "SELECT PostGIS_Lib_Version()";
            using (var comm = con.CreateCommand(sentence))
            {
                var o = comm.ExecuteScalar();
                if (o != null) Version = o.ToString();
            }
        }
	}
}
