/*
 * Holds a named SQL statement, which can be loaded from XML as an item of
 * DatabaseConnectionCfg.Queries, and derives on first use the list of table names the statement
 * reads from. It does this by cutting out the text between FROM and WHERE, or ORDER BY, and
 * splitting it on commas.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Data.Sql
{
    public class QueryDefinition
    {
        private List<string> tables;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the SQL.
        /// </summary>
        public string Sql { get; set; }

        /// <summary>
        /// Gets the tables.
        /// </summary>
        [XmlIgnore()]
        public List<string> Tables
        {
            get
            {
                // Once filled, the list is kept, so later changes to Sql do not refresh it.
                if (tables == null)
                {
                    FillTableNames();
                }
                return tables;
            }
        }

        private void FillTableNames()
        {
            tables = new List<string>();
            // Adding 5 skips past "from " itself. For "select a from T1, T2 where x = 1" the cut
            // text is "T1, T2", giving T1 and T2.
            int start = Sql.IndexOf("from ", System.StringComparison.InvariantCultureIgnoreCase) + 5;
            int end = Sql.IndexOf(" where", System.StringComparison.InvariantCultureIgnoreCase);
            if (end < 0)
            {
                // ORDER BY is searched only from start on, while WHERE is searched from the
                // beginning of the text.
                end = Sql.IndexOf(" order by", start, System.StringComparison.InvariantCultureIgnoreCase);
            }
            string tableNames;
            if (end < 0)
            {
                tableNames = Sql.Substring(start);
            }
            else
            {
                tableNames = Sql.Substring(start, end - start);
            }
            foreach (string tableName in tableNames.Split(','))
            {
                // Each piece loses its spaces and any trailing semicolon, so "T1;" becomes "T1".
                tables.Add(tableName.Trim().TrimEnd(';'));
            }
        }
    }
}
