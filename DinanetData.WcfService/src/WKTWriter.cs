/*
 * Builds readable, WKT-like text for model geometries: coordinates are divided by FacGeo and
 * printed in invariant culture, then followed by an SRID and the comma-joined row values. The
 * output is not strict WKT, because it appends "SRID =" and "ATTRIBUTES =" sections. The SRID
 * comes from the UTM zone of a point or of a line's or area's centroid, with the same zone-29
 * threshold used elsewhere.
 */
using System.Globalization;
using System.Linq;
using Bratetia;
using Bratetia.Geometry;
using ZenlaVo.Common.Types.Geometry;

namespace DinanetData.WcfService
{
    class WKTWriter
    {
        public WKTWriter(int peninsulaSrid)
        {
            PeninsulaSrid = peninsulaSrid;
        }

        public int PeninsulaSrid { get; private set; }

        /// <summary>
        /// The box is wrapped in a GArea so it prints as a POLYGON.
        /// </summary>
        public string ToWKT(XBox box)
        {
            GArea poly = new GArea(box);
            
            return ToWKT(poly);
        }

        private int SRID(XPoint point)
        {
            short zone = UtmProjector.GetInstance().GetUtmZone(point);
            return SRID(zone);
        }

        private int SRID(short zone)
        {
            return zone >= 29 ? PeninsulaSrid : SridInfo.WGS84;
        }

        /// <summary>
        /// A geometry with no row yields an empty attribute section.
        /// </summary>
        private static string Attributes(IGeometry geometry)
        {
            string attributes = "";
            if (geometry.Row != null)
            {
                var values = geometry.Row.ItemArray.Select(o => o.ToString());
                attributes = string.Join(", ", values);
            }
            return attributes;
        }

        public string ToWKT(IGeometry geometry)
        {
            switch (geometry.Type)
            {
                case GType.Point:
                    return ToWKT((GPoint)geometry);
                case GType.Line:
                    return ToWKT((GLine)geometry);
                case GType.Area:
                    return ToWKT((GArea)geometry);
            }
            // Types other than point, line and area give an empty string instead of an error.
            return "";
        }

        public string ToWKT(GPoint point)
        {
            return string.Format("POINT ({0})  SRID = {1} ATTRIBUTES = {2}", AsText(point), SRID(point), Attributes(point));
        }

        public string ToWKT(GLine line)
        {
            // Lines and areas take their SRID from the centroid, not the first point as GWriter
            // does, so the two can differ for shapes that cross zone 29.
            return string.Format("LINESTRING {0} SRID = {1} ATTRIBUTES = {2}", AsText(line), SRID(line.Centroid), Attributes(line));
        }

        public string ToWKT(GArea area)
        {
            return string.Format("POLYGON {0} SRID = {1} ATTRIBUTES = {2}", AsText(area), SRID(area.Centroid), Attributes(area));
        }

        public string AsText(XPoint point)
        {
            XPoint p = new XPoint(point.X / Bratetia.Params.FacGeo, point.Y / Bratetia.Params.FacGeo);
            // Invariant culture keeps the decimal separator a dot whatever the server's culture
            // is.
            return p.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + p.Y.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        public string AsText(GLine line)
        {
            var xs = from XPoint p in line select AsText(p);
            return "(" + string.Join(", ", xs) + ")";
        }

        public string AsText(GArea area)
        {
            // Each ring's text is joined with commas and wrapped in an outer pair of parentheses.
            var ps = from GRing r in area select AsText(r);
            return "(" + string.Join(", ", ps) + ")";
        }
    }
}
