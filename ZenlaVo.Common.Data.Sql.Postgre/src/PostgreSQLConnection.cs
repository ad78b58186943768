/*
 * Opens a Devart PgSqlConnection at construction and stores it in the base class's connection
 * slot, then supplies the PostgreSQL pieces the base class asks for: table and view listings, data
 * adapters, commands and parameters. Both listings read GetSchema rows and drop PostGIS catalog
 * objects, matching names without regard to case. Parameters get their provider type from
 * GetSqlType, which maps CLR types to PgSqlType and falls back to ByteA. Because the constructor
 * opens the connection, a bad connection string throws from the constructor rather than on first
 * use.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

using ZenlaVo.Common.Types;

using Devart.Data.PostgreSql;

namespace ZenlaVo.Common.Data.Sql.Postgre
{
    public class PostgreSQLConnection : CoreSqlConnection
    {
        /// <summary>
        /// PostGIS metadata tables and views that are left out of every listing; protected so the
        /// schema-aware subclass applies the same filter.
        /// </summary>
        protected string[] ReservedPostGisObjects = new[] { "geography_columns", "geometry_columns", "raster_columns", "raster_overviews", "spatial_ref_sys" };
        public PostgreSQLConnection(ISqlDatabase database, string connectionString)
            : base(database)
        {
            // Open is called immediately, so any connection failure surfaces here and no instance
            // is returned.
            Connection = new PgSqlConnection(connectionString) { Unicode = true };
            Connection.Open();
        }

        public PgSqlConnection Connection
        {
            get { return (PgSqlConnection)base.Connection; }
            private set { base.Connection = value; }
        }

        public override string[] GetTables()
        {
            // Only rows whose tableType equals "User", ignoring case, are kept, and PostGIS names
            // are then removed. Example: rows (orders, User), (spatial_ref_sys, User) and
            // (pg_class, System) yield ["orders"].
            using (var schemaInfo = GetSchema("Tables"))
                return (
                    from row in schemaInfo.Rows.Cast<DataRow>()
                    select new { row, tableType = row["tableType"].ToString() }
                ).Where(y => String.Compare(y.tableType, "User", true) == 0)
                 .Select(y => y.row["name"].ToString())
                 .Where(tableName => !ReservedPostGisObjects.Contains(tableName, StringComparer.InvariantCultureIgnoreCase))
                 .ToArray();
        }

        public override string[] GetViews()
        {
            // Unlike GetTables there is no type filter, so every view row except the PostGIS names
            // is returned.
            using (var schemaInfo = GetSchema("Views"))
            {
                return schemaInfo.Rows.Cast<DataRow>()
                    .Select(row => row["name"].ToString())
                    .Where(name => !ReservedPostGisObjects.Contains(name, StringComparer.InvariantCultureIgnoreCase))
                    .ToArray();
            }
        }

        protected override DbDataAdapter GetAdapter(string sql)
        {
            return new PgSqlDataAdapter(sql, Connection);
        }

        public override void CreateDefaultAdapterCommands(DbDataAdapter adapter)
        {
            // The builder is not stored because constructing it attaches it to the adapter, which
            // then generates its insert, update and delete commands; adapters of other types are
            // left unchanged.
            if (adapter is PgSqlDataAdapter) new PgSqlCommandBuilder(adapter as PgSqlDataAdapter);
        }

        protected override DbCommand GetCommand(string sql)
        {
            return new PgSqlCommand(sql, Connection) { FetchAll = false };
        }

        public override DbParameter CreateParam(string paramName, DataColumn col, object value)
        {
            var sqlType = GetSqlType(col.DataType);
            // Only string columns pass a size, taken from MaxLength, which is -1 when the column
            // sets no limit; every other type passes 0.
            var size = (col.DataType == typeof(string)) ? col.MaxLength : 0;
            // Passing ColumnName as the source column lets an adapter fill this parameter from the
            // matching DataRow field.
            var param = new PgSqlParameter(paramName, sqlType, size, col.ColumnName);
            // A null value is sent as DBNull.Value so the provider writes SQL NULL.
            param.Value = value ?? DBNull.Value;
            return param;
        }

        public override DbParameter CreateParam(string paramName, Type type, object value)
        {
            var sqlType = GetSqlType(type);
            // This overload sets no size or source column, so it suits ad hoc commands that are
            // not bound to a DataTable.
            var param = new PgSqlParameter(paramName, sqlType);
            param.Value = value ?? DBNull.Value;
            return param;
        }

        public PgSqlType GetSqlType(Type type)
        {
            PgSqlType sqlType;

            // Type comparisons are exact, so a nullable type such as int? or an unlisted type such
            // as Guid falls through to ByteA. Byte maps to SmallInt because PostgreSQL has no
            // one-byte integer type.
            if (type == typeof(bool))
                sqlType = PgSqlType.Boolean;
            else if (type == typeof(Byte))
                sqlType = PgSqlType.SmallInt;
            else if (type == typeof(Int16))
                sqlType = PgSqlType.SmallInt;
            else if (type == typeof(Int32))
                sqlType = PgSqlType.Int;
            else if (type == typeof(Int64))
                sqlType = PgSqlType.BigInt;
            else if (type == typeof(Double))
                sqlType = PgSqlType.Double;
            else if (type == typeof(Single))
                sqlType = PgSqlType.Real;
            else if (type == typeof(Byte[]))
                sqlType = PgSqlType.ByteA;
            else if (type == typeof(DateTime))
                sqlType = PgSqlType.TimeStamp;
            else if (type == typeof(String))
                sqlType = PgSqlType.VarChar;
            else if (type == typeof(Decimal))
                sqlType = PgSqlType.Numeric;
            else
                sqlType = PgSqlType.ByteA;
            return sqlType;
        }        
    }
}
