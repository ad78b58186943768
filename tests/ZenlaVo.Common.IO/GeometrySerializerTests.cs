/*
 * Round-trip checks for the binary and GeoJSON geometry serializers. A fixture of one polygon
 * entity and one point entity is written, read back and compared by type, ID, SRID, WKT and
 * attributes. The binary path takes a list of attribute indices that picks and orders the
 * attributes kept, and it drops a null entry in the input list. The GeoJSON path takes attribute
 * descriptors by name instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenlaVo.Common.IO;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace Tests.IO
{
    public class GeometrySerializerTests
    {
        /// <summary>
        /// Builds a fresh list on each call, so one test can insert a null and still call it again
        /// for expected values. The single ring closes back on (0,0), and both shapes use SRID
        /// 25830.
        /// </summary>
        private static List<IGeometryEntity> Entities()
        {
            var ring = new DoubleLine(25830, new[] { new DoublePoint(0, 0), new DoublePoint(10, 0), new DoublePoint(10, 5), new DoublePoint(0, 0) });
            var polygon = new DoublePolygon(25830, new[] { ring });
            return new List<IGeometryEntity>
            {
                new GeometryEntity(polygon, false, new object[] { "parcela", 12.5, new DateTime(2020, 1, 2) }) { ID = 7 },
                new GeometryEntity(new DoublePoint(25830, 3.25, -4.5), false, new object[] { "pozo", 1.0, null }) { ID = 8 },
            };
        }

        [Fact]
        public void BinaryWriteThenReadGivesTheSameGeometriesAndChosenAttributes()
        {
            // The indices { 2, 0 } keep attribute 2 and then attribute 0. The attributes therefore
            // come back as date then name, and the number at index 1 is left out.
            List<IGeometryEntity> back = BinaryGeometrySerializer.Read(BinaryGeometrySerializer.Write(Entities(), new List<int> { 2, 0 }));

            Assert.Equal(2, back.Count);
            Assert.Equal(GeometryType.Polygon, back[0].Type);
            Assert.Equal(7, back[0].ID);
            Assert.Equal(25830, back[0].Shape.SRID);
            Assert.Equal(Entities()[0].Shape.ToWKT(), back[0].Shape.ToWKT());
            Assert.Equal(new object[] { new DateTime(2020, 1, 2), "parcela" }, (object[])back[0].Attributes);
            Assert.Equal(Entities()[1].Shape.ToWKT(), back[1].Shape.ToWKT());
            // A null attribute keeps its chosen position as null after the round trip.
            Assert.Equal(new object[] { null, "pozo" }, (object[])back[1].Attributes);
        }

        [Fact]
        public void BinaryWriteSkipsANullEntryAndReadsTheOthers()
        {
            var entities = Entities();
            entities.Insert(1, null);

            // Null attribute indices are accepted here, and only the IDs are checked.
            List<IGeometryEntity> back = BinaryGeometrySerializer.Read(BinaryGeometrySerializer.Write(entities, null));

            Assert.Equal(new long[] { 7, 8 }, back.Select(e => e.ID));
        }

        [Fact]
        public void GeoJsonWriteThenReadGivesTheSameGeometries()
        {
            var attributes = new IPropertyDataInfo[] { new AttributeInfo { Name = "nombre" }, new AttributeInfo { Name = "valor" } };
            // Only two names are given for three attribute values, and the assertion on the
            // attributes expects just the first two back.
            IList<IGeometryEntity> back = GeoJsonGeometrySerializer.Read(GeoJsonGeometrySerializer.Write(Entities(), attributes, null));

            Assert.Equal(2, back.Count);
            Assert.Equal(GeometryType.Polygon, back[0].Type);
            Assert.Equal(8, back[1].ID);
            Assert.Equal(25830, back[1].Shape.SRID);
            Assert.Equal(Entities()[0].Shape.ToWKT(), back[0].Shape.ToWKT());
            Assert.Equal(Entities()[1].Shape.ToWKT(), back[1].Shape.ToWKT());
            Assert.Equal(new object[] { "parcela", 12.5 }, (object[])back[0].Attributes);
        }
    }
}
