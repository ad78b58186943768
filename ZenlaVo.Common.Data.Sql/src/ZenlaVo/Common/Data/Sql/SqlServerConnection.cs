/*
 * Implements ISqlConnection for SQL Server on top of CoreSqlConnection. The constructor opens a
 * SqlConnection at once, so the session SqlServerDatabase.OpenConnection returns is already open.
 * The overrides supply the SqlClient-specific parts: table and view listing through the "Tables"
 * schema collection, SqlCommand and SqlDataAdapter creation, command generation for adapters, and
 * SqlParameter creation, whose SqlDbType comes from GetSqlType.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace ZenlaVo.Common.Data.Sql
{
    public class SqlServerConnection : CoreSqlConnection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerConnection"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        public SqlServerConnection(ISqlDatabase database, string connectionString) : base(database)
        {
            // Opening here means a bad connection string or an unreachable server makes the
            // constructor throw.
            Connection = new SqlConnection(connectionString);
            Connection.Open();
        }

        public override string[] GetTables()
        {
            string schema = Database.Schema;
            // For SqlClient the restriction values are catalog, schema, table name and table type;
            // nulls leave catalog and name unfiltered, and "BASE TABLE" keeps only tables of the
            // database's schema.
            using (var table = GetSchema(TablesCollection, new string[] { null, schema, null, "BASE TABLE" }))
            {
                return GetSchemaNames(table);
            }
        }

        public override string[] GetViews()
        {
            string schema = Database.Schema;
            using (var table = GetSchema(TablesCollection, new string[] { null, schema, null, "VIEW" }))
            {
                return GetSchemaNames(table);
            }
        }

        #region Commands

        protected override DbDataAdapter GetAdapter(string sql)
        {
            return new SqlDataAdapter(sql, (SqlConnection)Connection);
        }

        public override void CreateDefaultAdapterCommands(DbDataAdapter adapter)
        {
            // Adapters of any other type are left unchanged.
            if (adapter is SqlDataAdapter)
            {
                // The builder registers itself with the adapter when constructed, which is why the
                // local is not used again.
                var builder = new SqlCommandBuilder(adapter as SqlDataAdapter);
            }
        }

        protected override DbCommand GetCommand(string sql)
        {
            return new SqlCommand(sql, (SqlConnection)Connection);
        }

        #endregion

        public override DbParameter CreateParam(string paramName, DataColumn col, object value)
        {
            var sqlType = GetSqlType(col.DataType);
            // Only string columns get a size, taken from MaxLength; a column with MaxLength 50
            // gives an NVarChar parameter of size 50, while other types pass -1. The column name
            // becomes the source column, so an adapter can fill the value from the row.
            int size = col.DataType == typeof(string) ? col.MaxLength : -1;

            return new SqlParameter(paramName, sqlType, size, col.ColumnName)
            {
                Value = value ?? System.DBNull.Value
            };
        }

        public override DbParameter CreateParam(string paramName, System.Type type, object value)
        {
            var sqlType = GetSqlType(type);
            // No size is given, so the size is left to SqlClient.
            return new SqlParameter(paramName, sqlType)
            {
                Value = value ?? System.DBNull.Value
            };
        }

        /// <summary>
        /// Maps CLR types to SQL Server types; strings map to NVarChar, and any type not listed
        /// falls back to Binary.
        /// </summary>
        public SqlDbType GetSqlType(System.Type type)
        {
            SqlDbType sqlType;
            // Checks compare types exactly, so nullable types such as int? and derived types match
            // no branch and fall to Binary.
            if (type == typeof(bool))
            {
                sqlType = SqlDbType.Bit;
            }
            else if (type == typeof(byte))
            {
                sqlType = SqlDbType.TinyInt;
            }
            else if (type == typeof(short))
            {
                sqlType = SqlDbType.SmallInt;
            }
            else if (type == typeof(int))
            {
                sqlType = SqlDbType.Int;
            }
            else if (type == typeof(long))
            {
                sqlType = SqlDbType.BigInt;
            }
            else if (type == typeof(decimal))
            {
                sqlType = SqlDbType.Decimal;
            }
            else if (type == typeof(double))
            {
                // A CLR double is 64-bit and maps to float, while a CLR float is 32-bit and maps
                // to real.
                sqlType = SqlDbType.Float;
            }
            else if (type == typeof(float))
            {
                sqlType = SqlDbType.Real;
            }
            else if (type == typeof(byte[]))
            {
                sqlType = SqlDbType.Binary;
            }
            else if (type == typeof(System.DateTime))
            {
                sqlType = SqlDbType.DateTime;
            }
            else if (type == typeof(string))
            {
                sqlType = SqlDbType.NVarChar;
            }
            else if (type == typeof(System.Guid))
            {
                sqlType = SqlDbType.UniqueIdentifier;
            }
            else if (type == typeof(System.DateTimeOffset))
            {
                sqlType = SqlDbType.DateTimeOffset;
            }
            else if (type == typeof(System.TimeSpan))
            {
                sqlType = SqlDbType.Time;
            }
            else if (type == typeof(char))
            {
                sqlType = SqlDbType.NChar;
            }
            else
            {
                sqlType = SqlDbType.Binary;
            }
            return sqlType;
        }
    }
}
