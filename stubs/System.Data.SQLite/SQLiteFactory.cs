// Stand-in for System.Data.SQLite's SQLiteFactory: the provider factory (its Instance field is
// what DbProviderFactories and the callers' provider lookup read).
using System.Data.Common;

namespace System.Data.SQLite
{
    public sealed class SQLiteFactory : DbProviderFactory
    {
        public static readonly SQLiteFactory Instance = new SQLiteFactory();

        public override DbCommand CreateCommand() { return new SQLiteCommand(); }
        public override DbCommandBuilder CreateCommandBuilder() { return new SQLiteCommandBuilder(); }
        public override DbConnection CreateConnection() { return new SQLiteConnection(); }
        public override DbDataAdapter CreateDataAdapter() { return new SQLiteDataAdapter(); }
        public override DbParameter CreateParameter() { return new SQLiteParameter(); }
    }
}
