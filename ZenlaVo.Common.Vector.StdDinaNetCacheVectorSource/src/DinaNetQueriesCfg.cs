/*
 * Holds the named query configurations bound from repeated Query XML elements and finds one by
 * name, ignoring case under the invariant culture.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Vector.StdDinaNetCacheVectorSource
{
    public class DinaNetQueriesCfg
    {
        [XmlElement("Query")]
        public List<QueryCfg> Queries { get; set; }

        public QueryCfg GetQuery(string queryName)
        {
            // Returns null when no name matches. If two queries share a name, the first one in
            // list order wins.
            return Queries.Find(queryCfg => string.Equals(queryCfg.Name, queryName, System.StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
