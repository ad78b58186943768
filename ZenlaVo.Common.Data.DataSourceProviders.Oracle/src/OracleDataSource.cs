/*
 * Exposes an Oracle database as a read-only data source. The constructor builds the database
 * wrapper from the given authentication, Open opens it and keeps one connection, and the schema
 * and value queries all use that connection until Close disposes it. UpdateValues and SaveChanges
 * do nothing.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Data.DataSourceProviders
{
    public class OracleDataSource : IDataSourceProvider
    {
        private Sql.Oracle.OracleDatabase Database { get; set; }
        private Sql.ISqlConnection Connection { get; set; }

        public string Name { get { return "Oracle"; } }
        public bool ReadOnly { get { return true; } }
        public string ConnectionString
        {
            get { return Database.ConnectionString; }
            set { Database.ConnectionString = value; }
        }

        public DinaMap.DocumentModel.Document Document { get; set; }

        public OracleDataSource(IDatabaseUserAuthentication authentication)
        {
            Database = new Sql.Oracle.OracleDatabase(authentication);
        }

        public bool Modified { get; private set; }

        #region Common Operations

        /// <summary>
        /// Returns false without creating a connection when the database does not open. The query
        /// methods read Connection directly, so they need a successful Open first.
        /// </summary>
        public bool Open()
        {
            if (!Database.Open())
            {
                return false;
            }

            Connection = Database.OpenConnection();

            return true;
        }

        /// <summary>
        /// Clearing the field after disposal makes a repeated Close do nothing.
        /// </summary>
        public void Close()
        {
            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }

        public string[] GetTables()
        {
            return Connection.GetTables();
        }

        public string[] GetViews()
        {
            return Connection.GetViews();
        }

        public ColumnInfo[] GetColumns(string tableName)
        {
            return Connection.GetColumns(tableName);
        }

        /// <summary>
        /// Hands the open connection and all arguments to the shared Helper, which builds the rows.
        /// </summary>
        public DataSourceRow[] GetValues(DataSourceTable table, LayerMetadata metadata, IGeometryEntity entity, string[] columns, Dictionary<string, string> criteria)
        {
            return Helper.GetValues(Connection, table, metadata, entity, columns, criteria);
        }

        public void UpdateValues(DataSourceTable table, DataSourceRow row)
        {
            // Do nothing
        }

        public void SaveChanges()
        {
            // Do nothing
        }

        #endregion Common Operations
    }
}
