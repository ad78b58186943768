/*
 * Writes a GEDocument of a raw KML placemark and a polygon to text, then reads it back with
 * KMLReader to check names, shapes and coordinates survive. A second test checks GELineStyle
 * writes its width with a decimal point under a comma culture.
 */
using System.Globalization;
using System.IO;
using System.Text;
using ZenlaVo.Common.Kml;
using ZenlaVo.Common.KmlLibrary;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Xml;
using Xunit;

namespace Tests.Kml
{
    public class GEDocumentTests
    {
        [Fact]
        public void PolygonDocumentIsKmlTheReaderLoads()
        {
            var polygon = new DoublePolygon(new DoubleBox(-3.69, 40.41, -3.68, 40.42));
            var document = new GEDocument();
            // The raw fragment is added first, so it is placemark and shape 0, and the polygon is
            // index 1 below.
            document.Elements.Add(new GEKml("<Placemark><name>Sol</name><Point><coordinates>-3.7038,40.4168,0</coordinates></Point></Placemark>"));
            document.Elements.Add(new GEPolygon(polygon) { Name = "Parque", LineColor = "ff0000ff" });
            var text = document.ToKml();

            // The line colour goes in KML's own LineStyle element.
            Assert.Contains("<Style id=\"s\"><LineStyle><color>ff0000ff</color></LineStyle>", text);

            var kml = new KMLReader(new XmlSerializationFactory()).ReadKml(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            var placemarks = kml.GetPlacemarks();
            Assert.Equal("Parque", placemarks[1].name);
            // Parsed with the invariant format, so coordinates with decimal points read back
            // exactly.
            var shapes = kml.GetAllGeometryShape(4326, NumberFormatInfo.InvariantInfo);
            Assert.Equal(-3.7038, ((DoublePoint)shapes[0]).X);
            var read = Assert.IsType<DoublePolygon>(shapes[1]);
            // Same point count in the first ring and same corners of the box mean the polygon came
            // back whole.
            Assert.Equal(polygon[0].Count, read[0].Count);
            Assert.Equal(polygon.Box.XMin, read.Box.XMin);
            Assert.Equal(polygon.Box.YMax, read.Box.YMax);
        }

        [Fact]
        public void LineWidthKeepsItsDecimalPointInACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // es-ES writes decimals with a comma, so a width formatted by the current culture
            // would read 1,5.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                Assert.Equal("<LineStyle><color>ff0000ff</color><width>1.5</width></LineStyle>", new GELineStyle("ff0000ff", 1.5f).ToKml());
            }
            finally
            {
                // Restored so later code on this thread sees the original culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
