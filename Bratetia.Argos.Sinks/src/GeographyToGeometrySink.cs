/*
 * Adapts geography sink calls to a geometry sink. Coordinates are reordered so that longitude
 * becomes x and latitude becomes y, each geography type is mapped to the geometry type of the same
 * name, and figure, end and SRID calls pass straight through.
 */
using Microsoft.SqlServer.Server;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks
{
    public class GeographyToGeometrySink : IGeographySink {
        private IGeometrySink geometrySink;

        public GeographyToGeometrySink(IGeometrySink target) {
            geometrySink = target;
        }

        public void AddLine(double latitude, double longitude, double? z, double? m) {
                // Geography gives latitude first but the geometry sink takes x first, so a vertex
                // at latitude 40, longitude -3 arrives as x = -3, y = 40. Z and M pass unchanged.
                geometrySink.AddLine(longitude, latitude, z, m);
        }

        public void BeginFigure(double latitude, double longitude, double? z, double? m) {
            geometrySink.BeginFigure(longitude, latitude, z, m);
        }

        public void BeginGeography(OpenGisGeographyType type) {
            // Only these seven types have a mapping; any other geography type makes no
            // BeginGeometry call on the target.
            switch (type) {
                case OpenGisGeographyType.LineString:
                    {
                        geometrySink.BeginGeometry(OpenGisGeometryType.LineString);
                        break;
                    }
                case OpenGisGeographyType.MultiLineString:
                    {
                        geometrySink.BeginGeometry(OpenGisGeometryType.MultiLineString);
                        break;
                    }
                case OpenGisGeographyType.MultiPoint:
                    {
                        geometrySink.BeginGeometry(OpenGisGeometryType.MultiPoint);
                        break;
                    }
                case OpenGisGeographyType.MultiPolygon:
                    {
                        geometrySink.BeginGeometry(OpenGisGeometryType.MultiPolygon);
                        break;
                    }
                case OpenGisGeographyType.Point:
                    {
                        geometrySink.BeginGeometry(OpenGisGeometryType.Point);
                        break;
                    }
                case OpenGisGeographyType.Polygon:
                    {
                        geometrySink.BeginGeometry(OpenGisGeometryType.Polygon);
                        break;
                    }
                case OpenGisGeographyType.GeometryCollection:
                    {
                        geometrySink.BeginGeometry(OpenGisGeometryType.GeometryCollection);
                        break;
                    }
            }
        }

        public void EndFigure() {
            geometrySink.EndFigure();
        }

        public void EndGeography() {
            geometrySink.EndGeometry();
        }

        /// <summary>
        /// The geographic SRID, for example 4326, reaches the geometry sink as it is; a following
        /// Geo2UtmSink accepts such an SRID to choose its datum.
        /// </summary>
        public void SetSrid(int srid) {
            geometrySink.SetSrid(srid);
        }        
    }
}
