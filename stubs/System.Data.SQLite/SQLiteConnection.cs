// Stand-in for System.Data.SQLite's SQLiteConnection: wraps Mono.Data.Sqlite's SqliteConnection
// (the system's libsqlite3) and allows load_extension(), so SpatiaLite can be loaded by SQL.
using System.Data.Common;
using System.Reflection;
using System.Runtime.InteropServices;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteConnection : DbConnection, ICloneable
    {
        internal readonly SqliteConnection Inner;

        public SQLiteConnection() : this(new SqliteConnection())
        {
        }

        public SQLiteConnection(string connectionString) : this(new SqliteConnection())
        {
            ConnectionString = connectionString;
        }

        private SQLiteConnection(SqliteConnection inner)
        {
            Inner = inner;
            Inner.StateChange += (s, e) => OnStateChange(e);
        }

        private string connectionString = string.Empty;

        /// <summary>
        /// Kept as given; Mono.Data.Sqlite gets it without the keys that have no value (such as
        /// an empty Password), which its parser refuses.
        /// </summary>
        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? string.Empty;
                DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = connectionString };
                DbConnectionStringBuilder used = new DbConnectionStringBuilder();
                foreach (string key in given.Keys)
                {
                    string v = Convert.ToString(given[key]).Trim();
                    if (v.Length > 0)
                        used[key] = v;
                }
                if (used.ContainsKey("Password"))
                    throw new NotSupportedException("SQLite encryption (Password) is not available: the system's libsqlite3 has none.");
                Inner.ConnectionString = used.ConnectionString;
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            SQLiteException.Run(() => Inner.Open());
            // Extension loading is switched on in every Open here. System.Data.SQLite leaves it
            // off until EnableExtensions(true) is called.
            EnableLoadExtension(1);
        }

        public override void Close()
        {
            Inner.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        public static void CreateFile(string databaseFileName)
        {
            SqliteConnection.CreateFile(databaseFileName);
        }

        public new SQLiteCommand CreateCommand()
        {
            return new SQLiteCommand(this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        public new SQLiteTransaction BeginTransaction()
        {
            return (SQLiteTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        }

        public new SQLiteTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return (SQLiteTransaction)BeginDbTransaction(isolationLevel);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return SQLiteException.Run(() => new SQLiteTransaction(this, Inner.BeginTransaction(isolationLevel)));
        }

        public override DataTable GetSchema()
        {
            return Inner.GetSchema();
        }

        public override DataTable GetSchema(string collectionName)
        {
            return Inner.GetSchema(collectionName);
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return Inner.GetSchema(collectionName, restrictionValues);
        }

        public object Clone()
        {
            // The clone here always starts closed. System.Data.SQLite's Clone also opens the copy
            // when the original is open.
            return new SQLiteConnection(connectionString);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }

        [DllImport("sqlite3")]
        private static extern int sqlite3_enable_load_extension(IntPtr db, int onoff);

        /// <summary>
        /// The native handle sits inside Mono.Data.Sqlite (SqliteConnection._sql._sql), which gives
        /// no public way to switch extension loading on.
        /// </summary>
        private void EnableLoadExtension(int onoff)
        {
            const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;
            object sql = typeof(SqliteConnection).GetField("_sql", Flags).GetValue(Inner);
            CriticalHandle handle = (CriticalHandle)sql.GetType().GetField("_sql", Flags).GetValue(sql);
            IntPtr db = (IntPtr)typeof(CriticalHandle).GetField("handle", Flags).GetValue(handle);
            sqlite3_enable_load_extension(db, onoff);
        }
    }
}
