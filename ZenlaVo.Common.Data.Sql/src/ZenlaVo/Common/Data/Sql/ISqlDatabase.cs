/*
 * Describes a configured database: the prefixes and suffixes for qualifying identifiers, the
 * default schema, connection string, command timeout and read-only flag, plus OpenConnection,
 * which creates ISqlConnection sessions; SqlServerDatabase overrides several of these members.
 */
namespace ZenlaVo.Common.Data.Sql
{
    public interface ISqlDatabase
    {
        string SQL_PrefixTable { get; }
        string SQL_SuffixTable { get; }
        string SQL_PrefixColumn { get; }
        string SQL_SuffixColumn { get; }
        string SQL_PrefixParam { get; }

        string Schema { get; }
        string ConnectionString { get; }
        int CommandTimeout { get; set; }
        bool ReadOnly { get; }

        string QualifyTable(string tableName);
        string SchemaQualifyTable(string tableName, string schema = null);
        string QualifyColumn(string columnName);
        string QualifyParam(string paramName);

        ISqlConnection OpenConnection();
    }
}
