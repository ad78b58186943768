// Stand-in for Devart's PostgreSQL provider (Devart.Data.PostgreSql.PgSqlConnectionStringBuilder):
// reads and writes the Host, Port, Database, User Id and Password keys of a connection string.
using System;
using System.Data.Common;

namespace Devart.Data.PostgreSql
{
    /// <summary>
    /// Each property reads or writes one key of the connection string; in this stub a key not set
    /// reads as an empty string, and Port as 0.
    /// </summary>
    public class PgSqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public PgSqlConnectionStringBuilder()
        {
        }

        public PgSqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string Host { get { return Get("Host"); } set { this["Host"] = value; } }
        public string Database { get { return Get("Database"); } set { this["Database"] = value; } }
        public string UserId { get { return Get("User Id"); } set { this["User Id"] = value; } }
        public string Password { get { return Get("Password"); } set { this["Password"] = value; } }

        public int Port
        {
            get { return string.IsNullOrEmpty(Get("Port")) ? 0 : Convert.ToInt32(Get("Port")); }
            set { this["Port"] = value; }
        }

        private string Get(string key)
        {
            object value;
            return TryGetValue(key, out value) ? Convert.ToString(value) : string.Empty;
        }
    }
}
