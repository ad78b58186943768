/*
 * Names PostgreSQL SQLSTATE codes as string constants so that callers can compare them with the
 * code a failed command reports.
 */
namespace ZenlaVo.Common.Data.Sql.Postgre
{
    public static class PostgreSQLErrorCodes
    {
        public const string CONNECTION_FAILURE = "08006";
        public const string DUPLICATE_DATABASE = "42P04";
        public const string INSUFFICIENT_PRIVILEGE = "42501";
        public const string UNDEFINED_COLUMN = "42703";
        public const string UNDEFINED_FUNCTION = "42883";
        public const string UNDEFINED_TABLE = "42P01";
        public const string UNDEFINED_FILE = "58P01";
    }
}
