/*
 * Builds an in-memory catalog DataSet that describes the layers, columns, indexes, code lists,
 * relations and configuration parameters of a database. It reads the DN_* metadata tables and
 * checks them against what the database dictionary reports. The constructors open a DbDataManager
 * and its DbInfoProvider and load an empty catalog schema. GetCatalog then runs FillCatalog, which
 * clears every catalog table, merges in freshly built tables and returns a copy. When
 * DN_SOURCE_TRANSLATIONS exists, tables are rebuilt step by step: layers first, then columns,
 * whose numbering fills the columnNumbers map that later steps use to turn column names into
 * numbers. Otherwise each catalog table is copied from the database table of the same name, and
 * the flags Creating, SupportTablesWithOutViews, DeleteNotExistingLayers and IgnoreErrors decide
 * which layers are kept or rejected.
 */
using Bratetia.Db_DataManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Bratetia.Data
{
    using Utils = Bratetia.Db_DataManager.Utils;
    /// <summary>
    /// La clase encargada de rellenar un catálogo con la info de conexión que se haya establecido
    /// </summary>
    public class DnCatalogBuilder
    {
        #region Constructores

        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        public DnCatalogBuilder(IDbConnection con)
            : this(con, false, false)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        public DnCatalogBuilder(DbDataManager Data)
            : this(Data, false, false)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        /// <param name="con">IDbConnection.</param>
        /// <param name="keepOriginalDbTypes">true si debe mantener los tipos originales de base de datos en 
        /// el modelo de datos, false si se quiere que los tipos sean interpretados</param>
        public DnCatalogBuilder(IDbConnection con, bool keepOriginalDbTypes)
            : this(con, keepOriginalDbTypes, false)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        /// <param name="keepOriginalDbTypes">true si debe mantener los tipos originales de base de datos en 
        /// el modelo de datos, false si se quiere que los tipos sean interpretados</param>
        public DnCatalogBuilder(DbDataManager Data, bool keepOriginalDbTypes)
            : this(Data, keepOriginalDbTypes, false)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        /// <param name="con">IDbConnection.</param>
        /// <param name="keepOriginalDbTypes">true si debe mantener los tipos originales de base de datos en 
        /// el modelo de datos, false si se quiere que los tipos sean interpretados</param>
        /// <param name="supportTablesWithOutViews">Soportar tablas sin vistas asociadas</param>
        public DnCatalogBuilder(IDbConnection con, bool keepOriginalDbTypes, bool supportTablesWithOutViews)
            : this(DbDataManager.GetDbDataManager(con), keepOriginalDbTypes, supportTablesWithOutViews)
        {
        }

        /// <summary>
        /// Inicializa una nueva instancia de la clase
        /// </summary>
        /// <param name="keepOriginalDbTypes">true si debe mantener los tipos originales de base de datos en 
        /// el modelo de datos, false si se quiere que los tipos sean interpretados</param>
        /// <param name="supportTablesWithOutViews">Soportar tablas sin vistas asociadas</param>
        public DnCatalogBuilder(DbDataManager Data, bool keepOriginalDbTypes, bool supportTablesWithOutViews)
        {
            // Fields are assigned before Initialize so the data manager is set when it is opened;
            // loadedLayers must exist before any GetDnLayer call appends to it.
            dataManager = Data;
            keepDbTypes = keepOriginalDbTypes;
            this.SupportTablesWithOutViews = supportTablesWithOutViews;
            loadedLayers = new List<long>();
            Initialize();
        }

        #endregion Constructores

        #region Fields

        /// <summary>
        /// Maps "&lt;SOURCE_NUM&gt;_&lt;column name trimmed and uppercased&gt;" to the number
        /// computed by GetColumnNumber; null until GetDnColumn runs, and replaced by a new map on
        /// each GetDnColumn call. GetColumnNum reads it to translate names into numbers.
        /// </summary>
        private Hashtable columnNumbers = null;

        private DbDataManager dataManager = null;

        /// <summary>
        /// Dictionary queries (tables, views, columns, indexes, foreign keys) used to check which
        /// layers really exist; opened in Initialize.
        /// </summary>
        private DbInfoProvider infoProvider = null;

        /// <summary>
        /// Working catalog whose table schemas come from EmptyCatalogManager; methods clone its
        /// tables to get target schemas and read its DN_SOURCE and DN_LAYER rows as input for later
        /// steps.
        /// </summary>
        private DataSet catalog = null;

        /// <summary>
        /// SOURCE_NUM of every layer accepted by GetDnLayer outside Creating mode; GetDnCodelist
        /// keeps only code lists of these layers. Nothing in this class clears it, so repeated
        /// GetDnLayer calls add the same numbers again.
        /// </summary>
        private List<long> loadedLayers = null;

        private bool creating = false;
        /// <summary>
        /// When true, database column types and ranges are kept; when false, AdjustColumnTypes and
        /// GetDnColumn force some columns to System.Int32 with the long range.
        /// </summary>
        private bool keepDbTypes = false;
        private bool supportTablesWithOutViews = false;
        private bool deleteNotExistingLayers = false;
        private bool ignoreErrors = false;

        #endregion Fields

        #region Properties

        /// <summary>
        ///  Soportar tablas sin vistas asociadas
        /// </summary>
        public bool SupportTablesWithOutViews
        {
            get { return supportTablesWithOutViews; }
            set { supportTablesWithOutViews = value; }
        }

        /// <summary>
        /// When a layer fails the existence checks in GetDnLayer, true removes its row from the
        /// result instead of throwing or skipping it; it takes precedence over IgnoreErrors.
        /// </summary>
        public bool DeleteNotExistingLayers
        {
            get { return deleteNotExistingLayers; }
            set { deleteNotExistingLayers = value; }
        }

        /// <summary>
        ///  Obtiene o Define si ignorar errores al montar el catalogo.
        /// </summary>
        public bool IgnoreErrors
        {
            get { return ignoreErrors; }
            set { ignoreErrors = value; }
        }

        /// <summary>
        /// Estableciendo a true se creará el catálogo de datos para su posterior edición. 
        /// Por defecto es falso.
        /// </summary>
        public bool Creating
        {
            get { return creating; }
            set { creating = value; }
        }

        /// <summary>
        /// Obtiene el catálogo.
        /// </summary>
        public DataSet Catalog
        {
            get { return catalog; }
        }

        /// <summary>
        /// Conexión con la base de datos
        /// </summary>
        public IDbConnection ICon
        {
            // Delegates to the data manager, so a change affects every later query; the info
            // provider opened in Initialize is not reopened here.
            get { return dataManager.ICon; }
            set { dataManager.ICon = value; }
        }

        #endregion Properties

        private void Initialize()
        {
            // The connection and info provider are opened once here and used by every later query;
            // nothing in this class closes them.
            dataManager.Open();
            infoProvider = dataManager.GetInfoProvider();
            infoProvider.Open();

            // Only the schema is loaded here; rows are filled by FillCatalog.
            catalog = EmptyCatalogManager.GetEmptyCatalog();
        }

        /// <summary>
        /// Obtiene el catálogo e interpreta la base datos para establecer los datos
        /// contenidos en el mismo
        /// </summary>
        public DataSet GetCatalog()
        {
            // The whole rebuild runs on every call, so each call queries the database again.
            FillCatalog();

            // A copy is returned so the caller's edits do not change the working catalog, which
            // later GetColumnNum or ReloadDnLayer calls still read.
            return catalog.Copy();
        }

        private void FillCatalog()
        {
            if (catalog == null)
                catalog = EmptyCatalogManager.GetEmptyCatalog();

            // Each table is emptied and its changes accepted so rows from a previous fill do not
            // mix with the new ones and the removals are not left pending.
            foreach (DataTable table in catalog.Tables)
            {
                table.Rows.Clear();
                table.AcceptChanges();
            }

            // Without DN_SOURCE nothing is loaded and the catalog keeps its empty tables.
            if (infoProvider.ExistTable("DN_SOURCE"))
            {
                // Translation path, where order matters: GetDnColumn reads the DN_SOURCE and
                // DN_LAYER rows merged by the two steps before it and fills columnNumbers, which
                // the code list, index and relation steps then use to turn column names into
                // numbers.
                if (HasSourceTranslations())
                {
                    Utils.Merge(this.catalog, this.GetDnSource());
                    Utils.Merge(this.catalog, this.GetDnLayer());
                    Utils.Merge(this.catalog, this.GetDnColumn());
                    Utils.Merge(this.catalog, this.GetDnCodelistRelation());
                    Utils.Merge(this.catalog, this.GetDnCodelist());
                    Utils.Merge(this.catalog, this.GetDnIndex());
                    Utils.Merge(this.catalog, this.GetDnRelation());
                    AddSridColumn(this.catalog);
                    Utils.Merge(this.catalog, this.GetDnParameter());
                    // GetExternalLayers queries its two tables without an existence check, so they
                    // must exist whenever DN_SOURCE_TRANSLATIONS does.
                    Utils.Merge(this.catalog, GetExternalLayers());
                }
                else
                {
                    // Direct path: every catalog table is read from the database table with the
                    // same name, so each one must exist in the database.
                    string sql = "";
                    foreach (DataTable table in this.catalog.Tables)
                    {
                        sql = "select * from ";
                        sql += table.TableName;

                        DataTable data = dataManager.SelectInDataTable(sql);
                        // Renamed to the catalog table name so the merge lands on the matching
                        // catalog table.
                        data.TableName = table.TableName;
                        AdjustColumnTypes(data);

                        Utils.Merge(this.catalog, data);
                    }
                    AddSridColumn(this.catalog);
                    Utils.Merge(this.catalog, this.GetDnParameter());
                }
                // Accepting changes marks the filled rows as unchanged, so later edits can be told
                // apart from loaded data.
                this.catalog.AcceptChanges();
            }
        }

        private DataSet GetExternalSources()
        {

            // Gathers DN_XBD_SOURCE and DN_HQMAP_SOURCES into one DataSet, each only if it exists;
            // the result is empty when neither does.
            DataSet result = new DataSet();
            
            DataTable table = null;


            string DbExternalData = "DN_XBD_SOURCE";

            if (dataManager.GetInfoProvider().ExistTable(DbExternalData))
            {
                table = SelectTable(DbExternalData);
                result.Merge(table);
            }


            DbExternalData = "DN_HQMAP_SOURCES";

            if (dataManager.GetInfoProvider().ExistTable(DbExternalData))
            {
                table = SelectTable(DbExternalData);
                result.Merge(table);
            }
            

            return result;
        }

        private DataTable SelectTable(string tableName)
        {
            string sql = string.Format("SELECT * FROM {0}", tableName);

            DataTable table = dataManager.SelectInDataTable(sql);
            // The result is renamed to the queried name so merging places its rows in a table of
            // that name.
            table.TableName = tableName;

            return table;
        }

        private DataSet GetExternalLayers()
        {

            DataSet result = new DataSet();

            string sql = "SELECT * FROM DN_HQMAP_EXTERNAL_LAYERS";

            DataTable layers = dataManager.SelectInDataTable(sql);
            // The HQMAP tables are renamed to the DN_XBD names so their rows merge into the
            // catalog's DN_XBD_LAYERS and DN_XBD_COLUMNS tables.
            layers.TableName = "DN_XBD_LAYERS";

            result.Merge(layers);

            sql = "SELECT * FROM DN_HQMAP_EXTERNAL_COLUMNS";
            DataTable columns = dataManager.SelectInDataTable(sql);
            columns.TableName = "DN_XBD_COLUMNS";

            result.Merge(columns);

            return result;
        }

        private void AddSridColumn(DataSet data)
        {
            // Assumes the DataSet has a DN_PARAMETERS table; the Contains check means repeated
            // fills add the column only once.
            if (!data.Tables["DN_PARAMETERS"].Columns.Contains("DN_COLUMN.COL_SRIDNUM"))
            {
                data.Tables["DN_PARAMETERS"].Columns.Add("DN_COLUMN.COL_SRIDNUM", System.Type.GetType("System.Int32"));
            }
        }

        private void AdjustColumnTypes(DataTable table)
        {
            // Used only on the direct-copy path; with keepDbTypes the table is left exactly as
            // read.
            if (keepDbTypes)
            {
                return;
            }
            if (table.TableName.ToUpper() == "DN_COLUMN")
            {
                // Rows with a negative SOURCE_NUM get type System.Int32 and the full long range as
                // MIN_VALUE and MAX_VALUE; other rows and tables are untouched.
                DataRow[] rows = table.Select("SOURCE_NUM<0");
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i]["TYPE"] = "System.Int32";
                    rows[i]["MIN_VALUE"] = long.MinValue;
                    rows[i]["MAX_VALUE"] = long.MaxValue;
                }
            }
        }

        private bool HasSourceTranslations()
        {
            // The presence of this table chooses between rebuilding from the dictionary and
            // copying stored tables, here and in GetDnCodelist, GetRelationPks and GetRelationFks.
            return this.infoProvider.ExistTable("DN_SOURCE_TRANSLATIONS");
        }


        /// <summary>
        /// Obtiene la tabla de DN_SOURCE con la informacion de base de datos
        /// </summary>
        public DataTable GetDnSource()
        {
            string strSql = "select * from DN_SOURCE";
            DataTable table = this.dataManager.SelectInDataTable(strSql);
            // Named so the merge lands on the catalog's DN_SOURCE; GetDnColumn and GetDnParameter
            // then read its rows.
            table.TableName = "DN_SOURCE";
            return table;
        }

        /// <summary>
        /// Recarga la tabla de DN_LAYER del catalogo completo de datos 
        /// con la información del diccionario de base de datos
        /// </summary>
        public void ReloadDnLayer()
        {
            // Clearing first keeps stale layer rows from surviving the merge; GetDnLayer also
            // appends the accepted layers to loadedLayers again.
            this.catalog.Tables["DN_LAYER"].Rows.Clear();
            Utils.Merge(this.catalog, this.GetDnLayer());
        }

        /// <summary>
        /// Obtiene la tabla de DN_LAYER con la informacion de base de datos
        /// Excluyendo las claves de las capas cuya columna o vista no existe.
        /// </summary>
        public DataTable GetDnLayer()
        {
            string strSql = "select * from DN_LAYER";
            DataTable table = this.dataManager.SelectInDataTable(strSql);
            table.TableName = "DN_LAYER";

            List<DataRow> lstRowsToRelease = new List<DataRow>();
            // In Creating mode every row is returned unchecked and loadedLayers gets nothing, so
            // the translated GetDnCodelist then keeps no code lists.
            if (!Creating)
            {
                foreach (DataRow row in table.Rows)
                {
                    string viewName = row["VIEW_NAME"].ToString();
                    long sourceNum = Convert.ToInt64(row["SOURCE_NUM"]);

                    // A layer is rejected only when all of these hold: no view VIEW_NAME, no table
                    // VIEW_NAME_GEOMETRIAS, SupportTablesWithOutViews is true, no table VIEW_NAME,
                    // and the name is not ALL_BASE. With SupportTablesWithOutViews false, no row
                    // is rejected whatever exists.
                    if (!infoProvider.ExistView(viewName))
                    {
                        if (!infoProvider.ExistTable(viewName + "_GEOMETRIAS"))
                        {
                            if (SupportTablesWithOutViews && !infoProvider.ExistTable(viewName))
                            {
                                if (viewName != "ALL_BASE")
                                {
                                    if (DeleteNotExistingLayers)
                                    {
                                        // Removal waits until after the loop because changing Rows
                                        // while enumerating it throws.
                                        lstRowsToRelease.Add(row);
                                        continue;
                                    }
                                    else
                                    {
                                        if (!IgnoreErrors)
                                        {
                                            throw new Exception(string.Format("Vista o Tabla :{0} para construir la tabla de capas no encontrada", row["VIEW_NAME"].ToString()));
                                        }
                                        else
                                        {   //No se importa la capa
                                            // With IgnoreErrors the row stays in the returned
                                            // table, but its number is left out of loadedLayers.
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached by every row that is neither removed nor skipped.
                    loadedLayers.Add(sourceNum);
                }

                foreach (DataRow row in lstRowsToRelease)
                {
                    table.Rows.Remove(row);
                }
            }
            return table;
        }

        /// <summary>
        /// Obtiene los DataSet construidos a partir de un DN_INDEX y DN_INDEXREL
        /// con la informacion de base de datos
        /// </summary>
        public DataSet GetDnIndex()
        {
            DbIndex[] indices;

            // The clones give empty tables with the catalog schema; DN_TABLEPK supplies the
            // COL_NUM of a layer's primary key by index name.
            DataTable tableIndex = this.catalog.Tables["DN_INDEX"].Clone();
            DataTable tableIndexRel = this.catalog.Tables["DN_INDEXREL"].Clone();
            DataTable auxPK = this.dataManager.SelectInDataTable(@"select * from DN_TABLEPK");

            foreach (DataRow rowLayer in this.catalog.Tables["DN_LAYER"].Rows)
            {
                // Layers come from the working catalog, so GetDnLayer's rows must already be
                // merged; a layer without a geometry table (or plain table under
                // SupportTablesWithOutViews) gets no index rows.
                string viewName = GetGeometryTableName(rowLayer["VIEW_NAME"].ToString());
                string table;
                if (infoProvider.ExistTable(viewName))
                {
                    table = viewName;
                    indices = infoProvider.GetTableIndexes(table);
                    if (indices != null)
                    {
                        foreach (DbIndex index in indices)
                        {
                            DataRow rowIndex = tableIndex.NewRow();
                            // Each index gets a fresh random IND_NUM, so numbers differ between
                            // fills; the same value links the index to its DN_INDEXREL rows.
                            rowIndex["IND_NUM"] = DameNumeroAleatorio();
                            rowIndex["LAY_NUM"] = rowLayer["SOURCE_NUM"];
                            rowIndex["NAME"] = index.Name;
                            if (index.Unique)
                            {
                                // TYPE is 2 for a unique index and 1 otherwise.
                                rowIndex["TYPE"] = 2;
                            }
                            else
                            {
                                rowIndex["TYPE"] = 1;
                            }
                            rowIndex["IS_PK"] = index.Ispk;
                            // COL_NUM stays null when no DN_TABLEPK row matches this layer and
                            // index name.
                            DataRow[] drP = auxPK.Select("LAY_NUM = " + rowLayer["SOURCE_NUM"] + " AND NAME = '" + index.Name + "'");
                            if (drP.Length > 0)
                            {
                                rowIndex["COL_NUM"] = drP[0]["COL_NUM"];
                            }
                            tableIndex.Rows.Add(rowIndex);
                            // COL_ORDER is 1-based and follows the index column order: an index on
                            // (A, B) gives A order 1 and B order 2. Names missing from
                            // columnNumbers get COL_NUM -1.
                            int order = 1;
                            foreach (string stringCols in index.Columns)
                            {
                                DataRow rowIndexCol = tableIndexRel.NewRow();
                                rowIndexCol["IND_NUM"] = rowIndex["IND_NUM"];
                                rowIndexCol["COL_NUM"] = this.GetColumnNum(Convert.ToInt64(rowLayer["SOURCE_NUM"]), stringCols);
                                rowIndexCol["COL_ORDER"] = order;
                                order++;
                                tableIndexRel.Rows.Add(rowIndexCol);
                            }
                        }
                    }
                }
            }

            DataSet ds = new DataSet();
            ds.Merge(tableIndex);
            ds.Merge(tableIndexRel);
            return ds;
        }

        /// <summary>
        /// Construye la tabla DN_COLUMN a partir de la informacion 
        /// detectada en el diccionario de base de datos
        /// </summary>
        public DataTable GetDnColumn()
        {
            // columnNumbers is rebuilt from scratch, so GetColumnNum knows only the columns seen
            // by this call.
            DataTable tableTarget = this.catalog.Tables["DN_COLUMN"].Clone();
            // Reads DN_SOURCE row 0, which must exist; each layer's LAY_TABLE_NUM overwrites the
            // value below.
            long nTableNumber = Convert.ToInt64(this.catalog.Tables["DN_SOURCE"].Rows[0]["SRC_NUMCOL"]);
            this.columnNumbers = new Hashtable();
            DbColumn[] columns;
            bool vistaSiNo = false;

            foreach (DataRow rowLayer in this.catalog.Tables["DN_LAYER"].Rows)
            {
                string viewName = GetGeometryTableName(rowLayer["VIEW_NAME"].ToString());
                // LAY_TYPE 2 makes the layer read from its view even when a geometry table exists.
                vistaSiNo = Convert.ToInt16(rowLayer["LAY_TYPE"]) == 2;

                long lSource = Convert.ToInt64(rowLayer["SOURCE_NUM"]);
                nTableNumber = Convert.ToInt64(rowLayer["LAY_TABLE_NUM"]);

                bool exists = infoProvider.ExistTable(viewName);
                // Falls back to the view when the layer is of view type or the geometry table is
                // missing; a layer found in neither place throws unless IgnoreErrors is set.
                if (vistaSiNo || !exists)
                {
                    viewName = rowLayer["VIEW_NAME"].ToString();
                    exists = infoProvider.ExistView(viewName);
                }

                if (!exists && !IgnoreErrors)
                {
                    throw new Exception("No se ha encontrado la vista '" + viewName + "'");
                }

                columns = infoProvider.GetTableColumns(viewName);
                foreach (DbColumn column in columns)
                {

                    /*Modelo de Datos*/
                    DataRow rowTarget = tableTarget.NewRow();
                    // Argument order as written: LAY_TABLE_NUM goes to the source parameter and
                    // SOURCE_NUM to tableNumber.
                    long columnaNumero = GetColumnNumber(nTableNumber, Convert.ToInt32(rowLayer["SOURCE_NUM"]), column.Order);

                    // The key uses the trimmed, uppercased name, the same shape GetColumnNum
                    // builds. Hashtable.Add throws if one call adds a key twice, for example when
                    // two layer rows share a SOURCE_NUM.
                    string clave = lSource.ToString() + "_" + column.Name.Trim().ToUpper().ToString();
                    this.columnNumbers.Add(clave, columnaNumero);

                    rowTarget["COL_NUM"] = columnaNumero;
                    rowTarget["SOURCE_NUM"] = lSource;
                    rowTarget["NAME"] = column.Name.Trim();

                    if (!keepDbTypes)
                    {
                        // Without keepDbTypes, columns named ID, GID, OGR_FID or OGR_GEOMETRY (in
                        // any case) become System.Int32 with the full long range; all others keep
                        // the dictionary's type and range.
                        if (column.Name.ToUpper() == "ID" || column.Name.ToUpper() == "GID" || column.Name.ToUpper() == "OGR_FID" || column.Name.ToUpper() == "OGR_GEOMETRY")
                        {
                            rowTarget["TYPE"] = "System.Int32";
                            rowTarget["MIN_VALUE"] = long.MinValue;
                            rowTarget["MAX_VALUE"] = long.MaxValue;
                        }
                        else
                        {
                            rowTarget["TYPE"] = column.NetType;
                            rowTarget["MIN_VALUE"] = column.MinValue;
                            rowTarget["MAX_VALUE"] = column.MaxValue;
                        }
                    }
                    else
                    {
                        rowTarget["TYPE"] = column.NetType;
                        rowTarget["MIN_VALUE"] = column.MinValue;
                        rowTarget["MAX_VALUE"] = column.MaxValue;

                    }
                    // Stays empty when the column has no default or only whitespace.
                    string defaultValue;
                    defaultValue = "";
                    if (column.DefaultValue != null)
                        if (column.DefaultValue.ToString().Trim().Length > 0)
                        {
                            defaultValue = column.DefaultValue.ToString();

                            // When the default has at least two characters, drops its first and
                            // last character, then trims, for example "(0)" becomes "0" and
                            // "( 'A' )" becomes "'A'".
                            if (defaultValue.Length > 1)
                            {
                                defaultValue = defaultValue.Remove(0, 1);
                                defaultValue = defaultValue.Remove(defaultValue.Length - 1, 1);
                            }
                            defaultValue = defaultValue.TrimStart();
                            defaultValue = defaultValue.TrimEnd();
                        }

                    rowTarget["DEFAULT_VALU"] = defaultValue;
                    rowTarget["IS_NULLABLE"] = column.Nullable;
                    rowTarget["COL_ORDER"] = column.Order;

                    tableTarget.Rows.Add(rowTarget);
                }

            }
            return tableTarget;
        }



        public static long GetColumnNumber(long source, int tableNumber, int colOrder)
        {
            // A linear combination of the three values: GetColumnNumber(5, 3, 2) = 5 + 1073 * 3 +
            // 2 = 3226.
            return source + 1073 * tableNumber + colOrder;
        }


        private long GetColumnNum(long sourceNum, string col)
        {
            // If no column numbers exist yet and DN_COLUMN is still empty, the whole catalog is
            // rebuilt first. This clears every catalog table and repopulates columnNumbers.
            if ((this.columnNumbers == null) && ((this.catalog.Tables["DN_COLUMN"] == null) || (this.catalog.Tables["DN_COLUMN"].Rows.Count == 0)))
            {
                this.FillCatalog();
            }

            // The key has the same shape as the one GetDnColumn stores, so matching ignores case
            // and surrounding spaces; an unknown name gives -1 instead of throwing.
            object colNamObj = columnNumbers[sourceNum.ToString() + "_" + col.Trim().ToUpper().ToString()];
            if (colNamObj == null)
            {
                return -1;
            }

            return Convert.ToInt64(colNamObj);
        }

        private bool ExistGeometryTable(string tableName)
        {
            // GetGeometryTableName leaves names that already contain _GEOMETRIAS unchanged, so
            // passing a name it produced checks the same table.
            return this.infoProvider.ExistTable(GetGeometryTableName(tableName));
        }


        private string GetGeometryTableName(string tableName)
        {
            // With SupportTablesWithOutViews, layers are read from the plain table. Otherwise
            // "ROADS" becomes "ROADS_GEOMETRIAS", and a name already containing the suffix in any
            // case is returned as is.
            if (SupportTablesWithOutViews)
            {
                return tableName;
            }
            if (tableName.ToUpper().Contains("_GEOMETRIAS"))
            {
                return tableName;
            }
            return string.Format("{0}_GEOMETRIAS", tableName);
        }

        /// <summary>
        /// Obtiene la tabla de DN_CODELISTREL con la informacion de base de datos
        /// </summary>
        public DataTable GetDnCodelistRelation()
        {
            // Combines two kinds of rows per layer: foreign keys read from the dictionary and
            // relations stored in DN_TABLE_RELATION.
            DataTable tableCodelistRelation = this.catalog.Tables["DN_CODELISTREL"].Clone();
            tableCodelistRelation.TableName = "DN_CODELISTREL";
            DbForeingKey[] fks;
            string tabla = string.Empty;
            foreach (DataRow rowLayer in this.catalog.Tables["DN_LAYER"].Rows)
            {
                tabla = rowLayer["VIEW_NAME"].ToString();
                tabla = this.GetGeometryTableName(tabla);

                if (this.ExistGeometryTable(tabla))
                {
                    // Foreign keys are read only when the layer's geometry table exists.
                    fks = this.infoProvider.GetTableFKs(tabla);
                    foreach (DbForeingKey fk in fks)
                    {
                        // GetLayerNum returns 0 when the referenced table matches no single
                        // catalog layer; the count query against the database DN_LAYER then
                        // decides whether a relation row is added.
                        long referedLayer = this.GetLayerNum(fk.ReferencedTable);

                        string strSelect = "select count(*) from DN_LAYER where source_num = " + referedLayer;

                        long existResult = Convert.ToInt32(this.dataManager.SelectUniqueValue(strSelect));

                        if (existResult != 0)
                        {
                            DataRow row = tableCodelistRelation.NewRow();
                            // Relations derived from the dictionary get a random RELATION_NUM,
                            // while stored relations keep their own number below.
                            row["RELATION_NUM"] = DameNumeroAleatorio();
                            row["SOURCE_NUM"] = rowLayer["SOURCE_NUM"];
                            row["REFERED_LAY"] = referedLayer;
                            // A one-column key fills REFERED_COL. Otherwise the first column goes
                            // to REFERED_COLBASE and the second to REFERED_COL, and any further
                            // columns are not used.
                            if (fk.Columns.Length == 1)
                            {
                                row["REFERED_COL"] = this.GetColumnNum(Convert.ToInt64(rowLayer["SOURCE_NUM"]), fk.Columns[0]);
                            }
                            else
                            {
                                row["REFERED_COLBASE"] = this.GetColumnNum(Convert.ToInt64(rowLayer["SOURCE_NUM"]), fk.Columns[0]);
                                row["REFERED_COL"] = this.GetColumnNum(Convert.ToInt64(rowLayer["SOURCE_NUM"]), fk.Columns[1]);
                            }
                            tableCodelistRelation.Rows.Add(row);
                        }
                    }
                }

                // Read for every layer, whether or not its geometry table exists; the stored names
                // in REFERED_COL and REFERED_COLBASE become column numbers of the current layer.
                DataTable _aux = this.dataManager.SelectInDataTable(@"select * from DN_TABLE_RELATION where SOURCE_NUM = " + rowLayer["SOURCE_NUM"].ToString());

                foreach (DataRow rRel in _aux.Rows)
                {
                    DataRow rs = tableCodelistRelation.NewRow();
                    rs["RELATION_NUM"] = rRel["RELATION_NUM"];
                    rs["SOURCE_NUM"] = rowLayer["SOURCE_NUM"];
                    rs["REFERED_COL"] = this.GetColumnNum(Convert.ToInt64(rowLayer["SOURCE_NUM"]), rRel["REFERED_COL"].ToString());
                    rs["REFERED_LAY"] = rRel["REFERED_LAY"];

                    // Translated only when present, so a null REFERED_COLBASE stays null.
                    if (rRel["REFERED_COLBASE"] != DBNull.Value)
                        rs["REFERED_COLBASE"] = this.GetColumnNum(Convert.ToInt64(rowLayer["SOURCE_NUM"]), rRel["REFERED_COLBASE"].ToString());

                    rs["CR_ALIAS"] = rRel["CR_ALIAS"];
                    tableCodelistRelation.Rows.Add(rs);
                }
            }

            return tableCodelistRelation;
        }

        /// <summary>
        /// Obtiene la tabla  DN_CODELIST con la informacion de base de datos
        /// </summary>
        public DataTable GetDnCodelist()
        {

            // Without translations the stored DN_CODELIST is returned unchanged.
            if (!HasSourceTranslations())
            {
                string strSql3 = @"select * from DN_CODELIST";
                return this.dataManager.SelectInDataTable(strSql3);
            }

            // Unions read-only code lists (IS_VECTOR 0, empty source name) with DN_TABLE_CODELIST2
            // entries joined to DN_SOURCE (IS_VECTOR 1), keeping only entries with a key column
            // plus a value or description column.
            string strSql = @"SELECT DISTINCT LAY_NUM ,KEY_COL_NUM ,VALUE_COL_NUM ,DESC_COL_NUM,IS_VECTOR,Source_Name FROM (SELECT DISTINCT LAY_NUM ,KEY_COL_NUM ,VALUE_COL_NUM ,DESC_COL_NUM,0 AS IS_VECTOR, '' as Source_Name FROM DN_CODELIST_READONLY UNION SELECT DISTINCT a.SOURCE_NUM as LAY_NUM, KEY_COL_NUM, VALUE_COL_NUM, DESC_COL_NUM, 1 AS IS_VECTOR, Source_Name FROM DN_TABLE_CODELIST2 a, DN_SOURCE b where a.SOURCE_NUM=b.SOURCE_NUM and ((KEY_COL_NUM IS NOT NULL) AND ((VALUE_COL_NUM IS NOT NULL) OR (DESC_COL_NUM IS NOT NULL))))";
            DataTable table = dataManager.SelectInDataTable(strSql);

            DataTable tableTarget = this.catalog.Tables["DN_CODELIST"].Clone();
            tableTarget.TableName = "DN_CODELIST";
            bool vector = false;
            foreach (DataRow rowOrigin in table.Rows)
            {
                DataRow row = tableTarget.NewRow();

                long nLayNum = Convert.ToInt64(rowOrigin["LAY_NUM"]);
                // Code lists of layers that GetDnLayer did not accept are dropped.
                if (loadedLayers.Contains(nLayNum))
                {
                    row["LAY_NUM"] = rowOrigin["LAY_NUM"];
                    row["KEY_COL_NUM"] =
                        this.GetColumnNum(Convert.ToInt64(rowOrigin["LAY_NUM"]), rowOrigin["KEY_COL_NUM"].ToString());
                    // SOURCE_NAME goes through GetColumnNum like the column names, giving -1 when
                    // it is not a column of the layer, as with the empty names from the read-only
                    // branch.
                    row["SOURCE_NAME"] =
                        this.GetColumnNum(Convert.ToInt64(rowOrigin["LAY_NUM"]), rowOrigin["SOURCE_NAME"].ToString());
                    // Copied first so a null VALUE_COL_NUM stays null; a non-null name is then
                    // replaced by its column number.
                    row["VALUE_COL_NUM"] = rowOrigin["VALUE_COL_NUM"];
                    
                    if (rowOrigin["VALUE_COL_NUM"] != DBNull.Value)
                    {
                        row["VALUE_COL_NUM"] =
                            this.GetColumnNum(Convert.ToInt64(rowOrigin["LAY_NUM"]), rowOrigin["VALUE_COL_NUM"].ToString());
                    }

                    if (rowOrigin["DESC_COL_NUM"] != DBNull.Value)
                    {
                        row["DESC_COL_NUM"] =
                            this.GetColumnNum(Convert.ToInt64(rowOrigin["LAY_NUM"]), rowOrigin["DESC_COL_NUM"].ToString());
                    }

                    // vector records whether any kept row arrived with a true IS_VECTOR.
                    if (rowOrigin["IS_VECTOR"] != DBNull.Value)
                    {
                        row["IS_VECTOR"] = rowOrigin["IS_VECTOR"];
                        if (Convert.ToBoolean(rowOrigin["IS_VECTOR"]))
                        {
                            vector = true;
                        }
                    }

                    tableTarget.Rows.Add(row);
                }
            }

            // The column-name test runs on all rows only when no row was marked vector.
            if (!vector)
            {
                MarkVectorCodelists(tableTarget);
            }

            return tableTarget;
        }

        private void MarkVectorCodelists(DataTable codelists)
        {
            DataTable auxColums;
            // Uses the catalog's DN_COLUMN table when there is one, otherwise builds it.
            if (!this.catalog.Tables.Contains("DN_COLUMN"))
            {
                auxColums = GetDnColumn();
            }
            else
            {
                auxColums = this.catalog.Tables["DN_COLUMN"];
            }

            foreach (DataRow item in codelists.Rows)
            {
                // A code list is marked vector if any column of its layer has GEOM in its name, in
                // any case; this method only sets the flag to true and never clears it.
                DataRow[] Columns = auxColums.Select("SOURCE_NUM = " + Convert.ToInt64(item["LAY_NUM"]));
                foreach (DataRow column in Columns)
                {
                    if (column["NAME"].ToString().ToUpper().Contains("GEOM"))
                        item["IS_VECTOR"] = true;
                }
            }
        }

        private string GetLastPart(string tableName)
        {
            string name = tableName;
            // Returns the text after the last comma: "A,B,C" gives "C", and a name without a comma
            // comes back whole.
            string[] parts = name.Split(',');

            return parts[parts.Length - 1];
        }

        private long GetLayerKeyColumn(long layerNum)
        {

            // Re-reads DN_LAYER through GetDnLayer, which also appends to loadedLayers; [0] throws
            // when no layer has this number. The suffix is added whatever
            // SupportTablesWithOutViews says.
            string tableName = this.GetDnLayer().Select("SOURCE_NUM = " + layerNum)[0]["VIEW_NAME"].ToString();

            tableName += "_GEOMETRIAS";

            return this.GetKeyColumn(tableName, layerNum);
        }

        private long GetKeyColumn(string tableName, long layerNum)
        {
            string primaryKey = this.GetUniqueKeyColumn(tableName);


            // Falls back to a column named ID when no usable unique index is found.
            if (primaryKey == "")
            {
                primaryKey = "ID";
            }
            return this.GetColumnNum(layerNum, primaryKey);
        }


        private string GetUniqueKeyColumn(string tableName)
        {

            string strColRet = "";

            // Scans indexes in the order the provider returns them and stops at the first one that
            // yields a column; the result is empty when none does.
            DbIndex[] indPk = this.infoProvider.GetTableIndexes(tableName);
            foreach (DbIndex i in indPk)
            {

                foreach (string colName in i.Columns)
                {
                    // For a unique index the first column decides, unless it contains GEOM, which
                    // ends that index: (OBJ_ID, CODE) returns CODE and (OBJ_ID) returns OBJ_ID. A
                    // non-unique index never yields a column.
                    if (colName.ToUpper().IndexOf("GEOM") != -1)
                    {
                        break;
                    }
                    if (i.Unique)
                    {
                        if (i.Columns.Length == 1)
                        {
                            strColRet = i.Columns[0];
                            break;
                        }
                        else
                        {
                            strColRet = i.Columns[1];
                            break;
                        }
                    }
                }
                if (strColRet != "")
                    return strColRet;

            }



            return strColRet;
        }

        /// <summary>
        /// Obtiene las tablas DN_TABLEREL, DN_XBD_RELATION_PK y DN_XBD_RELATION_FK con la informacion de base de datos
        /// </summary>
        public DataSet GetDnRelation()
        {
            string strSql = "select * from DN_TABLEREL";

            DataTable pkTable;
            // When the database has no DN_TABLEREL, an empty table with the schema of the empty
            // database catalog is used, so the PK and FK steps still have a table to search.
            if (infoProvider.ExistTable("DN_TABLEREL"))
            {
                pkTable = dataManager.SelectInDataTable(strSql);
            }
            else
            {
                DataSet ds = EmptyCatalogManager.GetEmptyDBCatalog();
                pkTable = ds.Tables["DN_TABLEREL"].Clone();
            }

            // Named in both cases so the merge places it in the catalog's DN_TABLEREL.
            pkTable.TableName = "DN_TABLEREL";

            DataSet retds = new DataSet();

            retds.Merge(pkTable);
            retds.Merge(this.GetRelationPks(pkTable));
            retds.Merge(this.GetRelationFks(pkTable));

            return retds;
        }

        /// <summary>
        /// Obtiene la tabla de DN_XBD_RELATION_PK con la informacion de base de datos
        /// </summary>
        private DataTable GetRelationPks(DataTable relations)
        {

            if (!HasSourceTranslations())
            {
                string strSql3 = @"select * from DN_XBD_RELATION_PK";
                return this.dataManager.SelectInDataTable(strSql3);
            }

            DataTable tableTarget = this.catalog.Tables["DN_XBD_RELATION_PK"].Clone();
            string strSql2 = @"select * from DN_SOURCE_RELATIONS_PKS";
            DataTable indexTable = this.dataManager.SelectInDataTable(strSql2);

            DataRow rowTarget;
            DataRow[] auxRows;
            DataRow rowAux;
            foreach (DataRow row in indexTable.Rows)
            {
                rowTarget = tableTarget.NewRow();
                // Each PK row is matched to its relation by RELATION_NUM to learn which layers its
                // two column names belong to; rows without a relation are skipped, and only the
                // first match is used.
                auxRows = relations.Select("RELATION_NUM = " + row["RELATION_NUM"].ToString());

                if (auxRows.Length == 0)
                {
                    continue;
                }
                rowAux = auxRows[0];
                rowTarget["RELATION_NUM"] = row["RELATION_NUM"];
                rowTarget["SOURCE_ORDER_NUM"] = row["SOURCE_ORDER_NUM"];
                // The referenced column is resolved within REFERED_LAY and the related column
                // within RELATED_LAY; each becomes -1 when the name is unknown.
                rowTarget["REFERED_COLUMN"] =
                    this.GetColumnNum(Convert.ToInt64(rowAux["REFERED_LAY"]), row["REFERED_COLUMN"].ToString());

                rowTarget["RELATED_COLUMN"] =
                    this.GetColumnNum(Convert.ToInt64(rowAux["RELATED_LAY"]), row["RELATED_COLUMN"].ToString());

                tableTarget.Rows.Add(rowTarget);
            }

            return tableTarget;
        }

        /// <summary>
        /// Obtiene la tabla de DN_XBD_RELATION_FK con la informacion de base de datos
        /// </summary>
        private DataTable GetRelationFks(DataTable relations)
        {
            if (!HasSourceTranslations())
            {
                string strSql3 = @"select * from DN_XBD_RELATION_FK";
                return this.dataManager.SelectInDataTable(strSql3);
            }
            // Same translation as GetRelationPks, except that FK rows carry no SOURCE_ORDER_NUM.
            DataTable tableTarget = this.catalog.Tables["DN_XBD_RELATION_FK"].Clone();
            string strSql2 = @"select * from DN_SOURCE_RELATIONS_FKS";

            DataTable indexTable = this.dataManager.SelectInDataTable(strSql2);

            DataRow rowTarget;
            DataRow rowAux;
            DataRow[] auxRows;
            foreach (DataRow row in indexTable.Rows)
            {
                rowTarget = tableTarget.NewRow();
                // An FK row whose RELATION_NUM is missing from DN_TABLEREL is dropped.
                auxRows = relations.Select("RELATION_NUM = " + row["RELATION_NUM"].ToString());

                if (auxRows.Length == 0)
                {
                    continue;
                }
                rowAux = auxRows[0];
                rowTarget["RELATION_NUM"] = row["RELATION_NUM"];
                rowTarget["REFERED_COLUMN"] =
                    this.GetColumnNum(Convert.ToInt64(rowAux["REFERED_LAY"]), row["REFERED_COLUMN"].ToString());

                rowTarget["RELATED_COLUMN"] =
                    this.GetColumnNum(Convert.ToInt64(rowAux["RELATED_LAY"]), row["RELATED_COLUMN"].ToString());

                tableTarget.Rows.Add(rowTarget);
            }

            return tableTarget;
        }

        /// <summary>
        /// Obtiene la tabla DN_PARAMETERS con la informacion de ges
        /// </summary>
        public DataTable GetDnParameter()
        {
            // Clears the working catalog's parameter rows; the returned table is a separate query
            // result that the caller merges.
            if(catalog.Tables["DN_PARAMETERS"] != null)
                if (catalog.Tables["DN_PARAMETERS"].Rows.Count > 0)
                    catalog.Tables["DN_PARAMETERS"].Rows.Clear();
            string strSql;

            // The configuration origin is the SRC_NAME of the source with SRC_NUM 1, or
            // PREDEFINIDO when there is none.
            DataRow[] res = this.catalog.Tables["DN_SOURCE"].Select("SRC_NUM=1");

            string connectionStrings = "";
            if (res.Length > 0)
            { connectionStrings = res[0]["SRC_NAME"].ToString(); }
            else
            {
                connectionStrings = "PREDEFINIDO";
            }
            // Single quotes are doubled so a name such as A'B stays one SQL string literal.
            strSql = @"select * from DN_CONFIGURATIONS where CONF_ORIGIN='" + connectionStrings.Replace("'", "''") + @"'";

            DataTable confTable = this.dataManager.SelectInDataTable(strSql);

            confTable.TableName = "DN_PARAMETERS";

            return confTable;
        }

        /// <summary>
        /// Consulta si la capa tiene las columnas APERTURA, DATUM, PROYECCION y UTM
        /// </summary>
        /// <param name="layNum">número de la capa</param>
        private bool IsEditableLayer(long layNum)
        {
            // Names are compared trimmed and uppercased; the result is true only when all four
            // names APERTURA, DATUM, PROYECCION and UTM occur among the layer's columns.
            DataRow[] rows = this.catalog.Tables["DN_COLUMN"].Select("SOURCE_NUM=" + layNum);

            bool bApertura = false;
            bool bUTM = false;
            bool bProyec = false;
            bool bDatum = false;

            foreach (DataRow row in rows)
            {

                if (row["NAME"].ToString().Trim().ToUpper() == "APERTURA")
                {
                    bApertura = true;
                }

                if (row["NAME"].ToString().Trim().ToUpper() == "DATUM")
                {
                    bUTM = true;
                }

                if (row["NAME"].ToString().Trim().ToUpper() == "PROYECCION")
                {
                    bProyec = true;
                }

                if (row["NAME"].ToString().Trim().ToUpper() == "UTM")
                {
                    bDatum = true;
                }
            }

            if (bApertura && bUTM && bProyec && bDatum)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Obtiene el identificador de vector dentro del catalogo
        /// a partir del nombre de tabla sin el sufijo _GEOMETRIAS
        /// de base de datos
        /// </summary>
        /// <param name="tableName">string nombre de tabla sin el sufijo _GEOMETRIAS</param>
        /// <returns>long see Number. ID del vector dentro del catalogo</returns>
        private long GetLayerNum(string tableName)
        {
            // The name is uppercased, given the geometry suffix if needed, then cut before
            // _GEOMETRIAS: "roads_geometrias" gives position 5 and "ROADS". The substring length
            // reduces to position. With SupportTablesWithOutViews no suffix is added.
            string name = this.GetGeometryTableName(tableName.ToUpper());
            int position = name.IndexOf("_GEOMETRIAS");
            if (position > -1)
            {
                name = name.Substring(0, tableName.Length - (tableName.Length - position));
            }

            DataRow[] rows = this.catalog.Tables["DN_LAYER"].Select("VIEW_NAME = '" + name + "'");
            // Returns 0 unless exactly one catalog layer has that VIEW_NAME.
            if (rows.Length == 1)
            {
                return Convert.ToInt64(rows[0]["SOURCE_NUM"]);
            }
            else
            {
                return 0;
            }
        }

        public static long DameNumeroAleatorio()
        {
            // Reads 8 bytes from the cryptographic generator as an Int64 and negates the value
            // when it is negative; used for IND_NUM and RELATION_NUM. Each call creates a new
            // generator.
            System.Security.Cryptography.RandomNumberGenerator generator = System.Security.Cryptography.RandomNumberGenerator.Create();
            byte[] bytes = new byte[8];
            generator.GetBytes(bytes);
            System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            long result = reader.ReadInt64();

            if (result < 0)
                result *= -1;

            return result;
        }
    }
}
