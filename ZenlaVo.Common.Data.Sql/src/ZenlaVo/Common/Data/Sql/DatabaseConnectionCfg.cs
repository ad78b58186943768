using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Data.Sql
{
    public class DatabaseConnectionCfg
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseConnectionCfg"/> class.
        /// </summary>
        public DatabaseConnectionCfg()
        {
            // Starts empty so GetQuery can search a configuration with no query elements.
            Queries = new List<QueryDefinition>();
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the name of the class.
        /// </summary>
        /// <remarks>
        /// DbConnection class to use
        /// </remarks>
        public string ClassName { get; set; }

        /// <summary>
        /// Gets or sets the queries.
        /// </summary>
        [XmlElement("QueryDefinition")]
        public List<QueryDefinition> Queries { get; set; }

        /// <summary>
        /// Gets the query.
        /// </summary>
        /// <param name="queryName">Name of the query.</param>
        /// <returns></returns>
        public QueryDefinition GetQuery(string queryName)
        {
            // Names match case-insensitively; the first match wins when names repeat, and null
            // comes back when none matches.
            return Queries.Find(queryCfg => String.Equals(queryCfg.Name, queryName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
