/*
 * Defines the database-neutral layer for schema and security work, where subclasses chosen by the
 * two GetNewDbInfoProvider factories supply catalog queries and dialect pieces through the
 * abstract members. The concrete methods build DDL text for keys, indexes, columns and tables by
 * joining those dialect pieces (adjusted names, clustered keywords, storage location clauses,
 * native types). They run the text through the shared data manager, often raising its command
 * timeout first and setting it back to -1 afterwards. Role privileges travel as a DataTable:
 * getRole builds one row per object with a boolean per action, and SaveRole later turns edited
 * cells into grant and revoke calls.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Collections.Generic;

using Oracle.DataAccess.Client;
using Bratetia.Db_DataManager.DBInfoProvider;

namespace Bratetia.Db_DataManager
{
    public abstract class DbInfoProvider
    {

        /// <summary>
        /// Data manager that every generated script is executed through; Open and the timeout
        /// changes in the create and drop methods also act on it, so the setting is shared state
        /// across calls.
        /// </summary>
        internal DbDataManager data;

        public abstract void Refresh();

        internal abstract string GetLogicLocationString(string logicfile);
        internal abstract string getAdjustedName(string name);

        internal abstract string getDecorateTableName(string tablename);

        public abstract DbForeingKey GetFK(string table, string fkName);

        public abstract DbForeingKey[] GetTableFKs(string table);

        public abstract string GetDropIndexScript(DbIndex ix);

        public abstract DbIndex GetIndex(string table, string IndexName);

        public abstract DbIndex[] GetTableIndexes(string table);

        internal abstract string getClustered(bool cluster);

        public abstract bool ExistTable(string tablename);

        internal abstract string GetType(DbColumn t);

        public abstract DbColumn[] GetTableColumns(string tableName);

        public abstract string[] GetAllUserTableNames();

        public abstract DataTable[] GetAllUserTables();

        public abstract DataType[] GetNativeTypes();

        public abstract int CreateOrReplaceView(string name, string viewScript);

        public abstract string[] GetAllViewsNames();

        public abstract bool ExistView(string viewName);

        public abstract DbUser[] GetDbUser();

        public abstract void AddRoleMember(string role, string username);

        public abstract void DropRoleMember(string role, string username);

        public abstract void createDbUser(string userName, string passwd,  string bdName);
        public abstract void DropDbUser(string userName);

        public abstract string[] GetRolesNames();
        public abstract DbRole[] GetRoles();
        public abstract void CreateNewRole(string RoleName);
        public abstract void DeleteRole(string RoleName);

        public abstract DataTable GetObjectPrivileges(string Object);
        public abstract void GrantRolePrivileges(string role, string Object, string[] privileges);
        public abstract void RevokeRolePrivileges(string role, string Object, string[] privileges);

        /// <summary>
        /// Matches the manager's dbType against four names without regard to case, so "SqlServer"
        /// and "SQLSERVER" both give the SQL Server provider; any other value returns null, which
        /// callers must check.
        /// </summary>
        public static DbInfoProvider GetNewDbInfoProvider(DbDataManager data)
        {
            if (data.dbType.ToUpper() == "SQLSERVER")
            {
                return new SqlDbInfoProvider(data);
            }
            if (data.dbType.ToUpper() == "ORACLE")
            {
               return new OracleDbInfoProvider(data);
            }
             if (data.dbType.ToUpper() == "OLEDB")
             {
                return new OleDbInfoProvider(data);
             }

             if (data.dbType.ToUpper() == "SQLITE")
             {
                 return new SQLiteDbInfoProvider(data);
             }
            
            return null;
        }

        /// <summary>
        /// acept as parameter an IDbConnection
        /// and create an instance of DbInfoProvider 
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static DbInfoProvider GetNewDbInfoProvider(IDbConnection  c)
        {
           
            // Only SQL Server and Oracle connections are recognised here; every other connection
            // type, null included, falls through to a null result.
            if (c is SqlConnection)
            {
                return new SqlDbInfoProvider((SqlConnection)c);
            }
            if (c is OracleConnection)
            {
                return new OracleDbInfoProvider((OracleConnection)c);
            }
            
            return null;
        }
        

        public virtual void Open()
        {
            this.data.Open();
        }

        /// <summary>
        /// construye el script para generar la clave principal.
        /// </summary>
        /// <param name="pk"></param>
        /// <returns></returns>
        public string GetPKScript(DbPrimaryKey pk)
        {

            // For a key on table "orders" with column ID this yields "ALTER TABLE ORDERS ADD
            // CONSTRAINT <adjusted name> PRIMARY KEY <clustered text>(ID)". The table is
            // upper-cased, while the key name goes through the provider's getAdjustedName.
            String sql = "ALTER TABLE "+pk.Table.ToUpper()+" ADD CONSTRAINT "+getAdjustedName(pk.Name)+" PRIMARY KEY ";
            sql += getClustered(pk.Clustered);
            sql += addColumnsToKey(pk.Columns);
            // The storage location clause is added only for a non-empty FileGroup, and it comes
            // after the column list.
            if (pk.FileGroup != "")
            {
                sql += GetLogicLocationString(pk.FileGroup);
            }
            return sql;
        }

        /// <summary>
        /// Command timeout value applied while a primary key is created; subclasses may override
        /// it.
        /// </summary>
        internal virtual int GetDefaultTimeout()
        {
            return 70000;
        }

        public void CreatePrimaryKey(DbPrimaryKey pk)
        {
            string sql = GetPKScript(pk);
            // The timeout is raised only for this statement and then set back to -1, so later
            // commands run with that value again.
            data.DefaultCommandTimeOut = GetDefaultTimeout();
            data.ExecuteSql(sql);
            data.DefaultCommandTimeOut = -1;
        }

        public  string GetDropPKScript(DbPrimaryKey pk)
        {
             return "ALTER TABLE " + pk.Table.ToUpper() + " DROP CONSTRAINT "+getAdjustedName(pk.Name); 
        }




        public void DropPrimaryKey(DbIndex ix)
        {
            // The index is converted into a key with Clustered set to false, which does not matter
            // here because the drop script uses only the table and name.
            DbPrimaryKey pk = new DbPrimaryKey(ix.Name,ix.Table,ix.Columns,false,ix.FileGroup);
            this.DropPrimaryKey(pk);
        }
        public void DropPrimaryKey(DbPrimaryKey pk)
        {
            string sql = GetDropPKScript(pk);
            data.DefaultCommandTimeOut = 70000;
            data.ExecuteSql(sql);
            data.DefaultCommandTimeOut = -1;
        }

        /// <summary>
        /// Comparison uses DbForeingKey.Equals against every key read from the table. On a match
        /// the caller's object takes the database's constraint name, so a later drop script uses
        /// the real name even if the caller's name differed.
        /// </summary>
        public bool ExistFK(DbForeingKey fk) 
        {
            DbForeingKey[] fks = GetTableFKs(fk.Table);
            foreach (DbForeingKey rfk in fks)
            {
                if (fk.Equals(rfk))
                {
                    fk.Name = rfk.Name;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike ExistFK this checks only the name, ignoring case, and leaves the passed key
        /// unchanged.
        /// </summary>
        public bool ExistFKName(DbForeingKey fk)
        {
            DbForeingKey[] fks = GetTableFKs(fk.Table);
            foreach (DbForeingKey rfk in fks)
            {
                if (fk.Name.ToUpper() == rfk.Name.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }
        
        
         public void DropFK(DbForeingKey fk)
        {
            // ExistFK runs first so that fk.Name is replaced by the stored name before
            // GetDropFKScript reads it. A missing key throws an exception whose Source is
            // "FK_NOTEXIST", so callers can tell this case apart.
            if (this.ExistFK(fk))
            {
                string sql = this.GetDropFKScript(fk);
                data.DefaultCommandTimeOut = 70000;
                data.ExecuteSql(sql);
                data.DefaultCommandTimeOut = -1;
            }
            else
            {
                throw new Exception("no existe la restricción") { Source="FK_NOTEXIST"};
            }
        }

        public void CreateFK(DbForeingKey fk)
        {
            String sql =  GetFKScript(fk);
            data.DefaultCommandTimeOut = 70000;
            data.ExecuteSql(sql);
            data.DefaultCommandTimeOut = -1;
        }
       
        /// <summary>
        /// Example: table "det", name FK1, Check false, columns (A) referencing MASTER(ID), delete
        /// cascade gives "ALTER TABLE DET WITH NOCHECK ADD CONSTRAINT &lt;adjusted FK1&gt; FOREIGN
        /// KEY (A) REFERENCES MASTER(ID) ON DELETE CASCADE ". The referenced table is written as
        /// given, not upper-cased.
        /// </summary>
        public string GetFKScript(DbForeingKey fk)
        {
            
            String sql = "ALTER TABLE " + fk.Table.ToUpper() ;
            if (!fk.Check)
            {
                sql +=  " WITH NOCHECK " ;
            }
            sql += " ADD CONSTRAINT " + this.getAdjustedName(fk.Name) + " FOREIGN KEY ";
            
            sql += addColumnsToKey(fk.Columns) ;
            sql += " REFERENCES "+ fk.ReferencedTable;
                
            sql += addColumnsToKey(fk.ReferencedColumns);    
            if (fk.OnUpdateCascade)
            {
                sql += " ON UPDATE CASCADE ";
            }    
            if (fk.OnDeleteCascade)
            {
                sql +=  " ON DELETE CASCADE " ;
            }    
            return sql;
        }

        public string GetDropFKScript(DbForeingKey fk)
        {
            return "ALTER TABLE " + fk.Table.ToUpper() + " DROP CONSTRAINT " + this.getAdjustedName(fk.Name);
        }

        /// <summary>
        /// Joins the column names with commas and no spaces inside parentheses: ["A","B"] gives
        /// "(A,B)" and an empty array gives "()".
        /// </summary>
        private string addColumnsToKey(String[] columns)
        {
            string sql = "(";
            bool primero = true;
            foreach (String c in columns)
            {
                if (!primero)
                    sql += ",";
                primero = false;
                sql += c;
            }
            sql += ")";
            return sql;
        }

        /// <summary>
        /// A null index list from the provider counts as "no index"; names are compared without
        /// regard to case.
        /// </summary>
        public bool ExistIndexName(String ixName, string table)
        {
            DbIndex[] ixs = GetTableIndexes(table);
            if (ixs == null) return false;
            foreach (DbIndex ix in ixs)
            {
                if (ix.Name.ToUpper() == ixName.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matching uses DbIndex.Equals, not only the name, so an index with the same name but a
        /// different definition may count as absent.
        /// </summary>
        public bool ExistIndex(DbIndex ix)
        {
            DbIndex[] ixs = GetTableIndexes(ix.Table);
            if (ixs == null) return false;
            foreach (DbIndex rix in ixs)
            {
                if (ix.Equals(rix))
                {
                    return true;
                }
            }
            return false;
        }
        
         public void CreateIndex(DbIndex ix)
        {
            // Creating an index that already matches throws with Source "IX_EXIST". The timeout is
            // raised to 200000 only around this statement.
            if (!this.ExistIndex(ix))
            {
                string sql = this.GetIndexScript(ix);
                data.DefaultCommandTimeOut = 200000;
                data.ExecuteSql(sql);
                data.DefaultCommandTimeOut = -1;
            }
            else
            {
                throw new System.Exception("El indice ya existe") {Source="IX_EXIST"};
            }
        }

        public void DropIndex(DbIndex ix)
        {
            // The drop script comes from the provider because index drop syntax is
            // dialect-specific; a missing index throws a plain exception with no Source set.
            if (this.ExistIndex(ix))
            {
                string sql = this.GetDropIndexScript(ix);

                data.DefaultCommandTimeOut = 200000;
                data.ExecuteSql(sql);
                data.DefaultCommandTimeOut = -1;
            }
            else
            {
                System.Exception ex = new Exception("El indice no existe");
                throw ex;
            }
        }

        
        /// <summary>
        /// For a unique clustered index IX1 on T over A and B, this builds "CREATE  UNIQUE
        /// &lt;clustered text&gt; INDEX IX1 ON T(A,B)" followed by any location clause. Name and
        /// table go in as given, with no adjusting or upper-casing.
        /// </summary>
        public string GetIndexScript(DbIndex ix)
        {
            String sql = "";
            sql = "CREATE ";
            if (ix.Unique)
                sql += " UNIQUE ";
            if (ix.Clustered)
            {
                sql += getClustered(ix.Clustered);
            }
            sql += " INDEX " + ix.Name + " ON " + ix.Table + "(";
            // Each column after the first is preceded by a comma, and the closing parenthesis is
            // appended right after the last column.
            for (int i = 0; i < ix.Columns.Length; i++)
            {

                sql += ix.Columns[i];
                if (i < ix.Columns.Length -1)
                    sql += ",";
                else
                    sql += ")";
            }
            if (ix.FileGroup != "")
            {
                sql += GetLogicLocationString(ix.FileGroup);
            }
            return sql;
        }

        public int AddColumn(DataColumn dc)
        {
            // The DataColumn is first converted to a DbColumn, so both overloads share one script
            // builder; the result is whatever ExecuteSql returns.
            DbColumn c = DataColumnToDbColumn(dc);
            return this.AddColumn(c);
        }

        public int AddColumn(DbColumn dc)
        {
            string sql = GetAddColumnQuery(dc);
            return data.ExecuteSql(sql);
        }

        public int DropColumn(DataColumn dc)
        {
            DbColumn c = DataColumnToDbColumn(dc);
            return this.DropColumn(c);
        }

        public int DropColumn(DbColumn dc)
        {
            string sql = GetDropColumnQuery(dc);
            return data.ExecuteSql(sql);
        }

        private string GetDropColumnQuery(DbColumn dc)
        {
            return "ALTER TABLE " + dc.ParentTable + " DROP COLUMN " + dc.Name;
        }

        private string GetAddColumnQuery(DbColumn dc)
        {
            // The length check reads the native type string mapped from NetType, the .NET type name.
            string sql = "ALTER TABLE " + dc.ParentTable + " ADD COLUMN " + dc.Name + " " + data.GetNativeType(dc.NetType);
            // Only character types take a length: a positive Size such as 40 gives "(40)", and
            // zero or a negative Size gives "(255)".
            string strType = data.GetNativeTypeString(dc.NetType).ToString().ToUpper();
            if (strType == "VARCHAR" || strType == "CHAR" || strType == "VARCHAR2" || strType == "NVARCHAR" || strType == "NCHAR")
            {
                if (dc.Size > 0)
                    sql = sql + "(" + dc.Size + ")";
                else
                    sql += "(255)";
            }
            return sql;
        }

        private DbColumn DataColumnToDbColumn(DataColumn dc)
        {
            // The CLR type's full name is stored as the type, and MaxLength becomes Size; a
            // DataColumn with no set length reports -1, which the add script turns into 255.
            return new DbColumn(dc.ColumnName, dc.Table.TableName, dc.DataType.ToString(), 0) { Size = dc.MaxLength };
        }

        /// <summary>
        /// Create a table from a DataTable.
        /// </summary>
        /// <param name="dt">The table used to build the new table's schema.</param>
        /// <returns></returns>
        public int CreateTable(DataTable dt)
        {
            // The overloads below fill in defaults (table name from the DataTable, empty logic
            // file, no key) and all end in the four-argument CreateTable.
            return this.CreateTable(dt.TableName, dt);
        }
        public int CreateTable(DataTable dt, DbPrimaryKey key)
        {
            return this.CreateTable(dt.TableName, dt, key);
        }
        public int CreateTable(DataTable dt, string logicFile)
        {
            return this.CreateTable(dt.TableName, dt, logicFile,null);
        }
        public int CreateTable(string name, DataTable dt)
        {
            return this.CreateTable(name, dt, "",null);
        }
        public int CreateTable(string name, DataTable dt, DbPrimaryKey pk)
        {
            return this.CreateTable(name, dt, "", pk);
        }
        public virtual int CreateTable(string name, DataTable dt, string logicFile)
        {
            return CreateTable(name, dt, logicFile, null);
        }
        /// <summary>
        /// Create a table from a DataTable.
        /// </summary>
        /// <param name="name">The name of the table to create.</param>
        /// <param name="dt">The table used to build the new table's schema.</param>
        /// <returns></returns>
        public virtual int CreateTable(string name, DataTable dt,string logicFile, DbPrimaryKey pk)
        {
            // Script shape: CREATE TABLE name(col TYPE[(len)][ NOT NULL], ... [ ,CONSTRAINT pk
            // PRIMARY KEY (col, ...)])[location].
            String strSQL = "CREATE TABLE " + this.getDecorateTableName(name) + "(";
            String strType = "";
            String strSize = "";
            for (int i=0; i<dt.Columns.Count;i++)
            {
                // The native type name comes from the column's CLR full name, such as
                // "System.String", and is written in upper case.
                strType = data.GetNativeTypeString(dt.Columns[i].DataType.FullName).ToString();
                strSQL = strSQL +  dt.Columns[i].ColumnName + " " + strType.ToUpper() ;
                if (strType.ToUpper() == "VARCHAR" || strType.ToUpper() == "CHAR" || strType.ToUpper() == "VARCHAR2" || strType.ToUpper() == "NVARCHAR" || strType.ToUpper() == "NCHAR" )
                {
                    // Character columns use MaxLength when it is 1 or more; -1 or 0 falls back to
                    // 255, so a string column with MaxLength 50 gives "VARCHAR(50)" when that is
                    // the mapped name.
                    int ivalue = dt.Columns[i].MaxLength;
                    strSize = ivalue.ToString();
                    if (strSize == "" || strSize == "null" || Convert.ToInt32(strSize) < 1)
                        strSQL += "(255)";
                    else
                        strSQL = strSQL + "(" + dt.Columns[i].MaxLength.ToString() + ")";
                }
                if (!dt.Columns[i].AllowDBNull)
                    strSQL += " NOT NULL";

                // The primary key clause, when a key is given, goes after the last column and
                // before the closing parenthesis, so it is written as a table-level constraint.
                if (i == dt.Columns.Count - 1)
                    strSQL = strSQL + " " + this.AddPkScript(pk) + ")";
                else
                    strSQL += ", ";
            }
            // The location clause goes after the closing parenthesis and is added only when
            // logicFile is non-empty.
            if (logicFile != "")
            {
                strSQL += this.GetLogicLocationString(logicFile);
            }
            return data.ExecuteSql(strSQL);
        }

        /// <summary>
        /// A null key contributes nothing, so the table is created without a constraint. The key
        /// name is used as given, with no getAdjustedName call, unlike GetPKScript.
        /// </summary>
        private string AddPkScript(DbPrimaryKey pk)
        {
            if (pk == null)
            {
                return "";
            }
            // Every key column is written, so a composite key keeps all its columns.
            return string.Format(" ,CONSTRAINT {0} PRIMARY KEY {1}",pk.Name,addColumnsToKey(pk.Columns));
        }

        public int CreateTable(string tableName, DbColumn[] Columns, string logicFile)
        {
            string sql = GetTableScript(tableName, Columns, logicFile);
            return data.ExecuteSql(sql);
        }

        /// <summary>
        /// Unlike the DataTable path, the type of each column comes from the provider's GetType,
        /// names are upper-cased, and default values are written.
        /// </summary>
        public virtual string GetTableScript(string tableName, DbColumn[] Columns, string logicFile)
        {

            string sql = "CREATE TABLE " + this.getDecorateTableName(tableName) + " \n ( ";
            bool primero = true;
            for (int i = 0; i < Columns.Length; i++)
            {
                if (!primero) sql += ",";
                primero = false;
                sql += " \n ";
                DbColumn c = Columns[i];
                sql += c.Name.ToUpper() + " " + this.GetType(c) + " ";
                if (!c.Nullable) sql += " NOT NULL ";
                // Null and DBNull both mean no default; any other value is inserted through
                // ToString without quoting, so a text default must already carry its own quotes.
                if (c.DefaultValue != null && c.DefaultValue != System.DBNull.Value)
                {
                    sql += " DEFAULT " + c.DefaultValue.ToString();
                }
            }
            sql += ") \n";
            if (logicFile != "")
            {
                sql += this.GetLogicLocationString(logicFile);
            }
            return sql;
        }


        public string GetDropTableScript(string tablename)
        {
            // The table name is inserted as given, with no decoration or upper-casing.
            return " DROP TABLE " + tablename;
        }


        public void DropTable(string tablename)
        {
             this.data.ExecuteSql(GetDropTableScript(tablename));
        }

        /// <summary>
        /// Roles the user lost are dropped before new ones are added; both lists come from the
        /// DbUser, which tracks the change.
        /// </summary>
        public void SaveUserRoles(DbUser u)
        {
            string[] loses = u.GetLosesRoles();
            foreach (string loserol in loses)
            {
                this.DropRoleMember(loserol,u.UserName);
            }
            string[] added = u.GetAddedRoles();
            foreach (string addedrole in added)
            {
                this.AddRoleMember(addedrole,u.UserName);
            }
        }

        public void SaveRole(DbRole r)
        {
            // GetChanges returns null when nothing changed. Only rows in the Modified state are
            // handled, so added or deleted rows produce no grant or revoke.
            System.Data.DataTable dt = r.Privileges.GetChanges();
            if (dt != null)
            {
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    if (dr.RowState == System.Data.DataRowState.Modified)
                    {
                        processPrivilegesRow(dr,r.Name);
                    }
                }
            }
        }
         /// <summary>
         /// Busca lo cambiado y da los privilegios
         /// </summary>
        private void processPrivilegesRow(System.Data.DataRow dr, string role)
        {
            // Each column except OBJECT is one privilege. A cell whose current value differs from
            // its original is granted when now true and revoked when now false; for example SELECT
            // false to true with DELETE true to false grants [SELECT] and revokes [DELETE].
            List<string> addedPriv = new List<string>();
            List<string> lostPriv = new List<string>();
            string obj = "";
            foreach (System.Data.DataColumn dc in dr.Table.Columns)
            {
                if (dc.ColumnName.ToUpper() != "OBJECT")
                {
                    if (!object.Equals(dr[dc.ColumnName, System.Data.DataRowVersion.Current], dr[dc.ColumnName, System.Data.DataRowVersion.Original]))
                    {
                        if (System.Convert.ToBoolean(dr[dc.ColumnName, System.Data.DataRowVersion.Current]))
                        {
                            addedPriv.Add(dc.ColumnName);
                        }
                        else
                        {
                            lostPriv.Add(dc.ColumnName);
                        }
                    }
                }
                else
                {
                    if (dc.ColumnName.ToUpper() == "OBJECT")
                    {
                        obj = dr[dc.ColumnName].ToString();
                    }
                }
            }
            
            // Both calls run for every modified row, even when one of the lists is empty.
            GrantRolePrivileges(role, obj, addedPriv.ToArray());
            RevokeRolePrivileges(role, obj, lostPriv.ToArray());
        }

        /// <summary>
        /// Only the five supported action names are set to true; other names are skipped, and a
        /// null list leaves every privilege cell at its default.
        /// </summary>
        private System.Data.DataRow fillPrivilegesRow(string objectname, System.Data.DataRow dr, System.Collections.ArrayList priv)
        {
            dr["Object"] = objectname;
            if (priv != null)
            {
                foreach (string s in priv)
                {
                    if (supported(s))
                    {
                        dr[s] = true;
                    }
                }
            }
            
            return dr;
        }

        /// <summary>
        /// Checks the action against SELECT, UPDATE, DELETE, INSERT and EXECUTE without regard to
        /// case.
        /// </summary>
        private bool supported(string s)
        {
            if (s.ToUpper() == "SELECT"
                || s.ToUpper() == "UPDATE"
                || s.ToUpper() == "DELETE"
                || s.ToUpper() == "INSERT"
                || s.ToUpper() == "EXECUTE")
            {
                return true;
            }
            return false;
        }
        internal DbRole getRole(string rolename, System.Data.DataTable dt, string[] tables)
        {
            System.Data.DataTable rol = new System.Data.DataTable("Roles");

            rol.Columns.AddRange(DbRole.getRoleTableSquema());

            // Single quotes in the role name are doubled so the filter stays a valid expression.
            // Rows are sorted by Object, so all grants on one object sit next to each other and
            // can be grouped in one pass.
            System.Data.DataRow[] rows = dt.Select("Grantee ='" + rolename.Replace("'", "''") +"'", "Object");
            System.Collections.ArrayList actions = new System.Collections.ArrayList();
            System.Collections.ArrayList TablesListed = new System.Collections.ArrayList();
            
            if (rows.Length > 0)
            {
                // The first row starts the first group; each later row either adds a distinct
                // action to the current object or closes it into a role row and starts the next
                // object.
                string prevObject = rows[0]["Object"].ToString();
                TablesListed.Add(prevObject);
                actions.Add(rows[0]["Action"].ToString());

               for (int i = 1; i < rows.Length; i++)
               {
                  if (rows[i]["object"].ToString().ToUpper() == prevObject.ToUpper())
                  {
                     if (!(actions.Contains(rows[i]["Action"].ToString())))
                     {
                        actions.Add(rows[i]["Action"].ToString());
                     }
                  }
                  else
                  {
                     rol.Rows.Add(this.fillPrivilegesRow(prevObject, rol.NewRow(), actions));
                     actions.Clear();
                     prevObject = rows[i]["Object"].ToString();
                     TablesListed.Add(prevObject);
                     actions.Add(rows[i]["Action"].ToString());
                  }
               }

               // The last object's group is never closed inside the loop, so it is written here.
               rol.Rows.Add(this.fillPrivilegesRow(prevObject, rol.NewRow(), actions));
               actions.Clear();
            }
            // Tables with no grant for this role still get a row with all privileges unset, so the
            // role table lists every table that was passed in.
            foreach (string tablename in tables)
            {
               if (!TablesListed.Contains(tablename))
               {
                  rol.Rows.Add(this.fillPrivilegesRow(tablename, rol.NewRow(), null));
               }
            }
            // Accepting the changes makes the loaded values the originals, so later edits show as
            // Modified rows and SaveRole can turn them into grants and revokes.
            rol.AcceptChanges();
            return new DbRole(rolename, rol);
        }
    }
}
