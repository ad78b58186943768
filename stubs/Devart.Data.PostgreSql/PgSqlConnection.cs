// Stand-in for Devart's PostgreSQL provider (Devart.Data.PostgreSql.PgSqlConnection), which is
// commercial and not served: the connection hands every call on to Npgsql's NpgsqlConnection.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Devart.Data.PostgreSql
{
    public class PgSqlConnection : DbConnection
    {
        static PgSqlConnection()
        {
            // PostGIS geometry and geography columns come back as geometries (a type that is not
            // text), so the program binds their parameters as binary WKB.
            NpgsqlConnection.GlobalTypeMapper.UseNetTopologySuite();
        }

        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();
        private string connectionString = string.Empty;

        public PgSqlConnection()
        {
        }

        public PgSqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>Text is always exchanged as UTF-8 with Npgsql; the flag is kept as set.</summary>
        public bool Unicode { get; set; }

        /// <summary>
        /// Takes the connection string in this provider's form (Host, Port, Database, User Id,
        /// Password, Schema); Schema becomes Npgsql's search path and Unicode is left out.
        /// </summary>
        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? string.Empty;
                var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
                var target = new NpgsqlConnectionStringBuilder();
                foreach (string key in source.Keys)
                {
                    if (string.Equals(key, "Unicode", StringComparison.OrdinalIgnoreCase))
                        continue;
                    var name = string.Equals(key, "Schema", StringComparison.OrdinalIgnoreCase) ? "Search Path" : key;
                    target[name] = source[key];
                }
                Inner.ConnectionString = target.ConnectionString;
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new PgSqlCommand(null, this);
        }

        public override DataTable GetSchema()
        {
            return Inner.GetSchema();
        }

        public override DataTable GetSchema(string collectionName)
        {
            return GetSchema(collectionName, null);
        }

        /// <summary>
        /// "Tables" and "Views" list rows with the columns schema, name (and tableType, "User" or
        /// "System", for tables); their restrictions are LIKE patterns for the schema and the name
        /// (a third one is accepted and not used). Without restrictions they list the current
        /// schema; pg_catalog and information_schema are listed only when named. Other collections
        /// are Npgsql's.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            bool tables = string.Equals(collectionName, "Tables", StringComparison.OrdinalIgnoreCase);
            if (!tables && !string.Equals(collectionName, "Views", StringComparison.OrdinalIgnoreCase))
                return restrictionValues == null ? Inner.GetSchema(collectionName) : Inner.GetSchema(collectionName, restrictionValues);

            string schema = restrictionValues != null && restrictionValues.Length > 0 ? restrictionValues[0] : null;
            string name = restrictionValues != null && restrictionValues.Length > 1 ? restrictionValues[1] : null;
            string sql =
                "SELECT table_schema AS schema, table_name AS name, " +
                "CASE WHEN table_schema IN ('pg_catalog','information_schema') THEN 'System' ELSE 'User' END AS \"tableType\" " +
                "FROM information_schema.tables WHERE table_type = @type " +
                "AND table_schema LIKE COALESCE(@schema, current_schema()) AND table_name LIKE COALESCE(@name, '%') " +
                "AND (table_schema = @schema OR table_schema NOT IN ('pg_catalog','information_schema')) " +
                "ORDER BY table_schema, table_name";
            using (var command = new NpgsqlCommand(sql, Inner))
            {
                command.Parameters.AddWithValue("type", tables ? "BASE TABLE" : "VIEW");
                command.Parameters.Add(new NpgsqlParameter("schema", NpgsqlTypes.NpgsqlDbType.Text) { Value = (object)schema ?? DBNull.Value });
                command.Parameters.Add(new NpgsqlParameter("name", NpgsqlTypes.NpgsqlDbType.Text) { Value = (object)name ?? DBNull.Value });
                var result = new DataTable(collectionName);
                using (var reader = command.ExecuteReader())
                    result.Load(reader);
                return result;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
