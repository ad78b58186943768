/*
 * Reads Oracle schema metadata and builds view, index, role and grant statements through the
 * DbInfoProvider contract, using SQL against the data dictionary views via data.SelectInDataTable
 * and data.ExecuteSql. Text values placed inside quoted literals go through escapeLiteral, and
 * object names in GRANT, REVOKE and role DDL go through checkIdentifier. Foreign keys and indexes
 * are read in two steps: a list query yields names, then a query per name gathers the ordered
 * columns. Users and roles combine dba_users, dba_role_privs and dba_roles results in memory, and
 * built-in roles are filtered out of the role list.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Oracle.DataAccess.Client;

namespace Bratetia.Db_DataManager
{
    public class OracleDbInfoProvider:DbInfoProvider
    {
        /// <summary>
        /// Reuses an existing data manager for all queries.
        /// </summary>
        public OracleDbInfoProvider(DbDataManager Data)
        {
            data = Data;
        }

        /// <summary>
        /// Wraps the Oracle connection in a new OracleDataManager.
        /// </summary>
        public OracleDbInfoProvider(OracleConnection c)
        {
            data = new OracleDataManager(c);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a SQL string literal, e.g. O'Brien
        /// becomes O''Brien. A null input is returned as null, which C# concatenation turns into an
        /// empty string.
        /// </summary>
        private static string escapeLiteral(string value)
        {
            if (value == null)
                return value;
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Throws ArgumentException for an empty name, or for any part that is neither a
        /// double-quoted identifier without inner quotes nor made only of letters, digits, _, $ and
        /// #. With allowQualified, HR.EMP passes as two parts. Without it, the dot makes the name
        /// invalid. It returns the name unchanged so calls can be inlined.
        /// </summary>
        private static string checkIdentifier(string name, bool allowQualified)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("nombre de objeto vacío");
            string[] parts = allowQualified ? name.Split('.') : new string[] { name };
            foreach (string part in parts)
            {
                bool valid = part.Length > 0;
                // A quoted part must be longer than 2 characters. An empty "" therefore falls to
                // the character loop and fails on the quote character.
                if (valid && part.Length > 2 && part[0] == '"' && part[part.Length - 1] == '"')
                    valid = part.IndexOf('"', 1, part.Length - 2) == -1;
                else
                    foreach (char c in part)
                        if (!(char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#'))
                            valid = false;
                if (!valid)
                    throw new ArgumentException(string.Format("nombre de objeto no válido: {0}", name));
            }
            return name;
        }

        /// <summary>
        /// Joins the referential constraint ('R') to the index whose name equals its
        /// r_constraint_name, and pairs constraint and index columns by position. So a key is found
        /// only when the referenced constraint's index shares its name. Both names are upper-cased
        /// before matching. Rows come back in column order for ConvertToDbForeingKey.
        /// </summary>
        public override DbForeingKey GetFK(string table, string fkName)
        {
            string sql = " select a.constraint_name as FK_NAME,a.TABLE_NAME as MAINTABLE,b.TABLE_NAME as KEYSTABLE,"+
                          " c.column_name MAINCOLUMN, d.column_name  KEYCOLUMN,c.position COLUMNORDER  "+
                         " from user_constraints a,user_indexes b, user_cons_columns c, user_ind_columns d  where  constraint_type = 'R' "+
                         " and a.constraint_name = '" + escapeLiteral(fkName.ToUpper())+"' and a.TABLE_NAME = '"+escapeLiteral(table.ToUpper())+"'"+
                         " and c.constraint_name = a.constraint_name  and a.r_constraint_name = b.index_name " +
                         " and b.index_name      = d.index_name and c.Position = d.column_position "+
                         " order by COLUMNORDER ";
            DataTable dt = data.SelectInDataTable(sql);
            return ConvertToDbForeingKey(dt);
        }

        /// <summary>
        /// Runs one query for the constraint names and then one GetFK query per key. The array is
        /// sized by the name count.
        /// </summary>
        public override DbForeingKey[] GetTableFKs(string table)
        {
            string sql = " select a.constraint_name as FK_NAME,a.TABLE_NAME as MAINTABLE " +
                         " from user_constraints a  where  constraint_type = 'R' " +
                         " and a.TABLE_NAME = '" + escapeLiteral(table.ToUpper()) + "' ";
            DataTable dt = data.SelectInDataTable(sql);
            DbForeingKey[] array_fks = new DbForeingKey[dt.Rows.Count];
            int i = 0;
            foreach (DataRow dr in dt.Rows)
            {
                array_fks[i]=GetFK(table.ToUpper(),dr["FK_NAME"].ToString().ToUpper());
                i++;
            }
            return array_fks;
        }

        /// <summary>
        /// The first row supplies the table, referenced table and key name. Each row adds one
        /// column pair at index i, so the arrays follow the ORDER BY of GetFK. With no rows, the
        /// column arrays are empty and the other fields keep whatever the parameterless constructor
        /// set.
        /// </summary>
        private DbForeingKey ConvertToDbForeingKey(DataTable dt)
        {
            DbForeingKey fk = new DbForeingKey();
            int i = 0;
            string[] cols;
            string[] refCols;

            cols=new string[dt.Rows.Count];
            refCols=new string[dt.Rows.Count];

            foreach (DataRow dr in dt.Rows)
            {
                if (i == 0)
                {
                    fk.Table = dr["maintable"].ToString();
                    fk.ReferencedTable = dr["keystable"].ToString();
                    fk.Name = dr["fk_name"].ToString();
                }
                cols[i] = dr["maincolumn"].ToString();
                refCols[i] = dr["keycolumn"].ToString();
                i++;
            }
            fk.Columns=cols;
            fk.ReferencedColumns = refCols;
            return fk;
        }

        /// <summary>
        /// The NombreVista placeholder is replaced with the view name, and the script is appended.
        /// For example, V_X gives "CREATE OR REPLACE VIEW V_X AS " followed by the query.
        /// </summary>
        public override int CreateOrReplaceView(string name, string viewScript)
        {
            String sql;
            sql = "CREATE OR REPLACE VIEW NombreVista AS ";
            sql = sql.Replace("NombreVista", name) + viewScript;
            return (data.ExecuteSql(sql));
        }

        /// <summary>
        /// user_views lists only views owned by the connected schema.
        /// </summary>
        public override string[] GetAllViewsNames()
        {
            List<string> views = new List<string>();
            DataTable dt = data.SelectInDataTable("Select View_Name from user_views");
            foreach (DataRow dr in dt.Rows)
            {
                views.Add(dr["View_Name"].ToString());
            }
            return (views.ToArray());
        }

        /// <summary>
        /// The comparison is exact, and Oracle stores unquoted names in upper case, so a lower-case
        /// name finds nothing. The result is true only for exactly one row.
        /// </summary>
        public override bool ExistView(string viewName)
        {
            DataTable dt = data.SelectInDataTable("Select View_Name from user_views where View_Name = '"+escapeLiteral(viewName)+"'");
            return (dt.Rows.Count==1);
        }

        internal override string getAdjustedName(string name)
        {
            return getAdjustedName(name, 30);
        }

        /// <summary>
        /// Cuts the name to its first `lenght` characters. A 35-character name keeps its first 30,
        /// and shorter names are returned unchanged.
        /// </summary>
        private string getAdjustedName(string name,int lenght)
        {
            if (name.Length > lenght)
                name = name.Substring(0, lenght);
            return name;
        }

        /// <summary>
        /// Only NORMAL indexes count, so other index types are not found. A missing index throws an
        /// Exception. The column list is then read by GetDbIndex.
        /// </summary>
        public override DbIndex GetIndex(string table, string IndexName)
        {
            string sql = "SELECT INDEX_NAME,UNIQUENESS from user_indexes " +
                         "where index_type='NORMAL' and UPPER(table_name)='" + escapeLiteral(table.ToUpper()) + "'and UPPER(index_name)='" + escapeLiteral(IndexName.ToUpper()) + "'";
            DataTable dt = data.SelectInDataTable(sql);
            DbIndex ix=null;
            if (dt!=null && dt.Rows.Count!=0)
            {
                bool isUnique = dt.Rows[0]["UNIQUENESS"].ToString().ToUpper() == "UNIQUE";
                ix = GetDbIndex(table,IndexName,isUnique);
            }
            else
                throw new Exception(string.Format("no existe el indice {0} en la tabla {1}", IndexName, table));
            return ix;
        }

        /// <summary>
        /// Columns are ordered by column_position to keep the index key order. The DbIndex is
        /// always built with clustered false and an empty string argument.
        /// </summary>
        private DbIndex GetDbIndex(string table, string IndexName, bool unique)
        {
            string sql = "select column_name from user_ind_columns where UPPER(index_name)='"+escapeLiteral(IndexName.ToUpper())+"' "+
                "and UPPER(table_name)='"+escapeLiteral(table.ToUpper())+"' order by column_position";
            DataTable dt = data.SelectInDataTable(sql);
            string[] cols=new string[dt.Rows.Count];
            for (int i = 0; i < cols.Length; i++)
                cols[i] = dt.Rows[i]["column_name"].ToString();

            return new DbIndex(IndexName, table, cols, unique, false, "");
        }

        /// <summary>
        /// One query returns the index names and uniqueness for the table. Then GetDbIndex runs one
        /// column query per index, using the upper-cased name.
        /// </summary>
        public override DbIndex[] GetTableIndexes(string table)
        {
            string sql = "SELECT INDEX_NAME,UNIQUENESS from user_indexes where index_type='NORMAL' and UPPER(table_name)='" + escapeLiteral(table.ToUpper()) + "'";
            DataTable dt = data.SelectInDataTable(sql);
            List<DbIndex> ixs = new List<DbIndex>();
            if (dt != null || dt.Rows.Count != 0)
            {
                string indexName;
                bool unique;
                DbIndex ix;
                foreach (DataRow dr in dt.Rows)
                {
                    indexName = dr["INDEX_NAME"].ToString().ToUpper();
                    unique = dr["UNIQUENESS"].ToString().ToUpper() == "UNIQUE";
                    ix = GetDbIndex(table,indexName,unique);
                    ixs.Add(ix);
                }   
            }
            else
                return null;
            return ixs.ToArray();
        }

        public override string GetDropIndexScript(DbIndex ix)
        {
            return " DROP INDEX  " + ix.Name;
        }

        /// <summary>
        /// Returns a single space so surrounding DDL keeps its spacing with no clustering keyword.
        /// </summary>
        internal override string getClustered(bool cluster)
        {
            return " ";
        }

        //Obtiene la definición de tipos para la sentencia alter table o create table
        internal override string GetType(DbColumn t)
        {
            // Type names containing CHAR (CHAR, VARCHAR2, NVARCHAR2) get (Size), or (255) when
            // Size is 0 or less. NUMBER gets (Precision[,Scale]) only when Precision is above 0,
            // so an unspecified NUMBER stays plain. For example, Precision 10 and Scale 0 give
            // "NUMBER(10)".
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
            if (t.Type.ToUpper().IndexOf("NUMBER") != -1 && t.Precision > 0)
            {
                s += "(" + t.Precision.ToString();
                if (t.Scale > 0)
                    s += "," + t.Scale.ToString();
                s += ")";
            }
            return s;
        }


        public override DbColumn[] GetTableColumns(String tableName)
        {
            List<DbColumn> cols = new List<DbColumn>();
            // table_name is matched exactly, so the name must be in the dictionary's stored case.
            String sql = "select * from  user_tab_columns where table_name = '" + escapeLiteral(tableName) + "' ORDER BY COLUMN_ID";
            DataTable dt = data.SelectInDataTable(sql);
            foreach (DataRow dr in dt.Rows)
            {
                DbColumn col = new DbColumn();
                col.Name = dr["Column_name"].ToString();
                col.Nullable = (dr["nullable"].ToString()=="Y");
                col.Order = Convert.ToInt32(dr["Column_id"]);
                col.ParentTable = tableName;
                // data_default is stored as the raw cell object, which can be DBNull.
                col.DefaultValue = dr["data_default"];
                col.Type = dr["Data_type"].ToString();
                int precision = 0;
                // data_precision and data_scale are empty for types without them, so TryParse
                // fails and the DbColumn keeps its own value. The same variable is reused for
                // scale.
                if (Int32.TryParse(dr["data_precision"].ToString(), out precision))
                    col.Precision = precision;
                if (Int32.TryParse(dr["data_scale"].ToString(), out precision))
                    col.Scale = precision;
                col.Size = Convert.ToInt32(dr["Data_Length"]);
                string min = "";
                string max = "";
                // Only the min and max outputs are used. The return value is discarded, so
                // col.Type keeps the Oracle type name.
                data.GetNetType(col.Type, out min, out max);
                col.MaxValue = max;
                col.MinValue = min;
                cols.Add(col);
            }
            return cols.ToArray();
        }

        public override String[] GetAllUserTableNames()
        {
            List<String> names = new List<String>();
            DataTable dt = data.SelectInDataTable("Select Table_Name from user_Tables");

            foreach (DataRow dr in dt.Rows)
            {
                names.Add(dr["Table_Name"].ToString());
            }

            return names.ToArray();
        }

        /// <summary>
        /// Issues one GetTableEsquema call per table returned by GetAllUserTableNames.
        /// </summary>
        public override DataTable[] GetAllUserTables()
        {
            String[] names = GetAllUserTableNames();
            DataTable[] tables = new DataTable[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                tables[i] = data.GetTableEsquema(names[i]);
            }
            return tables;
        }

        /// <summary>
        /// Indica si una tabla existe en la base de datos
        /// </summary>
        /// <returns></returns>
        public override bool ExistTable(string tablename)
        {
            // Loads every table name on each call and compares case-sensitively against the given
            // name.
            String[] tablenames = GetAllUserTableNames();
            foreach (String s in tablenames)
            {
                if (s == tablename)
                {
                    return true;
                }
            }
            return false;
        }

        public override DataType[] GetNativeTypes()
        {
            // Number is the only entry with the first and third flags set. The character types
            // share the fourth flag.
            return new DataType[]{
                new DataType("Date",false,true,false,false,true),
                new DataType("Number",true,true,true,false,true),
                new DataType("Blob",false,true,false,false,true),
                new DataType("NVarchar2",false,true,false,true,true),
                new DataType("Varchar2",false,true,false,true,true),
                new DataType("Char",false,true,false,true,true)
                };
        }

        public override void Refresh()
        {
        }

        internal override string getDecorateTableName(string tablename)
        {
            return tablename;
        }

        /// <summary>
        /// For example, a logicfile of USERS gives " TABLESPACE USERS".
        /// </summary>
        internal override string GetLogicLocationString(string logicfile)
        {
            return " TABLESPACE " + logicfile;
        }


        /// <summary>
        /// Selects this user's rows from the user-role table. A user with no roles still has one
        /// outer-join row whose null Granted_Role becomes an empty string in the list.
        /// </summary>
        private DbUser getUser(string username, DataTable dtRoles)
        {
            DataRow[] roles = dtRoles.Select("Username='" + username+"'");
            List<string> auxRoles = new List<string>();
            foreach (DataRow auxrole in roles)
            {
                auxRoles.Add(auxrole["Granted_Role"].ToString());
            }
            return new DbUser(username, auxRoles);
        }

        #region UsersAndRoles
        /// <summary>
        /// First query: open accounts in DEFAULT_CONSUMER_GROUP. Second query: user and role pairs,
        /// where the (+) outer join keeps users without roles and GROUP BY removes duplicate pairs.
        /// The pairs are loaded once and filtered per user by getUser.
        /// </summary>
        public override DbUser[] GetDbUser()
        {
            string sql = "select * from dba_users where initial_rsrc_consumer_group = 'DEFAULT_CONSUMER_GROUP' and account_status = 'OPEN'";
            DataTable dt = data.SelectInDataTable(sql);
            sql = " SELECT u.username, r.granted_role "+
                  " FROM sys.dba_users u, sys.dba_role_privs r "+
                  " WHERE u.username = r.grantee (+)	GROUP BY u.username, r.granted_role ";
            DataTable dtUsuRoles = data.SelectInDataTable(sql);
            DbUser[] users = new DbUser[dt.Rows.Count];
            int i=0;
            foreach (DataRow dr in dt.Rows)
            {
                users[i]=getUser(dr["username"].ToString(),dtUsuRoles);
                i++;
            }
            return users;
        }

        public override DataTable GetObjectPrivileges(string Object)
        {
            return null;
        }


        /// <summary>
        /// Both names must be single unqualified identifiers, as enforced by checkIdentifier.
        /// </summary>
        public override void AddRoleMember(string role, string username)
        {
            data.ExecuteSql("GRANT " + checkIdentifier(role, false) + " TO  " + checkIdentifier(username, false));
        }

        public override void DropRoleMember(string role, string username)
        {
            data.ExecuteSql("REVOKE " + checkIdentifier(role, false) + " FROM  " + checkIdentifier(username, false));
        }

        /// <summary>
        /// The privilege words are joined with commas as given, and only the object and role are
        /// checked. For example, SELECT and INSERT on HR.EMP for role R give "GRANT SELECT,INSERT
        /// ON HR.EMP TO R". An empty array executes nothing.
        /// </summary>
        public override void GrantRolePrivileges(string role, string Object, string[] privileges)
        {
            string sql = "GRANT ";
            bool first = true;
            if (privileges.Length > 0)
            {
                foreach (string priv in privileges)
                {
                    if (first == false)
                        sql += ",";
                    first = false;
                    sql += priv;
                }
                sql += " ON " + checkIdentifier(Object, true) + " TO " + checkIdentifier(role, false);
                data.ExecuteSql(sql);
            }
        }

        /// <summary>
        /// Builds the same comma-joined list as GrantRolePrivileges, with FROM instead of TO.
        /// Nothing runs for an empty array.
        /// </summary>
        public override void RevokeRolePrivileges(string role, string Object, string[] privileges)
        {
            if (privileges.Length > 0)
            {
                string sql = "REVOKE ";
                bool first = true;
                foreach (string priv in privileges)
                {
                    if (first == false)
                        sql += ",";
                    first = false;
                    sql += priv;
                }
                sql += " ON " + checkIdentifier(Object, true) + " FROM " + checkIdentifier(role, false);
                data.ExecuteSql(sql);
            }
        }

        public override void createDbUser(string userName, string passwd, string bdName)
        {
            throw new Exception("Método no soportado en oracle");
        }

        public override void DropDbUser(string userName)
        {
            throw new Exception("Método no soportado en oracle");
        }

        /// <summary>
        /// Upper-case built-in role names that GetRolesNames leaves out. A new list is built on
        /// every call.
        /// </summary>
        private List<string> nonPublicRoles()
        {
            return new List<string>(new string[]{
            "CONNECT",
            "DBA",
            "RESOURCE",
            "SELECT_CATALOG_ROLE",
            "EXECUTE_CATALOG_ROLE",
            "DELETE_CATALOG_ROLE",
            "EXP_FULL_DATABASE",
            "IMP_FULL_DATABASE",
            "RECOVERY_CATALOG_OWNER",
            "GATHER_SYSTEM_STATISTICS",
            "LOGSTDBY_ADMINISTRATOR",
            "AQ_ADMINISTRATOR_ROLE",
            "AQ_USER_ROLE",
            "GLOBAL_AQ_USER_ROLE",
            "OEM_MONITOR",
            "HS_ADMIN_ROLE",
            "WKUSER",
            "WM_ADMIN_ROLE",
            "JAVAUSERPRIV",
            "JAVAIDPRIV",
            "JAVASYSPRIV",
            "JAVADEBUGPRIV",
            "EJBCLIENT",
            "JAVA_ADMIN",
            "JAVA_DEPLOY",
            "CTXAPP",
            "XDBADMIN",
            "AUTHENTICATEDUSER",
            "OLAP_DBA"
        });
        }

        /// <summary>
        /// Each role is compared upper-cased against the excluded list, and kept roles are returned
        /// in the casing from dba_roles.
        /// </summary>
        public override string[] GetRolesNames()
        {
            List<string> nonPublics = nonPublicRoles();
            List<string> roles = new List<string>();
            string sql = "SELECT * FROM dba_roles";
            DataTable dt = data.SelectInDataTable(sql);
            foreach (DataRow dr in dt.Rows)
            {
                if (!nonPublics.Contains(dr["Role"].ToString().ToUpper()))
                    roles.Add(dr["role"].ToString());
            }
            return roles.ToArray();
        }

        /// <summary>
        /// Privileges and table names are loaded once and shared across the getRole call made for
        /// each role name.
        /// </summary>
        public override DbRole[] GetRoles()
        {
            string[] roleNames = GetRolesNames();
            DataTable auxPrivs = getPrivileges();
            string[] tablenames = GetAllUserTableNames();
            List<DbRole> roles = new List<DbRole>();
            foreach (string rolename in roleNames)
            {
                roles.Add(getRole(rolename, auxPrivs, tablenames));
            }
            return (roles.ToArray());
        }

        private DataTable getPrivileges()
        {
            // Aliases the columns to grantee, Object and Action for in-memory lookup.
            return data.SelectInDataTable(" SELECT grantee, table_name as Object, privilege as Action FROM user_tab_privs");        
        }


        /// <summary>
        /// The role name must be one unqualified identifier. checkIdentifier throws before anything
        /// is executed otherwise.
        /// </summary>
        public override void CreateNewRole(string RoleName)
        {
            data.ExecuteSql(" CREATE ROLE " + checkIdentifier(RoleName, false));
        }

        public override void DeleteRole(string RoleName)
        {
            data.ExecuteSql(" DROP ROLE " + checkIdentifier(RoleName, false));
        }

        #endregion
    }
}
