/*
 * Reads schema metadata through an OLE DB connection and builds table DDL, implementing the
 * DbInfoProvider contract. Metadata reads call GetOleDbSchemaTable on the connection of the shared
 * `data` manager, so those methods need `data` to be an OleDbDataManager. The schema rows for
 * foreign keys, indexes, columns, tables and views are grouped and turned into DbForeingKey,
 * DbIndex and DbColumn objects or name arrays. CREATE TABLE text comes from a DataTable or
 * DbColumn array, with bracket-quoted table names, type text from GetType or the data manager, and
 * an optional ON clause. It is either executed or returned. User and role members throw or return
 * null.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace Bratetia.Db_DataManager
{
    public class OleDbInfoProvider : DbInfoProvider
    {
        /// <summary>
        /// Para el almancenamiento de un objeto no hace falta determinar la longitud máxima del mismo
        /// </summary>
        public static int MemoFieldsLenght = 4096;
        private string schema = "";

        /// <summary>
        /// Reuses a data manager that already exists. Every later schema read casts it to
        /// OleDbDataManager.
        /// </summary>
        public OleDbInfoProvider(DbDataManager Data)
        {
            data = Data;
        }

        /// <summary>
        /// Wraps the connection in a new OleDbDataManager, which the schema methods then reach
        /// through `data`.
        /// </summary>
        public OleDbInfoProvider(OleDbConnection c)
        {
            data = new OleDbDataManager(c);
        }

        /// <summary>
        /// Brackets let names with spaces or reserved words pass, e.g. Order Details becomes [Order
        /// Details].
        /// </summary>
        internal override string getDecorateTableName(string tablename)
        {
            return "[" + tablename + "]";
        }

        /// <summary>
        /// Names are returned unchanged, so no length limit is applied here.
        /// </summary>
        internal override string getAdjustedName(string name)
        {
            return name;
        }

        /// <summary>
        /// Builds one column clause per DataColumn, maps its .NET type through
        /// data.GetNativeTypeString, and returns whatever data.ExecuteSql returns. Column names are
        /// inserted without brackets.
        /// </summary>
        public override int CreateTable(string name, DataTable dt, string logicFile)
        {
            String sql;
            String type;

            sql = "CREATE TABLE " + getDecorateTableName(name) + "(";
            type = "";
            String lenght = "";
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                type = data.GetNativeTypeString(dt.Columns[i].DataType.FullName).ToString();
                sql += dt.Columns[i].ColumnName + " " + type.ToUpper();
                // Only these three type names get a length suffix. The comparison uses the
                // upper-cased type text, so the mapper's casing does not matter.
                if ((type.ToUpper() == "VARCHAR") 
                    || (type.ToUpper() == "CHAR") 
                    || (type.ToUpper() == "VARCHAR2")) //ADEMÁS de nombre y tipo necesitan la longitud máxima
                {
                    // DataColumn.MaxLength is -1 when unset, so such a column falls back to 255.
                    // For example, a string column mapped to VARCHAR becomes "Name VARCHAR(255)".
                    lenght = dt.Columns[i].MaxLength.ToString();
                    if (lenght == "" || lenght == "null" || Convert.ToInt32(lenght) < 0)
                        sql += "(" + 255 + ")"; //Por defecto entendemos que son de 255 de lenght
                    else
                        sql += "(" + dt.Columns[i].MaxLength.ToString() + ")";
                }

                if (dt.Columns[i].AllowDBNull == false)
                    sql += " NOT NULL";

                // The closing parenthesis is added after the last column, and every earlier column
                // gets a ", " separator.
                if (i == dt.Columns.Count - 1)
                    sql += ")";
                else
                    sql += ", ";
            }
            // An empty logicFile means no storage clause. Otherwise " ON [file]" is appended after
            // the column list.
            if (logicFile != "")
                sql += GetLogicLocationString(logicFile);

            return data.ExecuteSql(sql);
        }

        /// <summary>
        /// Returns the DDL text without executing it. Column names are upper-cased, and types come
        /// from GetType. DefaultValue is written as its ToString() text, so the caller must supply
        /// it already in SQL literal form.
        /// </summary>
        public override String GetTableScript(String tableName, DbColumn[] Columns,string logicFile)
        {
            String sql;
            sql = "CREATE TABLE "+getDecorateTableName(tableName)+" \n ( ";
            bool first = true;
            for (int i = 0; i < Columns.Length; i++)
            {
                // Writes a comma before every column except the first, so no trailing separator
                // needs trimming.
                if (!first) sql += ",";
                first = false;

                sql += " \n ";
                DbColumn col = Columns[i];
                sql += col.Name.ToUpper() + " " + GetType(col) + " ";
                if (!col.Nullable)
                    sql += " NOT NULL ";
                if (col.DefaultValue != null && col.DefaultValue != DBNull.Value)
                    sql += " DEFAULT " + col.DefaultValue.ToString();
            }
            sql += ") \n";
            if (logicFile != "")
                sql += GetLogicLocationString(logicFile);

            return sql;
        }

        /// <summary>
        /// Passes `table` in the third restriction slot, which for the Foreign_Keys schema rowset
        /// is the primary-key table name. Then it keeps only the rows whose fk_name matches. It
        /// returns null when no key matches.
        /// </summary>
        public DbForeingKey GetFkByQuery(string table, string fkName)
        {
            OleDbConnection myConnection = (OleDbConnection)(data as OleDbDataManager).GetIdbConnection();
                DataTable dt = myConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new object[] { null, null, table, null });
                // Clone copies only the structure, so `filtered` ends up holding just the imported
                // rows for this key.
                DataTable filtered = dt.Clone();
                foreach (DataRow r in dt.Select("fk_name = '" + fkName + "'"))
                    filtered.ImportRow(r);
                DbForeingKey[] fks = ConvertToDbFk(filtered);
                return fks.Length > 0 ? fks[0] : null;
        }

        public override DbForeingKey GetFK(string table, string fkName)
        {
            return(GetFkByQuery(table, fkName));
        }

        /// <summary>
        /// Fetches every foreign-key row for the restricted table, with one row per key column.
        /// ConvertToDbFk then groups those rows.
        /// </summary>
        private DbForeingKey[] GetTableFkByQuery(string table)
        {
            OleDbConnection myConnection = (OleDbConnection)(data as OleDbDataManager).GetIdbConnection();

                DataTable dt = myConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Foreign_Keys, new object[] { null, null, table, null });
                return ConvertToDbFk(dt);
        }

        /// <summary>
        /// The schema rowset has one row per key column. For each new fk_name, all rows with that
        /// name are gathered, and the name is recorded in colsNames so later rows of the same key
        /// are skipped. For example, key FK_A with two column rows yields one DbForeingKey whose
        /// column arrays each hold two entries.
        /// </summary>
        private DbForeingKey[] ConvertToDbFk(DataTable dt)
        {
            List<DbForeingKey> fks = new List<DbForeingKey>();
            List<string> cols = null;
            List<string> refCols = null;
            string refTable = "";
            string name = "";
            string table = "";
            List<string> colsNames = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                name = dr["fk_name"].ToString();
                if (!colsNames.Contains(name))
                {
                    refTable = dr["pk_table_name"].ToString();
                    table = dr["fk_table_name"].ToString();
                    
                    cols = new List<string>();
                    refCols = new List<string>();
                    // Column order follows the order of rows that Select returns, because no sort
                    // expression is given.
                    DataRow[] selected = dt.Select("fk_name = '"+name+"'");
                    foreach (DataRow sdr in selected)
                    {
                        // The pk_column_name values go into the array passed third and the
                        // fk_column_name values into the one passed fifth. Those positions
                        // correspond to pk_table_name and fk_table_name in the constructor call.
                        cols.Add(sdr["pk_column_name"].ToString());
                        refCols.Add(sdr["fk_column_name"].ToString());   
                    }
                    colsNames.Add(name);
                    DbForeingKey fk = new DbForeingKey(name,
                        refTable,
                        cols.ToArray(),
                        table,
                        refCols.ToArray());
                    fks.Add(fk);
                }
            }
            return fks.ToArray();

        }

        public override DbForeingKey[] GetTableFKs(string table)
        {
            return GetTableFkByQuery(table);
        }

        /// <summary>
        /// Expects the index to exist. With no matching rows the returned array is empty, and
        /// taking element 0 throws.
        /// </summary>
        public DbIndex GetIndexByQuery(string table, string indexName)
        {
            DbIndex[] indexArray = GetTableIndexByQuery(table, "table_name='" + table + "' and index_name='" + indexName + "'");
            return indexArray[0];
        }


        public override DbIndex GetIndex(string table, string IndexName)
        {
            return (GetIndexByQuery(table,IndexName));
        }

        /// <summary>
        /// Loads the whole Indexes rowset without restrictions, then filters it with a
        /// DataTable.Select expression from the caller. Sorting by table, index and ordinal makes
        /// each index's column rows adjacent, so they can be grouped in one pass.
        /// </summary>
        private DbIndex[] GetTableIndexByQuery(string Table,string filter)
        {
            OleDbConnection myConnection = (OleDbConnection)(data as OleDbDataManager).GetIdbConnection();
                DataTable dt = myConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Indexes, new object[] { null, null, null, null });
                if (dt != null)
                {
                    DataRow[] dr = dt.Select(filter, "table_name,index_name,ordinal_position");
                    List<DbIndex> indexs = new List<DbIndex>();
                    List<string> cols = new List<string>();
                    string ixName = "";
                    bool isClustered = true,
                        isPK = true,
                        isUnique = true;
                    // Each outer pass starts a group at row i, and its clustered, primary-key and
                    // unique flags are taken from that first row. The inner loop absorbs the
                    // following rows with the same name, then sets i so the outer i++ lands on the
                    // next index. Example with rows IX_A(c1), IX_A(c2), PK(id): i=0 collects
                    // [c1,c2], sets i=1 and breaks at j=2; the outer i++ gives 2, which builds PK
                    // with [id].
                    for (int i = 0; i < dr.Length; i++)
                    {
                        ixName = dr[i]["index_name"].ToString();
                        cols.Add(dr[i]["column_name"].ToString());
                        isClustered = (bool)dr[i]["clustered"];
                        isPK = (bool)dr[i]["primary_key"];
                        isUnique = (bool)dr[i]["unique"];

                        for (int j = i + 1; j < dr.Length; j++)
                        {
                            if (dr[j]["index_name"].ToString() == ixName)
                            {
                                cols.Add(dr[j]["column_name"].ToString());
                                i = j;
                            }
                            else
                            {
                                i = j-1;
                                break;
                            }
                        }
                        if (cols.Count > 0)
                        {
                            // The index records the `Table` argument, not the row's table_name.
                            // cols is cleared so the next group starts empty.
                            indexs.Add(ConvertToDbIndex(ixName, cols, Table, isClustered, isPK, isUnique));
                            cols.Clear();
                        }
                    }
                    if (cols.Count > 0)
                    {
                        indexs.Add(ConvertToDbIndex(ixName, cols, Table, isClustered, isPK, isUnique));
                    }
                    return (indexs.ToArray());
                }
                else
                    return null;
        }

        /// <summary>
        /// Reorders the flags into the DbIndex constructor's order: unique, then clustered, an
        /// empty string, and primary key last.
        /// </summary>
        private DbIndex ConvertToDbIndex(string index_name,List<string>cols, string table, bool isClustered, bool isPK, bool isUnique)
        {
            return new DbIndex(index_name, table, cols.ToArray(), isUnique, isClustered, "", isPK);
        }
        /// <summary>
        /// The filter string places the table name inside single quotes in the Select expression.
        /// </summary>
        public override DbIndex[] GetTableIndexes(string table)
        {
            return (GetTableIndexByQuery(table,"table_name='"+table+"'"));
        }

        public override string GetDropIndexScript(DbIndex ix)
        {
            return " DROP INDEX  " + ix.Name;
        }

        /// <summary>
        /// The keyword is padded with spaces so it can be concatenated directly into index DDL.
        /// </summary>
        internal override string getClustered(bool cluster)
        {
            if (cluster) return " CLUSTERED ";
            else return " NONCLUSTERED ";
        }

        //Obtiene la definición de tipos para la sentencia alter table o create table
        internal override string GetType(DbColumn t)
        {
            // Any type whose name contains CHAR (CHAR, VARCHAR, NCHAR, NVARCHAR) gets (Size), or
            // (255) when Size is 0 or less. So VARCHAR with Size 0 becomes "VARCHAR(255)". A type
            // containing NUMBER always gets (Precision[,Scale]), even with Precision 0. For
            // example, Precision 10 and Scale 2 give "NUMBER(10,2)".
            String s = t.Type.ToUpper();
            if (t.Type.ToUpper().IndexOf("CHAR") != -1)
            {
                if (t.Size > 0)
                {
                    s += "(" + t.Size.ToString();
                    s += ")";
                }
                else
                    s += "(" + "255" + ")"; //Por defecto entendemos que son de 255 de longitud
            }
            if (t.Type.ToUpper().IndexOf("NUMBER") != -1)
            {
                s += "(" + t.Precision.ToString();
                if (t.Scale > 0)
                    s += "," + t.Scale.ToString();
                s += ")";
            }
            return s;
        }

        private DbColumn[] GetTableColumnByQuery(String tablename)
        {
            return GetTableColumns(tablename);
        }
        /// <summary>
        /// The third restriction slot of the Columns rowset is the table name. Each row's numeric
        /// data_type code goes through data.GetNetType, which also supplies the min and max text.
        /// The table name is stored upper-cased.
        /// </summary>
        public override DbColumn[] GetTableColumns(String tableName)
        {
            OleDbConnection myConnection = (OleDbConnection)(data as OleDbDataManager).GetIdbConnection();

                DataTable dt = myConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });
                List<DbColumn> cols = new List<DbColumn>();
                foreach (DataRow dr in dt.Rows)
                {
                    string min = "";
                    string max = "";
                    DbColumn col = new DbColumn(
                        dr["column_name"].ToString(),
                        dr["table_name"].ToString().ToUpper(),
                        data.GetNetType(dr["data_type"].ToString(), out min, out max),
                        Convert.ToInt32(dr["ordinal_position"])
                        );
                    col.Nullable = Convert.ToBoolean(dr["is_nullable"]);
                    // A DBNull default becomes null rather than an empty string, so callers can
                    // tell "no default" apart.
                    col.DefaultValue = dr["column_default"] == DBNull.Value ? null : dr["column_default"].ToString();
                    col.MinValue = min;
                    // The max value from GetNetType wins when present. Otherwise
                    // character_maximum_length is used. Type code 130 reporting length 0 gets
                    // MemoFieldsLenght (4096) instead of 0.
                    if (max.Trim().Length == 0)
                    {
                        if (dr["data_type"].ToString() == "130" && dr["character_maximum_length"].ToString() == "0")
                            col.MaxValue = MemoFieldsLenght.ToString();
                        else
                            col.MaxValue = dr["character_maximum_length"].ToString();
                    }
                    else
                        col.MaxValue = max;
                    cols.Add(col);
                }
                return cols.ToArray();
        }

        private DbColumn[] ConvertToDbColumnArray(DataTable dt)
        {
            List<DbColumn> cols = new List<DbColumn>();
            foreach (DataRow dr in dt.Rows)
            {
                string min = "";
                string max = "";
                DbColumn col = new DbColumn(
                    dr["columnname"].ToString(),
                    dr["tablename"].ToString().ToUpper(),
                    data.GetNetType(dr["columntype"].ToString(), out min, out max),
                    Convert.ToInt32(dr["corder"])
                    );
                col.Nullable = Convert.ToBoolean(dr["isnull"]);
                col.DefaultValue = dr["defaultcolumn"].ToString();
                col.MinValue = min;
                if (max.Trim().Length == 0)
                    col.MaxValue = dr["columnlength"].ToString();
                else
                    col.MaxValue = max;
                cols.Add(col);
            }
            return cols.ToArray();
        }

        /// <summary>
        /// The fourth restriction slot of the Tables rowset is TABLE_TYPE. "TABLE" leaves out views
        /// and system tables.
        /// </summary>
        private String[] GetAllUserTablesNamesByQuery()
        {
            List<String> names = new List<String>();
            DataTable dt = ((OleDbConnection)(data as OleDbDataManager).GetIdbConnection()).GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            foreach (DataRow dr in dt.Rows)
            {
                names.Add(dr["TABLE_NAME"].ToString());
            }

            return names.ToArray();
        }

        public override String[] GetAllUserTableNames()
        {
            return GetAllUserTablesNamesByQuery();
        }

        /// <summary>
        /// Builds one schema DataTable per user table by calling data.GetTableEsquema once per
        /// name.
        /// </summary>
        private DataTable[] GetAllUserTablesByQuery()
        {
            String[] names = GetAllUserTablesNamesByQuery();
            List<DataTable> tables = new List<DataTable>();
            foreach (string s in names)
            {
                tables.Add(data.GetTableEsquema(s));
            }
            return tables.ToArray();
        }

        public override DataTable[] GetAllUserTables()
        {
            return null;
        }

        /// <summary>
        /// Indica si una tabla existe en la base de datos
        /// Este método no está implementado en OleDb
        /// </summary>
        /// <returns></returns>
        public override bool ExistTable(string tablename)
        {
            return true;
        }

        private bool ExistTableByQuery(string tablename)
        {
            return true;
        }

        /// <summary>
        /// Fifteen type names, each with five flags. The entries for Image and the character types
        /// have the fourth flag set, and the other entries do not.
        /// </summary>
        public override DataType[] GetNativeTypes()
        {
            return new DataType[]{ 
            new DataType("DateTime", false,true,false,false,true),
            new DataType("SmallDateTime", false,true,false,false,true),
            new DataType("Bit", false,true,false,false,true),
            new DataType("TinyInt", false,true,false,false,true),
            new DataType("SmallInt", false,true,false,false,true),
            new DataType("Int", false,true,false,false,true),
            new DataType("BigInt", false,true,false,false,true),
            new DataType("Image", false,true,false,true,true),
            new DataType("Real", false,true,false,false,true),
            new DataType("Float", false,true,false,false,true),
            new DataType("Decimal", false,true,false,false,true),
            new DataType("Varchar", false,true,false,true,true),
            new DataType("NVarchar", false,true,false,true,true),
            new DataType("NChar", false,true,false,true,true),
            new DataType("Char", false,true,false,true,true) 
            };
        }

        /// <summary>
        /// The view name appears twice: bound as a positional ? parameter for OBJECT_ID, and
        /// concatenated into the DROP and CREATE text, always under dbo. Only the CREATE result is
        /// returned.
        /// </summary>
        public override int CreateOrReplaceView(string name, string viewScript)
        {
            // An existing view is dropped first; CREATE VIEW must start its own batch.
            data.ExecuteSql("IF OBJECT_ID(?, 'V') IS NOT NULL DROP VIEW dbo." + name, new object[] { "dbo." + name }, new string[] { "System.String" });
            return(data.ExecuteSql("CREATE VIEW dbo." + name + " AS " + viewScript));
        }

        public override string[] GetAllViewsNames()
        {
            return GetAllViewsNameByQuery();
        }

        /// <summary>
        /// Reads the Table_Name column of the Views schema rowset, with one entry per row.
        /// </summary>
        private string[] GetAllViewsNameByQuery()
        {
            List<string> views = new List<string>();
            DataTable dt = ((OleDbConnection)(data as OleDbDataManager).GetIdbConnection()).GetOleDbSchemaTable(OleDbSchemaGuid.Views,new object[]{null,null,null, "VIEW"});
            foreach (DataRow dr in dt.Rows)
            {
                views.Add(dr["Table_Name"].ToString());
            }
            return (views.ToArray());
        }

        public override bool ExistView(string viewName)
        {
            return true;
        }

        private bool ExistViewsByQuery(string viewName)
        {
            return true;
        }

        public override void Refresh()
        {
            //No implementado en OleDb
        }


        /// <summary>
        /// Used by CreateTable and GetTableScript. For example, a logicFile of DATA gives " ON
        /// [DATA]".
        /// </summary>
        internal override string GetLogicLocationString(string logicfile)
        {
            return " ON [" + logicfile + "]";
        }


        #region UsersAndRoles
        /// <summary>
        /// Every member in this region throws a plain Exception, except GetObjectPrivileges, which
        /// returns null. Callers that use these members must catch Exception.
        /// </summary>
        public override void createDbUser(string userName, string passwd, string bdName)
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override void DropDbUser(string userName)
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override string[] GetRolesNames()
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override DbRole[] GetRoles()
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override DataTable GetObjectPrivileges(string Object)
        {
            return null;
        }

        public override DbUser[] GetDbUser()
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override void AddRoleMember(string role, string username)
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override void DropRoleMember(string role, string username)
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override void CreateNewRole(string RoleName)
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override void DeleteRole(string RoleName)
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        public override void GrantRolePrivileges(string role, string Object, string[] privileges)
        {
            throw new Exception("Metodo no soportado en OleDb");
        }
        public override void RevokeRolePrivileges(string role, string Object, string[] privileges)
        {
            throw new Exception("Metodo no soportado en OleDb");
        }

        #endregion

    }
}
