/*
 * Holds a PostgreSQL connection string and opens connections from it. The stored string keeps the
 * password decrypted; the ConnectionString property decrypts on set and encrypts on get through
 * Passwords whenever EncryptedPassword is true, which every constructor arranges.
 * InitializeConnectionString accepts a complete stored string as it is or fills the gaps through
 * the Authentication prompt, rebuilding the string and setting ReadOnly. OpenConnection hands the
 * decrypted string to a new PostgreSQLConnection, so the setter or Initialize must run first.
 */
using System.Data.Common;

using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Cryptography;
using ZenlaVo.Common.Types.Providers;

using Devart.Data.PostgreSql;

namespace ZenlaVo.Common.Data.Sql.Postgre
{
    /// <summary>
    /// Provides access to postgreSql databases through connection and query objects
    /// </summary>
    public class PostgreSQLDatabase : CoreSqlDatabase, IPostgreSqlDatabase
    {
        /// <summary>
        /// Holds the password in plain form; subclasses pass it directly to their connections.
        /// </summary>
        protected string connectionString;

        public IDatabaseUserAuthentication Authentication { get; private set; }

        public PostgreSQLDatabase()
        {
            EncryptedPassword = true;
        }

        public PostgreSQLDatabase(IDatabaseUserAuthentication databaseUserAuthentication)
            : this()
        {
            Authentication = databaseUserAuthentication;
        }

        public bool EncryptedPassword { get; private set; }

        public override string ConnectionString
        {
            get
            {
                // Null or empty input yields an empty string, never null.
                if (string.IsNullOrEmpty(connectionString))
                    return string.Empty;
                if (!EncryptedPassword)
                    return connectionString;

                // Example: a stored "Password=secret" is returned with Passwords.Encrypt("secret")
                // in its place, and the setter's Decrypt reverses it. The builder may rewrite
                // keys, so the text can differ from what was set.
                var builder = new PgSqlConnectionStringBuilder(connectionString);
                if (!string.IsNullOrEmpty(builder.Password))
                    builder.Password = Passwords.Encrypt(builder.Password);
                return builder.ConnectionString;
            }

            set
            {
                // Assigned before the checks so that null or empty is stored as given and the
                // method returns early.
                connectionString = value;
                if (string.IsNullOrEmpty(connectionString))
                    return;

                if (EncryptedPassword)
                {
                    var builder = new PgSqlConnectionStringBuilder(connectionString);
                    if (!string.IsNullOrEmpty(builder.Password))
                        builder.Password = Passwords.Decrypt(builder.Password);
                    connectionString = builder.ConnectionString;
                }
            }
        }

        /// <summary>
        /// Returns true at once when the stored string already has host, database, user and
        /// password. Otherwise it prompts through Authentication; without one (the parameterless
        /// constructor leaves it null) it returns false.
        /// </summary>
        public bool InitializeConnectionString()
        {
            var builder = new PgSqlConnectionStringBuilder();

            // With no stored string the builder stays empty, so the prompt opens with blank
            // fields.
            if (!string.IsNullOrEmpty(connectionString))
            {
                builder.ConnectionString = connectionString;

                //check if connection string is valid for gui
                if (!RequestConnectionData(builder))
                    return true;
            }

            // The prompt is prefilled with the current values so the user edits them instead of
            // retyping them.
            var databaseUserAuthenticationData = new DatabaseUserAuthenticationData
            {
                BBDDType = BBDDTypes.PostGre,
                Server = builder.Host,
                Database = builder.Database,
                User = builder.UserId,
                Password = builder.Password,
            };
            // A port is copied only when positive, leaving the prompt's own default otherwise.
            if (builder.Port > 0)
                databaseUserAuthenticationData.Port = builder.Port;

            // When the prompt is cancelled or refused, connectionString and ReadOnly keep their
            // earlier values.
            if (Authentication == null || !Authentication.Authenticate(databaseUserAuthenticationData))
                return false;

            builder.Host = databaseUserAuthenticationData.Server;
            builder.Database = databaseUserAuthenticationData.Database;
            builder.UserId = databaseUserAuthenticationData.User;
            builder.Password = databaseUserAuthenticationData.Password;
            if (databaseUserAuthenticationData.Port > 0)
                builder.Port = databaseUserAuthenticationData.Port;

            // ReadOnly is set only on this prompting path, not when the stored string was already
            // complete.
            ReadOnly = databaseUserAuthenticationData.ReadOnly;
            connectionString = builder.ConnectionString;

            return !string.IsNullOrEmpty(connectionString);
        }

        /// <summary>
        /// Whitespace counts as missing. Example: Host "db", Database " " returns true and forces
        /// the prompt.
        /// </summary>
        private static bool RequestConnectionData(PgSqlConnectionStringBuilder builder)
        {
            return
                string.IsNullOrWhiteSpace(builder.Host) || 
                string.IsNullOrWhiteSpace(builder.Database) || 
                string.IsNullOrWhiteSpace(builder.UserId) || 
                string.IsNullOrWhiteSpace(builder.Password);
        }

        public bool Initialize()
        {
            return InitializeConnectionString();
        }

        //We need to overload the SQL_ prefix to allow the scripts to work with Postgre
        public override string SQL_PrefixTable { get { return "\""; } }
        public override string SQL_SuffixTable { get { return "\""; } }
        public override string SQL_PrefixColumn { get { return "\""; } }
        public override string SQL_SuffixColumn { get { return "\""; } }
        /// <summary>
        /// Parameter placeholders take a colon prefix rather than the double quote used for
        /// identifiers.
        /// </summary>
        public override string SQL_PrefixParam { get { return ":"; } }
        
        public override ISqlConnection OpenConnection()
        {
            // Each call creates and opens a new connection from the decrypted stored string, not
            // from the encrypted getter output.
            return new PostgreSQLConnection(this, connectionString);
        }
    }
}
