/*
 * Declares the PostgreSQL database contract: authentication source, connection string,
 * password-encryption flag and the initialization calls.
 */
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Data.Sql.Postgre
{
    public interface IPostgreSqlDatabase : ISqlDatabase
    {
        IDatabaseUserAuthentication Authentication { get; }
        string ConnectionString { get; set; }
        bool EncryptedPassword { get; }
        bool Initialize();
        bool InitializeConnectionString();
    }
}
