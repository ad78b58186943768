/*
 * Turns the rows of a DataTable into geometry entities. One Unpacker is shared by all rows of a
 * call to decode each row's shape, and attribute values are copied in metadata order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.StdDinaNetCacheVectorSource
{
    internal class GeometryReader
    {
        public static List<IGeometryEntity> GetGeometries(LayerMetadata metadata, DataTable table, int peninsulaSrid)
        {
            var entities = new List<IGeometryEntity>();
            // A null table, or one with no rows, gives an empty list rather than null.
            if (table != null && table.Rows.Count > 0)
            {
                var unpacker = new Unpacker(peninsulaSrid);
                var toAdd = table.Rows.Cast<DataRow>().Select(row => GetGeometryEntity(metadata, row, unpacker));
                entities.AddRange(toAdd);
            }
            return entities;
        }

        private static GeometryEntity GetGeometryEntity(LayerMetadata metadata, DataRow row, Unpacker unpacker)
        {
            // Attribute values follow the order of metadata.AttributeInfos. Every row must have a
            // DN_OID column, because the DataRow indexer throws for an unknown column name.
            return new GeometryEntity
                       {
                           Shape = unpacker.UnPack(row),
                           Attributes = metadata.AttributeInfos.Select(attributeInfo => row[attributeInfo.Name]).ToArray(),
                           ID = Convert.ToInt64(row["DN_OID"])
                       };
        }
    }
}
