// Stand-in for Devart's PostgreSQL provider (Devart.Data.PostgreSql.PgSqlCommand): an Npgsql
// command on the connection's Npgsql connection.
using Npgsql;

namespace Devart.Data.PostgreSql
{
    public class PgSqlCommand : NpgsqlCommand
    {
        public PgSqlCommand()
        {
        }

        public PgSqlCommand(string commandText, PgSqlConnection connection)
            : base(commandText, connection == null ? null : connection.Inner)
        {
        }

        /// <summary>Npgsql always reads rows as the reader advances; the flag is kept as set.</summary>
        public bool FetchAll { get; set; }
    }
}
