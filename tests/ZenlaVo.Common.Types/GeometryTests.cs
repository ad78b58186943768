/*
 * Exercises the geometry types that the viewer and the providers share: box arithmetic for zoom,
 * pan and selection, unions of boxes and entities, WKT and WKB round trips, and line cleanup. Each
 * test builds small shapes with known coordinates and checks exact results, so every expected
 * value can be traced by hand from its inputs.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Vector.OpenGis;
using Xunit;

namespace Tests.ZenlaVoCommonTypes
{
    public class GeometryTests
    {
        [Fact]
        public void ViewerZoomPanAndSelectionArithmetic()
        {
            // Zoom in at a point as the viewer does: centre the box there, then pull each side in by
            // a quarter of the size, which halves the box around the point.
            var view = new BoxEntity(25830, 0, 0, 100, 50);
            // Centring the 100 by 50 box at (200, 300) gives 150..250 by 275..325.
            view.CenterAt(new DoublePoint(200, 300));
            // Negative amounts shrink each side: taking 25 and 12.5 off each side leaves 175..225
            // by 287.5..312.5, a 50 by 25 box.
            view.Inflate(-view.Width / 4, -view.Height / 4);
            Assert.Equal(new BoxEntity(25830, 175, 287.5, 225, 312.5), view);
            Assert.Equal(200, view.Center.X);

            // Pan keeps the size; a 4% margin grows each side.
            view.Move(-175, -287.5);
            // The move shifted the box to 0..50 by 0..25; 4% of 50 and 25 is 2 and 1, which gives
            // -2..52 by -1..26, compared as a plain DoubleBox.
            view.Inflate(view.Width * 0.04, view.Height * 0.04);
            Assert.Equal(new DoubleBox(-2, -1, 52, 26), (DoubleBox)view);

            // A selection box of 10 by 10 around a click picks the points inside or on its border.
            var selection = new DoubleBox(new DoublePoint(10, 10), 10, 10);
            // The centre-and-size constructor spans 5..15 on both axes, so x = 15 lies on the
            // border and counts as inside, while 15.1 is outside.
            Assert.True(selection.Contains(new DoublePoint(15, 5)));
            Assert.False(selection.Contains(new DoublePoint(15.1, 5)));
            // Boxes that only touch at the corner (15, 15) still overlap; a box starting at x = 16
            // does not.
            Assert.True(selection.Overlaps(new DoubleBox(15, 15, 30, 30)));
            Assert.False(selection.Overlaps(new DoubleBox(16, 0, 30, 30)));
            // The enlarged view, -2..52 by -1..26, holds the whole 5..15 selection.
            Assert.True(view.Contains(selection));

            // A 3-4-5 triangle: the differences are 3 and 4, and the square root of 9 + 16 is 5.
            Assert.Equal(5, DoublePoint.Distance(new DoublePoint(1, 1), new DoublePoint(4, 5)));
        }

        [Fact]
        public void UnionSkipsNullsAndLeavesInputsUnchanged()
        {
            var a = new DoubleBox(0, 0, 1, 1);
            var b = new DoubleBox(5, -2, 6, 0);
            // The null entry is skipped: x spans 0..6 and y spans -2..1.
            var union = DoubleBox.Union(new[] { null, a, b });
            Assert.Equal(new DoubleBox(0, -2, 6, 1), union);
            // Union builds a new box; the first input is not grown in place.
            Assert.Equal(new DoubleBox(0, 0, 1, 1), a);
            // With nothing but nulls there is no box to return.
            Assert.Null(DoubleBox.Union(new DoubleBox[] { null }));
            Assert.Equal(a, DoubleBox.Union(null, a));
            // Even a single input comes back as an equal copy, not the same instance.
            Assert.NotSame(a, DoubleBox.Union(null, a));

            // Entities without a shape are left out; BoxEntity.Union keeps the SRID.
            var entities = new List<IGeometryEntity>
            {
                new GeometryEntity(new DoubleLine(0) { { 1, 1 }, { 3, 2 } }),
                new GeometryEntity(),
                new GeometryEntity(new DoublePoint(0, -1, 7)),
            };
            // The empty GeometryEntity is skipped. The line gives x 1..3 and y 1..2; the point,
            // built as SRID 0, x -1, y 7, widens this to x -1..3 and y 1..7.
            Assert.Equal(new DoubleBox(-1, 1, 3, 7), DoubleBox.Union(entities));
            // A union of BoxEntity values returns a BoxEntity that carries their common SRID,
            // 4326.
            Assert.Equal(new BoxEntity(4326, 0, -2, 6, 1), BoxEntity.Union(new[] { new BoxEntity(4326, a), new BoxEntity(4326, b) }));
        }

        [Fact]
        public void WktRoundTripKeepsRingsAndZ()
        {
            var polygon = DoublePolygon.FromWKT("POLYGON ((0 0,10 0,10 10,0 10,0 0),(2 2,4 2,4 4,2 2))");
            // Count is the number of rings: the outer ring plus one hole.
            Assert.Equal(2, polygon.Count);
            // The hole lies inside the outer ring, so Box is the extent of the outer ring.
            Assert.Equal(new DoubleBox(0, 0, 10, 10), polygon.Box);
            // ToWKT writes no space after the type name or after commas, so the output differs in
            // text from the input but holds the same rings.
            Assert.Equal("POLYGON((0 0,10 0,10 10,0 10,0 0),(2 2,4 2,4 4,2 2))", polygon.ToWKT());

            var line = DoubleLine.FromWKT("LINESTRING Z (1 2 3, 4.5 6 7)");
            // The Z tag makes the third ordinate a Z value.
            Assert.True(line.HasZ);
            Assert.Equal(7, line[1].Z);
            Assert.Equal("LINESTRING Z(1 2 3,4.5 6 7)", line.ToWKT());
            // Writing, reading and writing again gives the same text, so the written form reads
            // back stably.
            Assert.Equal(line.ToWKT(), DoubleLine.FromWKT(line.ToWKT()).ToWKT());

            var multi = DoubleMultiPoint.FromWKT("MULTIPOINT ((1 2), (3 4))");
            Assert.Equal(new DoublePoint(3, 4), multi[1]);
            // AsText rounds to the given number of decimals and drops trailing zeros: 3.123
            // becomes 3.12 and 4 stays 4.
            Assert.Equal("3.12 4", new DoublePoint(3.123, 4).AsText(2, ""));
        }

        [Fact]
        public void MultiLineWktWithZOrMReadsBack()
        {
            var z = DoubleMultiLine.FromWKT("MULTILINESTRING Z ((1 2 3, 4 5 6), (7 8 9, 10 11 12))");
            Assert.Equal(2, z.Count);
            // The second line's second point is (10 11 12), so its Z is 12.
            Assert.Equal(12, z[1][1].Z);
            Assert.Equal(z.ToWKT(), DoubleMultiLine.FromWKT(z.ToWKT()).ToWKT());

            var m = DoubleMultiLine.FromWKT("MULTILINESTRING M ((1 2 3, 4 5 6))");
            // With the M tag the third ordinate is read as a measure, not as Z.
            Assert.True(m.HasM);
            Assert.Equal(m.ToWKT(), DoubleMultiLine.FromWKT(m.ToWKT()).ToWKT());
        }

        [Fact]
        public void LineCleaningDropsNearPointsAndBacktracks()
        {
            var line = new DoubleLine(0) { { 0, 0 }, { 0.001, 0 }, { 5, 0 }, { 5, 5 }, { 5, 0 }, { 9, 0 } };
            // (0.001, 0) lies within 0.01 of (0, 0) and is dropped, leaving five points; true
            // reports that something changed.
            Assert.True(line.DropDuplicatePoints(0.01));
            Assert.Equal(5, line.Count);
            // The detour from (5, 0) to (5, 5) and back to (5, 0) retraces one segment and is
            // removed, which leaves (0,0), (5,0), (9,0).
            Assert.True(line.DropDuplicateSegment());
            Assert.Equal("LINESTRING(0 0,5 0,9 0)", line.ToWKT());
            // Nothing is left to remove, so the call reports false.
            Assert.False(line.DropDuplicateSegment());
        }

        [Fact]
        public void WkbRoundTripKeepsSridZAndParts()
        {
            var polygon = new DoublePolygon(25830, new DoubleBox(0, 0, 2, 1));
            var multi = new DoubleMultiPolygon(25830) { polygon, new DoublePolygon(25830, new DoubleBox(5, 5, 6, 6)) };
            // By default the writer includes the SRID, so 25830 survives the reader.
            var wkb = new PostGisWriter().Write(multi);
            var read = (DoubleMultiPolygon)new PostGisReader().Read(wkb);
            Assert.Equal(25830, read.SRID);
            Assert.Equal(multi.ToWKT(), read.ToWKT());

            // Plain WKB (no SRID) as SpatiaLite's GeomFromWKB wants; Z survives.
            var point = new DoublePoint(4326, 1.5, -2) { Z = 30 };
            var plain = new PostGisWriter { IgnoreGeometrySRID = true }.Write(point);
            // 1 + 4 + 3 * 8 = 29 bytes: the byte-order flag, the geometry type and three doubles
            // for X, Y and Z, with no room for an SRID.
            Assert.Equal(1 + 4 + 3 * 8, plain.Length);
            var back = (DoublePoint)new PostGisReader().Read(plain);
            // With no SRID in the bytes, the reader gives 0.
            Assert.Equal(0, back.SRID);
            // Equals holds even though the SRIDs differ, 0 against 4326.
            Assert.True(back.Equals(point));
        }

        [Fact]
        public void ReaderAcceptsBigEndianIsoWkb()
        {
            // ISO WKB, XDR: LINESTRING Z with one point (type 1002).
            var wkb = new byte[] { 0, 0, 0, 0x03, 0xEA, 0, 0, 0, 1,
                                   0x3F, 0xF0, 0, 0, 0, 0, 0, 0,  0x40, 0, 0, 0, 0, 0, 0, 0,  0x40, 0x08, 0, 0, 0, 0, 0, 0 };
            // The reader must accept this byte order as well as the one produced by the writer
            // above.
            var line = (DoubleLine)new PostGisReader().Read(wkb);
            Assert.Equal("LINESTRING Z(1 2 3)", line.ToWKT());
        }
    }
}
