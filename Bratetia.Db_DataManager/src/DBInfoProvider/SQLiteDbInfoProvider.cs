/*
 * Reads schema metadata from a SQLite connection and turns it into the library's DbForeingKey,
 * DbIndex and DbColumn objects. It also builds a few DDL strings. Most lookups call the
 * one-argument GetSchema, which caches each collection's DataTable in hashSchema for the life of
 * the provider, and then filter the cached table with DataTable.Select expressions. The Columns
 * lookup goes straight to the connection with restrictions and is never cached. Foreign-key
 * collections are renamed in place by ParseFromSqLiteToGenericFkTable so that later filters can
 * sort on ordinal_position and read column_name. Refresh does nothing, so schema changes made
 * after a collection is first read are not seen by this instance.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Data.SQLite;
using System.Collections.Generic;

namespace Bratetia.Db_DataManager.DBInfoProvider
{
    public class SQLiteDbInfoProvider :  DbInfoProvider
    {
        /// <summary>
        /// Keyed by the exact collection name passed to GetSchema. The default comparer is
        /// case-sensitive, so "Foreignkeys" and "ForeignKeys" would be cached as two separate
        /// entries.
        /// </summary>
        private Dictionary<string, DataTable> hashSchema;

        public SQLiteDbInfoProvider(DbDataManager data)
        {
            // data comes from the base class, and every schema read casts data.ICon to
            // SQLiteConnection, so any other connection type fails with InvalidCastException on
            // the first lookup.
            this.data = data;
            hashSchema=new Dictionary<string,DataTable>();
        }

        /// <summary>
        /// Leaves hashSchema untouched, so cached collections keep the contents they had on their
        /// first read.
        /// </summary>
        public override void Refresh()
        {
        }

        internal override string GetLogicLocationString(string logicfile)
        {
            // No logical location applies here; every logicfile value yields an empty string.
            return "";
        }

        internal override string getAdjustedName(String name)
        {
            // Names pass through unchanged, with no length limit, unlike OleDbDataManager, which
            // cuts them to 30 characters.
            return name;
        }

        internal override string getDecorateTableName(string tablename)
        {
            // Square brackets quote the name, so a table called Order Lines becomes [Order Lines]
            // and can be used in generated SQL.
            return "[" + tablename + "]";
        }

        #region FKs
        /// <summary>
        /// Devuelve una FK a partir de su nombre
        /// </summary>
        public override DbForeingKey GetFK(string table, string fkName)
        {
            // Rows come back sorted by ordinal_position, and only the first is needed because
            // BuildFk fetches the full column lists itself.
            List<DataRow> fkInfo = GetFkInfo( table, fkName);
            if (fkInfo.Count == 0) return null;
            return BuildFk(fkInfo[0]);
        }

        /// <summary>
        /// Devuelve las foreign keys de una tabla
        /// </summary>
        public override DbForeingKey[] GetTableFKs( string table)
        {
            List<DbForeingKey> fks = new List<DbForeingKey>();
            List<DataRow> fkInfoRows = GetFkInfo( table);
            // A table without foreign keys yields an empty array, not null.
            if (fkInfoRows.Count()==0) return fks.ToArray();

            DbForeingKey fk;
            // The schema returns one row per foreign key column. Only the first row of each
            // constraint becomes an entry here, and BuildFk fills in the full Columns list.
            foreach (DataRow dr in fkInfoRows.GroupBy(r => r["Constraint_name"].ToString()).Select(g => g.First()))
            {                
                fk = BuildFk(dr);
                fks.Add(fk);
            }
            return fks.ToArray();
        }

        /// <summary>
        /// Builds the key from one schema row. The referencing columns come from GetFkColumns, and
        /// the referenced columns come from the three-argument GetIndexColumns, which reads
        /// fkey_to_Column from the same Foreignkeys rows. The two lists therefore line up position
        /// by position.
        /// </summary>
        private DbForeingKey BuildFk(DataRow dr)
        {
            DbForeingKey fk = new DbForeingKey();
            fk.Table = dr["table_name"].ToString();
            fk.Name = dr["Constraint_name"].ToString();
            fk.ReferencedTable = dr["FKEY_TO_TABLE"].ToString();

            if (dr.Table.Columns.Contains("Update_rule"))
            {
                // The match is exact text, so any other rule value such as NO ACTION gives false.
                // When the column is absent, the flag keeps its default.
                fk.OnUpdateCascade = (dr["Update_rule"].ToString() == "CASCADE");
            }
            if (dr.Table.Columns.Contains("Delete_rule"))
            {
                fk.OnDeleteCascade = (dr["Delete_rule"].ToString() == "CASCADE");
            }
            fk.Columns = GetFkColumns(fk.Table,fk.Name).ToArray();
            fk.ReferencedColumns = GetIndexColumns(fk.Table,fk.ReferencedTable,fk.Name).ToArray();
            return fk;
        }

        /// <summary>
        /// devuele el nombre de la tabla en la que está definido el indice referenciada por la FK
        /// </summary>
        private string GetFkUniqueIndexTable(string indexname)
        {
            // Searches indexColumns by index name across every table and returns the Table_name of
            // the first match, or an empty string when nothing matches.
            List<DataRow> ucInfoRows = IndexInfo(indexname);

            if (ucInfoRows.Count() == 0)
                return string.Empty;

            return ucInfoRows.First()["Table_name"].ToString();
        }

        /// <summary>
        /// Devuelve todas las FKs de una tabla
        /// </summary>
        private List<DataRow> GetFkInfo(string table)
        {
            // An empty fkName tells the two-argument overload to skip the constraint-name filter
            // and return every key of the table.
            return GetFkInfo(table, string.Empty);
        }

        /// <summary>
        /// Devuelve los nombres de las columnas de una FK
        /// </summary>
        private List<string> GetFkColumns(string table, string fkName)
        {
            // Sorting on ordinal_position keeps a composite key's columns in declared order. This
            // works only because the renamer has already turned FKEY_FROM_ORDINAL_POSITION into
            // ORDINAL_POSITION.
            DataTable dt = ParseFromSqLiteToGenericFkTable(GetSchema("Foreignkeys"));
            DataRow[] fkInfoRows = dt.Select(String.Format("table_name = '{0}' and  Constraint_name='{1}'", table, fkName),"ordinal_position");            

            List<string> columns = new List<string>();

            foreach (DataRow fkInfo in fkInfoRows)
            {
                columns.Add(fkInfo["Column_name"].ToString());
            }
            return columns;
        }

        internal static string GetConstraintColumnsQuery(string tablename, string constraintName)
        {
            string sql = "SELECT TABLE_NAME,CONSTRAINT_NAME,COLUMN_NAME,ORDINAL_POSITION  from INFORMATION_SCHEMA.KEY_COLUMN_USAGE " +
                            "WHERE TABLE_NAME='{0}' AND CONSTRAINT_NAME='{1}' ORDER BY CONSTRAINT_NAME, ORDINAL_POSITION";
            // Single quotes are doubled, so a value O'Brien becomes O''Brien inside the literal,
            // and a null argument is treated as empty.
            return string.Format(sql, (tablename ?? string.Empty).Replace("'", "''"), (constraintName ?? string.Empty).Replace("'", "''"));
        }

        /// <summary>
        /// Devuelve todos los detalles de las Fks del schema 
        /// </summary>
        private List<DataRow> GetFkInfo(string table, string fkname)
        {
            DataTable dt = null;
            IEnumerable<DataRow> fkInfoRows= null;
            
            // The rename runs before filtering because the sort and the later reads use the
            // generic names.
            dt = ParseFromSqLiteToGenericFkTable(GetSchema("Foreignkeys"));

            string filter = String.Format("table_name= '{0}'", table);
            // Only string.Empty skips the constraint filter; a null fkname formats as an empty
            // literal and adds Constraint_name= ''.
            if (fkname != string.Empty)
            {
                filter += String.Format(" AND Constraint_name= '{0}'", fkname);
            }
            fkInfoRows = dt.Select(filter, "ordinal_position");

            List<DataRow> fkInfo = new List<DataRow>();

            foreach (DataRow dr in fkInfoRows)
            {
                fkInfo.Add( dr);
            }
            return fkInfo;
        }

        /// <summary>
        /// Renames the columns of the DataTable it receives, which is the cached instance, so the
        /// rename happens once and the Contains checks turn later calls into no-ops.
        /// </summary>
        private DataTable ParseFromSqLiteToGenericFkTable(DataTable fkInfo)
        {
            if (fkInfo.Columns.Contains("FKEY_FROM_COLUMN")) fkInfo.Columns["FKEY_FROM_COLUMN"].ColumnName = "COLUMN_NAME";
            if (fkInfo.Columns.Contains("FKEY_FROM_ORDINAL_POSITION")) fkInfo.Columns["FKEY_FROM_ORDINAL_POSITION"].ColumnName = "ORDINAL_POSITION";
            return fkInfo;
        }

        private DataTable GetSchema(string schematable)
        {
            // The first request for a collection reads it from the connection; later requests
            // return the same DataTable object, so every caller shares it and sees any in-place
            // changes.
            if (!hashSchema.ContainsKey(schematable))
            {
                hashSchema.Add(schematable, ((SQLiteConnection)data.ICon).GetSchema(schematable)); //como es en cache
            }
            return hashSchema[schematable];
        }

        /// <summary>
        /// Obtiene dinámicamente un schema de la conexión.
        /// </summary>
        /// <param name="schematable">La tabla a utilizar en la búsqueda</param>
        /// <param name="restrictions">Las restricciones</param>
        private DataTable GetSchema(string schematable, string[] restrictions)
        {
            // Unlike the one-argument overload, this one bypasses hashSchema and queries the
            // connection on every call.
            return ((SQLiteConnection)data.ICon).GetSchema(schematable, restrictions);
        }

        #endregion FKs

        #region Index


        public override string GetDropIndexScript(Bratetia.Db_DataManager.DbIndex ix)
        {
            // Only the index name is emitted, with no table qualifier and no bracket quoting.
            return "DROP INDEX " + ix.Name;
        }

        /// <summary>
        /// Devuelve un indice a partir de su nombre
        /// </summary>
        public override DbIndex GetIndex(string table, string IndexName)
        {
            List<DataRow> ixInfoRows = TableIndexInfo(table, IndexName);

            // Returns null when the table has no index of that name.
            if (ixInfoRows.Count() == 0) return null;
            DataRow dr = ixInfoRows.First();
            return CreateDbIndex(dr);
        }

        /// <summary>
        /// Obtiene los indices de una tabla
        /// </summary>
        public override DbIndex[] GetTableIndexes(string table)
        {
            List<DataRow> indexInfoRows = TableIndexInfo(table);
            List<DbIndex> indexes = new List<DbIndex>();
            // Returns null rather than an empty array when the table has no index rows, so callers
            // must check for null.
            if (indexInfoRows.Count() == 0) return null;

            foreach (DataRow dr in indexInfoRows)
            {
                indexes.Add(CreateDbIndex(dr));
            }
            return indexes.ToArray();
        }

        /// <summary>
        /// Clustered is read from a non-null clustered column when one exists, otherwise from
        /// type_desc equal to CLUSTERED; if neither column exists, it keeps its default. The unique
        /// and primary_key columns must be present and non-null, because Convert.ToBoolean throws
        /// on DBNull.
        /// </summary>
        private DbIndex CreateDbIndex(DataRow dr)
        {
            DbIndex ix = new DbIndex();
            ix.Name = dr["index_name"].ToString();
            ix.Table = dr["table_name"].ToString();
            if (dr.Table.Columns.Contains("clustered") && dr["clustered"]!=DBNull.Value)
            {
                ix.Clustered = Convert.ToBoolean(dr["clustered"]);
            }
            else
            {
                if (dr.Table.Columns.Contains("type_desc"))
                    ix.Clustered = dr["type_desc"].ToString()=="CLUSTERED";
            }
            // The index columns come from the indexColumns collection, sorted by ordinal_position.
            ix.Columns = GetIndexColumns(ix.Table,ix.Name).ToArray();
            ix.Unique = Convert.ToBoolean( dr["unique"]);
            ix.Ispk = Convert.ToBoolean(dr["primary_key"]);
            return ix;
        }

        /// <summary>
        /// Devuelve todos los indices asociados a una tabla
        /// </summary>
        private  List<DataRow> TableIndexInfo(string tablename)
        {
            return this.TableIndexInfo(tablename, string.Empty);
        }

        private List<DataRow> TableIndexInfo(string tablename, string indexName)
        {
            DataTable dt = null;
            IEnumerable<DataRow> ixInfoRows = null;
            
            string filter = "";
            try
            {
                // An empty indexName filters by table only.
                filter = indexName == string.Empty ? String.Format("table_name ='{0}'", tablename) : String.Format("table_name ='{0}' AND index_name = '{1}'", tablename, indexName);
                dt = GetSchema("indexes");

                ixInfoRows = dt.Select(filter);
            }
            catch (NotSupportedException)
            {
                // This fallback runs only when the schema read throws NotSupportedException, and
                // its query filters by table alone, so indexName is not applied on this path.
                dt = data.SelectInDataTable(GetTableIndexesQuery(tablename));
                ixInfoRows = ToIEnumerable(dt);
            }

            // This guard is reached only when neither the schema read nor the fallback produced
            // rows.
            if (ixInfoRows == null)
                throw new NotSupportedException("Este método no esta soportado actualmente para este motor de base de datos.");

            List<DataRow> indexInfo= new List<DataRow>();
            foreach (DataRow dr in ixInfoRows)
            {
                indexInfo.Add(dr);
            }
            return indexInfo;
        }

        private string GetTableIndexesQuery(string tablename)
        {
            // GROUP BY collapses the per-column rows of INFORMATION_SCHEMA.INDEXES into one row
            // per index. The brackets quote the keyword-like column names UNIQUE and CLUSTERED.
            string sql = "SELECT TABLE_NAME,INDEX_NAME,PRIMARY_KEY,[UNIQUE],[CLUSTERED] " +
                        "FROM INFORMATION_SCHEMA.INDEXES " +
                        "WHERE TABLE_NAME='{0}' " +
                        " GROUP BY  TABLE_NAME,INDEX_NAME,PRIMARY_KEY,[UNIQUE],[CLUSTERED] " +
                        " ORDER BY TABLE_NAME,INDEX_NAME";
            return string.Format(sql, (tablename ?? string.Empty).Replace("'", "''"));
        }

        /// <summary>
        /// Yields the rows lazily; TableIndexInfo consumes them straight away in its copy loop.
        /// </summary>
        private IEnumerable<DataRow> ToIEnumerable(DataTable dt)
        {
            foreach (DataRow dr in dt.Rows)
            {
                yield return dr;
            }
        }

        /// <summary>
        /// Devuelve los detalles de un indice
        /// </summary>
        private List<DataRow> IndexInfo(string indexname)
        {
            // An empty table name makes the two-argument overload search every table.
            return IndexInfo(string.Empty,indexname);
        }

        private List<DataRow> IndexInfo(string tablename, string indexname)
        {
            IEnumerable<DataRow> indexInfoRows = null;

            string filter = String.Format("index_name= '{0}'",indexname);
            // The table filter is added only for a non-empty name, so the same index name in
            // several tables returns rows from all of them.
            if (tablename != string.Empty)
            {
                filter += String.Format(" and table_name= '{0}'", tablename);
            }

                indexInfoRows = GetSchema("indexColumns").Select(filter, "ordinal_position");

            List<DataRow> indexInfo = new List<DataRow>();

            foreach (DataRow dr in indexInfoRows)
                indexInfo.Add(dr);

            return indexInfo;
        }

        private List<string> GetIndexColumns(string table,string fktable,string fkname)
        {
            // Reads the cached Foreignkeys collection, not an index collection, and takes
            // fkey_to_Column from each matching row in ordinal order. For example, a key (A,B)
            // referencing (X,Y) yields [X,Y], matching GetFkColumns' [A,B].
            DataTable dt = ParseFromSqLiteToGenericFkTable(GetSchema("Foreignkeys"));//cacheado=false?, tiene que estar cacheado...
            DataRow[] fkInfoRows = dt.Select(String.Format("table_name = '{0}'  and fkey_to_table = '{1}' and Constraint_name='{2}'", table, fktable,fkname), "ordinal_position");

            List<string> columns = new List<string>();

            foreach (DataRow fkInfo in fkInfoRows)
            {
                columns.Add(fkInfo["fkey_to_Column"].ToString());
            }
            return columns;
        }

        private List<string> GetIndexColumns(string tablename,string indexname)
        {
            List<string> columns = new List<string>();

            // Column names come from indexColumns rows already sorted by ordinal_position.
            foreach (DataRow dr in IndexInfo( tablename, indexname))
            {
                columns.Add(dr["column_name"].ToString());
            }

            return columns;
        }

        #endregion Index

        internal override string getClustered(bool cluster)
        {
            // No clustered clause is emitted for SQLite, whatever the flag.
            return "";
        }

        public  override bool ExistTable(string tablename)
        {
            DataTable dt = GetSchema("tables");
            DataRow[] drs= dt.Select("table_name='"+tablename+"'");
            // Exactly one matching row counts as existing; zero or several matches give false.
            return drs.Count() == 1;
        }
 
        public override DbColumn[] GetTableColumns(string tableName)
        {
            DataRow[] columnInfoRows=GetColumnsInfo(tableName);
 
            List<DbColumn> cols = new List<DbColumn>();

            string minValue;
            string maxValue;
            foreach (DataRow dr in columnInfoRows)
            {
                DbColumn dc = new DbColumn();
                dc.Name=dr["Column_Name"].ToString();
                // The type mapping lives in the data manager, which also fills minValue and
                // maxValue for the type.
                dc.NetType = data.GetNetType(dr["Data_Type"].ToString(), out minValue, out maxValue);
                dc.Order = Convert.ToInt32(dr["Ordinal_position"]);
                dc.Nullable =Convert.ToBoolean( dr["is_nullable"]);
                dc.Size = Convert.ToInt32(dr["character_maximum_length"]);
                dc.MinValue = minValue;
                // When the type gives no maximum, the size is used as text; for example, Size 50
                // and an empty maxValue give MaxValue "50".
                dc.MaxValue = String.IsNullOrWhiteSpace(maxValue) ? dc.Size.ToString() : maxValue;

                if (dr["numeric_precision"] != DBNull.Value) 
                    dc.Precision = Convert.ToInt32(dr["numeric_precision"]); 
                
                if (dr["numeric_scale"] != DBNull.Value) 
                    dc.Scale = Convert.ToInt32(dr["numeric_scale"]);
                
                // column_default is read only when column_hasdefault is true, so DefaultValue
                // otherwise keeps its initial value.
                if (Convert.ToBoolean(dr["column_hasdefault"]))
                {
                    dc.DefaultValue=dr["column_default"].ToString();    
                }
                cols.Add(dc);
            }
            return cols.ToArray();
        }

        private DataRow[] GetColumnsInfo(string tableName)
        {
            // Only the third restriction slot, the table name, is set; null slots leave catalog,
            // schema and column unrestricted.
            DataTable dtCol = GetSchema("Columns",new string[4]{null, null, tableName, null});
            return dtCol.Select();
        }

        public override string[] GetAllUserTableNames()
        {
            List<DataRow> tables = getUserTablesInfo();
            List<string> names = new List<string>();
            foreach (DataRow dr in tables)
            {
                names.Add(dr["table_name"].ToString());
            }
            return names.ToArray();
        }


        public override DataTable[] GetAllUserTables()
        {
            List<DataTable> dtList = new List<DataTable>();
            DataTable dt;
            foreach (String s in GetAllUserTableNames())
            {
                // The WHERE 1=0 condition returns no rows, but the adapter still fills the column
                // definitions, so each DataTable carries only the table's structure.
                dt = data.SelectInDataTable(string.Format("Select * from {0} where 1=0", s));
                dt.TableName = s;
                dtList.Add(dt);
            }
            return dtList.ToArray();
        }

        private List<DataRow> getUserTablesInfo()
        {
            DataTable dt = null;
            try
            {
                // Uses the cached tables collection, so a table created after the first read is
                // not listed.
                dt = GetSchema("tables");
            }
            catch (NotSupportedException)
            {
                // This fallback query is used only when the schema read throws
                // NotSupportedException.
                dt = data.SelectInDataTable(GetUserTablesNamesQuery());
            }

            if (dt == null)
                throw new NotSupportedException("Este método no esta soportado actualmenete para este motor de base de datos.");

            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                rows.Add(dr);
            }
            return rows;
        }

        /// <summary>
        /// Devuele el listado de nombre de tablas de usuario
        /// </summary>
        private String GetUserTablesNamesQuery()
        {
            return "select * from INFORMATION_SCHEMA.TABLES";
        }

        public override int CreateOrReplaceView(string name, string viewScript)
        {
            string sql = "DROP VIEW IF EXISTS NombreVista";
            sql = sql.Replace("NombreVista", name);
            // The view is dropped first so that the following CREATE VIEW does not fail on an
            // existing name. Only the create's result is returned.
            data.ExecuteSql(sql);
            sql = "CREATE VIEW NombreVista AS ";
            // The placeholder is replaced before viewScript is added, so the script keeps its text.
            sql = sql.Replace("NombreVista", name) + viewScript;
            return data.ExecuteSql(sql);
        }

        public override string[] GetAllViewsNames()
        {
            DataTable dt = GetSchema("Views");
            List<string> viewnames = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                // Each name comes from the table_name column of the cached Views collection.
                viewnames.Add(dr["table_name"].ToString());
            }
            return  viewnames.ToArray();        
        }

        public override bool ExistView(string viewName)
        {
            DataTable dt = GetSchema("Views" );
            DataRow[] drs = dt.Select(string.Format("table_name ='{0}'",viewName));
            // Exactly one matching row counts as existing.
            return drs.Length==1 ;
        }

        public override DataType[] GetNativeTypes()
        {
            // This is a fixed list. Image and the four character types differ from the rest only
            // in the fifth constructor argument.
            return new DataType[] {
                    new DataType("DateTime",false,true,false,false,true)
                    ,new DataType("SmallDateTime",false,true,false,false,true)  
                    ,new DataType("Bit",false,true,false,false,true)       
                    ,new DataType("TinyInt",false,true,false,false,true)    
                    ,new DataType("SmallInt",false,true,false,false,true)   
                    ,new DataType("Int",false,true,false,false,true)                            
                    ,new DataType("BigInt",false,true,false,false,true) 
                    ,new DataType("Image",false,true,false,true,true)      
                    ,new DataType("Real",false,true,false,false,true)       
                    ,new DataType("Float",false,true,false,false,true)      
                    ,new DataType("Decimal",false,true,false,false,true)    
                    ,new DataType("Varchar",false,true,false,true,true)     
                    ,new DataType("NVarchar",false,true,false,true,true)    
                    ,new DataType("NChar",false,true,false,true,true)      
                    ,new DataType("Char",false,true,false,true,true)      };
        }


        /// <summary>
        /// Devuelve la descripción completa del tipo de datos de una columna.
        /// </summary>
        /// <param name="t">La columna</param>
        /// <returns>La descripción completa del tipo de datos</returns>
        internal override string GetType(DbColumn t)
        {
            // The type name is upper-cased, CHAR types get a size, and NUMBER types get precision
            // and scale. For example, varchar with Size 0 gives VARCHAR(255), number with
            // Precision 10 and Scale 2 gives NUMBER(10,2), and Scale 0 gives NUMBER(10).
            string tipo = t.Type.ToUpper();
            if (t.Type.ToUpper().IndexOf("CHAR") != -1)
            {
                if (t.Size > 0)
                {
                    tipo = tipo + "(" + t.Size.ToString() + ")";
                }// añadiendo caso en el que no se indica tamaño
                else
                {
                    tipo += "(255)";
                }
            }
            if (t.Type.ToUpper().IndexOf("NUMBER") != -1)
            {
                tipo = tipo + "(" + t.Precision.ToString();
                if (t.Scale > 0)
                {
                    tipo = tipo + "," + t.Scale.ToString();
                }
                tipo = tipo + ")";
            }

            return tipo;
        }

        #region usuarios DBMS

        /// <summary>
        /// devuelve todos los usuarios de BD
        /// </summary>
        public override DbUser[] GetDbUser()
        {
            // Every member in this region throws NotSupportedException, because the provider
            // manages no users, roles or privileges.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asigna un rol a un usuario
        /// </summary>
        public override void AddRoleMember(string role, string username)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Elimina un rol a un usuario
        /// </summary>
        public override void DropRoleMember(string role, string username)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///  Crea un nuevo usuario de base de datos
        /// </summary>
        public override void createDbUser(string userName, string passwd, string bdName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Elimina un usuario de BD
        /// </summary>
        public override void DropDbUser(string userName)
        {
            throw new NotSupportedException();
        }

         /// <summary>
        /// devuelve lso nombres de los roles del sistema
        /// </summary>
        public override string[] GetRolesNames()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Devuelve todos los roles de base de datos, con sus roles y permisos padre 
        /// </summary>
        public override DbRole[] GetRoles()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Crea un nuevo rol
        /// </summary>
        public override void CreateNewRole(string RoleName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Elimina un rol
        /// </summary>
        public override void DeleteRole(string RoleName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Devuelve los privilegios de un objeto en cuestión, como tabla o procedimiento
        /// </summary>
        public override DataTable GetObjectPrivileges(string Object)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asigna privilegios de base de datos a un elemento de base de datos
        /// </summary>
        public override void GrantRolePrivileges(string role, string Object, string[] privileges)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Elimina privilegios a un objeto de BD
        /// </summary>
        public override void RevokeRolePrivileges(string role, string Object, string[] privileges)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
