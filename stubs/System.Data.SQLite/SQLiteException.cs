// Stand-in for System.Data.SQLite's SQLiteException: carries the errors Mono.Data.Sqlite raises,
// so callers catching SQLiteException see them.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// Lacks System.Data.SQLite's ResultCode; Mono.Data.Sqlite's error stays in InnerException.
    /// </summary>
    [Serializable]
    public sealed class SQLiteException : DbException
    {
        public SQLiteException()
        {
        }

        public SQLiteException(string message) : base(message)
        {
        }

        public SQLiteException(string message, Exception innerException) : base(message, innerException)
        {
            HResult = innerException.HResult;
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (SqliteException ex)
            {
                throw new SQLiteException(ex.Message, ex);
            }
        }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException ex)
            {
                throw new SQLiteException(ex.Message, ex);
            }
        }
    }
}
