// Stand-in for System.Data.SQLite's SQLiteCommand: each run hands its text, transaction and
// parameters on to a Mono.Data.Sqlite SqliteCommand.
using System.ComponentModel;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteCommand : DbCommand, ICloneable
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private readonly SQLiteParameterCollection parameters = new SQLiteParameterCollection();
        private SQLiteConnection connection;
        private SQLiteTransaction transaction;

        public SQLiteCommand()
        {
        }

        public SQLiteCommand(string commandText)
        {
            CommandText = commandText;
        }

        public SQLiteCommand(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public SQLiteCommand(string commandText, SQLiteConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public SQLiteCommand(string commandText, SQLiteConnection connection, SQLiteTransaction transaction)
            : this(commandText, connection)
        {
            this.transaction = transaction;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.None;

        [Browsable(false)]
        public override bool DesignTimeVisible { get; set; } = true;

        public new SQLiteConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SQLiteConnection)value; }
        }

        public new SQLiteTransaction Transaction
        {
            get { return transaction; }
            set { transaction = value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SQLiteTransaction)value; }
        }

        public new SQLiteParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
        }

        public new SQLiteParameter CreateParameter()
        {
            return new SQLiteParameter();
        }

        protected override DbParameter CreateDbParameter()
        {
            return CreateParameter();
        }

        public override int ExecuteNonQuery()
        {
            return SQLiteException.Run(() => Bind().ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return SQLiteException.Run(() => Bind().ExecuteScalar());
        }

        public new SQLiteDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new SQLiteDataReader ExecuteReader(CommandBehavior behavior)
        {
            return SQLiteException.Run(() => new SQLiteDataReader(Bind().ExecuteReader(behavior)));
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        public object Clone()
        {
            SQLiteCommand copy = new SQLiteCommand(CommandText, connection, transaction)
            {
                CommandTimeout = CommandTimeout,
                CommandType = CommandType,
                UpdatedRowSource = UpdatedRowSource
            };
            foreach (SQLiteParameter p in parameters)
                copy.Parameters.Add((SQLiteParameter)p.Clone());
            return copy;
        }

        /// <summary>Copies this command's state onto the Mono.Data.Sqlite command it runs through.</summary>
        private SqliteCommand Bind()
        {
            if (connection == null)
                throw new InvalidOperationException("No connection associated with this command");
            inner.Connection = connection.Inner;
            inner.Transaction = transaction == null ? null : transaction.Inner;
            inner.CommandText = CommandText;
            inner.CommandTimeout = CommandTimeout;
            inner.CommandType = CommandType;
            inner.Parameters.Clear();
            foreach (SQLiteParameter p in parameters)
                inner.Parameters.Add(p.ToInner());
            return inner;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
