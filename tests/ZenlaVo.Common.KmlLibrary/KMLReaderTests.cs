/*
 * Tests the KML reader on one document holding a point, a line, a polygon with a hole inside a
 * folder, and a multi-geometry of two polygons. Each test writes the text into its own temporary
 * folder, which the constructor creates and Dispose deletes. The tests check placemark names, the
 * shapes built from them with coordinates and SRID, a write-and-reread round trip, how a
 * multi-geometry's type follows its children, and reading a file with no XML declaration.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ZenlaVo.Common.KmlLibrary;
using ZenlaVo.Common.KmlLibrary.Geometry;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Xml;
using Xunit;

namespace Tests.KmlLibrary
{
    public class KMLReaderTests : IDisposable
    {
        /// <summary>
        /// Coordinates are longitude,latitude with an optional altitude. The line's coordinate list
        /// wraps across a line break.
        /// </summary>
        private const string Text = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<kml xmlns=""http://www.opengis.net/kml/2.2""><Document><name>Capa</name>
 <Placemark><name>Sol</name><Point><coordinates>-3.7038,40.4168,0</coordinates></Point></Placemark>
 <Placemark><name>Calle</name><LineString><coordinates>-3.70,40.41,0 -3.71,40.42,0
   -3.72,40.41,0</coordinates></LineString></Placemark>
 <Folder><name>Zonas</name><Placemark><name>Parque</name><Polygon>
  <outerBoundaryIs><LinearRing><coordinates>-3.69,40.41 -3.68,40.41 -3.68,40.42 -3.69,40.41</coordinates></LinearRing></outerBoundaryIs>
  <innerBoundaryIs><LinearRing><coordinates>-3.685,40.412 -3.684,40.412 -3.684,40.413 -3.685,40.412</coordinates></LinearRing></innerBoundaryIs>
 </Polygon></Placemark></Folder>
 <Placemark><name>Islas</name><MultiGeometry>
  <Polygon><outerBoundaryIs><LinearRing><coordinates>0,0 1,0 1,1 0,0</coordinates></LinearRing></outerBoundaryIs></Polygon>
  <Polygon><outerBoundaryIs><LinearRing><coordinates>2,2 3,2 3,3 2,2</coordinates></LinearRing></outerBoundaryIs></Polygon>
 </MultiGeometry></Placemark>
</Document></kml>";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "kml-" + Guid.NewGuid().ToString("N"));
        private readonly KMLReader reader = new KMLReader(new XmlSerializationFactory());

        public KMLReaderTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void ReadsPlacemarksAndWritesThemBack()
        {
            var file = Path.Combine(dir, "in.kml");
            File.WriteAllText(file, Text);
            var kml = reader.ReadKml(file);

            // The placemark inside the Folder is listed too, in document order.
            Assert.Equal(new[] { "Sol", "Calle", "Parque", "Islas" }, kml.GetPlacemarks().Select(p => p.name));
            var shapes = kml.GetAllGeometryShape(4326, NumberFormatInfo.InvariantInfo);
            // Four placemarks give five shapes, so the multi-geometry yields its two polygons
            // separately.
            Assert.Equal(5, shapes.Count);
            var point = Assert.IsType<DoublePoint>(shapes[0]);
            Assert.Equal(-3.7038, point.X);
            Assert.Equal(40.4168, point.Y);
            var line = Assert.IsType<DoubleLine>(shapes[1]);
            // The line has three vertices even though its text wraps onto a second line.
            Assert.Equal(3, line.Count);
            Assert.Equal(-3.72, line[2].X);
            var polygon = Assert.IsType<DoublePolygon>(shapes[2]);
            // The polygon has an outer ring and one hole. polygon[1][2] is the hole's third
            // vertex, at y 40.413.
            Assert.Equal(2, polygon.Count);
            Assert.Equal(40.413, polygon[1][2].Y);
            // Every shape takes its SRID from the argument.
            Assert.All(shapes, s => Assert.Equal(4326, s.SRID));

            var copy = Path.Combine(dir, "out.kml");
            reader.WriteKml(copy, kml);
            var again = reader.ReadKml(copy).GetAllGeometryShape(4326, NumberFormatInfo.InvariantInfo);
            // The round trip is compared by WKT, shape by shape and in order.
            Assert.Equal(shapes.Select(s => s.ToWKT()), again.Select(s => s.ToWKT()));
        }

        [Fact]
        public void MultiGeometryTypeFollowsItsChildren()
        {
            var file = Path.Combine(dir, "in.kml");
            File.WriteAllText(file, Text);
            // Index 3 is Islas, and its first geometry is the MultiGeometry.
            var islas = (MultiGeometry)reader.ReadKml(file).GetPlacemarks()[3].Geometries[0];
            // Two polygon children make it a MultiPolygon.
            Assert.Equal(GeometryType.MultiPolygon, islas.GetGeometryType());

            // Adding a point makes the children mixed, so the type becomes GeometryCollection and
            // IsUnique turns false.
            islas.Geometries.Add(new KmlPoint { coordinates = "5,5" });
            Assert.Equal(GeometryType.GeometryCollection, islas.GetGeometryType());
            Assert.False(islas.IsUnique);
        }

        [Fact]
        public void AFileWithoutXmlDeclarationIsRead()
        {
            var file = Path.Combine(dir, "in.kml");
            // Cuts the text from "<kml" onward, dropping the XML declaration.
            File.WriteAllText(file, Text.Substring(Text.IndexOf("<kml", StringComparison.Ordinal)));
            Assert.Equal(new[] { "Sol", "Calle", "Parque", "Islas" }, reader.ReadKml(file).GetPlacemarks().Select(p => p.name));
        }
    }
}
