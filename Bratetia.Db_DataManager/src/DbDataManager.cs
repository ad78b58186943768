/*
 * Wraps an ADO.NET connection in a provider-neutral abstract class. Static factories pick a
 * concrete manager either from a DbType or from the runtime class name of an existing connection.
 * Subclasses supply the provider details, such as typed parameters, data adapters and the text
 * that replaces each "@" in SQL before execution. The shared methods build commands for selects,
 * scalar reads, row inserts, updates and deletes, and stored procedures, and most of them attach
 * the current idbTransaction. Bulk inserts can report progress through an event, either on every
 * call or throttled to once every 250 ms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Bratetia.Db_DataManager
{
    /// <summary>
    /// Event payload for InsertArray progress, filled by NotificarProgresoInsertArray and
    /// NotificarProgresoSiTarda with the rows done so far and the total.
    /// </summary>
    public class EventInsertArrayProgress : EventArgs
    {
        public int totalRows;
        public int currentNumRows;
        public EventInsertArrayProgress()
        { }
    }

    /// <summary>
    /// Holds one connection per instance, together with the open transaction, the timeout settings
    /// and a lazily created info provider.
    /// </summary>
    public abstract class DbDataManager
    {
        /// <summary>
        /// Selector for the string-based factory. SqlCe has no case there, so passing it reaches
        /// the default branch and throws.
        /// </summary>
        public enum DbType
        {
            SQLServer,
            Oracle,
            Mdb,
            SqlCe,
            SQLite
        }

        /// <summary>
        /// Set from the connection's ConnectionString in the constructor. Changing it through
        /// strConnString only changes this field, not the connection.
        /// </summary>
        private string _strConnString = "";
        internal string _dbType = "";
        /// <summary>
        /// -1 means no default. ExecuteSql(sql) then falls back to baseTimeOut, and the
        /// parameterized ExecuteSql keeps the provider's own timeout, because it only applies
        /// values of 0 or more.
        /// </summary>
        private int _defaultCommandTimeOut = -1;

        /// <summary>
        /// Assigned as Transaction to each command built by the row, scalar, reader,
        /// stored-procedure and ExecuteSql helpers. Null means those commands run outside any
        /// transaction.
        /// </summary>
        public IDbTransaction idbTransaction;
        /// <summary>
        /// In seconds. ExecuteSql(sql) uses it unless DefaultCommandTimeOut is greater than 10.
        /// </summary>
        internal int baseTimeOut = 600; //para drop table en mdb, delete %like%
        internal int numRowsToNotify = 50; //cada vez que inserto 50 reg notifico el progreso

        /// <summary>
        /// Cache filled on the first call to GetInfoProvider and returned on later calls.
        /// </summary>
        private DbInfoProvider info;
        /// <summary>
        /// Tick zero. Passed to NotificarProgresoSiTarda, it lets the first notification through at
        /// once, since the 250 ms window after it has long passed.
        /// </summary>
        internal DateTime lastNotifyTime = new DateTime(0);

        internal IDbConnection iCon;
        internal DbInfoProvider infoProvider;

        public delegate void NotifyInsertArrayProgress(object sender, EventInsertArrayProgress args);

        /// <summary>
        /// Internal, so instances come from the GetDbDataManager factories or from subclasses. The
        /// connection's string is copied into strConnString.
        /// </summary>
        internal DbDataManager(IDbConnection con)
        {
            ICon = con;
            this.strConnString = con.ConnectionString;
        }
        public IDbConnection ICon
        {
            set { iCon = value; }
            get { return iCon; }
        }

        /// <summary>
        /// A server "srv1" and database "ventas" give "srv1 ventas". GetServer is
        /// provider-specific.
        /// </summary>
        public override string ToString()
        {
            return GetServer() + " " + ICon.Database;
        }
        public string strConnString
        {
            set { _strConnString = value; }
            get { return _strConnString; }
        }

        public int DefaultCommandTimeOut
        {
            set { _defaultCommandTimeOut = value; }
            get { return _defaultCommandTimeOut; }
        }
        public string dbType
        {
            get { return _dbType; }
        }
        //fabrica de db_datamanagers
        public static DbDataManager GetDbDataManager(string connectionString, DbType dbType)
        {
            IDbConnection con;
            // Each supported DbType maps to a provider invariant name used for the factory lookup.
            // The resulting connection gets the connection string and then goes through the
            // type-name dispatch of the other overload.
            switch (dbType)
            {
                case DbType.SQLServer:
                    con = Bratetia.Db_DataManager.DbDataManager.GetConnection("System.Data.SqlClient");
                    break;
                case DbType.Oracle:
                    con = Bratetia.Db_DataManager.DbDataManager.GetConnection("Oracle.DataAccess.Client");
                    break;
                case DbType.Mdb:
                    con = Bratetia.Db_DataManager.DbDataManager.GetConnection("System.Data.OleDb");
                    break;
                case DbType.SQLite:
                    con = Bratetia.Db_DataManager.DbDataManager.GetConnection("System.Data.SQLite");
                    break;
                default:
                    throw new Exception("Tipo de base de datos no soportada");
            }
            // When no connection comes back, the method returns null instead of a manager, so
            // callers must check for null.
            if (con == null)
                return null;
            con.ConnectionString = connectionString;
            return Bratetia.Db_DataManager.DbDataManager.GetDbDataManager(con);
        }

        public static DbDataManager GetDbDataManager(IDbConnection con)
        {
            // Dispatch uses only the short class name of the connection, so its namespace is
            // ignored. Any other connection type throws.
            switch (con.GetType().Name)
            {
                case "SqlConnection":
                    return new SqlDataManager(con);
                case "OracleConnection":
                    return new OracleDataManager(con);
                case "OleDbConnection":
                    return new OleDbDataManager(con);
                case "SQLiteConnection":
                    return new SQLiteDataManager(con);
                default:
                    throw new Exception("Tipo de base de datos no soportada");
            }
        }

        private static IDbConnection GetConnection(string providerName)
        {
            // The invariant name is resolved through AdoProviderFactories. The new connection has
            // no connection string yet; the caller sets it.
            DbProviderFactory pf = AdoProviderFactories.GetFactory(providerName);
            return pf.CreateConnection();
        }

        public abstract void Open();
        public DbInfoProvider GetInfoProvider()
        {
            // Created once and reused. GetNewDbInfoProvider can be called directly to get a fresh
            // instance.
            if (info == null)
                info = GetNewDbInfoProvider();

            return info;
        }
        public abstract DbInfoProvider GetNewDbInfoProvider();

        /// <summary>
        /// Provider hooks used by the shared methods: CreateDataAdapter for DataTable selects,
        /// AddParameter and AddParameterSP to build parameters from a .NET type name, and
        /// GetArgDelimiterForSP for the text that replaces each "@".
        /// </summary>
        public abstract IDataAdapter CreateDataAdapter(string sql);
        public abstract IDataAdapter CreateDataAdapter(IDbCommand cmd);

        internal abstract void AddParameter(IDbCommand cmd, string netType, string paramName, Object val);
        internal abstract void AddParameterSP(IDbCommand cmd, string netType, string paramName, Object val, ParameterDirection pd);
        public abstract object GetNativeType(string NetType);
        public abstract string GetNativeTypeString(string NetType);
        public abstract string GetNetType(string dbType);
        public abstract string GetNetType(string dbType, out string minValue, out string maxValue);
        internal abstract string GetArgDelimiterForSP();
        internal abstract string GetColDelimiterForSP();
        internal abstract string DecorateColumnName(string rawColumnName);
        public abstract string ConvertDateTimeToString(DateTime dt);
        public abstract void BeginTransaction();
        public abstract void CommitTransaction();
        public abstract void RollbackTransaction();
        public abstract void DropDataBase(string dbName);
        public abstract string GetServer();
        public abstract string getAdjustedName(string name);
        public abstract string getAdjustedName(string name, int lenght);
        public abstract void BulkCopy(DataTable dt);
        public abstract void BulkCopy(DataTable dt, DataRowState State);
        public abstract int InsertArray(string sql, string[] parametersName, Object[] parametersValue, string[] netType);
        public abstract int InsertArray(string sql, Object[] parametersValue, string[] netType);
        public abstract int InsertArray(string sql, string[] parametersName, DataTable dt);
        public abstract int InsertArray(string sql, DataTable dt);


        public DataTable SelectInDataTable(string sql)
        {
            // Filled through a data adapter and returned detached from its DataSet, or null if the
            // fill produced no table.
            return DameTabla(sql);
        }
        
        public DataTable SelectInDataTable(string sql, Object[] parametersValue, string[] netType)
        {
            // Positional names are generated: three values give P0, P1 and P2, so the SQL must use
            // @P0, @P1 and @P2 in value order. netType needs at least as many entries as there are
            // values.
            string[] parametersName = new string[parametersValue.Length];
            for (int h = 0; h < parametersValue.Length; h++)
            {
                parametersName[h] = "P" + h;
            }
            return SelectInDataTable(sql, parametersName, parametersValue, netType);
        }

        public DataTable SelectInDataTable(string sql, string[] parametersName, Object[] parametersValue, string[] netType)
        {
            IDbCommand cmd = DameComandoConParametros(sql, parametersName, parametersValue, netType);
            return DameTabla(cmd);
        }
        
        public IDataReader SelectInDataReader(string sql)
        {
            // Uses a fixed 1200-second timeout, independent of DefaultCommandTimeOut. The caller
            // owns the returned reader and must close it.
            IDbCommand cmd = iCon.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = 1200; //tiempo en segundos
            cmd.Transaction = idbTransaction;
            return cmd.ExecuteReader();
        }
        
        public IDataReader SelectInDataReader(string sql, Object[] parametersValue, string[] netType)
        {
            string[] parametersName = new string[parametersValue.Length];
            for (int h = 0; h < parametersValue.Length; h++)
            {
                parametersName[h] = "P" + h;
            }
            return SelectInDataReader(sql, parametersName, parametersValue, netType);
        }

        public IDataReader SelectInDataReader(string sql, string[] parametersName, Object[] parametersValue, string[] netType)
        {
            // DameComandoConParametros returns the command without a transaction, so the
            // transaction is attached here before execution.
            IDbCommand cmd = DameComandoConParametros(sql, parametersName, parametersValue, netType);
            cmd.Transaction = idbTransaction;
            return cmd.ExecuteReader();
        }
        
        public Object SelectUniqueValue(string sql)
        {
            IDataReader reader = SelectInDataReader(sql);
            // Reads only the first column of the first row and closes the reader on both paths. A
            // DBNull becomes null, so a null result does not tell "no rows" apart from a SQL NULL.
            if (reader.Read())
            {
                Object value = reader.GetValue(0);
                reader.Close();
                if (value is System.DBNull)
                    return null;
                return value;
            }
            reader.Close();
            return null;
        }
        
        public Object SelectUniqueValue(string sql, Object[] parametersValue, string[] netType)
        {
            string[] parametersName = new string[parametersValue.Length];
            for (int h = 0; h < parametersValue.Length; h++)
            {
                parametersName[h] = "P" + h.ToString();
            }
            return SelectUniqueValue(sql, parametersName, parametersValue, netType);
        }
        
        public Object SelectUniqueValue(string sql, string[] parametersName, Object[] parametersValue, string[] netType)
        {
            IDbCommand cmd = DameComandoConParametros(sql, parametersName, parametersValue, netType);
            cmd.Transaction = idbTransaction;
            IDataReader reader = cmd.ExecuteReader();
            // Si no hay datos de respuesta devolverá null
            if (!reader.Read())
            {
                reader.Close();
                return null;
            }
            // Same first-row, first-column and DBNull rule as the unparameterized overload.
            Object value = reader.GetValue(0);
            reader.Close();
            if (value is System.DBNull)
                return null;
            return value;
        }

        public int InsertArray(System.Data.DataTable dt, string tableName)
        {
            // Both lists are built with a trailing comma, then "#" is appended and ",#" removed to
            // drop it. Columns A and B give "insert into T(A,B) values (@A,@B)". Column names keep
            // their case here, unlike in GetInsertCommand.
            string columnas="";
            string valores="";

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                columnas += dt.Columns[i].ColumnName + ",";
                valores += "@" +  dt.Columns[i].ColumnName + ",";
            }
            columnas += "#";
            columnas = columnas.Replace(",#", "");
            valores += "#";
            valores = valores.Replace(",#", "");
            string sql = "insert into " + tableName + "(" + columnas + ") values (" + valores + ")";

            return InsertArray(sql, dt);

        }


        //un evento hace de manejador de los invocantes para avisar con varios campos cada vez que insertes x filas
        public event NotifyInsertArrayProgress OnNotifyInsertArrayProgress;

        /// <summary>
        /// Raises the event on every call while anyone is subscribed. With no subscribers nothing
        /// happens.
        /// </summary>
        internal void NotificarProgresoInsertArray(int currentNumRows, int totalRows)
        {
            if (OnNotifyInsertArrayProgress != null)
            {
                EventInsertArrayProgress args = new EventInsertArrayProgress();
                args.currentNumRows = currentNumRows;
                args.totalRows = totalRows;
                OnNotifyInsertArrayProgress(this, args);
            }
        }

        /// <summary>
        /// Throttled variant: it fires only when more than 250 ms have passed since lastNotifyTime,
        /// then sets that time to now. With the last notice at 10.000 s, a call at 10.200 s is
        /// skipped and one at 10.300 s fires. The ref argument is read and updated, not the field
        /// of the same name.
        /// </summary>
        internal void NotificarProgresoSiTarda(int currentNumRows, int totalRows, ref DateTime lastNotifyTime)
        {
            if (OnNotifyInsertArrayProgress != null)
            {
                if (lastNotifyTime.AddMilliseconds(250).CompareTo(DateTime.Now) < 0)
                {
                    EventInsertArrayProgress args = new EventInsertArrayProgress();
                    args.currentNumRows = currentNumRows;
                    args.totalRows = totalRows;
                    OnNotifyInsertArrayProgress(this, args);
                    lastNotifyTime = DateTime.Now; // actualizo la fecha
                }
            }
        }

        /// <summary>
        /// Exceptions from closing are swallowed, so Close can be called again or on a failed
        /// connection without throwing.
        /// </summary>
        public virtual void Close()
        {
            try
            {
                if (iCon != null)
                    iCon.Close();
            }
            catch { }
        }

        /// <summary>
        /// Clones without opening the new manager's connection.
        /// </summary>
        public DbDataManager Clone()
        {
            return Clone(false);
        }
        public abstract DbDataManager Clone(bool open);

        public int InsertRow(DataRow dr)
        {
            // The generated INSERT names every column of the row's table, upper-cased, with one @
            // placeholder each.
            string sql = GetInsertCommand(dr.Table.TableName, dr.Table);
            return InsertRow(sql, dr);
        }
        public int InsertRow(string sql, DataRow dr)
        {
            DataTable Dt = dr.Table;
            // Parameter names are the column names in column order, in their original case. Values
            // are read from the row.
            string[] parametersName = new string[Dt.Columns.Count];
            for (int i = 0; i < Dt.Columns.Count; i++)
            {
                parametersName[i] = dr.Table.Columns[i].ColumnName;
            }
            return InsertRow(sql, parametersName, dr);
        }
        public int InsertRow(string sql, string[] parametersName, DataRow dr)
        {
            int i = 0;
            DataTable dt = dr.Table;
            IDbCommand cmd = iCon.CreateCommand();

            //si es oracle, convertimos los parametros @aaa en :aaa
            string argDelimiter = GetArgDelimiterForSP();
            // Every "@" in the text is replaced, not only those that begin parameter names, so the
            // SQL must not contain "@" anywhere else.
            sql = sql.Replace("@", argDelimiter);
            cmd.CommandText = sql;

            for (i = 0; i < parametersName.Length; i++) // en la consulta solo aparecen los campos que necesitan ser rellenados con valores
                                                        // para los demás se coge el valor por defecto
            {
                // Each name must match a column of the row's table. That column's .NET type name,
                // such as "System.Int32", picks the provider parameter type.
                AddParameter(cmd, dt.Columns[parametersName[i]].DataType.ToString(), parametersName[i], dr[parametersName[i]]);
            }
            cmd.Transaction = idbTransaction;
            return cmd.ExecuteNonQuery();
        }

        public int UpdateValue(string tablename, string keyColumn, Object keyValue, string keyDataType, string updateColumn, Object newValue, string newDataType)
        {
            string sql = "UPDATE {0} SET {1}= @{1} WHERE {2}=@{2}";
            // Table "clientes", key "ID" and column "NOMBRE" give "UPDATE CLIENTES SET NOMBRE=
            // @NOMBRE WHERE ID=@ID" before the delimiter swap. Only the table name is upper-cased.
            sql = string.Format(sql, tablename.ToUpper(), updateColumn, keyColumn);
            IDbCommand cmd = iCon.CreateCommand();

            //si es oracle, convertimos los parametros @aaa en :aaa
            string argDelimiter = GetArgDelimiterForSP();
            sql = sql.Replace("@", argDelimiter);
            cmd.CommandText = sql;

            // The key parameter is added first, then the new value. Each takes its type from the
            // given .NET type name.
            AddParameter(cmd, keyDataType, keyColumn, keyValue);
            AddParameter(cmd, newDataType, updateColumn, newValue);
            cmd.Transaction = idbTransaction;
            return cmd.ExecuteNonQuery();
        }

        public int UpdateTable(DataTable dt)
        {
            // Builds an adapter over the whole table named by the DataTable's TableName. The
            // result is whatever the provider's UpdateTableBD returns.
            string sql = "select * from " + dt.TableName;
            IDataAdapter da = CreateDataAdapter(sql);
            return UpdateTableBD(dt, da);
        }

        public int UpdateRow(DataRow dr, string keyColumn)
        {
            return UpdateRow(dr, new string[]{keyColumn});
        }
        public int UpdateRow(DataRow dr, string[] keyColumns)// necesita un array, un array 1 elemento ... no sé... pero array
        {
            // Every column, keys included, goes into SET, and the keys are repeated in WHERE; see
            // GetUpdateCommand.
            string sql = GetUpdateCommand(dr.Table.TableName, dr.Table, keyColumns);
            return UpdateRow(sql, dr);
        }
        public int UpdateRow(string sql, DataRow dr)
        {
            DataTable Dt = dr.Table;
            // Each column of the table is added once as a parameter, key columns included.
            string[] parametersName = new string[Dt.Columns.Count];
            for (int i = 0; i < Dt.Columns.Count; i++)
            {
                parametersName[i] = dr.Table.Columns[i].ColumnName;
            }
            return UpdateRow(sql, parametersName, dr);
        }
        public int UpdateRow(string sql, string[] parametersName, DataRow dr)
        {
            int i;
            DataTable dt = dr.Table;
            IDbCommand cmd = iCon.CreateCommand();

            //si es oracle, convertimos los parametros @aaa en :aaa
            string argDelimiter = GetArgDelimiterForSP();
            sql = sql.Replace("@", argDelimiter);
            cmd.CommandText = sql;

            //añado el nombre del parametro (parametersName[i]) y el valor (dr[parametersName[i]])
            for (i = 0; i < parametersName.Length; i++)
            {
                AddParameter(cmd, dt.Columns[parametersName[i]].DataType.ToString(), parametersName[i], dr[parametersName[i]]);
            }
            cmd.Transaction = idbTransaction;
            return cmd.ExecuteNonQuery();
        }

        public int DeleteRow(DataRow dr, string keyColumn)
        {
            return DeleteRow(dr, new string[] { keyColumn });
        }

        public int DeleteRow(DataRow dr, string[] keyColumns)// necesita un array, un array 1 elemento ... no sé... pero array
        {
            // Only the key columns are bound, with their values read from the row.
            string sql = GetDeleteCommand(dr.Table.TableName, keyColumns);
            return DeleteRow(sql, keyColumns, dr);
        }

        public int DeleteRow(string sql, string[] parameters, DataRow dr)
        {
            DataTable dt = dr.Table;
            IDbCommand cmd = iCon.CreateCommand();

            //si es oracle, convertimos los parametros @aaa en :aaa
            string argDelimiter = GetArgDelimiterForSP();
            sql = sql.Replace("@", argDelimiter);
            cmd.CommandText = sql;

            foreach (string parameter in parameters) // en la consulta solo aparecen las columnas clave para buscar el registro a borrar
            {
                AddParameter(cmd, dt.Columns[parameter].DataType.ToString(), parameter, dr[parameter]);
            }
            cmd.Transaction = idbTransaction;
            return cmd.ExecuteNonQuery();
        }

        public DataTable GetTableEsquema(string tablename)
        {
            try
            {
                // The table name is wrapped in square brackets. FillSchema with SchemaType.Source
                // loads the column structure without rows.
                IDataAdapter da = CreateDataAdapter(string.Format("Select * from [{0}]", tablename));
                DataSet ds = new DataSet();
                da.FillSchema(ds, SchemaType.Source);
                // The schema table is renamed to the requested name, because the adapter gives it
                // its own default name.
                ds.Tables[0].TableName = tablename;
                return ds.Tables[0];
            }
            catch (Exception e)
            {
                // Rethrows any failure with the table name in the message and keeps the original
                // as InnerException.
                throw new Exception(string.Format("Error leyendo la estructura de la tabla {0}:\n {1}", tablename, e.Message), e);
            }
        }
        public abstract int UpdateTableBD(DataTable dt, IDataAdapter da);

        #region Metodos privados auxiliares

        private void ProcessTableChanges(DataTable dt)
        {
        }
        public int ExecuteSql(string sql)
        {
            // Opens the connection on demand when it is Closed. Other states go straight to the
            // command.
            if (iCon.State == ConnectionState.Closed)
            {
                Open();
            }
            IDbCommand cmd = iCon.CreateCommand();

            cmd.CommandText = sql;
            //para drop table e mdb, delete %like%
            cmd.CommandTimeout = baseTimeOut;
            // Timeout rule: a default of -1, or any value up to 10, keeps baseTimeOut (600 s),
            // while a default of 30 sets 30 s.
            if (_defaultCommandTimeOut > 10)
                cmd.CommandTimeout = _defaultCommandTimeOut;

            cmd.Transaction = idbTransaction;
            int resul = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return resul;
        }
        
        public int ExecuteSql(string sql, Object[] parametersValue, string[] netType)
        {
            string[] parametersName = new string[parametersValue.Length];
            for (int h = 0; h < parametersValue.Length; h++)
            {
                parametersName[h] = "P" + h;
            }
            return ExecuteSql(sql, parametersName, parametersValue, netType);
        }
        
        public int ExecuteSql(string sql, string[] parametersName, Object[] parametersValue, string[] netType)
        {
            IDbCommand cmd = DameComandoConParametros(sql, parametersName, parametersValue, netType);
            // Here any default of 0 or more is applied and -1 keeps the provider's timeout. Unlike
            // ExecuteSql(sql), the connection is not opened on demand.
            if (_defaultCommandTimeOut >= 0)
                cmd.CommandTimeout = _defaultCommandTimeOut;
            cmd.Transaction = idbTransaction;
            return cmd.ExecuteNonQuery();
        }

        public Object ExecuteStoreProcedure(string spName, string[] parametersNameInput, Object[] parametersValueInput, string[] parametersNetTypeInput)
        {
            int i;

            IDbCommand cmd = iCon.CreateCommand();
            cmd.CommandText = spName;
            cmd.CommandType = CommandType.StoredProcedure;

            // The name, type and value arrays are read in parallel by index, so the type and value
            // arrays need at least as many entries as names. A null or empty name array sends no
            // parameters.
            if (parametersNameInput != null && parametersNameInput.Length > 0)
                for (i = 0; i < parametersNameInput.Length; i++)
                {
                    AddParameterSP(cmd, parametersNetTypeInput[i], parametersNameInput[i], parametersValueInput[i], ParameterDirection.Input);
                }

            cmd.Transaction = idbTransaction;
            // Returns the first column of the first result row, or null if the procedure returns
            // no rows. A DBNull is returned as it is, unlike in SelectUniqueValue.
            IDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                Object value = reader.GetValue(0);
                reader.Close();
                return value;
            }
            reader.Close();
            return null;
        }
        
        public Object[] ExecuteStoreProcedure(
            string spName,
            string[] parametersNameInput, Object[] parametersValueInput, string[] parametersNetTypeInput,
            string[] parametersNameInputOutput, Object[] parametersValueInputOutput, string[] parametersNetTypeInputOutput,
            string[] parametersNameOutput, string[] parametersNetTypeOutput)
        {
            int i;
            // Counts only InputOutput and Output parameters, because only those are returned.
            // Plain input parameters are not counted.
            int numVariables = 0;

            IDbCommand cmd = iCon.CreateCommand();
            cmd.CommandText = spName;
            cmd.CommandType = CommandType.StoredProcedure;

            //parametros input normales
            if (parametersNameInput != null && parametersNameInput.Length > 0)
                for (i = 0; i < parametersNameInput.Length; i++)
                {
                    AddParameterSP(cmd, parametersNetTypeInput[i], parametersNameInput[i], parametersValueInput[i], ParameterDirection.Input);
                }

            //parametros input .. output
            if (parametersNameInputOutput != null && parametersNameInputOutput.Length > 0)
            {
                numVariables = numVariables + parametersNameInputOutput.Length;
                for (i = 0; i < parametersNameInputOutput.Length; i++)
                {
                    AddParameterSP(cmd, parametersNetTypeInputOutput[i], parametersNameInputOutput[i], parametersValueInputOutput[i], ParameterDirection.InputOutput);
                }
            }

            //parametros output
            if (parametersNameOutput != null && parametersNameOutput.Length > 0)
            {
                numVariables = numVariables + parametersNameOutput.Length;
                for (i = 0; i < parametersNameOutput.Length; i++)
                {
                    // Output parameters are created with no value; the provider fills them on
                    // execution.
                    AddParameterSP(cmd, parametersNetTypeOutput[i], parametersNameOutput[i], null, ParameterDirection.Output);
                }
            }

            Object[] result = null;
            cmd.Transaction = idbTransaction;
            int fil = cmd.ExecuteNonQuery();
            
            // With no input/output or output parameters the result is a single element holding
            // the affected-row count.
            if(numVariables == 0)
            {
                result = new Object[1];
                result[0] = fil;
            }
            else
            {
                // Layout: InputOutput values come first, then Output values. With two InputOutput
                // parameters and one Output, result[0] and result[1] hold the InputOutput values
                // and result[2] the Output one.
                result = new Object[numVariables];
                int offset = 0;

                if (parametersNameInputOutput != null && parametersNameInputOutput.Length > 0)
                {
                    for (i = 0; i < parametersNameInputOutput.Length; i++)
                    {
                        // Values are read back by parameter name, so the names passed in must
                        // match those in the command's parameter collection.
                        result[i] = ((IDataParameter)cmd.Parameters[parametersNameInputOutput[i]]).Value;
                    }
                    offset = parametersNameInputOutput.Length;
                }

                if (parametersNameOutput != null && parametersNameOutput.Length > 0)
                {
                    for (i = 0; i < parametersNameOutput.Length; i++)
                    {
                        result[offset + i] = ((IDataParameter)cmd.Parameters[parametersNameOutput[i]]).Value;
                    }
                }
            }

            return result;
        }

        private IDbCommand DameComandoConParametros(string sql, string[] parametersName, Object[] parametersValue, string[] netType)
        {
            // Builds the command without a transaction or timeout; each caller sets what it needs.
            IDbCommand cmd = iCon.CreateCommand();
            //si es oracle, convertimos los parametros @aaa en :aaa
            string argDelimiter = GetArgDelimiterForSP();
            sql = sql.Replace("@", argDelimiter);
            cmd.CommandText = sql;
            //añado el nombre del parametro (P0, P1, etc) y el valor (parametersValue[i])
            for (int i = 0; i < parametersName.Length; i++)
            {
                // Parameters are added by index, so parametersName, parametersValue and netType
                // are matched position by position.
                AddParameter(cmd, netType[i], parametersName[i], parametersValue[i]);
            }
            return cmd;
        }

        public string GetInsertCommand(string tablename, DataTable dt, out string[] InsertParameters)
        {
            // The out array lists the upper-cased column names in column order, matching the
            // placeholders.
            InsertParameters = new string[dt.Columns.Count];

            // Table "clientes" with columns Id and Nombre gives "INSERT INTO CLIENTES(ID,NOMBRE)
            // VALUES(@ID,@NOMBRE)".
            string insertQuery = "INSERT INTO " + tablename.ToUpper();
            insertQuery += "(";
            bool primero = true;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // primero suppresses the comma before the first column.
                if (!primero)
                    insertQuery += ",";
                primero = false;
                insertQuery += dt.Columns[i].ColumnName.ToUpper();
            }
            insertQuery += ") VALUES(";

            primero = true;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (!primero)
                    insertQuery += ",";
                primero = false;
                insertQuery += "@" + dt.Columns[i].ColumnName.ToUpper();
                InsertParameters[i] = dt.Columns[i].ColumnName.ToUpper();
            }
            insertQuery += ")";
            return insertQuery;
        }

        /// <summary>
        /// Builds the same SQL as the overload above without returning the parameter names.
        /// </summary>
        public string GetInsertCommand(string tablename, DataTable dt)
        {

            string insertQuery = "INSERT INTO " + tablename.ToUpper();
            insertQuery += "(";
            bool primero = true;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (!primero)
                    insertQuery += ",";
                primero = false;
                insertQuery += dt.Columns[i].ColumnName.ToUpper();
            }
            insertQuery += ") VALUES(";

            primero = true;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (!primero)
                    insertQuery += ",";
                primero = false;
                insertQuery += "@" + dt.Columns[i].ColumnName.ToUpper();
            }
            insertQuery += ")";
            return insertQuery;
        }

        public string GetUpdateCommand(string tablename, DataTable dt, string[] keyColumns)// necesita un array, un array 1 elemento ... no sé... pero array
        {
            // Table "t", columns Id and Nombre and key Id give "UPDATE  T SET ID= @ID,NOMBRE=
            // @NOMBRE WHERE ID = @ID". The key column appears in both parts.
            string updateQuery = "UPDATE  " + tablename.ToUpper();
            updateQuery += " SET ";
            bool primero = true;
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (!primero)
                    updateQuery += ",";
                primero = false;
                updateQuery += dt.Columns[i].ColumnName.ToUpper() + "= @" + dt.Columns[i].ColumnName.ToUpper();
            }

            updateQuery += " WHERE ";
            primero = true;
            for (int i = 0; i < keyColumns.Length; i++)
            {
                if (!primero)
                    updateQuery += " AND ";
                primero = false;
                updateQuery += keyColumns[i].ToUpper() + " = @" + keyColumns[i].ToUpper();
            }

            return updateQuery;
        }

        public string GetDeleteCommand(string tablename, string[] keyColumns)// necesita un array, un array 1 elemento ... no sé... pero array
        {
            // Keys are joined with AND: keys A and B give "DELETE FROM T WHERE A = @A AND B = @B".
            string deleteQuery = "DELETE FROM " + tablename.ToUpper();
            deleteQuery += " WHERE ";
            bool primero = true;
            for (int i = 0; i < keyColumns.Length; i++)
            {
                if (!primero)
                    deleteQuery += " AND ";
                primero = false;
                deleteQuery += keyColumns[i].ToUpper() + " = @" + keyColumns[i].ToUpper();
            }

            return deleteQuery;
        }
        private DataTable DameTabla(string sql)
        {
            IDataAdapter da = CreateDataAdapter(sql);
            return DameTablaDeDataAdapter(da);
        }
        private DataTable DameTabla(IDbCommand cmd)
        {
            IDataAdapter da = CreateDataAdapter(cmd);
            return DameTablaDeDataAdapter(da);
        }
        /// <summary>
        /// Fills a new DataSet and removes its first table, so the returned DataTable has no owning
        /// DataSet and can be added to another one. Any other filled tables are dropped along with
        /// the set. Returns null when the fill made no table.
        /// </summary>
        protected virtual DataTable DameTablaDeDataAdapter(IDataAdapter da)
        {
            DataSet ds = new DataSet();
            da.Fill(ds);
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable tabla = ds.Tables[0];
                ds.Tables.Remove(tabla);
                return tabla;
            }
            return null;
        }
       
        #endregion

        public DataType[] GetNativeTypes()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
