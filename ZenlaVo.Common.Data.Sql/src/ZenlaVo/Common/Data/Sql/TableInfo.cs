/*
 * Plain data holder describing a table, with its schema, geometry column, coordinate dimension,
 * SRID, entity type, id column, metadata and geometry store. ToString returns TableName so the
 * object shows by its name.
 */
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Data.Sql
{
    public class TableInfo
    {
        public string TableName { get; set; }
        public string TableSchema { get; set; }
        public string TableSingleName { get; set; }
        public string TableIndex { get; set; }
        public string GeomColumn { get; set; }
        public int CoordDimension { get; set; }
        public int SRID { get; set; }
        public int SpatialIndex { get; set; }
        public GeometryType EntityType { get; set; }
        public string IdColumn { get; set; }
        public LayerMetadata Metadata { get; set; }
        public IGeometryStore Store { get; set; }

        public override string ToString()
        {
            return TableName;
        }
    }
}
