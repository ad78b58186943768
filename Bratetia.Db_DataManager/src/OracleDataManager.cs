#region

using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using Oracle.DataAccess.Client;
using System.IO;


#endregion

namespace Bratetia.Db_DataManager
{
    public class OracleDataManager : DbDataManager
    {

        private ArrayList SystemTableSpace;
        private int maxInsertArray=1000;

        public OracleDataManager(string server, string user, string password)
            : this(ConnectionStringBuilder(server, user, password))
        {
        }


        public OracleDataManager(string strConnString)
            : this(new OracleConnection(strConnString))
        {
        }

        private OracleTransaction transaction;

        public int digitosEnteros = 12;
        public int digitosDecimales=4;

        public OracleDataManager(IDbConnection conn) : base(conn)
        {
            _dbType = "Oracle";
            if (ICon.State != ConnectionState.Open)
            {
                Open();
            }
        }
        public static OracleDataManager FactoryFromUserPassword(string server, string user, string password)
        {
            return new OracleDataManager(server, user, password);
        }
        public static OracleDataManager FactoryFromSPI(string server)
        {
            string strConn = ConnectionStringBuilder(server);
            return new OracleDataManager(strConn);
        }


        /// <summary>
        /// Requires ORACLE_HOME to be set to an existing directory; otherwise an exception is
        /// thrown before any connection is built.
        /// </summary>
        private static string ConnectionStringBuilder(string server, string user, string password)
        {

            string oraHome = Environment.GetEnvironmentVariable("ORACLE_HOME");
            if (oraHome != null && oraHome.Length > 0 && Directory.Exists(oraHome))
            {
                // Values are concatenated unescaped, so a ';' in server, user or password changes
                // the connection string.
                return "data source=" + server + ";User Id=" + user + ";password=" + password;
            }
            else
            {
                throw new Exception("No se puede crear una conexión a la BD Oracle. La variable de entorno ORACLE_HOME no está definida o no apunta a un directorio");
            }
        }

        private static string ConnectionStringBuilder(string server)
        {

            string oraHome = Environment.GetEnvironmentVariable("ORACLE_HOME");
            if (oraHome != null && oraHome.Length > 0 && Directory.Exists(oraHome))
            {
                // Integrated login: no user or password is placed in the connection string.
                return "data source=" + server + ";Integrated Security=SSPI;";
            }
            else
            {
                throw new Exception("No se puede crear una conexión a la BD Oracle. La variable de entorno ORACLE_HOME no está definida o no apunta a un directorio");
            }
        }


        public override DbInfoProvider GetNewDbInfoProvider()
        {
            if (infoProvider == null)
                infoProvider = new OracleDbInfoProvider(this);
            return infoProvider;
        }
        public override string GetServer()
        {
            return ((OracleConnection)ICon).DataSource;
        }

        /// <summary>
        ///     This method begins a transaction.
        /// </summary>
        public override void BeginTransaction()
        {
            // Only one transaction is tracked; a second call replaces the stored reference without
            // ending the first.
            transaction = ((OracleConnection)ICon).BeginTransaction();

        }

        /// <summary>
        ///     This method commits a transaction to the database.
        /// </summary>
        public override void CommitTransaction()
        {
            if (transaction != null)
            {
                transaction.Commit();
                // Cleared after commit so a later Commit or Rollback without a new Begin does
                // nothing.
                transaction = null;
            }
        }

        /// <summary>
        ///     This method rollbacks a transaction to the database.
        /// </summary>
        public override void RollbackTransaction()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        /// <summary>
        /// Builds one GRANT statement per privilege for the given name; the name is concatenated as
        /// is, so callers check it first.
        /// </summary>
        private static ArrayList getGrants(string name)
        {
            return new ArrayList
                       {
                           "GRANT ALTER ANY INDEX TO " + name, "GRANT ALTER ANY TABLE TO " + name,
                           "GRANT CREATE ANY INDEX TO " + name, "GRANT CREATE TABLE TO " + name,
                           "GRANT CREATE ANY TRIGGER TO " + name, "GRANT CREATE VIEW TO " + name,
                           "GRANT CREATE TRIGGER TO " + name, "GRANT CREATE ANY PROCEDURE TO " + name,
                           "GRANT DELETE ANY TABLE TO " + name, "GRANT DROP ANY TABLE TO " + name,
                           "GRANT DROP ANY TRIGGER TO " + name, "GRANT DROP ANY VIEW TO " + name,
                           "GRANT EXECUTE ANY PROCEDURE TO " + name, "GRANT SELECT ANY TABLE TO " + name,
                           "GRANT INSERT ANY TABLE TO " + name, "GRANT UPDATE ANY TABLE TO " + name,
                           "GRANT CONNECT TO " + name
                       };
        }

        /// <summary>
        /// True only for a non-empty name starting with a letter and holding only letters, digits,
        /// '_', '$' and '#'; char.IsLetter also accepts non-ASCII letters.
        /// </summary>
        private static bool isSimpleIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name) || !char.IsLetter(name[0]))
                return false;
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '$' && c != '#')
                    return false;
            }
            return true;
        }

        public static DbDataManager CreateNewUser(string server, string adminuser, string adminpasswd, string username,
                                                  string password)
        {
            // The user name is concatenated into CREATE USER and the GRANT statements, so only a
            // letter followed by letters, digits, '_', '$' or '#' is accepted.
            if (!isSimpleIdentifier(username))
                throw new ArgumentException("Nombre de usuario no válido: " + username, "username");
            // The password is placed inside double quotes in IDENTIFIED BY, so it may not be empty
            // or contain a double quote.
            if (string.IsNullOrEmpty(password) || password.IndexOf('"') >= 0)
                throw new ArgumentException("Contraseña no válida", "password");

            var sql = " CREATE USER " + username;
            sql += " IDENTIFIED BY \"" + password + "\"";
           
            DbDataManager con = null;
            // The admin connection runs CREATE USER and every grant, then is closed and disposed
            // before a new connection is opened as the created user, which is returned open to the
            // caller.
            con = new OracleDataManager(server, adminuser, adminpasswd);
            con.Open();
            con.ExecuteSql(sql); 
            var gransts = getGrants(username);
            foreach (string grant in gransts)
                con.ExecuteSql(grant);

            con.Close();
            con.ICon.Dispose();
            con.ICon = null;
            con = null;

            con = new OracleDataManager(server, username, password);
            con.Open();
            return con;
        }
        public override void DropDataBase(string dbName)
        {
            throw new Exception("Método no implementado en oracle");
        }

        public override DbDataManager Clone(bool open)
        {
            OracleDataManager db = new OracleDataManager(strConnString);
            if (open)
                db.Open();
            return db;
        }

        /// <summary>
        /// With no connection a new one is built from strConnString; with an existing one it is
        /// closed first, so Open always reopens rather than failing on an already open connection.
        /// </summary>
        public override void Open()
        {
            if (ICon == null)
            {
                ICon = new OracleConnection();
                ICon.ConnectionString = strConnString;
            }
            else
                this.Close();
            ICon.Open();
        }

        public override IDataAdapter CreateDataAdapter(string sql)
        {
            return new OracleDataAdapter(sql, (OracleConnection)ICon);
        }

        public override IDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            return new OracleDataAdapter((OracleCommand)cmd);
        }

        public override int UpdateTableBD(DataTable dt, IDataAdapter da)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Caracter que se indica antes del nombre del argumento del SP.
        /// Para PostgreSQL es "@"
        /// </summary>
        /// <returns>caracter que delimita un parámetro</returns>
        internal override string GetArgDelimiterForSP()
        {
            return ":";
        }

        /// <summary>
        /// Caracter que se indica antes del nombre de la columna
        /// </summary>
        internal override string GetColDelimiterForSP()
        {
            return "";
        }

        internal override string DecorateColumnName(string rawColumnName)
        {
            return rawColumnName;
        }


        /// <summary>
        /// Convierte un campo tipo fecha en string segun el dbms al que estamos conectados
        /// </summary>
        /// <param name="dt">Campo de tipo fecha</param>
        public override string ConvertDateTimeToString(DateTime dt)
        {
            // The date is formatted as day/month/year with a 24 hour clock, matching the TO_DATE
            // mask; fractional seconds are dropped.
            string basic= "TO_DATE('" + dt.ToString("dd/MM/yyyy") + " " + dt.ToString("HH:mm:ss") + "','DD/MM/YYYY HH24:MI:SS') ";
            
            return basic;
        }

        internal override void AddParameter(IDbCommand cmd, string netType, string paramName, object val)
        {
            ((OracleCommand)cmd).BindByName = true;
            OracleParameter param = new OracleParameter();
            // For "System.Object" the Oracle type comes from the runtime type of val, so val must
            // not be null here.
            if (netType == "System.Object")
            {
                param.OracleDbType = (OracleDbType)GetNativeType(val.GetType().ToString());
            }
            else
            {
                param.OracleDbType = (OracleDbType)GetNativeType(netType);
            }
            param.Value = val;
            param.ParameterName = GetColDelimiterForSP() + paramName;
            param.SourceColumn = paramName;

            cmd.Parameters.Add(param);

        }
        /// <summary>
        /// Agrega un parámetro a un comando a ejecutar en el SP.
        /// </summary>
        /// <param name="cmd">Objeto con el comando actual</param>
        /// <param name="netType">Tipo del parámetro</param>
        /// <param name="paramName">Nombre del parámetro</param>
        /// <param name="val">Valor del parámetro</param>
        /// <param name="pd">Entrada o Salida</param>
        internal override void AddParameterSP(IDbCommand cmd, string netType, string paramName, object val, ParameterDirection pd)
        {
            ((OracleCommand)cmd).BindByName = true;
            OracleParameter param = new OracleParameter();
            if (netType == "System.Object")
            {
                param.OracleDbType = (OracleDbType)GetNativeType(val.GetType().ToString());
            }
            else
            {
                param.OracleDbType = (OracleDbType)GetNativeType(netType);
            }
            param.ParameterName = GetColDelimiterForSP() + paramName;
            param.Direction = pd;
            // Output strings need a buffer size; 32767 is the PL/SQL VARCHAR2 maximum.
            if (param.OracleDbType == OracleDbType.Varchar2 && param.Direction != ParameterDirection.Input)
            {
                param.Size = 32767;
            }
            // Only input and input/output parameters get a value; output and return parameters are
            // filled by the call.
            if (param.Direction == ParameterDirection.Input || param.Direction == ParameterDirection.InputOutput)
            {
                param.Value = val;
            }
            cmd.Parameters.Add(param);
        }

        public override string getAdjustedName(string name)
        {
            // 30 characters is the default cut for names: a 35 character name keeps its first 30.
            return getAdjustedName(name, 30);
        }

        /// <summary>
        /// proporciona un nombre adecuado a los límites de la base de datos oracle
        /// </summary>
        /// <param name="name">nombre a ajustar</param>
        /// <param name="lenght">tamaño máximo</param>
        public override string getAdjustedName(string name, int lenght)
        {
            if (name.Length > lenght)
            {
                name = name.Substring(0, lenght);
            }
            return name;
        }
        /// <summary>
        /// Insertar de forma masiva. En este caso todos los valores se meten en un array. Ojo: el array consume mucha memoria
        /// Ojo. Permite insertar con un comando mucho más rapido que los insert consecutivos
        /// en el array va primer la fila y luego los datos de las columnas
        /// En el caso del oracle no puede insertar todo de una vez, hay que trocearlo en partes
        /// </summary>
        /// <param name="sql">comando de insert an ejecutar</param>
        /// <param name="parametersValue">Array de datos Ej {{121.22,"asdasd"},{213.32,"xcvzxc"}}</param>
        /// <param name="netType">Array con los netTypes de los valores</param>
        public override int InsertArray(string sql, object[] parametersValue, string[] netType)
        {
            // Parameters are named P0, P1, ... in column order, so the SQL must use @P0, @P1, ...
            // (or :P0, :P1, ...) in that order.
            string[] parametersName = new string[netType.Length];
            for (int i = 0; i < netType.Length; i++)
            {
                parametersName[i] = "P" + i;
            }
            return InsertArray(sql, parametersName, parametersValue, netType);
        }

        /// <summary>
        /// Insertar de forma masiva. En este caso todos los valores se meten en un array.
        /// Ojo. Permite insertar con un comando mucho más rapido que los insert consecutivos
        /// en el array va primer la fila y luego los datos de las columnas
        /// </summary>
        /// <param name="sql">comando de insert an ejecutar</param>
        /// <param name="parametersValue">Array de datos</param>
        /// <param name="netType">Array con los netTypes de los valores</param>
        /// <param name="parametersName">Array con los nombre de los parámetros</param>
        public override int InsertArray(string sql, string[] parametersName, object[] parametersValue, string[] netType)
        {
            int i, j, k;

            int blockSize = 0;
            object[] mObjs = null;

            OracleCommand cmd = (OracleCommand)ICon.CreateCommand();
            string delimiter = GetArgDelimiterForSP();
            // Callers write parameters with "@"; every "@" in the text, including any inside
            // string literals, is turned into Oracle's ":" bind prefix.
            sql = sql.Replace("@", delimiter);
            cmd.CommandText = sql;

            int numOfBlock = 0;
            int indexIni = 0;
            int indexEnd = 0;
            int totalRows=parametersValue.Length; //Totales de filas a insertar

            // Blocks of maxInsertArray rows, rounded up: 2500 rows with 1000 per block give 2 full
            // blocks plus 1 for the remaining 500, so 3 executions. With 0 rows no block runs and
            // only the final progress call is made.
            numOfBlock = totalRows / maxInsertArray;  //Número de bloques de maxInsertArray enteros
            if (totalRows % maxInsertArray > 0)  //Filas restantes
            {
                numOfBlock++;
            }

            for (k = 0; k < numOfBlock; k++)  //Para cada bloque de maxInsertArray
            {
                // Block k covers rows [k*1000, k*1000+1000); the last block is cut at totalRows,
                // so for 2500 rows the third block is rows 2000 to 2499 and blockSize is 500.
                indexIni = k * maxInsertArray;
                indexEnd = indexIni + maxInsertArray;
                if (indexEnd > totalRows)
                {
                    indexEnd = totalRows;
                }

                blockSize = indexEnd - indexIni;
                // ArrayBindCount must equal the length of every bound array, so it is reset for
                // each block, and the previous block's parameters are cleared before new arrays of
                // the new size are bound.
                cmd.ArrayBindCount = blockSize;
                cmd.Parameters.Clear();

                for (i = 0; i < parametersName.Length; i++)
                {
                    // One array per parameter holds that column's values for every row of the
                    // block; with ArrayBindCount set, one ExecuteNonQuery inserts all blockSize
                    // rows.
                    mObjs = new object[blockSize];
                    for (j = 0; j < blockSize; j++)
                    {
                        // Each element of parametersValue is one row as an object[], indexed by
                        // column in the same order as parametersName and netType; a row with fewer
                        // columns raises an index error.
                        mObjs[j] = ((object[])parametersValue[j + indexIni])[i];
                    }
                    AddParameter(cmd, netType[i], parametersName[i], mObjs);
                }


                cmd.ExecuteNonQuery();
                // Progress is reported with the index just past the last inserted row, then once
                // more at the total after the loop, so the total is reported twice when rows
                // exist.
                NotificarProgresoInsertArray(indexEnd, parametersValue.Length);
            }

            NotificarProgresoInsertArray(parametersValue.Length, parametersValue.Length);
            // Always returns 1, whatever the number of rows or blocks inserted.
            return 1;
        }

        /// <summary>
        /// Insertar de forma masiva. En este caso todos los valores se meten en un array.  Ojo: el array consume mucha memoria
        /// Ojo. Permite insertar con un comando mucho más rapido que los insert consecutivos
        /// </summary>
        /// <param name="sql">comando de insert an ejecutar</param>
        /// <param name="dt">datatable con los datos a insertar</param>
        public override int InsertArray(string sql, DataTable dt)
        {
            string[] parametersName = new string[dt.Columns.Count];
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                parametersName[i] = dt.Columns[i].ColumnName;
            }
            return InsertArray(sql, parametersName, dt);
        }
        /// <summary>
        /// Insertar de forma masiva. En este caso todos los valores se meten en un array.  Ojo: el array consume mucha memoria
        /// Ojo. Permite insertar con un comando mucho más rapido que los insert consecutivos
        /// en el array va primer la fila y luego los datos de las columnas
        /// En el caso del oracle no puede insertar todo de una vez hay que trocearlo en partes
        /// </summary>
        /// <param name="sql">comando de insert an ejecutar</param>
        /// <param name="dt">datatable con los datos a insertar</param>
        /// <param name="parametersName">Array con los nombre de los parámetros</param>
        public override int InsertArray(string sql, string[] parametersName, DataTable dt)
        {
            int i, j, k;

            int blockSize=0;
            object[] mObjs=null;

            OracleCommand cmd = (OracleCommand)ICon.CreateCommand();
            string delimiter = GetArgDelimiterForSP();
            sql = sql.Replace("@", delimiter);
            cmd.CommandText = sql;

            int numOfBlock=0;
            int indexIni=0;
            int indexEnd=0;
            int totalRows = dt.Rows.Count; //Totales de filas a insertar

            numOfBlock = totalRows/maxInsertArray;  //Número de bloques de maxInsertArray enteros
            // Same rounding as totalRows: 2500 rows make 3 blocks, the last holding 500 rows.
            if (dt.Rows.Count % maxInsertArray > 0)  //Filas restantes
            {
                numOfBlock++;
            }

            for (k=0; k<numOfBlock; k++)  //Para cada bloque de maxInsertArray
            {
                indexIni = k * maxInsertArray;
                indexEnd = indexIni + maxInsertArray;
                if (indexEnd > totalRows)
                {
                    indexEnd = totalRows;
                }

                blockSize=indexEnd - indexIni;
                cmd.ArrayBindCount = blockSize;
                cmd.Parameters.Clear();

                for (i = 0; i < parametersName.Length; i++)
                {
                    mObjs = new object[blockSize];
                    for (j = 0; j < blockSize; j++)
                    {
                        // Values are read by column name, so each name in parametersName must
                        // exist as a column of dt; the column's DataType also picks the Oracle
                        // type below.
                        mObjs[j] = dt.Rows[j + indexIni][parametersName[i]];
                    }
                    AddParameter(cmd, dt.Columns[parametersName[i]].DataType.ToString(), parametersName[i], mObjs);
                }
                cmd.ExecuteNonQuery();
                NotificarProgresoInsertArray(indexEnd, dt.Rows.Count);
            }
            
            NotificarProgresoInsertArray(dt.Rows.Count, dt.Rows.Count);
            return 1;
        }

        private void loadSystemTableSpace()
        {
            SystemTableSpace = new ArrayList();
            SystemTableSpace.Add("SYSTEM");
            SystemTableSpace.Add("DRSYS");
            SystemTableSpace.Add("USERS");
            SystemTableSpace.Add("TOOLS");
            SystemTableSpace.Add("ODM");
            SystemTableSpace.Add("XDB");
            SystemTableSpace.Add("CWMLITE");
            SystemTableSpace.Add("UNDOTBS1");
        }
        private bool validTableSpace(string name)
        {
            // Comparison is done in upper case, so names in any case match the listed tablespaces;
            // the list must be loaded first or this throws.
            return !SystemTableSpace.Contains(name.ToUpper());
        }
        public ArrayList getAllTables()
        {
            ArrayList lTables = new ArrayList();
            // user_Tables lists only tables owned by the connected user.
            var dShpFiles = SelectInDataTable("Select Table_Name from user_Tables");

            foreach (DataRow row in dShpFiles.Rows)
            {
                lTables.Add(row["Table_Name"].ToString());
            }
            return lTables;
        }
        #region metodos comunes de manejo de tipos

        public override string GetNativeTypeString(string NetType)
        {
            string nativeType = GetNativeType(NetType).ToString();
            // Integer types get NUMBER precisions wide enough for their range, e.g. Int32 needs 10
            // digits; other types fall back to the OracleDbType name itself.
            if (nativeType.ToUpper() == "INT64")
            {
                return "NUMBER(14)";
            }
            else if (nativeType.ToUpper() == "INT32")
            {
                return "NUMBER(10)";

            }
            else if (nativeType.ToUpper() == "INT16")
            {
                return "NUMBER(5)";

            }
            else if (nativeType.ToUpper() == "BYTE")
            {
                return "NUMBER(3)";
            }
            else if (nativeType.ToUpper() == "DOUBLE")
            {
                return "BINARY_DOUBLE";
            }
            else if (nativeType.ToUpper() == "SINGLE")
            {
                return "BINARY_FLOAT";
            }
            else
            {
                return nativeType;
            }
        }
        public override object GetNativeType(string NetType)
        {
            switch (NetType)
            {
                case "System.Double": return OracleDbType.Double;
                case "System.String": return OracleDbType.Varchar2;
                // Booleans are stored as a Byte, so they read back as numbers rather than as
                // Boolean.
                case "System.Boolean": return OracleDbType.Byte;
                case "System.Byte": return OracleDbType.Byte;
                case "System.DateTime": return OracleDbType.Date;
                case "System.Decimal": return OracleDbType.Decimal;
                case "System.Int64": return OracleDbType.Int64;
                case "System.Int32": return OracleDbType.Int32;
                case "System.Int16": return OracleDbType.Int16;
                case "System.Single": return OracleDbType.Single;
                case "System.Byte[]": return OracleDbType.Blob;
                case "System.Char": return OracleDbType.Char;
                default: throw new Exception("Tipo de datos no soportado:" + NetType);
            }
        }
        public override string GetNetType(string dbType)
        {
            String mistring;
            String mistring1;
            return GetNetType(dbType, out mistring, out mistring1);
        }
        public override string GetNetType(string dbType, out string minValue, out string MaxValue)
        {
            minValue = "";
            MaxValue = "";
            switch (dbType.ToUpper())
            {
                case "VARCHAR":
                case "VARCHAR2":
                case "NVARCHAR2":
                case "CHAR":
                case "NCHAR":
                case "STRING":
                case "CHARACTER": return "System.String";
                // NUMBER maps to Decimal regardless of precision or scale.
                case "NUMBER": return "System.Decimal";
                case "BOOLEAN": return "System.Boolean";
                case "PLS_INTEGER":
                case "BINARY_INTEGER":
                case "INT": return "System.Int32";
                case "DATE": return "System.DateTime";
                case "ROWID":
                case "UROWID": return "System.String";
                case "BINARY_DOUBLE":
                case "REAL": return "System.Double";
                case "BINARY_FLOAT":
                case "FLOAT": return "System.Single";
                case "SMALLINT": return "System.Int16";
                case "LONG":
                case "RAW":
                case "BLOB":
                    return "System.Byte[]";
                // Any type not listed throws, so new column types must be added here before they
                // can be read.
                default: throw new Exception("Tipo de datos no soportado:" + dbType);
            }
        }

        #endregion


        #region metodo específicos de la bd

        public override void BulkCopy(DataTable dt)
        {
            // Every DataTable column is mapped to a destination column of the same name in the
            // table named by dt.TableName, so both must match the Oracle table.
            using (OracleBulkCopy bulkCopy = new OracleBulkCopy((OracleConnection)iCon))
            {
                bulkCopy.DestinationTableName = dt.TableName;
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string nameTable = dt.Columns[i].ColumnName;
                    OracleBulkCopyColumnMapping maper = new OracleBulkCopyColumnMapping(nameTable, nameTable);
                    bulkCopy.ColumnMappings.Add(maper);
                }
                // Tables with a DN_GEOM column are sent in smaller batches of 3000 rows instead of
                // 5000.
                if (dt.Columns["DN_GEOM"] != null)
                    bulkCopy.BatchSize = 3000;
                else
                    bulkCopy.BatchSize = 5000;
                bulkCopy.WriteToServer(dt);
                bulkCopy.Close();
            }
        }
        public override void BulkCopy(DataTable dt, DataRowState state)
        {
            using (OracleBulkCopy bulkCopy = new OracleBulkCopy((OracleConnection)iCon))
            {
                bulkCopy.DestinationTableName = dt.TableName;
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string nameTable = dt.Columns[i].ColumnName;
                    OracleBulkCopyColumnMapping maper = new OracleBulkCopyColumnMapping(nameTable, nameTable);
                    bulkCopy.ColumnMappings.Add(maper);
                }
                if (dt.Columns["DN_GEOM"] != null)
                    bulkCopy.BatchSize = 3000;
                else
                    bulkCopy.BatchSize = 5000;
                // Only rows in the given DataRowState are written.
                bulkCopy.WriteToServer(dt, state);
                bulkCopy.Close();
            }
        }

        #endregion
    }
}
