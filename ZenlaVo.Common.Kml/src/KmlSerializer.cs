/*
 * Turns geometry into raw KML Placemark fragments and appends each one as a GEKml to a
 * GEDocument's Elements. Coordinates are rounded to cfg.Precission digits and written with
 * invariant culture. Each placemark references a style with id style.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Kml
{
    public class KmlSerializer
    {
        private static void SerializePoint(KmlSerializerCfgItem cfg, GEDocument document, IGeometryEntity pointEntity)
        {
            // An entity whose Shape is not a DoublePoint adds nothing to the document.
            if (pointEntity.Shape is DoublePoint)
            {
                var point = pointEntity.Shape as DoublePoint;
                // Info acts as a template: every "[id]" is replaced by the entity ID, and the
                // result is wrapped in CDATA so that markup in it stays literal. A null Info
                // leaves the description empty.
                var info = cfg.Info == null ? "" : "<![CDATA[" + cfg.Info.Replace("[id]", pointEntity.ID.ToString()) + "]]>";
                const string fmt =
                    @"<Placemark><description>" + "{0}" +
                    @"</description><styleUrl>#style</styleUrl><Point><coordinates>{1},{2},0</coordinates></Point></Placemark>";
                // Math.Round requires between 0 and 15 digits; with Precission 3, 12.34567 becomes
                // 12.346.
                var x = Math.Round(point.X, cfg.Precission);
                var y = Math.Round(point.Y, cfg.Precission);
                var geKml = new GEKml(string.Format(CultureInfo.InvariantCulture, fmt, info, x, y));
                document.Elements.Add(geKml);
            }
        }

        private static void SerializeLine(KmlSerializerCfgItem cfg, GEDocument document, IEnumerable<DoublePoint> line)
        {
            const string fmt =
                @"<Placemark><styleUrl>#style</styleUrl><LineString><tessellate>1</tessellate><altitudeMode>clampToGround</altitudeMode><coordinates>{0}</coordinates></LineString></Placemark>";
            var sb = new StringBuilder();
            foreach (var point in line)
            {
                var x = Math.Round(point.X, cfg.Precission);
                var y = Math.Round(point.Y, cfg.Precission);
                sb.Append(string.Format(CultureInfo.InvariantCulture, "{0},{1},0 ", x, y));
            }
            // An empty line still adds a Placemark, with empty coordinates.
            var geKml = new GEKml(string.Format(CultureInfo.InvariantCulture, fmt, sb));
            document.Elements.Add(geKml);
        }
    }
}
