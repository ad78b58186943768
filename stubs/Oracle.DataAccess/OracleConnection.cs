// Stand-in for Oracle's client (Oracle.DataAccess.Client.OracleConnection). Oracle's client and
// server can't be had here: the connection keeps its connection string and, on Open, says so.
using System;
using System.Data;
using System.Data.Common;

namespace Oracle.DataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        internal const string NotAvailable = "Oracle client not available: Oracle.DataAccess is a stand-in in this build, it cannot reach an Oracle server.";

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; } = string.Empty;
        public override string Database { get { return string.Empty; } }
        public override ConnectionState State { get { return ConnectionState.Closed; } }
        public override string ServerVersion { get { throw new InvalidOperationException(NotAvailable); } }

        /// <summary>The "Data Source" of the connection string.</summary>
        public override string DataSource
        {
            get
            {
                DbConnectionStringBuilder b = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
                object value;
                return b.TryGetValue("Data Source", out value) ? (string)value : string.Empty;
            }
        }

        public override void Open()
        {
            // Open always throws OracleException in this stub, unlike ODP.NET, which opens a
            // session on the server, so State stays Closed and no transaction can be begun.
            throw new OracleException(NotAvailable);
        }

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new OracleException(NotAvailable);
        }

        public new OracleTransaction BeginTransaction()
        {
            return (OracleTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new OracleException(NotAvailable);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand { Connection = this };
        }
    }

    /// <summary>Stand-in for Oracle's OracleException: raised by every call that needs the server.</summary>
    [Serializable]
    public sealed class OracleException : DbException
    {
        public OracleException(string message) : base(message)
        {
        }
    }

    /// <summary>Stand-in for Oracle's OracleTransaction: none can be begun, since no connection opens.</summary>
    public sealed class OracleTransaction : DbTransaction
    {
        private OracleTransaction()
        {
        }

        protected override DbConnection DbConnection { get { return null; } }
        public override IsolationLevel IsolationLevel { get { return IsolationLevel.Unspecified; } }
        public override void Commit() { throw new OracleException(OracleConnection.NotAvailable); }
        public override void Rollback() { throw new OracleException(OracleConnection.NotAvailable); }
    }

    /// <summary>Stand-in for Oracle's OracleClientFactory (the Instance field the provider lookup reads).</summary>
    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();

        public override DbConnection CreateConnection() { return new OracleConnection(); }
        public override DbCommand CreateCommand() { return new OracleCommand(); }
        public override DbParameter CreateParameter() { return new OracleParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new OracleDataAdapter(); }
    }
}
