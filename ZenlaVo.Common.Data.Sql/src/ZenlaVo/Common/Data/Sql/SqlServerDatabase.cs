/*
 * Configures a SQL Server database whose passwords are kept encrypted when read out and decrypted
 * inside the object. Open fills in missing server, database or credentials through an
 * IDatabaseUserAuthentication, then opens and closes one connection to check the settings.
 * OpenConnection hands out SqlServerConnection sessions built from the stored connection string.
 */
using System.Data.SqlClient;
using ZenlaVo.Common.Types.Cryptography;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Data.Sql
{
    public class SqlServerDatabase : CoreSqlDatabase
    {
        /// <summary>
        /// Holds the form used to connect: with EncryptedPassword on, the password here is
        /// decrypted and MultipleActiveResultSets is set.
        /// </summary>
        protected string connectionString;

        private IDatabaseUserAuthentication Authentication { get; set; }

        public SqlServerDatabase()
        {
            EncryptedPassword = true;
        }

        public SqlServerDatabase(IDatabaseUserAuthentication authentication)
            : this()
        {
            Authentication = authentication;
        }

        public bool EncryptedPassword { get; set; }

        public override string Schema
        {
            get { return "dbo"; }
        }

        #region Connection

        /// <summary>
        /// Reading gives the password encrypted again, so a value read from here can be assigned
        /// back to the setter without change. Empty or whitespace input reads as an empty string.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(connectionString))
                {
                    return string.Empty;
                }

                if (EncryptedPassword)
                {
                    var builder = new SqlConnectionStringBuilder(connectionString);
                    if (!string.IsNullOrWhiteSpace(builder.Password))
                    {
                        builder.Password = Passwords.Encrypt(builder.Password);
                    }
                    builder.MultipleActiveResultSets = true;
                    return builder.ConnectionString;
                }
                else
                {
                    return connectionString;
                }
            }
            set
            {
                connectionString = value;
                if (string.IsNullOrWhiteSpace(connectionString))
                {
                    return;
                }
                // With EncryptedPassword off, the value is stored as given and
                // MultipleActiveResultSets is not forced.
                if (EncryptedPassword)
                {
                    var builder = new SqlConnectionStringBuilder(connectionString);
                    if (!string.IsNullOrWhiteSpace(builder.Password))
                    {
                        builder.Password = Passwords.Decrypt(builder.Password);
                    }
                    builder.MultipleActiveResultSets = true;
                    connectionString = builder.ConnectionString;
                }
            }
        }

        public bool Open()
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            // Authentication runs only when RequestConnectionData finds the stored data
            // incomplete; otherwise the stored string is used as it is.
            if (RequestConnectionData(builder))
            {
                // Autenticar
                var data = new DatabaseUserAuthenticationData
                {
                    BBDDType = BBDDTypes.SqlServer,
                    Server = builder.DataSource,
                    Database = builder.InitialCatalog,
                    IntegratedSecurity = builder.IntegratedSecurity
                };
                if (!builder.IntegratedSecurity)
                {
                    data.User = builder.UserID;
                    data.Password = builder.Password;
                }
                // A rejected authentication returns false without changing the stored connection
                // string.
                if (!Authentication.Authenticate(data))
                {
                    return false;
                }
                builder.DataSource = data.Server;
                builder.InitialCatalog = data.Database;
                builder.IntegratedSecurity = data.IntegratedSecurity;
                if (!builder.IntegratedSecurity)
                {
                    builder.UserID = data.User;
                    builder.Password = data.Password;
                }
                builder.MultipleActiveResultSets = true;
                // The read-only flag comes from the authentication result.
                ReadOnly = data.ReadOnly;
                connectionString = builder.ConnectionString;
            }
            // The empty block opens a connection and disposes it at once, which proves the
            // settings work; a failure surfaces as an exception from the constructor of
            // SqlServerConnection, not as false.
            using (var connection = OpenConnection())
            {
            }
            return true;
        }

        /// <summary>
        /// Returns true when server or database is missing, or when SQL login is used and user or
        /// password is empty; with integrated security and both names set it returns false.
        /// </summary>
        private static bool RequestConnectionData(SqlConnectionStringBuilder builder)
        {
            if (string.IsNullOrWhiteSpace(builder.DataSource) || string.IsNullOrWhiteSpace(builder.InitialCatalog))
            {
                return true;
            }
            else if (builder.IntegratedSecurity)
            {
                return false;
            }
            return string.IsNullOrWhiteSpace(builder.UserID) || string.IsNullOrWhiteSpace(builder.Password);
        }

        public override ISqlConnection OpenConnection()
        {
            return new SqlServerConnection(this, connectionString);
        }

        #endregion
    }
}
