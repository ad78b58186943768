/*
 * xUnit tests of the geometry library. They cover area and perimeter in metres, polygon boolean
 * operations, snapping, UTM and SRID projection, contour adjustment, well-known binary round
 * trips, the quadtree index, neighbour detection and segment intersection. Small helpers build the
 * inputs. Square gives a closed five-point ring, and SquareWithHole pairs a 10 by 10 square with a
 * reversed 2 by 2 hole. GeoRing projects a UTM square in zone 33 into geographic units, so metric
 * measures can be checked against known sizes.
 */
using System.Data.SqlTypes;
using System.IO;
using Bratetia;
using Bratetia.Geometry;
using Bratetia.Geometry.Sinks;
using Bratetia.Geometry.Sinks.WellKnownBinary;
using Microsoft.SqlServer.Types;
using Xunit;

namespace Tests.BratetiaGeometry
{
    public class GeometryTests
    {
        private const short Zone = 33;

        /// <summary>
        /// Points run from (x1, y1) up to (x1, y2), across to (x2, y2), down to (x2, y1) and back
        /// to the start. With x1 &lt; x2 and y1 &lt; y2 this is clockwise when y grows upward, and
        /// the repeated first point closes the ring.
        /// </summary>
        private static GRing Square(double x1, double y1, double x2, double y2)
        {
            return new GRing(new[] { new XPoint(x1, y1), new XPoint(x1, y2), new XPoint(x2, y2), new XPoint(x2, y1), new XPoint(x1, y1) });
        }

        private static GArea SquareWithHole()
        {
            GRing hole = Square(2, 2, 4, 4);
            // The hole is reversed so it runs opposite to the outer ring. The resulting area is
            // 100 − 4 = 96, as the WKB test checks.
            hole.Reverse();
            return new GArea(new[] { Square(0, 0, 10, 10), hole });
        }

        /// <summary>A UTM square (zone 33, outside the Spanish datum box, so WGS84) taken to geographic units.</summary>
        private static GRing GeoRing(double x1, double y1, double x2, double y2, bool clockwise)
        {
            UtmProjector up = UtmProjector.GetInstance();
            GRing ring = new GRing();
            foreach (XPoint p in Square(x1, y1, x2, y2))
                ring.Add(up.UtmToGeo(p, Zone));
            // Reversing after projection gives the opposite order used for the hole. The closing
            // point stays equal to the first.
            if (!clockwise)
                ring.Reverse();
            return ring;
        }

        [Fact]
        public void AreaAndPerimeterOfPolygonWithHoleAreMeasuredInMetres()
        {
            // The outer ring is a 1000 m square and the hole a 200 m square inside it. Area is 1
            // 000 000 − 40 000 = 960 000 m², and the perimeter counts both rings: 4 × 1000 + 4 ×
            // 200 = 4800 m.
            GArea ga = new GArea(new[] {
                GeoRing(300000, 4640000, 301000, 4641000, true),
                GeoRing(300400, 4640400, 300600, 4640600, false) });

            Assert.Equal(1000000 - 40000, ga.Surface, 0);
            Assert.Equal(4000 + 800, ga.Perimeter, 1);
        }

        [Fact]
        public void UnionIntersectionAndDifferenceOfTwoAreas()
        {
            GArea a = new GArea(Square(0, 0, 10, 10));
            GArea b = new GArea(Square(5, 5, 15, 15));

            // The squares overlap in the 5 by 5 square from (5, 5) to (10, 10). So union is 100 +
            // 100 − 25 = 175, intersection is 25 and difference is 100 − 25 = 75, each as a single
            // area. The expected values are plain planar areas in the given coordinates.
            GAreaCollection union = PolyBoolOp.Union(a, b);
            GAreaCollection intersection = PolyBoolOp.Intersection(a, b);
            GAreaCollection difference = PolyBoolOp.Difference(a, b);

            Assert.Single(union);
            Assert.Equal(175, union[0].SurfaceGeometryNoUtmTransform, 6);
            Assert.Single(intersection);
            Assert.Equal(25, intersection[0].SurfaceGeometryNoUtmTransform, 6);
            Assert.Single(difference);
            Assert.Equal(75, difference[0].SurfaceGeometryNoUtmTransform, 6);
        }

        [Fact]
        public void DifferenceCanLeaveAHole()
        {
            // Cutting the 2 by 2 square out of the middle leaves one area of two rings, outer and
            // hole, measuring 100 − 4 = 96.
            GAreaCollection result = PolyBoolOp.Difference(new GArea(Square(0, 0, 10, 10)), new GArea(Square(2, 2, 4, 4)));

            Assert.Single(result);
            Assert.Equal(2, result[0].Count);
            Assert.Equal(96, result[0].SurfaceGeometryNoUtmTransform, 6);
        }

        [Fact]
        public void IntersectionWithAreasSharingASide()
        {
            GAreaCollection sides = new GAreaCollection(new[] { new GArea(Square(0, 0, 10, 10)), new GArea(Square(10, 0, 20, 10)) });

            // The 5–15 square overlaps each side by a 5 by 5 square, so 25 + 25 = 50.
            // Assert.Single shows the two pieces, which meet along x = 10, come back as one area.
            GAreaCollection result = PolyBoolOp.Intersection(new GArea(Square(5, 5, 15, 15)), sides, false);

            Assert.Single(result);
            Assert.Equal(50, result[0].SurfaceGeometryNoUtmTransform, 6);
        }

        [Fact]
        public void VertexSnapsToTheNearestPointWithinTolerance()
        {
            GLine line = new GLine(new[] { new XPoint(0, 0), new XPoint(11, 2.5), new XPoint(0, 5) });
            XPointCollection nodes = new XPointCollection(new[] { new XPoint(12.2, 3.3), new XPoint(10, 3), new XPoint(30, 30) });
            GeometryCollection snapped = new GeometryCollection();
            snapped.Add(line);

            // For the middle vertex (11, 2.5), both (12.2, 3.3) at about 1.44 and (10, 3) at about
            // 1.12 are within 1.5, and the nearer (10, 3) wins. The end vertices lie more than 10
            // from every node and stay put, and no vertex is added or removed.
            new Snapper(1.5).SnapToPoints(snapped, nodes);

            Assert.Equal(3, line.Count);
            Assert.Equal(new XPoint(10, 3), line[1]);
            Assert.Equal(new XPoint(0, 0), line[0]);
        }

        [Fact]
        public void GeographicPointGoesToUtmAndBack()
        {
            UtmProjector up = UtmProjector.GetInstance();
            // Rome, WGS84: UTM 33N 292335.313 4642015.500 (PROJ).
            XPoint geo = new XPoint(12.4964 * Params.FacGeo, 41.9028 * Params.FacGeo);

            // The point is projected in the fixed zone 33, which GetUtmZone must also give for it.
            // The round trip back to geographic units is checked to one decimal.
            XPoint utm = up.GeoToUtm(geo, Zone);
            XPoint back = up.UtmToGeo(utm, Zone);

            Assert.Equal(292335.313, utm.X, 2);
            Assert.Equal(4642015.500, utm.Y, 2);
            Assert.Equal(Zone, up.GetUtmZone(geo));
            Assert.Equal(geo.X, back.X, 1);
            Assert.Equal(geo.Y, back.Y, 1);
        }

        [Fact]
        public void ChangeSridProjectsThroughTheSinksAndBack()
        {
            // Madrid, WGS84: UTM 30N 440290.458 4474257.382 (PROJ).
            XPoint geo = new XPoint(-3.7038 * Params.FacGeo, 40.4168 * Params.FacGeo);

            // The same point goes from geographic units to UTM and back through the two SRID
            // codes. UTM must match the reference to two decimals, the return trip to one.
            XPoint utm = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(geo, 994326, 32630);
            XPoint back = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(utm, 32630, 994326);

            Assert.Equal(440290.458, utm.X, 2);
            Assert.Equal(4474257.382, utm.Y, 2);
            Assert.Equal(geo.X, back.X, 1);
            Assert.Equal(geo.Y, back.Y, 1);
        }

        [Fact]
        public void SridOf4258GoesToItsOwnScaledCodeAndBack()
        {
            SqlGeometry geo = SqlGeometry.STGeomFromText(new SqlChars("POINT(-3.7038 40.4168)"), 4258);

            // Only the SRID is checked: 4258 turns into 994258 and then back to 4258.
            SqlGeometry scaled = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(geo, 994258);

            Assert.Equal(994258, scaled.STSrid.Value);
            Assert.Equal(4258, Bratetia.Geometry.Transformations.Transformations.ChangeSRID(scaled, 4258).STSrid.Value);
        }

        [Fact]
        public void ContourVertexWithinToleranceInMetresMovesBackToTheOriginal()
        {
            UtmProjector up = UtmProjector.GetInstance();
            GRing original = GeoRing(300000, 4640000, 301000, 4641000, true);
            GRing moved = new GRing(original);
            // Vertex 2 is the (301000, 4641000) corner. It is moved 0.3 m east in UTM and
            // projected back, a shift smaller than the tolerances of 1 passed with
            // ToleranceUnits.UtmMeters.
            moved[2] = up.UtmToGeo(new XPoint(301000.3, 4641000), Zone);

            GAreaCollectionUtilities.AdjustContourToOriginalShape(new GAreaCollection(new[] { new GArea(original) }),
                new GAreaCollection(new[] { new GArea(moved) }), new GAreaCollection(), 1, 1, ToleranceUnits.UtmMeters);

            // The adjustment works on moved in place. It must keep the vertex count and put the
            // corner back exactly on the original point.
            Assert.Equal(original.Count, moved.Count);
            Assert.Equal(original[2], moved[2]);
        }

        [Fact]
        public void AreaWrittenToWkbReadsBackTheSame()
        {
            GArea ga = SquareWithHole();
            WellKnownBinaryBuilder writer = new WellKnownBinaryBuilder();
            // The area is written with SRID 25833. NetTopologySuite then reads the bytes on its
            // own to confirm one hole and an area of 96.
            new GTypesPopulator(ga).Populate(writer, 25833, false);
            byte[] wkb = writer.ConstructedWKB;

            NetTopologySuite.Geometries.Polygon nts = (NetTopologySuite.Geometries.Polygon)new NetTopologySuite.IO.WKBReader().Read(wkb);
            Assert.Equal(1, nts.NumInteriorRings);
            Assert.Equal(96, nts.Area, 6);

            // Reading the bytes back into the library's own types must reproduce every ring and
            // every point in the same order, the reversed hole included.
            GTypesBuilder builder = new GTypesBuilder();
            new WellKnownBinaryPopulator(wkb).Populate(builder, 25833);
            GArea back = (GArea)builder.ConstructedGeometry;

            Assert.Equal(ga.Count, back.Count);
            for (int r = 0; r < ga.Count; r++)
            {
                Assert.Equal(ga[r].Count, back[r].Count);
                for (int i = 0; i < ga[r].Count; i++)
                    Assert.Equal(ga[r][i], back[r][i]);
            }
        }

        [Fact]
        public void WkbBuilderRejectsAFigureOutsideAGeometry()
        {
            WellKnownBinaryBuilder writer = new WellKnownBinaryBuilder();
            // The SRID is set first, so the only step missing before BeginFigure is the start of a
            // geometry.
            writer.SetSrid(0);

            Assert.Throws<System.InvalidOperationException>(() => writer.BeginFigure(0, 0, null, null));
        }

        [Fact]
        public void QuadtreeQueryOfABoxFindsTheOverlappingItems()
        {
            // Item (i, j) covers 10i+1 to 10i+9 by 10j+1 to 10j+9 and is keyed i*10+j, from 0 to
            // 99. The query box x 15–34, y 15–24 touches columns i = 1, 2, 3 and rows j = 1, 2,
            // giving 3 × 2 = 6 items, each of which must overlap the box.
            QuadTreeIndexer index = new QuadTreeIndexer(new XBox(0, 0, 100, 100), 100);
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 10; j++)
                    index.Insert(new GArea(Square(i * 10 + 1, j * 10 + 1, i * 10 + 9, j * 10 + 9)), i * 10 + j);

            GeometryCollection found = new GeometryCollection();
            index.Overlapping(new XBox(15, 15, 34, 24), ref found);

            Assert.Equal(100, index.Count);
            Assert.Equal(6, found.Count);
            foreach (IGeometry g in found)
                Assert.True(g.Box.Overlaps(new XBox(15, 15, 34, 24)));
        }

        [Fact]
        public void QuadtreeGrowsForAnItemOutsideItsWorld()
        {
            // The world box ends at 10, yet the item at 500–510 must still be inserted. A point
            // query at (505, 505) must then find it alone.
            QuadTreeIndexer index = new QuadTreeIndexer(new XBox(0, 0, 10, 10), 100);
            GArea far = new GArea(Square(500, 500, 510, 510));
            index.Insert(new GArea(Square(1, 1, 2, 2)), 1);
            index.Insert(far, 2);

            GeometryCollection found = new GeometryCollection();
            index.Overlapping(new XPoint(505, 505), ref found);

            Assert.Single(found);
            Assert.Same(far, found[0]);
        }

        [Fact]
        public void NeighbourContactInUtmIsMeasuredOnceProjected()
        {
            // Two 1000 m UTM squares share the side x = 301000. The entry at index 1 must be b,
            // with a contact length of 1000 m measured in UTM.
            GArea a = new GArea(GeoRing(300000, 4640000, 301000, 4641000, true));
            GArea b = new GArea(GeoRing(301000, 4640000, 302000, 4641000, true));
            b.PK = 1;

            System.Collections.ArrayList found = new CalculateAdjacent(new GAreaCollection(new[] { a, b })).NeighborsReturn(a, 0.5, true);

            Assert.Same(b, ((Neighbor)found[1]).AREA);
            Assert.Equal(1000, ((Neighbor)found[1]).LengthUnion, 1);
        }

        [Fact]
        public void CrossingPointOfTwoSegmentsCanBeHashedAndCompared()
        {
            GSegment s1 = new GSegment(new XPoint(0, 0), new XPoint(10, 10));
            GSegment s2 = new GSegment(new XPoint(0, 10), new XPoint(10, 0));

            // Both diagonals of the 10 by 10 square cross at (5, 5). The result computed in each
            // order, held as a GSegment, must hash and compare equal for the HashSet lookup to
            // succeed.
            Assert.Contains(s2.Intersect(s1), new System.Collections.Generic.HashSet<GSegment> { s1.Intersect(s2) });
        }
    }
}
