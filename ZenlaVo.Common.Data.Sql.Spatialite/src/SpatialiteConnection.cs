/*
 * Wraps a System.Data.SQLite connection that has the SpatiaLite extension loaded, and supplies the
 * adapters, commands, parameters and schema listings that CoreSqlConnection asks for. The
 * constructor opens the connection and immediately loads the extension. Loading the extension also
 * records the library version that ServerVersion reports. Table and view listings come from the
 * provider's schema tables, with the extension's own metadata objects filtered out. Dispose does
 * not close the SQLite connection: it clears schema and transaction state and hands the object
 * back to its SpatialiteDatabase, which pools or closes it, while Close shuts it for real.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Data.Sql.Spatialite
{
    public class SpatialiteConnection : CoreSqlConnection
    {
        private const string PathEnvVar = "PATH";
        // SpatiaLite's library is "libspatialite-4.dll" on Windows and "mod_spatialite" elsewhere.
        private static readonly string SpatialiteDll =
            Environment.OSVersion.Platform == PlatformID.Win32NT ? "libspatialite-4.dll" : "mod_spatialite";

        /// <summary>
        /// Metadata tables that GetTables hides, matched regardless of case, so a user table with
        /// one of these names is hidden too.
        /// </summary>
        private readonly List<string> ReservedTables = new List<string>
		                                               	{
		                                               		"geometry_columns",
		                                               		"geometry_columns_auth",
		                                               		"geometry_columns_field_infos",
		                                               		"geometry_columns_statistics",
		                                               		"geometry_columns_time",
		                                               		"spatial_ref_sys",
		                                               		"SpatialIndex",
		                                               		"spatialite_history",
		                                               		"sql_statements_log",
		                                               		"sqlite_sequence",
		                                               		"views_geometry_columns",
		                                               		"views_geometry_columns_auth",
		                                               		"views_geometry_columns_field_infos",
		                                               		"views_geometry_columns_statistics",
		                                               		"virts_geometry_columns",
		                                               		"virts_geometry_columns_auth",
		                                               		"virts_geometry_columns_field_infos",
		                                               		"virts_geometry_columns_statistics",
		                                               	};

        /// <summary>
        /// View names that GetViews hides, matched case-insensitively like ReservedTables.
        /// </summary>
        private readonly List<string> ReservedViews = new List<string>
		                                              	{
		                                              		"geom_cols_ref_sys",
		                                              		"vector_layers",
		                                              		"vector_layers_auth",
		                                              		"vector_layers_field_infos",
		                                              		"vector_layers_statistics",
		                                              	};

        public SpatialiteConnection(SpatialiteDatabase db, string connectionString)
            : base(db)
        {
            Connection = new SQLiteConnection(connectionString);
            // The connection must be open before LoadExtensions, because the extension is loaded
            // by running a SELECT on it.
            Connection.Open();

            LoadExtensions((SQLiteConnection) Connection);
        }

        public override void Dispose()
        {
            // Schema and transaction state are cleared before the database can hand this object to
            // another caller; the SQLite connection stays open unless ReleaseConnection decides to
            // close it.
            DisposeAux();
            ((SpatialiteDatabase) Database).ReleaseConnection(this);
        }

        internal void DisposeAux()
        {
            DisposeSchema();
            DisposeTransaction();
        }
        /// <summary>
        /// Used by SpatialiteDatabase.Close for pooled connections; unlike Dispose it closes the
        /// underlying SQLite connection and does not return the object to the pool.
        /// </summary>
        internal void Close()
        {
            DisposeAux();
            Connection.Close();
        }

        /// <summary>
        /// Puts the application's binary directory at the front of PATH so the native library can
        /// be found there first, runs SELECT load_extension, then queries spatialite_version().
        /// PATH belongs to the whole process, so the finally block restores the old value even when
        /// the load or the version query throws.
        /// </summary>
        public static void LoadExtensions(SQLiteConnection connection)
        {
            var oldpath = Environment.GetEnvironmentVariable(PathEnvVar);
            var newpath = Helpers.GetAppBinaryDirectory() + ";" + oldpath;

            try
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT load_extension('{0}')", SpatialiteDll);

                    // PATH is changed only right before the load, so the altered value is visible
                    // to the rest of the process for as short a time as possible.
                    Environment.SetEnvironmentVariable(PathEnvVar, newpath);
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "select spatialite_version();";
                    SpatiaLiteVersion = cmd.ExecuteScalar();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable(PathEnvVar, oldpath);
            }
        }

        /// <summary>
        /// Static, so it holds the version read by the most recent successful LoadExtensions call
        /// on any connection, and it stays null until one succeeds.
        /// </summary>
        private static object SpatiaLiteVersion;

        public string ServerVersion
        {
            // Gives the extension version, a slash, then the engine version reported by the SQLite
            // provider.
            get { return string.Format("{0}/{1}", SpatiaLiteVersion, Connection.ServerVersion); }
        }

        #region Schema Handling

        public const string TablesSchema = "tables";
        public const string TableType_Field = "table_type";
        public const string TableName_Field = "table_name";
        public const string TableType = "table";
        public const string ViewsSchema = "views";

        public override string[] GetTables()
        {
            using (var dt = GetSchema(TablesSchema))
            {
                // Keeps only rows whose table_type is "table", ignoring case, then drops reserved
                // names; e.g. "IDX_roads_geom" and "Spatial_Ref_Sys" are both excluded, while
                // "roads" is kept.
                return dt.Rows
                            .Cast<DataRow>()
                            .Select(row => new { row, tableType = row[TableType_Field].ToString() })
                            .Where(s => String.Compare(s.tableType, TableType, true) == 0)
                            .Select(s => s.row[TableName_Field].ToString())
                            .Where(tableName => IsNotReservedTable(tableName))
                            .ToArray();
            }
        }

        private bool IsNotReservedTable(string tableName)
        {
            // The idx_ prefix test is case-insensitive and applies to every table, user tables
            // included.
            return !tableName.StartsWith("idx_", StringComparison.InvariantCultureIgnoreCase) &&
                    !ReservedTables.Contains(tableName, StringComparer.InvariantCultureIgnoreCase);
        }

        public override string[] GetViews()
        {
            using (var dt = GetSchema(ViewsSchema))
            {
                // Views get no type check; only the reserved-name filter applies.
                return dt.Rows
                            .Cast<DataRow>()
                            .Select(row => row[TableName_Field].ToString())
                            .Where(IsNotReservedView)
                            .ToArray();
            }
        }

        private bool IsNotReservedView(string viewName)
        {
            return !ReservedViews.Contains(viewName, StringComparer.InvariantCultureIgnoreCase);
        }

        #endregion Schema Handling

        #region Create Support Objects

        protected override DbDataAdapter GetAdapter(string sql)
        {
            return new SQLiteDataAdapter(sql, (SQLiteConnection) Connection);
        }

        public override void CreateDefaultAdapterCommands(DbDataAdapter adapter)
        {
            if (adapter is SQLiteDataAdapter)
            {
                // The builder is not stored, but constructing it attaches it to the adapter, so
                // the adapter can generate insert, update and delete commands from its select.
                // Adapters of other types are left as they are.
                new SQLiteCommandBuilder(adapter as SQLiteDataAdapter);
            }
        }

        protected override DbCommand GetCommand(string sql)
        {
            return new SQLiteCommand(sql, (SQLiteConnection) Connection);
        }

        // Create a new parameter with the appropriately sized value.
        public override DbParameter CreateParam(string paramName, DataColumn col, object value)
        {
            var sqlType = GetSqlType(col.DataType);
            // Only string columns pass their MaxLength as the parameter size; other types get 0.
            // The column name becomes the parameter's source column so adapter updates can bind it
            // to row values. The value is passed through as given, so null is not turned into
            // DBNull here.
            int maxLength = col.DataType == typeof (string) ? col.MaxLength : 0;
            return new SQLiteParameter(paramName, sqlType, maxLength, col.ColumnName) {Value = value};
        }

        public override DbParameter CreateParam(string paramName, Type type, object value)
        {
            var sqlType = GetSqlType(type);
            // A null value becomes DBNull.Value so the provider sends SQL NULL.
            return new SQLiteParameter(paramName, sqlType) {Value = value ?? DBNull.Value};
        }

        /// <summary>
        /// Matches the exact CLR type, so nullable types such as int?, and also Guid, object and
        /// any other unlisted type, all fall through to Binary.
        /// </summary>
        public DbType GetSqlType(Type type)
        {
            DbType dbType;
            if (type == typeof (bool))
            {
                dbType = DbType.Boolean;
            }
            else if (type == typeof (byte))
            {
                dbType = DbType.Byte;
            }
            else if (type == typeof (short))
            {
                dbType = DbType.Int16;
            }
            else if (type == typeof (int))
            {
                dbType = DbType.Int32;
            }
            else if (type == typeof (long))
            {
                dbType = DbType.Int64;
            }
            else if (type == typeof (double))
            {
                dbType = DbType.Double;
            }
            else if (type == typeof (float))
            {
                dbType = DbType.Single;
            }
            else if (type == typeof (decimal))
            {
                dbType = DbType.Decimal;
            }
            else if (type == typeof (DateTime))
            {
                dbType = DbType.DateTime;
            }
            else if (type == typeof (string))
            {
                dbType = DbType.String;
            }
            else if (type == typeof (byte[]))
            {
                dbType = DbType.Binary;
            }
            else if (type == typeof (object))
            {
                dbType = DbType.Binary;
            }
            else
            {
                dbType = DbType.Binary;
            }
            return dbType;
        }

        #endregion Create Support Objects
    }
}
