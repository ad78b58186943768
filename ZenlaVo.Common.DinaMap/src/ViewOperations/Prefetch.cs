/*
 * Asks a layer's provider to preload attribute rows for the given entities, but only when the
 * provider implements IPrefetchAttributes. It returns without doing anything when the layer, its
 * metadata, that capability, the entities or the query's DataSourceView are missing or empty. For
 * each secondary table joined on exactly one column, it collects each entity's primary join value
 * as an Int64 id. It then sends those ids with the secondary column name and the layer date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.ViewOperations
{
    public static class Prefetch
    {
        public static void PrefetchAttributes(VectorLayer layer, IDataSourceQuery query, ICollection<IGeometryEntity> entities)
        {
            if (layer == null) return;
            
            var metadata = layer.Metadata;
            if (metadata == null) return;

            IPrefetchAttributes providerPrefetchAttributes = layer.Provider as IPrefetchAttributes;
            if (providerPrefetchAttributes == null) return;

            if (entities == null || entities.Count == 0) return;

            DataSourceView dataSourceView = query as DataSourceView;
            if (dataSourceView == null) return;

            foreach (DataSourceSecondaryTable secondaryTable in dataSourceView.SecondaryTables)
            {
                // A single list of ids can express only one key column, so multi-column joins are
                // skipped.
                if (secondaryTable.JoinColumns.Count != 1)
                {
                    continue;
                }

                string outerJoinField = secondaryTable.JoinColumns[0].PrimaryColumn;
                string innerJoinField = secondaryTable.JoinColumns[0].SecondaryColumn;
               
                // Convert.ToInt64 turns a null value into 0 and throws on a non-numeric string.
                List<long> join_ids = entities.Select(entity => Convert.ToInt64(metadata.GetValue(entity, outerJoinField))).ToList();
                providerPrefetchAttributes.PrefetchAttributes(secondaryTable.Name, innerJoinField, join_ids, layer.Date);
            }
        }
    }
}
