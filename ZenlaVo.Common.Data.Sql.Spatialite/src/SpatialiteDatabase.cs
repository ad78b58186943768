/*
 * Keeps a small pool of SpatialiteConnection objects for one database file, using a connection
 * string this class composes. OpenConnection hands out the most recently returned pooled
 * connection or opens a new one, and records it as checked out. Disposing the connection calls
 * ReleaseConnection, which pools it again or closes it. SetDatabase switches files: it closes
 * pooled connections and marks the ones still checked out as stale, so they are closed rather than
 * pooled when returned. All pool state is guarded by syncLock.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Data.Sql.Spatialite
{
    /// <summary>
    /// This a wrapper for the Spatialite system
    /// </summary>
    public class SpatialiteDatabase : CoreSqlDatabase
    {
        /// <summary>
        /// Also the pool's upper bound: once four connections are pooled, ReleaseConnection closes
        /// any further returned connections.
        /// </summary>
        private const int DEFAULT_CAPACITY = 4;

        public const string DataSourceParameter = "Data Source=";

        private readonly List<SpatialiteConnection> pool;

        private readonly HashSet<SpatialiteConnection> checkedOut = new HashSet<SpatialiteConnection>();

        /// <summary>
        /// Connections opened against an earlier database file; ReleaseConnection closes these
        /// instead of pooling them.
        /// </summary>
        private readonly HashSet<SpatialiteConnection> stale = new HashSet<SpatialiteConnection>();

        /// <summary>
        /// Get or set the connection string
        /// </summary>
        /// <remarks>
        /// Note that it does not override the database file from the data source
        /// property.
        /// </remarks>
        public string ConnectionString { get; set; }

        #region Private Properties

        private readonly object syncLock = new object();

        #endregion Private Properties

        public SpatialiteDatabase()
        {
            pool = new List<SpatialiteConnection>(DEFAULT_CAPACITY);
        }

        public SpatialiteDatabase(string dbFile, bool readOnly = false)
            : this()
        {
            SetDatabase(dbFile, readOnly);
        }

        public void SetDatabase(string dbFile, bool readOnly = false)
        {
            // Close runs first, under its own lock, so idle connections to the old file are shut
            // before the checked-out ones are moved to stale.
            Close();
            lock (syncLock)
            {
                stale.UnionWith(checkedOut);
                checkedOut.Clear();
            }
            ReadOnly = readOnly;
            ConnectionString = GetConnectionString(dbFile, readOnly);
        }

        public static string GetConnectionString(string dbFile, bool readOnly = false)
        {
            // Handle Networked Database files
            if (dbFile.StartsWith(@"\\") && !dbFile.StartsWith(@"\\\"))
            {
                dbFile = @"\\" + dbFile;
            }

            string conString = DataSourceParameter + dbFile + ";Pooling=True;Max Pool Size=100;";
            if (readOnly)
            {
                conString += "Read Only=True;";
            }

            return conString;
        }

        public override string SQL_PrefixColumn
        {
            get { return string.Empty; }
        }

        public override string SQL_SuffixColumn
        {
            get { return string.Empty; }
        }

        public override ISqlConnection OpenConnection()
        {
            return OpenConnection(string.Empty);
        }

        public ISqlConnection OpenConnection(string parameters)
        {
            lock (syncLock)
            {
                SpatialiteConnection connection;
                // check the pool
                if (pool.Count == 0)
                {
                    // Parameters take effect only when a new connection is built, and they stay in
                    // ConnectionString for every later connection; a reused pooled connection
                    // ignores them.
                    AddConnectionParams(parameters);
                    connection = new SpatialiteConnection(this, ConnectionString);
                }
                // reuse a connection in the pool
                else
                {
                    // Takes from the end of the list, so the most recently released connection is
                    // reused first.
                    connection = pool[pool.Count - 1];
                    pool.RemoveAt(pool.Count - 1);
                }

                checkedOut.Add(connection);
                return connection;
            }
        }

        internal void ReleaseConnection(SpatialiteConnection connection)
        {
            lock (syncLock)
            {
                checkedOut.Remove(connection);
                // A stale connection is closed even when the pool has room, so an old file is
                // never handed out again.
                if (stale.Remove(connection))
                {
                    connection.Connection.Close();
                }
                // add to the connection pool up to maximum size
                else if (pool.Count < DEFAULT_CAPACITY)
                {
                    pool.Add(connection);
                }
                else
                {
                    connection.Connection.Close();
                }
            }
        }

        public void Close()
        {
            lock (syncLock)
            {
                pool.ForEach(con => con.Close());
                pool.Clear();
            }
        }

        public void AddConnectionParams(string parameters)
        {
            // An empty string is always contained, so OpenConnection() with no parameters leaves
            // the string unchanged; any other text not already present is appended after a
            // semicolon.
            if (!ConnectionString.Contains(parameters))
            {
                ConnectionString = ConnectionString + ";" + parameters;
            }
        }
    }
}
