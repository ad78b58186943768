using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dapper
{
    /// <summary>
    /// Feature support flags for the current dialect
    /// </summary>
    public class FeatureSupport
    {
        /// <summary>
        /// Keys are the runtime type name of the connection, matched ignoring case. The table must
        /// stay non-empty because Get falls back to its first entry.
        /// </summary>
        private static readonly Dictionary<string, FeatureSupport> FeatureList = new Dictionary<string, FeatureSupport>(StringComparer.InvariantCultureIgnoreCase)
        {
            {"sqlserverconnection", new FeatureSupport {Arrays = false}},
            {"npgsqlconnection", new FeatureSupport {Arrays = true}}
        };

        /// <summary>
        /// Gets the feature set based on the passed connection
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static FeatureSupport Get(IDbConnection connection)
        {
            var name = connection.GetType().Name;
            FeatureSupport features;
            // An unknown connection type gets FeatureList.Values.First() rather than null; an
            // empty table would throw here.
            return FeatureList.TryGetValue(name, out features) ? features : FeatureList.Values.First();
        }

        /// <summary>
        /// True if the db supports array columns e.g. Postgresql
        /// </summary>
        public bool Arrays { get; set; }
    }
}
