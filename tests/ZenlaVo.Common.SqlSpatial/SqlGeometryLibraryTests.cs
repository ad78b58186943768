/*
 * Tests the SQL geometry library on 100 m UTM squares and on a geographic point. It covers
 * buffering, union, intersection, difference, area, perimeter, containment, validity and repair.
 * The expected numbers follow from the squares. For example, squares offset 50 m on both axes
 * overlap in a 50 x 50 square of 2500 m².
 */
using System;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.SqlSpatial;
using ZenlaVo.Common.Types.Geometry;
using Xunit;

namespace Tests.SqlSpatial
{
    public class SqlGeometryLibraryTests
    {
        private readonly SqlGeometryLibrary library = new SqlGeometryLibrary(new GeoTrfFactory());

        // 100 m squares in ETRS89 / UTM 30N near Madrid, the second one moved 50 m east and north.
        private static DoublePolygon Square(double x, double y) =>
            new DoublePolygon(25830, new DoubleBox(x, y, x + 100, y + 100));

        private readonly DoublePolygon a = Square(440000, 4474000);
        private readonly DoublePolygon b = Square(440050, 4474050);

        [Fact]
        public void BufferGrowsBySideAndRoundedCorners()
        {
            var buffer = library.Buffer(a, 10);
            Assert.Equal(25830, buffer.SRID);
            // The corners are arcs made of chords, so the area is a little under the exact one.
            Assert.InRange(library.Area(buffer), 14300, 100 * 100 + 4 * 100 * 10 + Math.PI * 10 * 10);
            // A point 5 m west of the west edge is inside the 10 m buffer, and one 11 m west is
            // outside.
            Assert.True(library.Contains(buffer, new DoublePoint(25830, 439995, 4474050)));
            Assert.False(library.Contains(buffer, new DoublePoint(25830, 439989, 4474050)));
        }

        [Fact]
        public void UnionAndIntersectionOfOverlappingSquares()
        {
            var union = library.Union(a, b);
            Assert.Equal(GeometryType.Polygon, union.Type);
            // The union area is 10000 + 10000 - 2500 = 17500. The perimeter is 400 + 400 - 200
            // (the overlap's perimeter) = 600.
            Assert.Equal(17500, library.Area(union), 6);
            Assert.Equal(600, library.Perimeter(union), 6);

            var intersection = library.Intersection(a, b);
            Assert.Equal(2500, library.Area(intersection), 6);
            var box = intersection.Box;
            Assert.Equal(440050, box.XMin, 6);
            Assert.Equal(4474050, box.YMin, 6);
            Assert.Equal(440100, box.XMax, 6);
            Assert.Equal(4474100, box.YMax, 6);

            // The difference is 10000 - 2500 = 7500.
            Assert.Equal(7500, library.Area(library.Difference(a, b)), 6);
        }

        [Fact]
        public void DisjointShapesIntersectInNothing()
        {
            // This square is 1000 m east, leaving a 900 m gap.
            var far = Square(441000, 4474000);
            Assert.False(library.Intersects(a, far));
            // Disjoint shapes give null, not an empty geometry.
            Assert.Null(library.Intersection(a, far));
        }

        [Fact]
        public void BufferOfGeographicShapeIsInMetresAndComesBackInDegrees()
        {
            // The buffer is made in the UTM zone of the shape and projected back to ETRS89.
            var point = new DoublePoint(4258, -3.7038, 40.4168);
            var buffer = library.Buffer(point, 100);
            Assert.Equal(4258, buffer.SRID);
            // The area is expected in square metres, between 99% and 100% of a 100 m circle's
            // π·10000 ≈ 31416.
            Assert.InRange(library.Area(buffer), 0.99 * Math.PI * 100 * 100, Math.PI * 100 * 100);
            // 100 m east at about 40.4° N is about 0.0012° of longitude, which is under 0.002.
            Assert.True(buffer.Box.XMax - point.X < 0.002);
        }

        [Fact]
        public void MakeValidRepairsABowTie()
        {
            var bowTie = new DoublePolygon(25830);
            // The edges (0,0)-(10,10) and (10,0)-(0,10) cross at (5,5), so the ring crosses
            // itself.
            bowTie.Add(new DoubleLine(25830, new[]
            {
                new DoublePoint(0, 0), new DoublePoint(10, 10), new DoublePoint(10, 0),
                new DoublePoint(0, 10), new DoublePoint(0, 0)
            }));
            Assert.False(library.IsValid(bowTie));
            var valid = library.MakeValid(bowTie);
            Assert.True(library.IsValid(valid));
            // The repair is expected to give a MultiPolygon, not a single polygon.
            Assert.Equal(GeometryType.MultiPolygon, valid.Type);
        }
    }
}
