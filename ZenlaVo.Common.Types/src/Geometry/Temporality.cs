/*
 * Detects start/end date column pairs in layer metadata: each attribute whose name starts with
 * InitialDateColumn pairs with an attribute named EndDateColumn plus the same suffix.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenlaVo.Common.Types.Geometry
{
    public static class Temporality
    {
        public const string InitialDateColumn = "dn_initialdate";
        public const string EndDateColumn = "dn_enddate";

        public static bool SupportsTemporality(LayerMetadata metadata)
        {
            // The prefix test ignores case; for dn_initialdate2 the suffix 2 makes it look up
            // dn_enddate2 through ExistAttribute.
            return metadata.AttributeInfos
                .Where(info => info.Name.StartsWith(InitialDateColumn, System.StringComparison.InvariantCultureIgnoreCase))
                .Select(info => info.Name.Substring(InitialDateColumn.Length))
                .Any(endsWith => metadata.ExistAttribute(EndDateColumn + endsWith));
        }

        public static Dictionary<string, string> GetTemporalityColumns(LayerMetadata metadata)
        {
            // Keys keep the start column's spelling from the metadata; start columns without a
            // matching end column are left out.
            return metadata.AttributeInfos
                .Select(info => new { info, name = info.Name })
                .Where(a => a.name.StartsWith(InitialDateColumn, System.StringComparison.InvariantCultureIgnoreCase))
                .Select(a => new { a.info, endsWith = a.info.Name.Substring(InitialDateColumn.Length)})
                .Select(a => new { a.info, a.endsWith, endColName = EndDateColumn + a.endsWith})
                .Where(a => metadata.ExistAttribute(a.endColName))
                .Select(a => new {initColName = a.info.Name, endColName = a.endColName})
                .ToDictionary(t => t.initColName, t => t.endColName);
        }
    }
}
