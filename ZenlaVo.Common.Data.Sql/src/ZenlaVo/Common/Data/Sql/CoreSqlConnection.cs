using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Data.Sql
{
    /// <summary>
    /// Base class for db connection wrapper over DbConnection
    /// </summary>
    public abstract class CoreSqlConnection : ISqlConnection
    {
        #region Cconstants
        /// <summary>
        /// Name of the column containing the table name in the DataSet returned form the GetSchema method
        /// </summary>
        public const string TableNameColumn = "table_name";
        /// <summary>
        /// Identify the Tables collection in the GetSchema method
        /// </summary>
        public const string TablesCollection = "Tables";
        /// <summary>
        /// Identify the Views collection in the GetSchema method
        /// </summary>
        public const string ViewsCollection = "Views";
        #endregion

        #region Private properties
        /// <summary>
        /// A cache for the tables schema
        /// </summary>
        private DataSet cachedSchema = null;

        /// <summary>
        /// Access to the common logger
        /// </summary>
        private static ILogger _logger;
        #endregion

        /// <summary>
        /// Access to the common logger
        /// </summary>
        public static ILogger Logger
        {
            get
            {
                // Resolved on first use and cached in a static field shared by all connections.
                // The check and assignment are not locked, so concurrent first calls may each
                // resolve.
                return _logger ?? (_logger = IoC.Resolve<ILogger>());
            }
        }
        /// <summary>
        /// Gets and sets the database object providing additional helper methods
        /// </summary>
        public ISqlDatabase Database { get; internal set; }
        /// <summary>
        /// Gets and sets the transaction for the command execution
        /// </summary>
        public DbTransaction Transaction { get; private set; }
        /// <summary>
        /// Gets and sets the DbConnection object
        /// </summary>
        public DbConnection Connection { get; set; }
        /// <summary>
        /// Gets the connection status
        /// </summary>
        public ConnectionState State
        {
            // Throws after Dispose, since Dispose sets Connection to null.
            get { return Connection.State; }
        }
        /// <summary>
        /// Tables names in the database...
        /// </summary>
        /// <returns></returns>
        public abstract string[] GetTables();
        /// <summary>
        /// Gets the list of views in the database
        /// </summary>
        /// <returns></returns>
        public abstract string[] GetViews();

        /// <summary>
        /// Create the default upadte and insert commands for the adapter
        /// </summary>
        public abstract void CreateDefaultAdapterCommands(DbDataAdapter adapter);
        /// <summary>
        /// Gets a connection for the specified plataform and database type
        /// </summary>
        /// <param name="database"></param>
        protected CoreSqlConnection(ISqlDatabase database)
        {
            Database = database;
        }
        /// <summary>
        /// Gets a DbCommand for the specified platform
        /// </summary>
        /// <param name="sql">The SQL statemente to execute</param>
        /// <returns>A new DbCommand for the platform</returns>
        protected abstract DbCommand GetCommand(string sql);
        /// <summary>
        /// Create a DbParameter for the specified platform
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        /// <param name="col">The DataTable column with info about the parameter</param>
        /// <param name="value">The value for the parameter</param>
        /// <returns>A new parameter for the platform</returns>
        public abstract DbParameter CreateParam(string paramName, DataColumn col, object value);
        /// <summary>
        /// Create a DbParameter for the specified platform
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        /// <param name="type">The type of the parameter</param>
        /// <param name="value">The value for the parameter</param>
        /// <returns>A new parameter for the platform</returns>
        public abstract DbParameter CreateParam(string paramName, Type type, object value);

        /// <summary>
        /// Gets a DbAdapter for the specified platform
        /// </summary>
        /// <param name="sql">The SQL statemente to execute</param>
        /// <returns>A new DbCommand for the platform</returns>
        protected abstract DbDataAdapter GetAdapter(string sql);

        /// <summary>
        /// Frees the resources used by the connection
        /// </summary>
        public virtual void Dispose()
        {
            // A repeated call returns here because the first call clears Connection.
            if (Connection == null)
                return;

            // Schema cache and transaction are released before closing, so the transaction is
            // disposed while its connection is still open.
            DisposeSchema();
            DisposeTransaction();

            if (Connection.State == ConnectionState.Open)
                Connection.Close();

            Connection = null;
        }
        /// <summary>
        /// Gets the schema information for a table.
        /// </summary>
        /// <param name="tableName">The table name to get the schema from.</param>
        /// <returns>A DataTable with the schema.</returns>
        public virtual DataTable GetSchemaTable(string tableName)
        {
            // Goes straight to the database each time and neither reads nor fills the schema cache
            // used by GetTable.
            string sql = "SELECT * FROM " + Database.QualifyTable(tableName);
            using (DbDataAdapter adapter = CreateAdapter(sql))
            {
                DataTable table = new DataTable(tableName);
                // FillSchema reads metadata only. SchemaType.Source keeps source column names
                // instead of applying the adapter's table mappings.
                adapter.FillSchema(table, SchemaType.Source);
                return table;
            }
        }
        /// <summary>
        /// Get the DataTable for the selected table
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>The DataTable</returns>
        public DataTable GetTable(string tableName)
        {
            // The cache is created lazily and lives until DisposeSchema or Dispose.
            if (cachedSchema == null)
            {
                cachedSchema = new DataSet();
            }

            DataTable result = cachedSchema.Tables[tableName];
            if (result == null)
            {
                // Only a cache miss queries the database; later calls with the same name return
                // the same cached DataTable instance.
                string sql = "SELECT * FROM " + QualifyTable(tableName);
                using (DbDataAdapter adapter = CreateAdapter(sql))
                {
                    // Passing tableName as the source table makes FillSchema add the table under
                    // that name, so the lookup that follows finds it.
                    adapter.FillSchema(cachedSchema, SchemaType.Source, tableName);
                    result = cachedSchema.Tables[tableName];
                }
            }

            return result;
        }
        /// <summary>
        /// Gets the columns info from the table schema
        /// </summary>
        /// <param name="tableName">The table name</param>
        /// <returns>The columns info</returns>
        public ColumnInfo[] GetColumns(string tableName)
        {
            using (DataTable schema = GetTable(tableName))
            {
                var columns = schema == null ? new ColumnInfo[0] : schema.Columns.Cast<DataColumn>().Select(GetColumnInfo).ToArray();
                var primaryKeys = schema.PrimaryKey.Select(dc => dc.ColumnName).ToArray();

                if (primaryKeys.Any())
                {
                    // Key column names are compared ignoring case.
                    foreach (var col in columns.Where(c => primaryKeys.Contains(c.Name, StringComparer.InvariantCultureIgnoreCase)))
                    {
                        col.PrimaryKey = true;
                    }
                }

                return columns;
            }
        }
        /// <summary>
        /// Begins an transaction over the connection
        /// </summary>
        /// <returns>The DbTransaction object</returns>
        public virtual DbTransaction BeginTransaction()
        {
            // Storing the transaction makes CreateCommand, CreateAdapter, Query and Execute enlist
            // in it. A previous Transaction reference is replaced without being disposed.
            Transaction = Connection.BeginTransaction();
            return Transaction;
        }
        /// <summary>
        /// Begins an transaction over the connection
        /// </summary>
        /// <param name="il">IsolationLevel for the transaction</param>
        /// <returns>The DbTransaction object</returns>
        public virtual DbTransaction BeginTransaction(IsolationLevel il)
        {
            Transaction = Connection.BeginTransaction(il);
            return Transaction;
        }
        /// <summary>
        /// Commit the transaction
        /// </summary>
        public void CommitTransaction()
        {
            // With no open transaction, commit and rollback do nothing instead of throwing.
            if (Transaction == null)
                return;

            Transaction.Commit();
            // After commit the transaction is disposed and cleared, so later commands run outside
            // any transaction.
            DisposeTransaction();
        }
        /// <summary>
        /// Roll back the transaction
        /// </summary>
        public void RollbackTransaction()
        {
            if (Transaction == null)
                return;

            Transaction.Rollback();
            DisposeTransaction();
        }


        /// <summary>
        /// Gets an schema table
        /// </summary>
        /// <param name="collectioName">Name of the schema to retrieve</param>
        /// <returns>The schema se requested</returns>
        public virtual DataTable GetSchema(string collectioName)
        {
            return Connection.GetSchema(collectioName);
        }
        /// <summary>
        /// Gets an schema table
        /// </summary>
        /// <param name="collectioName">Name of the schema to retrieve</param>
        /// <param name="restrictionValues">Restriction values for connection</param>
        /// <returns>The schema se requested</returns>
        public virtual DataTable GetSchema(string collectioName, string[] restrictionValues)
        {
            return Connection.GetSchema(collectioName, restrictionValues);
        }
        /// <summary>
        /// Create an adapter object for the current connection
        /// </summary>
        /// <param name="sql">SQL statement for selecting the data</param>
        /// <returns>The adapteres</returns>
        public virtual DbDataAdapter CreateAdapter(string sql)
        {
            DbDataAdapter a = GetAdapter(sql);

            // Only SelectCommand is enlisted here. Insert, update or delete commands set on the
            // adapter later are not given the transaction by this method.
            if (Transaction != null)
            {
                a.SelectCommand.Transaction = Transaction;
            }

            return a;
        }

        /// <summary>
        /// Create a command object for the current connection
        /// </summary>
        /// <param name="sql">The SQL statemente to execute</param>
        /// <returns>The command</returns>
        public virtual DbCommand CreateCommand(string sql)
        {
            DbCommand cmd = GetCommand(sql);

            SetCommandTimeout(cmd);
            SetTransaction(cmd);

            return cmd;
        }
        /// <summary>
        /// Sets the command timeout
        /// </summary>
        /// <param name="cmd"></param>
        private void SetCommandTimeout(IDbCommand cmd)
        {
            // Zero or a negative value, such as Undefined_CommandTimeout, leaves the provider's
            // default timeout in place.
            if (Database.CommandTimeout > 0)
            {
                // The stored value is assigned as is, in seconds: a CommandTimeout of 30
                // gives 30.
                cmd.CommandTimeout = Database.CommandTimeout;
            }
        }
        /// <summary>
        /// Sets the transaction
        /// </summary>
        /// <param name="cmd"></param>
        private void SetTransaction(DbCommand cmd)
        {
            if (Transaction != null)
            {
                cmd.Transaction = Transaction;
            }
        }

        #region Qualifiers
        /// <summary>
        /// Qualify a table name
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string QualifyTable(string tableName)
        {
            return Database.QualifyTable(tableName);
        }
        /// <summary>
        /// Qualify a column name
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string QualifyColumn(string columnName)
        {
            return Database.QualifyColumn(columnName);
        }
        /// <summary>
        /// Qualify a parameter name
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public string QualifyParam(string paramName)
        {
            return Database.QualifyParam(paramName);
        }
        #endregion

        /// <summary>
        /// Name of the cataloge or database
        /// </summary>
        public virtual string DatabaseName
        {
            get
            {
                return Connection.Database;
            }
        }
        /// <summary>
        /// Executes a SQL statement and returns the rows mapped to T
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        /// <param name="param"></param>
        public IEnumerable<T> Query<T>(string sql, object param = null)
        {
            try
            {
                Stopwatch Watch = null;
                // Timing runs only while the static MonitorizeCommandTime switch is on; it starts
                // out true.
                if (CoreSqlDatabase.MonitorizeCommandTime)
                {
                    Watch = Stopwatch.StartNew();
                }

                // Same rule as SetCommandTimeout: null lets Dapper keep the provider default, and
                // 30 stays 30 seconds.
                var timeout = Database.CommandTimeout > 0 ? Database.CommandTimeout : (int?)null;
                // Runs on Connection and inside the current Transaction when one is open.
                var result = Dapper.SqlMapper.Query<T>(Connection, sql, param, Transaction, commandTimeout: timeout);

                if (Watch != null)
                {
                    Watch.Stop();
                    long time = Watch.ElapsedMilliseconds;
                    // Only statements over 1000 ms are logged, with the elapsed time and the SQL
                    // text but not the parameter values.
                    if (time > 1000)
                        Logger.Log("  Sentencia SQL ({0} ms)\n  {1}", time, sql);
                }

                return result;
            }
            catch
            {
                // Logs the SQL text at Debug level, then the bare throw rethrows the original
                // exception with its stack trace.
                Logger.Log(LoggerLevel.Debug, "  Error procesando sentencia SQL\n  {0}", sql);
                throw;
            }
        }
        /// <summary>
        /// Identifies columns as a key column...
        /// </summary>
        /// <param name="column"></param>
        public virtual bool IsKey(DataColumn column)
        {
          // A column counts as a key when it is unique and of a 16-, 32- or 64-bit integer type.
          // GetColumnInfo then reports it as read-only.
          return column.Unique && (column.DataType == typeof(Int16) || column.DataType == typeof(Int32) || column.DataType == typeof(Int64));
        }
        /// <summary>
        /// Frees the schema resource...
        /// </summary>
        protected void DisposeSchema()
        {
            if (cachedSchema != null)
            {
                cachedSchema.Dispose();
                // Cleared so a later GetTable builds a fresh cache instead of using the disposed
                // DataSet.
                cachedSchema = null;
            }
        }
        /// <summary>
        /// Frees the transaction resource...
        /// </summary>
        protected void DisposeTransaction()
        {
            if (Transaction != null)
            {
                Transaction.Dispose();
                // Cleared so later commands and adapters are not enlisted in a finished
                // transaction.
                Transaction = null;
            }
        }
        /// <summary>
        /// Gets the table names from an schema result.
        /// </summary>
        /// <param name="dt">The schema result</param>
        /// <returns>The names from the DataTable</returns>
        protected string[] GetSchemaNames(DataTable dt)
        {
            // A null schema result gives an empty array.
            if (dt != null)
            {
                // Every row needs a table_name column; a DBNull value becomes an empty string
                // through ToString.
                return dt.Rows.Cast<DataRow>().Select(row => row[TableNameColumn].ToString()).ToArray();
            }

            return new string[0];
        }

        /// <summary>
        /// Gets the column info from a DataColumn
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private ColumnInfo GetColumnInfo(System.Data.DataColumn column)
        {
            return new ColumnInfo
            {
                Name = column.ColumnName,
                DataType = column.DataType,
                ReadOnly = column.ReadOnly || IsKey(column),
                AllowDBNull = column.AllowDBNull,
                MaxLength = column.MaxLength,
                Unique = column.Unique,
                Ordinal = column.Ordinal,
                AutoIncrement = column.AutoIncrement
            };
        }
        /// <summary>
        /// Executes a SQL statement and returns the number of affected rows
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        /// <param name="param"></param>
        public int Execute(string sql, object param = null)
        {
            // Same timing threshold, timeout conversion and error logging as Query.
            try
            {
                Stopwatch watch = null;
                if (CoreSqlDatabase.MonitorizeCommandTime)
                {
                    watch = Stopwatch.StartNew();
                }

                var timeout = Database.CommandTimeout > 0 ? Database.CommandTimeout : (int?)null;
                // The affected-row count is whatever the provider reports for the statement.
                var result = Dapper.SqlMapper.Execute(Connection, sql, param, Transaction, commandTimeout: timeout);

                if (watch != null)
                {
                    watch.Stop();
                    long time = watch.ElapsedMilliseconds;
                    if (time > 1000)
                        Logger.Log("  Sentencia SQL ({0} ms)\n  {1}", time, sql);
                }

                return result;
            }
            catch
            {
                Logger.Log(LoggerLevel.Debug, "  Error procesando sentencia SQL\n  {0}", sql);
                throw;
            }
        }




    }
}
