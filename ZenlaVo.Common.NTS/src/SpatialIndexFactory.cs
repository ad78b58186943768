/*
 * Supplies a new, empty Quadtree each time a spatial index is requested.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.SpatialIndex.Quadtree
{
    public class QuadtreeFactory : ISpatialIndexFactory
    {
        public ISpatialIndex CreateSpatialIndex()
        {
            return new Quadtree();
        }
    }
}
