/*
 * A PostgreSQL data source that swaps in PostgreSqlSchemaDatabase for qualifying names and
 * inherits everything else.
 */
using ZenlaVo.Common.Data.Sql.Postgre;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;


namespace ZenlaVo.Common.Data.DataSourceProviders
{
    public class PostgreSqlSchemaDataSource : PostgreSQLDataSource
    {
        public PostgreSqlSchemaDataSource(IDatabaseUserAuthentication databaseUserAuthentication)
            : base(databaseUserAuthentication)
        {
            // Replaces the PostgreSQLDatabase that the base constructor has just created.
            database = new PostgreSqlSchemaDatabase(databaseUserAuthentication);
        }

        public override string Name
        {
            get { return "PostgreSQL con esquemas"; }
        }
    }
}
