/*
 * Wraps an OLE DB connection to an Access file for the shared SQL layer. The constructor opens it
 * at once, and every adapter, command and parameter is then built on that same open connection.
 * Table and view lists come from the OLE DB schema table, filtered by type, and CLR types map to
 * OleDbType for parameters.
 */
namespace ZenlaVo.Common.Data.Sql.Access {
	using System;
	using System.Data;
	using System.Data.Common;
	using System.Data.OleDb;

	public class AccessConnection : CoreSqlConnection {
		public AccessConnection(ISqlDatabase database, string connectionString)
			: base(database) {
			// Opening here means a bad connection string throws from the constructor, and callers
			// get a connection that is ready to use without a separate open call.
			Connection = new OleDbConnection(connectionString);
			Connection.Open();
		}

		public override string[] GetTables() {
			// The fourth restriction filters on TABLE_TYPE; leaving catalog, schema and name null
			// matches every table.
			using (var table = ((OleDbConnection)Connection).GetOleDbSchemaTable(
					  System.Data.OleDb.OleDbSchemaGuid.Tables,
					  new object[] { null, null, null, "TABLE" })) {
				return GetSchemaNames(table);
			}
		}

		public override string[] GetViews() {
			using (var table = ((OleDbConnection)Connection).GetOleDbSchemaTable(
					  System.Data.OleDb.OleDbSchemaGuid.Tables,
					  new object[] { null, null, null, "VIEW" })) {
				return GetSchemaNames(table);
			}
		}

		protected override DbDataAdapter GetAdapter(string sql) {
			return new OleDbDataAdapter(sql, ((OleDbConnection)Connection));
		}
        
        public override void CreateDefaultAdapterCommands(DbDataAdapter adapter) {
			if (adapter is OleDbDataAdapter) {
				// The builder attaches itself to the adapter and generates insert, update and
				// delete commands from the select text when updates run, so the reference need not
				// be kept.
				new OleDbCommandBuilder(adapter as OleDbDataAdapter);
			}
		}

		protected override DbCommand GetCommand(string sql) {
			return new OleDbCommand(sql, ((OleDbConnection)Connection));
		}

		public override DbParameter CreateParam(string paramName, DataColumn col, object value) {
			var type = GetSqlType(col.DataType);
			var size = col.DataType == typeof(string) ? col.MaxLength : -1;
			// Null values become DBNull so the provider sends SQL NULL; the column name is the
			// source column that adapter updates use.
			return new OleDbParameter(paramName, type, size, col.ColumnName) { Value = value ?? DBNull.Value };
		}

		public override DbParameter CreateParam(string paramName, Type type, object value) {
			var sqlType = GetSqlType(type);
			return new OleDbParameter(paramName, sqlType) { Value = value ?? DBNull.Value };
		}

		private static OleDbType GetSqlType(Type type) {
			OleDbType sqlType;
			if (type == typeof(bool)) {
				sqlType = OleDbType.Boolean;
			} else if (type == typeof(byte)) {
				sqlType = OleDbType.UnsignedTinyInt;
			} else if (type == typeof(short)) {
				sqlType = OleDbType.SmallInt;
			} else if (type == typeof(int)) {
				sqlType = OleDbType.Integer;
			} else if (type == typeof(long)) {
				sqlType = OleDbType.BigInt;
			} else if (type == typeof(double)) {
				sqlType = OleDbType.Double;
			} else if (type == typeof(float)) {
				sqlType = OleDbType.Single;
			} else if (type == typeof(byte[])) {
				sqlType = OleDbType.Binary;
			} else if (type == typeof(DateTime)) {
				sqlType = OleDbType.Date;
			} else if (type == typeof(string)) {
				sqlType = OleDbType.VarChar;
			} else if (type == typeof(decimal)) {
				sqlType = OleDbType.Decimal;
			} else {
				// Any other type, such as Guid, falls back to Binary.
				sqlType = OleDbType.Binary;
			}
			return sqlType;
		}

		public override string DatabaseName {
			// A DataSource of C:\data\Sales.mdb yields Sales.
			get { return System.IO.Path.GetFileNameWithoutExtension(Connection.DataSource); }
		}
	}
}
