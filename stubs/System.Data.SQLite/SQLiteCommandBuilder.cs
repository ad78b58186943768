// Stand-in for System.Data.SQLite's SQLiteCommandBuilder: the framework's DbCommandBuilder with
// SQLite's quoting and parameter names.
using System.Data.Common;

namespace System.Data.SQLite
{
    public sealed class SQLiteCommandBuilder : DbCommandBuilder
    {
        public SQLiteCommandBuilder()
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
        }

        public SQLiteCommandBuilder(SQLiteDataAdapter adapter) : this()
        {
            DataAdapter = adapter;
        }

        /// <summary>
        /// This does nothing in the stub, whereas System.Data.SQLite's builder sets each
        /// parameter's DbType from the ProviderType of the schema row.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "@param" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return "@param" + parameterOrdinal;
        }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            SQLiteDataAdapter a = (SQLiteDataAdapter)adapter;
            if (adapter == DataAdapter)
                a.RowUpdating -= OnRowUpdating;
            else
                a.RowUpdating += OnRowUpdating;
        }

        private void OnRowUpdating(object sender, RowUpdatingEventArgs e)
        {
            RowUpdatingHandler(e);
        }
    }
}
