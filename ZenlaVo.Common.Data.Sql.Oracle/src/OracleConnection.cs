/*
 * Wraps a Devart Oracle connection for the shared CoreSqlConnection base. The constructor opens
 * the connection at once, and GetAdapter and GetCommand cast that same Connection back to the
 * Devart type to bind their objects. Table and view listings read the provider's schema
 * collections and drop rows whose schema is in a fixed list of system owners. The CreateParam
 * overloads map CLR types to OracleDbType through GetSqlType and turn empty or null input into
 * DBNull. GetSchemaTable returns null instead of throwing when the table does not exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Devart.Data.Oracle;

namespace ZenlaVo.Common.Data.Sql.Oracle
{
	public class OracleConnection : CoreSqlConnection
	{
		public const string OwnerColumn = "owner";
		public const string SchemaColumn = "schema";
		public const string NameColumn = "name";
		public const string TypeColumn = "type";
		public const string UserType = "user";

		/// <summary>
		/// Used as a case-insensitive set: only keys are looked up, so "SYS" and "sys" both match,
		/// and the empty values are never read.
		/// </summary>
		private static readonly SortedList<string, string> KnownInvalidOwners =
			new SortedList<string, string>(StringComparer.InvariantCultureIgnoreCase)
				{
					{ "ctxsys", string.Empty },
					{ "dbsnmp", string.Empty },
					{ "dmsys", string.Empty },
					{ "exfsys", string.Empty },
					{ "sys", string.Empty },
					{ "system", string.Empty },
					{ "wmsys", string.Empty },
					{ "xdb", string.Empty }
				};

		public OracleConnection(ISqlDatabase database, string connectionString) : base(database)
		{
			Connection = new Devart.Data.Oracle.OracleConnection(connectionString)
			{
				Unicode = true,
			};

			Connection.Open();
		}

		public static bool IsValidOwner(DataRow row)
		{
			// Reads the "schema" column, not OwnerColumn; a DBNull there converts to an empty
			// string, which is not in the list and so counts as valid.
			var owner = Convert.ToString(row[SchemaColumn]);

			return !KnownInvalidOwners.ContainsKey(owner);
		}

		public static bool IsUserType(DataRow row)
		{
			// A DBNull type turns into an empty string and yields false; the comparison ignores
			// case, so "USER" matches.
			return row[TypeColumn].ToString().Equals(UserType, StringComparison.InvariantCultureIgnoreCase);
		}

		public override bool IsKey(DataColumn column)
		{
			// Both conditions must hold: a unique string column, or a non-unique int column, is
			// not a key.
			return column.Unique &&
				(column.DataType == typeof(short) ||
				column.DataType == typeof(int) ||
				column.DataType == typeof(long) ||
				column.DataType == typeof(decimal));
		}

		public override string[] GetTables()
		{
			// ToArray runs the query before the using block disposes the schema table. Tables must
			// pass both the owner and the "user" type filters, while GetViews applies only the
			// owner filter.
			using (var schema = GetSchema("Tables"))
				return schema.Rows
					.Cast<DataRow>()
					.Where(row => IsValidOwner(row) && IsUserType(row))
					.Select(row => row[NameColumn].ToString())
					.ToArray();
		}

		public override string[] GetViews()
		{
			using (var schema = GetSchema("Views"))
				return schema.Rows
					.Cast<DataRow>()
					.Where(IsValidOwner)
					.Select(row => row[NameColumn].ToString())
					.ToArray();
		}

		protected override DbDataAdapter GetAdapter(string sql)
		{
			return new OracleDataAdapter(sql, (Devart.Data.Oracle.OracleConnection)Connection);
		}

		public override void CreateDefaultAdapterCommands(DbDataAdapter adapter)
		{
		}

		protected override DbCommand GetCommand(string sql)
		{
			return new OracleCommand(sql, (Devart.Data.Oracle.OracleConnection)Connection);
		}

		public override DbParameter CreateParam(string paramName, DataColumn col, object value)
		{
			// Simulate 0-byte string length = DBNull in DB.
			if (value is string && value.ToString() == string.Empty && col.DataType != typeof(string))
				value = DBNull.Value;
			// If value is null and column->DB is nullable, store DBNull
			else if (value == null && col.AllowDBNull)
				value = DBNull.Value;

			var sqlType = GetSqlType(col.DataType);
			var size = 0;

			// Size 0 and the source column name let a data adapter fill the value from the DataRow
			// column of that name.
			return new OracleParameter(paramName, sqlType, size, col.ColumnName)
			{
				Value = value,
			};
		}

		public override DbParameter CreateParam(string paramName, Type type, object value)
		{
			// Unlike the column overload, any null becomes DBNull here, whatever the type.
			var sqlType = GetSqlType(type);

			return new OracleParameter(paramName, sqlType)
			{
				Value = value ?? DBNull.Value,
			};
		}

		private static OracleDbType GetSqlType(Type type)
		{
			OracleDbType sqlType;

			// byte, short and int all map to Integer, and long and decimal to Number. Any type not
			// listed, e.g. Guid, falls through to Blob, as OracleObject does.
			if (type == typeof(bool))
				sqlType = OracleDbType.Boolean;
			else if (type == typeof(byte))
				sqlType = OracleDbType.Integer;
			else if (type == typeof(short))
				sqlType = OracleDbType.Integer;
			else if (type == typeof(int))
				sqlType = OracleDbType.Integer;
			else if (type == typeof(long))
				sqlType = OracleDbType.Number;
			else if (type == typeof(decimal))
				sqlType = OracleDbType.Number;
			else if (type == typeof(double))
				sqlType = OracleDbType.Double;
			else if (type == typeof(float))
				sqlType = OracleDbType.Float;
			else if (type == typeof(byte[]))
				sqlType = OracleDbType.Blob;
			else if (type == typeof(DateTime))
				sqlType = OracleDbType.TimeStamp;
			else if (type == typeof(string))
				sqlType = OracleDbType.VarChar;
			else if (type == typeof(OracleObject))
				sqlType = OracleDbType.Blob;
			else
				sqlType = OracleDbType.Blob;

			return sqlType;
		}

		public override DataTable GetSchemaTable(string tableName)
		{
			DataTable schema = null;

			try
			{
				schema = base.GetSchemaTable(tableName);

				return schema;
			}
			catch (OracleException ex)
			{
				// Only the table-not-exists code is swallowed, and schema is still null then
				// because the base call threw; every other Oracle error propagates.
				if (ex.Code != OracleErrorCodes.TABLE_NOT_EXISTS)
					throw;
			}

			return schema;
		}
	}
}
