// Stand-in for Devart's Oracle provider (Devart.Data.Oracle.OracleConnection): the provider and an
// Oracle server can't be had here. The connection keeps its connection string and, on Open, says so.
using System;
using System.Data;
using System.Data.Common;

namespace Devart.Data.Oracle
{
    public class OracleConnection : DbConnection
    {
        internal const string NotAvailable = "Oracle not available: Devart.Data.Oracle is a stand-in in this build, it cannot reach an Oracle server.";

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public bool Unicode { get; set; }
        public override string ConnectionString { get; set; } = string.Empty;
        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return string.Empty; } }
        public override string ServerVersion { get { throw new OracleException(NotAvailable); } }
        public override ConnectionState State { get { return ConnectionState.Closed; } }

        public override void Open() { throw new OracleException(NotAvailable); }
        public override void Close() { }
        public override void ChangeDatabase(string databaseName) { throw new OracleException(NotAvailable); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new OracleException(NotAvailable); }
        protected override DbCommand CreateDbCommand() { return new OracleCommand(null, this); }
    }

    /// <summary>Stand-in for Devart's OracleException: raised by every call that needs the server.</summary>
    [Serializable]
    public class OracleException : DbException
    {
        public OracleException(string message) : base(message)
        {
        }

        /// <summary>The Oracle error number; 0 here, since no server answered.</summary>
        public int Code { get { return 0; } }
    }
}
