/*
 * Configuration of one named query: its main table plus any related tables.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Vector.StdDinaNetCacheVectorSource
{
    public class QueryCfg
    {
        public string Name { get; set; }
        public Table Table { get; set; }
        public List<Table> RelatedTables { get; set; }
    }
}
