/*
 * Supplies Oracle quoting rules and the connection string to the CoreSqlDatabase base: tables are
 * unquoted, columns are double-quoted, and parameters take a colon prefix. The connection string
 * is parsed with SqlConnectionStringBuilder and kept with a plain password. The setter decrypts
 * the password through Passwords and the getter encrypts it again. Open fills in missing
 * credentials through the authentication object, then proves the string works by opening and
 * disposing one connection.
 */
using System.Data.SqlClient;
using ZenlaVo.Common.Types.Cryptography;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Data.Sql.Oracle
{
	public class OracleDatabase : CoreSqlDatabase
	{
		#region Members

		private static readonly string DefaultConnectionString =
			string.Empty;

		private IDatabaseUserAuthentication Authentication { get; set; }

		public override string SQL_PrefixTable
		{
			get { return string.Empty; }
		}

		public override string SQL_SuffixTable
		{
			get { return string.Empty; }
		}

		public override string SQL_PrefixColumn
		{
			get { return "\""; }
		}

		public override string SQL_SuffixColumn
		{
			get { return "\""; }
		}

		public override string SQL_PrefixParam
		{
			get { return ":"; }
		}

		public bool EncryptedPassword { get; set; }

		public override string Schema
		{
			get
			{
				var connBuilder = new SqlConnectionStringBuilder(connectionString);

				// In Oracle, ownership of objects goes under "user id". Example:
				// SELECT* FROM user.table
				return connBuilder.UserID;
			}
		}

		public override string ConnectionString
		{
			get
			{
				// For example, if the stored password is "abc", the getter returns the string with
				// Passwords.Encrypt("abc") in its place, so callers never see the plain value.
				var builder = new SqlConnectionStringBuilder(connectionString);

				if (!string.IsNullOrWhiteSpace(builder.Password))
					builder.Password = Passwords.Encrypt(builder.Password);

				return builder.ConnectionString;
			}

			set
			{
				// A null value falls back to DefaultConnectionString; blank passwords are left as
				// they are rather than decrypted.
				var builder = new SqlConnectionStringBuilder(value ?? DefaultConnectionString);

				if (!string.IsNullOrWhiteSpace(builder.Password))
					builder.Password = Passwords.Decrypt(builder.Password);

				connectionString = builder.ConnectionString;
			}
		}

		protected string connectionString = DefaultConnectionString;

		#endregion Members

		#region Constructor

		public OracleDatabase()
		{
		}

		public OracleDatabase(IDatabaseUserAuthentication authentication)
		{
			Authentication = authentication;
			EncryptedPassword = true;
		}

		#endregion Constructor

		#region Open

		public bool Open()
		{
			var builder = new SqlConnectionStringBuilder(connectionString);

			// Credentials are asked for only when data source, user id or password is blank; without
			// an authentication object (the parameterless constructor leaves it null) Open returns
			// false.
			if (RequestConnectionData(builder))
			{
				var data = new DatabaseUserAuthenticationData
				{
					BBDDType = BBDDTypes.Oracle,
					Database = builder.DataSource,
					User = builder.UserID,
					Password = builder.Password,
				};

				if (Authentication == null || !Authentication.Authenticate(data))
					return false;

				// Authenticate may have changed the data object, so the edited source, user and
				// password are written back, and ReadOnly is taken from the result.
				builder.DataSource = data.Database;
				builder.UserID = data.User;
				builder.Password = data.Password;
				ReadOnly = data.ReadOnly;

				connectionString = builder.ConnectionString;
			}

			// The OracleConnection constructor opens the connection, so a bad string throws here
			// instead of making Open return false.
			using (OpenConnection())
			{
			}

			return true;
		}

		#endregion Open

		#region OpenConnection

		public override ISqlConnection OpenConnection()
		{
			// Each call creates and opens a new connection, which the caller owns and disposes.
			return new OracleConnection(this, connectionString);
		}

		#endregion

		#region Methods

		private static bool RequestConnectionData(SqlConnectionStringBuilder builder)
		{
			// True if any of the three parts is null, empty or whitespace.
			return string.IsNullOrWhiteSpace(builder.DataSource) ||
				string.IsNullOrWhiteSpace(builder.UserID) ||
				string.IsNullOrWhiteSpace(builder.Password);
		}

		#endregion Methods
	}
}
