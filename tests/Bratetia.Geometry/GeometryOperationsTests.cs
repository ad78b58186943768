/*
 * Tests Bratetia.Geometry: overlap and clipping against boxes, conversion between SqlGeometry and
 * the G types, snapping, set operations of WideAreaOperations, and two quadtree indexes. Square
 * supplies the closed rectangular rings used as areas throughout. Several tests check that the
 * caller's objects are unchanged after an operation.
 */
using System.Data.SqlTypes;
using Bratetia.Geometry;
using Bratetia.Geometry.Sinks;
using Microsoft.SqlServer.Types;
using Xunit;

namespace Tests.BratetiaGeometry
{
    public class GeometryOperationsTests
    {
        private static GRing Square(double x1, double y1, double x2, double y2)
        {
            // The ring starts and ends at (x1, y1), so it is closed: five points for four corners.
            return new GRing(new[] { new XPoint(x1, y1), new XPoint(x1, y2), new XPoint(x2, y2), new XPoint(x2, y1), new XPoint(x1, y1) });
        }

        [Fact]
        public void LineInsideABoxOverlapsIt()
        {
            // The line lies wholly inside the box and crosses no edge, yet it must count as
            // overlapping.
            Assert.True(new GLine(new[] { new XPoint(2, 2), new XPoint(3, 3) }).Overlaps(new XBox(0, 0, 10, 10)));
        }

        [Fact]
        public void PointsOfAMultiPointAndOfACollectionAreAllBuilt()
        {
            // A MULTIPOINT and a GEOMETRYCOLLECTION of points must each yield two geometries.
            foreach (string wkt in new[] { "MULTIPOINT((1 1),(2 2))", "GEOMETRYCOLLECTION(POINT(1 1),POINT(2 2))" })
                Assert.Equal(2, PolyBoolOp.SqlGeometryToGeometryCollection(SqlGeometry.STGeomFromText(new SqlChars(wkt), 0), false).Count);
        }

        [Fact]
        public void AreaCollectionWithASelfCrossingAreaIsWrittenAsPolygons()
        {
            GRing bowtie = new GRing(new[] { new XPoint(0, 0), new XPoint(10, 10), new XPoint(10, 0), new XPoint(0, 10), new XPoint(0, 0) });
            SqlGeometryBuilder builder = new SqlGeometryBuilder();

            // The bowtie's edges cross at (5, 5), splitting it into two triangles of area 25 each.
            // With the 10×10 square this gives 3 polygons and a total area of 100 + 25 + 25 = 150.
            new GTypesPopulator(new GAreaCollection(new[] { new GArea(Square(20, 20, 30, 30)), new GArea(bowtie) })).Populate(builder, 25830, true);

            Assert.Equal(3, builder.ConstructedGeometry.STNumGeometries().Value);
            Assert.Equal(150, builder.ConstructedGeometry.STArea().Value, 6);
        }

        [Fact]
        public void SnapMergesNearbyVerticesOfTheCollection()
        {
            GLine a = new GLine(new[] { new XPoint(0, 0), new XPoint(10, 0) });
            GLine b = new GLine(new[] { new XPoint(10.5, 0.5), new XPoint(20, 0) });
            GeometryCollection gc = new GeometryCollection();
            gc.Add(a);
            gc.Add(b);

            // With a tolerance of 1.5, the end (10, 0) of a and the start (10.5, 0.5) of b are
            // about 0.71 apart and must merge. The test asserts only that they end up equal, not
            // which point wins.
            new Snapper(1.5).Snap(gc);

            Assert.Equal(a[1], b[0]);
        }

        [Fact]
        public void OpenLineSnapsToANodeWithLoopsDisallowedAndKeepsItsEnd()
        {
            SnapperEx snapper = new SnapperEx(1.0);
            GeometryCollection master = new GeometryCollection();
            master.Add(new GArea(Square(0, 0, 10, 10)));
            // The vertices of the master square become the snap nodes.
            snapper.SetSnapNodes(master, true, false);
            GLine line = new GLine(new[] { new XPoint(10.3, 10.2), new XPoint(20, 15), new XPoint(30, 5) });
            GeometryCollection snapped = new GeometryCollection();
            snapped.Add(line);

            // (10.3, 10.2) is about 0.36 from the corner (10, 10), within the tolerance of 1.0, so
            // the start moves onto the corner. The end (30, 5) is far from every node and must not
            // move.
            snapper.SnapToNodes(snapped, false);

            Assert.Equal(new XPoint(10, 10), line[0]);
            Assert.Equal(new XPoint(30, 5), line[line.Count - 1]);
        }

        [Fact]
        public void CombinedBoxLeavesTheFirstGeometrysBoxAlone()
        {
            SqlGeometryDinanet a = SqlGeometryDinanet.FromSqlGeometry(SqlGeometry.STGeomFromText(new SqlChars("POLYGON((0 0,0 1,1 1,1 0,0 0))"), 25830), 1, 1, 0, null, 1);
            SqlGeometryDinanet b = SqlGeometryDinanet.FromSqlGeometry(SqlGeometry.STGeomFromText(new SqlChars("POLYGON((5 5,5 6,6 6,6 5,5 5))"), 25830), 2, 2, 0, null, 1);

            // The combined box reaches X2 = max(1, 6) = 6, while a.Box.X2 must stay 1, so the
            // union must not widen a's own box.
            XBox box = SqlGeometryDinanet.GetXBox(new System.Collections.Generic.List<SqlGeometryDinanet> { a, b });

            Assert.Equal(6, box.X2);
            Assert.Equal(1, a.Box.X2);
        }

        [Fact]
        public void WideAreaResolvesLoopsWithTheGivenTolerance()
        {
            GArea small = new GArea(Square(20, 0, 21, 1));

            // Both constructors, one taking a single area and one taking a collection, get a
            // tolerance of 0.5 and must keep the 1×1 square as exactly one area.
            Assert.Single(new WideAreaOperations(small, 100, true, 0.5).WideArea);
            Assert.Single(new WideAreaOperations(new GAreaCollection(new[] { small }), true, 0.5).WideArea);
        }

        [Fact]
        public void WideAreaDifferenceOfAWideAreaClearOfItIsTheWholeArea()
        {
            WideAreaOperations wide = new WideAreaOperations(new GAreaCollection(new[] { new GArea(Square(0, 0, 10, 10)) }), 10, false);

            // The 40×10 area at x 100 to 140 lies clear of the square at 0 to 10, so the
            // difference is the whole area, 40 × 10 = 400, compared by absolute value.
            GAreaCollection difference = wide.Difference(new GArea(Square(100, 0, 140, 10)));

            Assert.Single(difference);
            Assert.Equal(400, System.Math.Abs(difference[0].SurfaceGeometryNoUtmTransform), 6);
        }

        [Theory]
        [InlineData(20)]    // the area overlaps both pieces
        [InlineData(100)]   // the area overlaps one piece
        public void WideAreaOperationsWithToleranceLeaveTheCallersAreaUnsnapped(double secondPieceX)
        {
            // At 20 the triangle, which reaches x = 25, overlaps both squares. At 100 it overlaps
            // only the first, so both cases are covered.
            GAreaCollection pieces = new GAreaCollection(new[] { new GArea(Square(0, 0, 10, 10)), new GArea(Square(secondPieceX, 0, secondPieceX + 10, 10)) });
            WideAreaOperations wide = new WideAreaOperations(pieces, 100, false, 1.0);
            GArea area = new GArea(new GRing(new[] { new XPoint(5, 5), new XPoint(10.3, 10.2), new XPoint(25, 5), new XPoint(5, 5) }));

            wide.Intersection(area);
            wide.Difference(area);

            // The vertex (10.3, 10.2) lies within the tolerance of 1.0 from the corner (10, 10),
            // yet the caller's area must keep it after both operations.
            Assert.Equal(new XPoint(10.3, 10.2), area[0][1]);
        }

        [Fact]
        public void WideAreaPointTestForgetsThePieceOfTheWideAreaItReplaced()
        {
            WideAreaOperations wide = new WideAreaOperations(new GArea(Square(0, 0, 10, 10)), false);
            Assert.True(wide.IsInterior(new XPoint(5, 5)));

            // Assigning WideArea replaces the geometry, and IsInterior must test the new square
            // from 100 to 110 rather than the old one.
            wide.WideArea = new GAreaCollection(new[] { new GArea(Square(100, 0, 110, 10)) });

            Assert.False(wide.IsInterior(new XPoint(5, 5)));
            Assert.True(wide.IsInterior(new XPoint(105, 5)));
        }

        [Fact]
        public void NtsQuadtreeReindexMovesTheItemToItsNewBounds()
        {
            XBox item = new XBox(0, 0, 1, 1);
            QuadTreeIndexerNts index = new QuadTreeIndexerNts();
            index.Add(item);
            Indexer nodes = new Indexer();
            nodes.Add(item);
            // Start must run before Next hands out the item.
            nodes.Start();

            // The item is moved in place after being indexed at (0, 0, 1, 1). ReIndex must drop
            // the old entry and file the item at its new bounds, so Count stays 1.
            item.Translate(1000, 1000);
            index.ReIndex(nodes.Next());

            Assert.Equal(1, index.Count);
            Assert.Same(item, Assert.Single(index.Overlapping(new XBox(999, 999, 1002, 1002))));
        }

        [Fact]
        public void ClipKeepsTheLastVertexAndLeavesTheInputAlone()
        {
            XBox box = new XBox(0, 0, 10, 10);
            GArea area = new GArea(Square(-5, 2, 5, 8));

            GLine clipped = box.ClipGLine(new GLine(new[] { new XPoint(-5, 5), new XPoint(5, 5) }));
            // ClipGLine returns a line cut at x = 0, from (-5, 5) to (0, 5), and keeps the last
            // vertex (5, 5). Clip must leave the first vertex (-5, 2) of the input area untouched.
            box.Clip(area);

            Assert.Equal(new XPoint(0, 5), clipped[0]);
            Assert.Equal(new XPoint(5, 5), clipped[1]);
            Assert.Equal(new XPoint(-5, 2), area[0][0]);
        }

        [Fact]
        public void QuadtreeListsTheItemsOfItsMiddleNodes()
        {
            // The twelve boxes straddle x = 50, each 4 wide and 0.5 tall. GetAllItems must collect
            // the items held in middle nodes as well as those in the root.
            QuadTreeIndexerEx2<GArea> index = new QuadTreeIndexerEx2<GArea>(new XBox(0, 0, 100, 100), 100);
            // Boxes across the vertical midline: the first ones stay in the root, later ones go to a middle node.
            for (int i = 0; i < 12; i++)
                index.Insert(new GArea(Square(48, 10 + i, 52, 10.5 + i)), i);

            Assert.Equal(12, index.GetAllItems().Count);
        }

        [Fact]
        public void QuadtreeKeepsItemsWithoutAnIdOfTheirOwnWhenTheWorldGrows()
        {
            QuadTreeIndexerEx2<GArea> index = new QuadTreeIndexerEx2<GArea>(new XBox(0, 0, 100, 100), 100);
            // One item has a null id and two share id 1. The last insert lies outside the 0 to 100
            // world, so the tree must grow. Afterwards all 4 items must remain, and (15, 15) must
            // find only the first square.
            index.Insert(new GArea(Square(10, 10, 20, 20)), null);
            index.Insert(new GArea(Square(30, 30, 40, 40)), 1);
            index.Insert(new GArea(Square(50, 50, 60, 60)), 1);

            index.Insert(new GArea(Square(1000, 1000, 1010, 1010)), 2);

            Assert.Equal(4, index.GetAllItems().Count);
            Assert.Single(index.Overlapping(new XPoint(15, 15)));
        }

        [Fact]
        public void QuadtreeResizedByItsCallerKeepsItsItems()
        {
            QuadTreeIndexerEx2<GArea> index = new QuadTreeIndexerEx2<GArea>(new XBox(0, 0, 100, 100), 100);
            index.Insert(new GArea(Square(10, 10, 20, 20)), 1);

            // After resizing to ±1000, the existing item must still be found at (15, 15).
            index.Resize(new XBox(-1000, -1000, 1000, 1000));

            Assert.Single(index.Overlapping(new XPoint(15, 15)));
        }
    }
}
