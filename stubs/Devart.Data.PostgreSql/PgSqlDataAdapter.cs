// Stand-in for Devart's PostgreSQL provider (Devart.Data.PostgreSql.PgSqlDataAdapter and
// PgSqlCommandBuilder): a data adapter over PgSqlCommand, and a command builder that generates
// its insert, update and delete commands with ":pN" parameters.
using System;
using System.Data;
using System.Data.Common;

namespace Devart.Data.PostgreSql
{
    public class PgSqlDataAdapter : DbDataAdapter
    {
        public PgSqlDataAdapter()
        {
        }

        public PgSqlDataAdapter(string selectCommandText, PgSqlConnection connection)
        {
            SelectCommand = new PgSqlCommand(selectCommandText, connection);
        }

        public event EventHandler<RowUpdatingEventArgs> RowUpdating;

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            var handler = RowUpdating;
            if (handler != null)
                handler(this, value);
        }
    }

    public class PgSqlCommandBuilder : DbCommandBuilder
    {
        public PgSqlCommandBuilder()
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
        }

        public PgSqlCommandBuilder(PgSqlDataAdapter adapter) : this()
        {
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "p" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return ":p" + parameterOrdinal;
        }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            // Called with the old adapter to unhook it and with the new one to hook it.
            var pgAdapter = (PgSqlDataAdapter)adapter;
            if (adapter == DataAdapter)
                pgAdapter.RowUpdating -= OnRowUpdating;
            else
                pgAdapter.RowUpdating += OnRowUpdating;
        }

        private void OnRowUpdating(object sender, RowUpdatingEventArgs e)
        {
            RowUpdatingHandler(e);
        }
    }
}
