using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Data.Sql.Postgre
{
    /// <summary>
    /// Provides access to postgreSql databases through connection and query objects with database schemas
    /// </summary>
    public class PostgreSqlSchemaDatabase : PostgreSQLDatabase
    {
        /// <summary>
        /// Every object from this database is treated as belonging to the public schema.
        /// </summary>
        public const string DefaultSchema = "public";

        public PostgreSqlSchemaDatabase()
        {
        }

        public PostgreSqlSchemaDatabase(IDatabaseUserAuthentication databaseUserAuthentication)
            : base(databaseUserAuthentication)
        {
        }

        public override string Schema { get { return DefaultSchema; } }

        /// <summary>
        /// Opens a connection that lists tables and views qualified with their schema.
        /// </summary>
        public override ISqlConnection OpenConnection()
        {
            return new PostgreSqlSchemaConnection(this, connectionString);
        }
    }
}
