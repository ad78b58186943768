/*
 * Reads vector layers from a set of cache directories through a pool of ManCache objects and turns
 * them into layer metadata and geometry entities. Construction checks the directories, creates the
 * pool, reads the catalog from one borrowed ManCache, loads optional query definitions from a
 * default XML file, then derives the peninsula SRID and the supported SRID boxes. Each step relies
 * on the results of the one before it. A layer name resolves either to a layer number in the
 * catalog's DN_LAYER table, or to a query whose base table has one. Geometry requests scale the
 * extent to integer coordinates, fetch one layer's rows at a date, optionally join in
 * related-table columns, and pass the table to GeometryReader.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ZenlaVo.Common.Pools;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Xml;
using Bratetia;
using Bratetia.Data;

#endregion

namespace ZenlaVo.Common.Vector.StdDinaNetCacheVectorSource
{
    internal class CacheReader
    {
        /// <summary>
        /// Directory list handed to every ManCache the pool creates; each entry must exist or
        /// construction throws.
        /// </summary>
        private readonly string[] dataDirectories;
        /// <summary>
        /// Guards pool creation so only one ObjectPool is built even if two threads reach
        /// CreateObjectPool together.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// Every cache access borrows from this pool and releases in a finally block, so an
        /// exception cannot keep an instance out of the pool.
        /// </summary>
        private ObjectPool manCachePool;
        /// <summary>
        /// Catalog read once from the first pooled ManCache; when it is null, layer lookups yield
        /// id 0 or null metadata.
        /// </summary>
        private DataSet catalog;
        /// <summary>
        /// Query definitions from the default XML config file; stays null when that file is absent,
        /// and query layers are then unavailable.
        /// </summary>
        private DinaNetQueriesCfg dinaNetQueriesCfg;
        /// <summary>
        /// Lazily computed by TotalExtension and kept for later calls once a range has been found.
        /// </summary>
        private DoubleBox totalExtension;
        /// <summary>
        /// SRID boxes built after PeninsulaSrid is set; they decide which SRIDs GetGeometries
        /// accepts and which SRIDs graphic layers list.
        /// </summary>
        private readonly DoubleBoxSRID[] vectorInfos;

        public CacheReader(string[] directories)
        {
            // Must be stored before InitializeReader, which checks these directories and passes
            // them to the pool.
            dataDirectories = directories;
            InitializeReader();
            // Runs after InitializeReader because it reads the catalog, and before GetVectorInfos
            // because the second box uses this value.
            PeninsulaSrid = GetPeninsulaSrid();
            vectorInfos = GetVectorInfos();
        }

        public double FacGeo => Params.FacGeo;

        public int PeninsulaSrid { get; private set; }

        public LayerMetadata[] LayerMetadatas
        {
            get
            {
                // Rebuilt on every access; the dictionary is keyed case-insensitively, so
                // "Parcela" and "PARCELA" count as one name.
                var result = new Dictionary<string, LayerMetadata>();
                if (catalog != null && catalog.Tables.Count > 0)
                {
                    var tableLayers = catalog.Tables["DN_LAYER"];
                    if (tableLayers != null)
                    {
                        // ToDictionary throws ArgumentException if two DN_LAYER rows share a name
                        // under the case-insensitive comparer.
                        result = tableLayers.Rows.Cast<DataRow>().Select(GetLayerMetadata).ToDictionary(metadata => metadata.InternalName,
                                                                                                        metadata => metadata, StringComparer.CurrentCultureIgnoreCase);
                    }
                }

                //añadir los metadatos de las consultas
                AddQueriesMetadata(result);
                // Runs after the query layers are added, so code lists can reach them too.
                SetCodeLists(result);
                return result.Values.ToArray();
            }
        }

        public DoubleBox TotalExtension
        {
            get
            {
                // Only a non-null result is cached; if no cache unit was found, null is returned
                // and the scan repeats on the next access.
                if (totalExtension == null)
                {
                    ManCache manCache = null;
                    Rangee rangee = null;
                    try
                    {
                        manCache = (ManCache)manCachePool.BorrowObject();
                        if (manCache != null)
                        {
                            // Takes the union of each cache unit's total range: the first range
                            // seeds the Rangee and each later one is merged in with addRan.
                            foreach (CacheUnit cacheUnit in manCache.matCache)
                            {
                                if (rangee == null)
                                    rangee = new Rangee(cacheUnit.head.TotalRange);
                                else
                                    rangee.addRan(cacheUnit.head.TotalRange);
                            }
                        }
                    }
                    finally
                    {
                        if (manCache != null)
                            manCachePool.ReleaseObject(manCache);
                    }

                    if (rangee == null)
                        return null;

                    //Coordenadas cuadradas para poder guardar las cachés así en el visor
                    var minX = rangee.getC(0)/Params.FacGeo;
                    // Components 0 to 3 are read as minX, minY, maxX and maxY, and each is divided
                    // by FacGeo to undo the integer scaling used in GetGbox.
                    var minY = rangee.getC(1)/Params.FacGeo;
                    var maxX = rangee.getC(2)/Params.FacGeo;
                    var maxY = rangee.getC(3)/Params.FacGeo;
                    totalExtension = new DoubleBox(minX, minY, maxX, maxY);
                }
                return totalExtension;
            }
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, int srid, DoubleBox extension, DateTime? date)
        {
            List<IGeometryEntity> geometries = null;
            // A missing date means the data as of the current moment.
            if (date == null)
                date = DateTime.Now;

            // Requests in an SRID not listed in vectorInfos return null rather than an empty list.
            if (GetBoxSrid(srid) != null)
            {
                var gbox = GetGbox(extension);

                var layerId = GetLayerId(layerName);
                QueryCfg queryCfg = null;                          
                // Layer number 0 means no catalog layer has this name, so it is tried as a query
                // name and the query's base table supplies the layer number.
                if (layerId == 0 && dinaNetQueriesCfg != null)
                {
                    queryCfg = dinaNetQueriesCfg.GetQuery(layerName);
                    if (queryCfg != null && queryCfg.Table != null)
                        layerId = GetLayerId(queryCfg.Table.Name);
                }
                if (layerId == 0)
                    throw new Exception("No existe la capa " + layerName);

                // Looked up by the requested name, so a query layer gets its query metadata,
                // including the related-table attributes.
                var layerMetadata = GetLayerMetadata(layerName);                
                using (var dt = GetTable(date, gbox, queryCfg, layerId))
                {
                    geometries = GeometryReader.GetGeometries(layerMetadata, dt, PeninsulaSrid);
                }
            }
            return geometries;            
        }

        public IList<IGeometryEntity> GetGeometries(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            // Unlike the extent overload, this one does not check the SRID or the extent and
            // always goes through DataTableByAttributes.
            using (var dt = DataTableByAttributes(layerName, filter, date))
            {
                var layerMetadata = GetLayerMetadata(layerName);
                return GeometryReader.GetGeometries(layerMetadata, dt, PeninsulaSrid);
            }
        }

        private DataTable GetTable(DateTime? date, int[] gbox, QueryCfg queryCfg, long layerId)
        {
            ManCache manCache = null;
            DataTable dataTable = null;
            try
            {
                manCache = (ManCache)manCachePool.BorrowObject();
                if (manCache != null)
                {
                    var layerInt64 = new long[] { layerId };
                    // The cast holds because every caller replaces a null date first; only the
                    // first table of the returned DataSet is used.
                    dataTable = manCache.Data(layerInt64, gbox, (DateTime)date).Tables[0];
                    // GetData returns null for plain layers or an empty result, AppendData then
                    // does nothing, and a using on null is allowed.
                    using (var dataSetQuery = GetData(queryCfg, manCache, dataTable, (DateTime)date))
                    {
                        AppendData(dataTable, dataSetQuery, queryCfg);
                    }
                }
            }
            finally
            {
                if (manCache != null)
                    manCachePool.ReleaseObject(manCache);
            }
            // Null if the pool returned no instance.
            return dataTable;
        }

        private static int[] GetGbox(DoubleBox extension)
        {            
            // Scales each coordinate by FacGeo and truncates toward zero; with a factor of 100, an
            // XMin of 1.239 becomes 123.
            return new[]{
                (int) (extension.XMin * Params.FacGeo),
                (int) (extension.YMin * Params.FacGeo),
                (int) (extension.XMax * Params.FacGeo),
                (int) (extension.YMax * Params.FacGeo)
            }; 
        }

        public DataTable DataTableByAttributes(string layerName, IDictionary<string, string> filter, DateTime? date)
        {
            if (filter == null)
                filter = new Dictionary<string, string>();

            var layerIds = new[] { GetLayerId(layerName) };
            // Keys and values are copied into parallel arrays, relying on Dictionary enumerating
            // Keys and Values in matching order.
            var keys = new string[filter.Keys.Count];
            var vals = new string[filter.Keys.Count];
            filter.Keys.CopyTo(keys, 0);
            filter.Values.CopyTo(vals, 0);
            if (date == null)
                date = DateTime.Now;
            ManCache manCache = null;
            DataTable result = null;
            try
            {
                manCache = (ManCache)manCachePool.BorrowObject();
                if (manCache != null)
                {
                    // An unknown layer name is passed on as layer id 0, and the last two arguments
                    // are always null here.
                    result = manCache.DataByAttributes(layerIds, keys, vals, date.Value, null, null).Tables[0];
                }
            }
            finally
            {
                if (manCache != null)
                    manCachePool.ReleaseObject(manCache);
            }
            return result;
        }

        public LayerMetadata GetLayerMetadata(string layerName)
        {
            if (catalog != null && catalog.Tables.Count > 0)
            {
                var tableLayers = catalog.Tables["DN_LAYER"];
                if (tableLayers != null)
                {
                    // Quotes in the name are doubled so it stays one literal in the
                    // DataTable.Select expression.
                    var rows = tableLayers.Select("DC_NAME = '" + EscapeFilterValue(layerName) + "'");
                    if (rows.Length > 0)
                    {
                        return GetLayerMetadata(rows[0]);
                    }
                }
            }
            // Catalog layers take precedence; a query with the same name as a layer is only used
            // when no layer matches.
            if (dinaNetQueriesCfg != null)
            {
                var queryCfg = dinaNetQueriesCfg.GetQuery(layerName);
                return GetLayerMetadata(queryCfg);
            }
            return null;
        }

        private LayerMetadata GetLayerMetadata(QueryCfg queryCfg)
        {
            LayerMetadata result = null;
            if (queryCfg != null)
            {
                // Starts from the base table's metadata, renames it to the query name, then
                // appends the attribute infos of each related table's listed columns.
                var queryLayerMetadata = GetLayerMetadata(queryCfg.Table.Name);
                queryLayerMetadata.InternalName = queryCfg.Name;
                foreach (var attInfo in queryCfg.RelatedTables
                    .Select(table => new {table, relatedMetadata = GetLayerMetadata(table.Name) })
                    .SelectMany(t => t.table.Columns.Select(t.relatedMetadata.GetAttributeInfo)))
                {
                    queryLayerMetadata.AddAtributeInfo(attInfo);
                }
                result = queryLayerMetadata;
            }
            return result;
        }

        private static AttributeInfo[] GetLayerAttributeInfos(DataRow row)
        {
            var result = new AttributeInfo[0];
            // Columns come from the DN_COLUMN table of the same DataSet, matched on the row's
            // layer number.
            var tableLayerColumns = row.Table.DataSet.Tables["DN_COLUMN"];
            if (tableLayerColumns != null)
            {
                var layerNumber = row["DC_LAYER_NUMBER"].ToString();
                // Internal columns prefixed "DN_" are dropped except the date, OID, PK, version
                // and surface columns; every attribute is read-only and its type name comes from
                // DC_DESCNETTYPE.
                result = tableLayerColumns.Select("DC_LAYER_NUMBER = '" + layerNumber + "'")
                    .Select(dnColumnRow => new
                    {
                        dnColumnRow, columnName = dnColumnRow["DC_COLUMNNAME"].ToString()
                    })
                    .Select(i => new { i, isSurface = i.columnName == "DN_SURFACE"})
                    .Where(i => !i.i.columnName.StartsWith("DN_")
                                || i.i.columnName == "DN_INITIALDATE"
                                || i.i.columnName == "DN_ENDDATE"
                                || i.i.columnName == "DN_OID"
                                || i.i.columnName == "DN_PK"
                                || i.i.columnName == "DN_VERSION"
                                || i.isSurface)
                    .Select(i => new AttributeInfo
                    {
                        Name = i.i.columnName,
                        ReadOnly = true,
                        IsSurface = i.isSurface,
                        TypeFullName = i.i.dnColumnRow["DC_DESCNETTYPE"].ToString()
                    }).ToArray();
            }
            // Empty array when the catalog has no DN_COLUMN table.
            return result;
        }

        private void InitializeReader()
        {
            // All missing directories are gathered first so the exception lists every one of them.
            var notExistentDirs = dataDirectories.Where(dir => !Directory.Exists(dir)).ToArray();
            if (notExistentDirs.Any())
                throw new Exception("No existen estos directorios:" + string.Join(", ", notExistentDirs));

            CreateObjectPool();
            LoadQueries();
        }

        private void CreateObjectPool()
        {
            // Double-checked locking: the outer test skips the lock once the pool exists, and the
            // inner test stops a second thread from rebuilding it.
            if (manCachePool != null)
                return;

            lock (lockObj)
            {
                if (manCachePool != null)
                    return;

                // sizeCache is static, so outside desktop apps this setting applies to every
                // ManCache created after it.
                if (!ZenlaVo.Common.Types.Helpers.IsDesktopApp())
                    ManCache.sizeCache = 1;

                var type = typeof(ManCache);
                var initargs = new[] { dataDirectories };
                manCachePool = new ObjectPool(type, initargs);

                // One instance is borrowed up front to check that caches exist and to read the
                // catalog before any other call needs it.
                var manCache = (ManCache)manCachePool.BorrowObject();
                if (manCache != null)
                {
                    if (manCache.matCache == null || manCache.matCache.Length == 0)
                        throw new ArgumentException("No hay cachés en el directorio seleccionado");
                    catalog = manCache.GetCatalog();
                    manCachePool.ReleaseObject(manCache);
                }
            }
        }
                
        private void LoadQueries()
        {
            if (dinaNetQueriesCfg != null)
                return;

            // Any failure resolving the path is ignored; if no file exists at the path, the reader
            // simply works without query layers.
            var queriesFilePath = "";
            try
            {
                queriesFilePath = XmlSerialization.GetDefaultCfgFilePath(typeof(DinaNetQueriesCfg));
            }
            catch (Exception)
            {
            }
            if (!File.Exists(queriesFilePath))
                return;

            var xmlS = new XmlSerialization();
            dinaNetQueriesCfg = xmlS.DeserializeFromDefaultFile<DinaNetQueriesCfg>();
        }

        private void AddQueriesMetadata(IDictionary<string, LayerMetadata> metadatas)
        {
            if(dinaNetQueriesCfg == null)
                return;

            // Each query becomes a layer keyed by its own name; Add throws ArgumentException if
            // that name is already present.
            var queryMetadatas = dinaNetQueriesCfg.Queries.Select(GetLayerMetadata);
            foreach (var queryMetadata in queryMetadatas)
            {
                metadatas.Add(queryMetadata.InternalName, queryMetadata);
            }
        }

        private long GetLayerId(string layerName)
        {
            long layerId = 0;
            if (catalog != null)
            {
                var tableLayers = catalog.Tables["DN_LAYER"];
                if (tableLayers != null)
                {
                    var rows = tableLayers.Select("DC_NAME = '" + EscapeFilterValue(layerName) + "'");
                    if (rows.Length > 0)
                    {
                        // Only the first matching row is used; with no catalog, no DN_LAYER table
                        // or no match the result stays 0, which callers treat as not found.
                        layerId = long.Parse(rows[0]["DC_LAYER_NUMBER"].ToString());
                    }
                }
            }
            return layerId;
        }

        private static string EscapeFilterValue(string value)
        {
            // For example O'Brien becomes O''Brien; null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        private LayerMetadata GetLayerMetadata(DataRow row)
        {
            var layerName = row["DC_NAME"].ToString();
            // Layers whose DC_COMP_TYPE is eUnknown carry no geometry and get metadata with no
            // SRID list and hidden from browsing.
            var gType = (GType)Convert.ToInt32(row["DC_COMP_TYPE"]);
            if (gType == GType.eUnknown) // tabla no gráfica
            {
                return new LayerMetadata
                {
                    InternalName = layerName,
                    EntityType = GeometryType.None,
                    ReadOnly = true,
                    CanOverlap = false,
                    AttributeInfos = GetLayerAttributeInfos(row),
                    Browsable = false,
                    SupportsTemporality = true
                };
            }

            var geometryType = GetGeometryType(gType);
            //parapoder cerrar compartiendo caches, evitar la lectura de peninsula en el cierre de distintas ventanas:
            double layerMaxArea = ZenlaVo.Common.Types.Helpers.IsDesktopApp() ? GetLayerMaxArea(layerName) : 0;
            var layerMetadata = new LayerMetadata
            {
                InternalName = layerName,
                EntityType = geometryType,
                ReadOnly = true,
                CanOverlap = false,
                DefaultMinRange = 0,
                DefaultMaxRange = layerMaxArea,
                CanConfigureLayer = false,
                CanSave = false,
                CanSaveAs = false,
                CanExportToShape = false,
                CanExportToKML = false,
                CanExportToCroquis = false,
                AttributeInfos = GetLayerAttributeInfos(row),
                SupportsTemporality = true,
            };
            // Every graphic layer lists the same SRIDs: one from each entry of vectorInfos.
            layerMetadata.SRIDList.AddRange(vectorInfos.Select(i => i.SRID));
            return layerMetadata;
        }

        private static GeometryType GetGeometryType(GType gtype)
        {
            // Any type other than Line or Point, including ones not listed here, maps to Polygon.
            var result = GeometryType.Polygon;
            switch (gtype)
            {
                case GType.Line:
                    result = GeometryType.Line;
                    break;
                case GType.Point:
                    result = GeometryType.Point;
                    break;
            }
            return result;
        }
                
        //algunas capas tienen áreas máximas (visor PAC)
        private static double GetLayerMaxArea(string layerName)
        {
            // Prefixes are tested in order on the upper-cased name; "parcela_x" matches PARCELA
            // and gets 3000, and a name matching no prefix gets 30000.
            layerName = layerName.ToUpper();
            if (layerName.StartsWith("OLIVO") || layerName.StartsWith("ARBOL"))
                return 1000;
            if (layerName.StartsWith("RECINTO") || layerName.StartsWith("T$RECINTO"))
                return 1000;
            if (layerName.StartsWith("PARCELA"))
                return 3000;
            if (layerName.StartsWith("T$SVF"))
                return 3000;
            if (layerName.StartsWith("POLIGONO"))
                return 20000;
            if (layerName.StartsWith("SUPERFICIE_ELEGIBLE"))
                return 20000;
            return 30000;
        }

        private DoubleBoxSRID GetBoxSrid(int srid)
        {
            // Matches on SRID only; the box coordinates are not checked here.
            return vectorInfos.FirstOrDefault(boxSrid => boxSrid.SRID == srid);
        }

        private DataSet GetData(QueryCfg cfg, ManCache manCache, DataTable table, DateTime dateTime)
        {
            // Nothing to join for plain layers or when the main query returned no rows.
            if (cfg == null || table == null || table.Rows.Count <= 0)
                return null;

            DataSet result;
            try
            {
                // Related tables whose name is not in the catalog give layer id 0 and are left
                // out.
                var layersId = cfg.RelatedTables.Select(relatedTable => GetLayerId(relatedTable.Name))
                                  .Where(layerId => layerId > 0).ToArray();

                // DN_OID of every fetched row becomes a key for the related-table lookup.
                var rowIds = table.Rows
                                  .Cast<DataRow>()
                                  .Select(row => long.Parse(row["DN_OID"].ToString())).ToArray();

                result = manCache.DataByOid(layersId, rowIds, dateTime);
            }
            catch (Exception)
            {
                // Any failure is replaced by one exception naming the query.
                throw new Exception("Error en consulta DinaNet " + cfg.Name);
            }
            return result;
        }

        private void AppendData(DataTable tableTo, DataSet dataSetQuery, QueryCfg cfg)
        {
            if (dataSetQuery == null)
                return;
            foreach (var table in cfg.RelatedTables)
            {
                // Related columns not yet in the table are added as new columns, so repeated names
                // are added only once.
                var newColumns = table.Columns.Where(column => !tableTo.Columns.Contains(column))
                                      .Select(column => new DataColumn(column)).ToArray();
                tableTo.Columns.AddRange(newColumns);
                var tableLayerId = GetLayerId(table.Name);
                // The query result holds one table per related layer, named by that layer's number
                // as a string.
                var queryTable = dataSetQuery.Tables[tableLayerId.ToString()];
                if (queryTable != null)
                {
                    foreach (var column in table.Columns)
                    {
                        foreach (DataRow row in tableTo.Rows)
                        {
                            var id = row["DN_OID"];
                            // Each row of the main table is matched to its related row by DN_OID,
                            // and the first match supplies the value, column by column.
                            var query = queryTable.Select("DN_OID = " + id)[0];
                            row[column] = query[column];
                        }
                    }
                }
            }
        }

        private static void SetCodeLists(IDictionary<string, LayerMetadata> metadatas)
        {
            // A code list is built only when its source table is among the known layers; otherwise
            // it stays null.
            CodeListInfo clProvincia = GetCodeList(metadatas, "PROVINCIA_SP_FEGA", "PROVINCIA", null, "NOMBRE");
            // Municipality codes are filtered by PROVINCIA, so they depend on the province value
            // chosen.
            CodeListInfo clMunicipio = GetCodeList(metadatas, "MUNICIPIO_SP_FEGA", "MUNICIPIO", new[] { "PROVINCIA" }, "NOMBRE");
            CodeListInfo clUsoSigpac = GetCodeList(metadatas, "COD_USOSIGPAC_FEGA", "COD_USO", null, "DESCRIPCION");
            CodeListInfo clCategoria = GetCodeList(metadatas, "COD_CATEGORIA_OLIVAR", "COD_CATEGORIA", null, "DESCRIPCION");
            CodeListInfo clOrigen = GetCodeList(metadatas, "COD_ORIGEN_OLIVO_FEGA", "COD_ORIGEN", null, "DESCRIPCION");
 
            // Each call attaches a list to one attribute of one layer; if the list was not built,
            // null is assigned instead.
            SetCodeList(metadatas, "POLIGONO_FEGA", "PROVINCIA", clProvincia);
            SetCodeList(metadatas, "POLIGONO_FEGA", "MUNICIPIO", clMunicipio);

            SetCodeList(metadatas, "PARCELA_FEGA", "PROVINCIA", clProvincia);
            SetCodeList(metadatas, "PARCELA_FEGA", "MUNICIPIO", clMunicipio);

            SetCodeList(metadatas, "RECINTO_FEGA", "PROVINCIA", clProvincia);
            SetCodeList(metadatas, "RECINTO_FEGA", "MUNICIPIO", clMunicipio);

            SetCodeList(metadatas, "ATRIB_RECINTO_FEGA", "USO_SIGPAC", clUsoSigpac);
            SetCodeList(metadatas, "ATRIB_RECINTO_FEGA", "PROVINCIA", clProvincia);
            SetCodeList(metadatas, "ATRIB_RECINTO_FEGA", "MUNICIPIO", clMunicipio);

            SetCodeList(metadatas, "ARBOL_FS_FEGA", "PROVINCIA", clProvincia);
            SetCodeList(metadatas, "ARBOL_FS_FEGA", "MUNICIPIO", clMunicipio);

            SetCodeList(metadatas, "OLIVO_FEGA", "PROVINCIA", clProvincia);
            SetCodeList(metadatas, "OLIVO_FEGA", "MUNICIPIO", clMunicipio);
            SetCodeList(metadatas, "OLIVO_FEGA", "CATEGORIA", clCategoria);
            SetCodeList(metadatas, "OLIVO_FEGA", "ORIGEN", clOrigen);

            SetCodeList(metadatas, "CONTEO_OLIVAR_FEGA", "PROVINCIA", clProvincia);
            SetCodeList(metadatas, "CONTEO_OLIVAR_FEGA", "MUNICIPIO", clMunicipio);

            SetCodeList(metadatas, "CONTEO_FS_FEGA", "PROVINCIA", clProvincia);
            SetCodeList(metadatas, "CONTEO_FS_FEGA", "MUNICIPIO", clMunicipio);            
        }

        private static CodeListInfo GetCodeList(IDictionary<string, LayerMetadata> metadatas, string table, string codeName, string[] filterCodes, string descName)
        {
            if(metadatas.ContainsKey(table))
                return new CodeListInfo
                {
                    TableName = table,
                    CodeName = codeName,
                    FilterCodes = filterCodes,
                    DescName = descName
                };

            return null;
        }

        private static void SetCodeList(IDictionary<string, LayerMetadata> metadatas, string table, string attribute, CodeListInfo codeListInfo)
        {
            LayerMetadata layerMetadata;
            if(metadatas.TryGetValue(table, out layerMetadata))
            {
                // Layers or attributes that do not exist are skipped without error.
                var info = layerMetadata.TryGetAttributeInfo(attribute);                
                if (info != null)
                    info.CodeList = codeListInfo;
            }
        }

        private int GetPeninsulaSrid()
        {
            // ED50 is kept unless the catalog parameter SRIDpeninsula parses to exactly the value
            // tested below.
            var srid = SridInfo.ED50; //Proyección por defecto
            if (catalog != null && catalog.Tables.Count > 0)
            {
                // Only the first SRIDpeninsula row is read.
                var rowsParams = catalog.Tables["DN_PARAMETER"].Select("DP_KEY='SRIDpeninsula'");
                int srid_temp;
                if (rowsParams.Length > 0 && int.TryParse(rowsParams[0]["DP_VALUE"].ToString(), out srid_temp)
                    && srid_temp == 994258)
                {
                    srid = SridInfo.ETRS89;
                }
            }
            return srid;
        }

        private DoubleBoxSRID[] GetVectorInfos()
        {
            // Two boxes, the first tagged WGS84 and the second with the peninsula SRID, so
            // GetGeometries accepts exactly these two SRIDs.
            return new[] {
                new DoubleBoxSRID
                    {
                    	LatLonBox = new DoubleBox(-30.0, 0.0, -12.0, 90.0),
                    	SRID = SridInfo.WGS84,
                    },
                new DoubleBoxSRID
                {
                    LatLonBox = new DoubleBox(-12.0, 0.0, 12.0, 90.0),
                    SRID = PeninsulaSrid
                }
            };
        }

    }
}
