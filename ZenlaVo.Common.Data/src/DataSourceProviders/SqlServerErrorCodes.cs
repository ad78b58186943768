/*
 * Named SQL Server error numbers, so code checking a reported error number can compare it against
 * a name rather than a literal.
 */
namespace ZenlaVo.Common.Data.DataSourceProviders
{
    public static class SqlServerErrorCodes
    {
        public const int CANT_OPEN_FILE = 5120;
        public const int DATA_TRUNCATED = 8152;
        public const int FRAMEWORK_ERROR = 6522;
        public const int DUPLICATE_DATABASE = 1801;
        public const int UNDEFINED_DATABASE = 4060;
        public const int UNDEFINED_TABLE = 3701;
    }
}
