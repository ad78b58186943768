/*
 * Renders a DoublePolygon, or a polygon built from a DoubleBox, as a styled KML Placemark. The
 * first ring becomes the outer boundary and every later ring an inner one. Line and fill colors go
 * into a style with id s, which the placemark references.
 */
using System.Globalization;
using System.Text;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Kml
{
    public class GEPolygon : GEGeometry
    {
        private const string fmtInner =
            @"<innerBoundaryIs><LinearRing><coordinates>{0}</coordinates></LinearRing></innerBoundaryIs>";

        private const string fmtOuter =
            @"<outerBoundaryIs><LinearRing><coordinates>{0}</coordinates></LinearRing></outerBoundaryIs>";

        private const string fmtPoly =
            @"<Style id=""s""><LineStyle><color>{0}</color></LineStyle><PolyStyle><color>{1}</color></PolyStyle></Style><Placemark><name>{2}</name><styleUrl>#s</styleUrl><Polygon><tessellate>1</tessellate><altitudeMode>clampToGround</altitudeMode> {3}</Polygon></Placemark>";

        private readonly DoublePolygon polygon;

        private string fillColor = "7f7faaff";
        private string lineColor = "ff00ffff";

        public GEPolygon(DoublePolygon polygon)
        {
            this.polygon = polygon;
        }

        public GEPolygon(DoubleBox box)
        {
            polygon = new DoublePolygon(box);
        }

        public string LineColor
        {
            get { return lineColor; }
            set { lineColor = value; }
        }

        public string FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }

        public string Name { get; set; }

        public override string ToKml()
        {
            var coord = new StringBuilder();
            var unionCoord = new StringBuilder();
            var cnt = 0;
            foreach (var line in polygon)
            {
                var currentFmt = fmtOuter;
                // cnt is zero only for the first ring, so a polygon with three rings gives one
                // outer and two inner boundaries.
                if (cnt++ > 0)
                    currentFmt = fmtInner;
                // One builder is reused for every ring; clearing it keeps one ring's points from
                // leaking into the next.
                unionCoord.Clear();
                foreach (var point in line)
                {
                    // Invariant culture keeps the decimal point. Point (1.5, 2) becomes "1.5,2,100
                    // ", with altitude 100 and a trailing space separating tuples.
                    unionCoord.Append(string.Format(CultureInfo.InvariantCulture, "{0},{1},100 ", point.X, point.Y));
                }
                coord.Append(string.Format(currentFmt, unionCoord));
            }

            return string.Format(fmtPoly, lineColor, fillColor, Name, coord);
        }
    }
}
