/*
 * Builds and runs a parameterised DELETE whose WHERE clause ANDs one IN list per criterion, inside
 * a transaction that is rolled back and rethrown on failure.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZenlaVo.Common.Data.Sql
{
    public static class SqlDatabaseExtensions
    {
        /// <summary>
        /// Deletes, in one transaction, the rows of the table matching every criterion; a collection
        /// value matches any of its items. With no criteria every row is deleted.
        /// </summary>
        public static void Delete(this ISqlDatabase database, string tableName, IDictionary<string, object> criteria)
        {
            var parameters = new Dapper.DynamicParameters();
            string where = string.Empty;
            int count = 0;
            foreach (KeyValuePair<string, object> item in criteria)
            {
                var values = item.Value as IEnumerable;
                // A string is itself IEnumerable of chars, so it is wrapped as a single value like
                // any non-collection.
                if (values == null || item.Value is string) values = new[] { item.Value };
                var names = new List<string>();
                foreach (object value in values)
                {
                    // The counter is shared across criteria, so every parameter name is unique;
                    // for example {A: [1,2], B: 3} gives A IN (p0,p1) AND B IN (p2), with the
                    // names qualified by the database.
                    string param = "p" + count++;
                    parameters.Add(param, value);
                    names.Add(database.QualifyParam(param));
                }
                if (where != string.Empty) where += " AND ";
                where += database.QualifyColumn(item.Key) + " IN (" + string.Join(",", names) + ")";
            }
            string sql = "DELETE FROM " + database.QualifyTable(tableName);
            // With no criteria the statement has no WHERE and removes every row.
            if (where != string.Empty) sql += " WHERE " + where;
            using (ISqlConnection con = database.OpenConnection())
            using (con.BeginTransaction())
                try
                {
                    con.Execute(sql, parameters);
                    con.CommitTransaction();
                }
                catch
                {
                    con.RollbackTransaction();
                    throw;
                }
        }
    }
}
