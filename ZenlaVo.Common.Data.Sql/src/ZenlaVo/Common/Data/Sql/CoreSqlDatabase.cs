using System;
using System.Collections.Concurrent;

namespace ZenlaVo.Common.Data.Sql
{
  /// <summary>
  /// Base class for all databases
  /// </summary>
  public abstract class CoreSqlDatabase : ISqlDatabase
  {
    /// <summary>
    /// Process-wide switch read by every Query and Execute on all connections.
    /// </summary>
    public static bool MonitorizeCommandTime = true;
    /// <summary>
    /// Marker for "no timeout set"; any value of zero or less keeps the provider default.
    /// </summary>
    public const int Undefined_CommandTimeout = -1;
    /// <summary>
    /// Represents the default command timeout to be used in all database operations
    /// </summary>
    public static int DefaultCommandTimeout;

    #region Constants
    public const string SQL_QualifyingSeparator = ".";
    #endregion

    /// <summary>
    /// Gets an open connection for the database
    /// </summary>
    /// <returns>The open connection</returns>
    public abstract ISqlConnection OpenConnection();

    /// <summary>
    /// Each instance copies DefaultCommandTimeout when constructed, so changing the static later
    /// does not affect existing databases. Zero or negative leaves -1.
    /// </summary>
    protected CoreSqlDatabase()
    {
      CommandTimeout = Undefined_CommandTimeout;
      if (DefaultCommandTimeout > 0)
      {
        CommandTimeout = DefaultCommandTimeout;
      }
    }

    #region Public virtual Properties
    /// <summary>
    /// Character used to escape a table name
    /// </summary>
    public virtual string SQL_PrefixTable
    {
      get { return "["; }
    }
    /// <summary>
    /// Character used to escape a table name
    /// </summary>
    public virtual string SQL_SuffixTable
    {
      get { return "]"; }
    }
    /// <summary>
    /// Character used to escape a column name
    /// </summary>
    public virtual string SQL_PrefixColumn
    {
      get { return "["; }
    }
    /// <summary>
    /// Character used to escape a column name
    /// </summary>
    public virtual string SQL_SuffixColumn
    {
      get { return "]"; }
    }
    /// <summary>
    /// Character used to escape a param name
    /// </summary>
    public virtual string SQL_PrefixParam
    {
      get { return "@"; }
    }
    /// <summary>
    /// Default schema of the database
    /// </summary>
    public virtual string Schema
    {
      get { return string.Empty; }
    }
    ///<summary>
    /// Timeout for commands in this connection
    ///</summary>
    public int CommandTimeout { get; set; }
    /// <summary>
    /// Gets or sets the connection string for the connection
    /// </summary>
    public virtual string ConnectionString { get; set; }
    /// <summary>
    /// Is this provider opened in readonly mode
    /// </summary>
    public bool ReadOnly { get; protected set; }
    #endregion

    /// <summary>
    /// Returns a table name as a qualified name in the database
    /// </summary>
    /// <param name="tableName">Table name to be qualified</param>
    /// <returns></returns>
    public string QualifyTable(string tableName)
    {
      // Empty pieces are dropped, so "dbo..Orders" still gives two parts. Only the first two parts
      // are used, so "a.b.c" becomes "[a].[b]". An empty or all-dot name leaves no parts, and
      // parts[0] throws.
      string[] parts = tableName.Split(new string[] { SQL_QualifyingSeparator }, System.StringSplitOptions.RemoveEmptyEntries);
      string result = SQL_PrefixTable + parts[0] + SQL_SuffixTable;
      if (parts.Length > 1)
      {
        // Example: "dbo.Orders" becomes "[dbo].[Orders]"; a single "Orders" becomes "[Orders]".
        result += "." + SQL_PrefixTable + parts[1] + SQL_SuffixTable;
      }

      return result;
    }
    /// <summary>
    /// Returns a table name as a qualified schema over the required schema or the default schema, when schema is null
    /// </summary>
    /// <param name="tableName">Name of the table to qulify</param>
    /// <param name="schema">The schema. When null uses the default schema for the database</param>
    /// <returns>The qualified table name</returns>
    public string SchemaQualifyTable(string tableName, string schema = null)
    {
      // A whitespace-only schema counts as none. With the default empty Schema the bare name comes
      // back, and ("Orders", "dbo") gives "dbo.Orders" with no bracket quoting.
      string strSchema = string.IsNullOrWhiteSpace(schema) ? Schema : schema;
      if (!string.IsNullOrEmpty(strSchema))
      {
        strSchema += ".";
      }

      return strSchema + tableName;
    }

    /// <summary>
    /// Returns a column name as a qualified name in the database
    /// </summary>
    /// <param name="columnName">Column name</param>
    /// <returns></returns>
    public string QualifyColumn(string columnName)
    {
      // Example: "Name" becomes "[Name]" with the default brackets.
      return SQL_PrefixColumn + columnName + SQL_SuffixColumn;
    }
    /// <summary>
    /// Returns a param name as a qualified name in the database
    /// </summary>
    /// <param name="paramName">Param name</param>
    /// <returns></returns>
    public string QualifyParam(string paramName)
    {
      // Only a prefix is added, with no suffix: "Id" becomes "@Id".
      return SQL_PrefixParam + paramName;
    }
  }
}
