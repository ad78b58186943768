/*
 * Tests the quadtree spatial index: entities are inserted under their shape boxes, found by box
 * query and removed by box and item.
 */
using System.Linq;
using Xunit;
using ZenlaVo.Common.SpatialIndex.Quadtree;
using ZenlaVo.Common.Types.Geometry;

namespace Tests.NTS
{
    public class QuadtreeTests
    {
        private static GeometryEntity At(double x, double y)
        {
            return new GeometryEntity(new DoublePoint(x, y));
        }

        [Fact]
        public void QueryFindsTheItemsInsideTheBox()
        {
            ISpatialIndex index = new QuadtreeFactory().CreateSpatialIndex();
            GeometryEntity inside = At(2, 2), edge = At(5, 5), outside = At(6, 1), far = At(100, 100);
            foreach (var e in new[] { inside, edge, outside, far })
                index.Insert(e.Shape.Box, e);

            // The box 0..5 takes in (2,2) and the point (5,5) on its edge, but not (6,1) or
            // (100,100). A point on the boundary therefore counts as found.
            var found = index.Query(new DoubleBox(0, 0, 5, 5)).Cast<object>().ToList();

            // Count includes all four items, not just those matched by the query.
            Assert.Equal(4, index.Count);
            Assert.Equal(2, found.Count);
            Assert.Contains(inside, found);
            Assert.Contains(edge, found);
        }

        [Fact]
        public void RemovedItemIsNoLongerFound()
        {
            ISpatialIndex index = new QuadtreeFactory().CreateSpatialIndex();
            GeometryEntity a = At(1, 1), b = At(2, 2);
            index.Insert(a.Shape.Box, a);
            index.Insert(b.Shape.Box, b);

            // Remove takes the same box the item was inserted with and returns true when the item
            // was removed.
            Assert.True(index.Remove(a.Shape.Box, a));

            Assert.Equal(new object[] { b }, index.Query(new DoubleBox(0, 0, 3, 3)).Cast<object>().ToArray());
            Assert.Single(index.QueryAll());
        }
    }
}
