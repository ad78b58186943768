// Stand-in for Microsoft.SqlServer.Types (the served package needs a Windows-only native library).
using NetTopologySuite.Geometries;

namespace Microsoft.SqlServer.Types
{
    /// <summary>
    /// Replays a NetTopologySuite geometry as sink calls in the order SQL Server gives them:
    /// SetSrid, then each geometry as BeginGeometry … EndGeometry, a polygon's exterior ring before
    /// its interior rings, the members of a collection in order, each figure a BeginFigure with its
    /// first vertex, AddLine for each following vertex and EndFigure.
    /// </summary>
    internal static class ShapeWalker
    {
        public static void Populate(Geometry geometry, int srid, IGeometrySink sink)
        {
            sink.SetSrid(srid);
            Walk(geometry, sink);
        }

        public static OpenGisGeometryType TypeOf(Geometry g)
        {
            if (g is Point) return OpenGisGeometryType.Point;
            if (g is LineString) return OpenGisGeometryType.LineString;
            if (g is Polygon) return OpenGisGeometryType.Polygon;
            if (g is MultiPoint) return OpenGisGeometryType.MultiPoint;
            if (g is MultiLineString) return OpenGisGeometryType.MultiLineString;
            if (g is MultiPolygon) return OpenGisGeometryType.MultiPolygon;
            return OpenGisGeometryType.GeometryCollection;
        }

        private static void Walk(Geometry g, IGeometrySink sink)
        {
            sink.BeginGeometry(TypeOf(g));
            if (g is Point p)
                Figure(p.CoordinateSequence, sink);
            else if (g is LineString l)
                Figure(l.CoordinateSequence, sink);
            else if (g is Polygon pol)
            {
                if (!pol.IsEmpty)
                {
                    Figure(pol.ExteriorRing.CoordinateSequence, sink);
                    foreach (LineString hole in pol.InteriorRings)
                        Figure(hole.CoordinateSequence, sink);
                }
            }
            else
            {
                for (int i = 0; i < g.NumGeometries; i++)
                    Walk(g.GetGeometryN(i), sink);
            }
            sink.EndGeometry();
        }

        private static void Figure(CoordinateSequence seq, IGeometrySink sink)
        {
            if (seq.Count == 0) return;
            for (int i = 0; i < seq.Count; i++)
            {
                double? z = seq.HasZ && !double.IsNaN(seq.GetZ(i)) ? seq.GetZ(i) : (double?)null;
                double? m = seq.HasM && !double.IsNaN(seq.GetM(i)) ? seq.GetM(i) : (double?)null;
                if (i == 0)
                    sink.BeginFigure(seq.GetX(i), seq.GetY(i), z, m);
                else
                    sink.AddLine(seq.GetX(i), seq.GetY(i), z, m);
            }
            sink.EndFigure();
        }
    }

    /// <summary>Hands geometry sink calls (x = longitude, y = latitude) on to a geography sink.</summary>
    internal sealed class GeographySinkAdapter : IGeometrySink
    {
        private readonly IGeographySink target;

        public GeographySinkAdapter(IGeographySink target) { this.target = target; }

        public void SetSrid(int srid) { target.SetSrid(srid); }
        public void BeginGeometry(OpenGisGeometryType type) { target.BeginGeography((OpenGisGeographyType)type); }
        public void BeginFigure(double x, double y, double? z, double? m) { target.BeginFigure(y, x, z, m); }
        public void AddLine(double x, double y, double? z, double? m) { target.AddLine(y, x, z, m); }
        public void EndFigure() { target.EndFigure(); }
        public void EndGeometry() { target.EndGeography(); }
    }
}
