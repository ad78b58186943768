// Part of the stand-in for the old NetTopologySuite shapefile classes (not served): turns the
// geometries of NetTopologySuite.IO.Esri.Shapefile into ZenlaVo geometries and back.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.ShapeIO
{
    /// <summary>
    /// Both directions share one factory: ToShape serves reading, while for writing GetShapeType
    /// picks one shape type for the whole file and ToGeometry is then called with that type for
    /// each record.
    /// </summary>
    internal static class ShapeConverter
    {
        /// <summary>
        /// Built with default settings, so the geometries it creates use floating precision and
        /// SRID 0.
        /// </summary>
        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>
        /// A shapefile holds parts, not single and multi geometries: one part gives a line or a
        /// polygon, more give a multi line or multi polygon. Null for an empty record.
        /// </summary>
        public static IGeometryShape ToShape(Geometry geometry)
        {
            // A null-shape record arrives as an empty geometry and comes back as null, not as an
            // empty ZenlaVo shape.
            if (geometry == null || geometry.IsEmpty)
                return null;
            if (geometry is Point)
                return ToPoint(geometry.Coordinate);
            // The points of a multipoint are taken from its flat coordinate list, in stored order.
            if (geometry is MultiPoint)
            {
                var multiPoint = new DoubleMultiPoint();
                multiPoint.AddRange(geometry.Coordinates.Select(ToPoint));
                return multiPoint;
            }
            // A polyline record with one part comes back as a DoubleLine; one with three parts
            // comes back as a DoubleMultiLine of three lines.
            if (geometry is MultiLineString)
            {
                var lines = ((MultiLineString)geometry).Geometries.Select(g => ToLine(g.Coordinates)).ToList();
                if (lines.Count == 1) return lines[0];
                var multiLine = new DoubleMultiLine();
                multiLine.AddRange(lines);
                return multiLine;
            }
            // This check also matches a LinearRing, which derives from LineString.
            if (geometry is LineString)
                return ToLine(geometry.Coordinates);
            if (geometry is Polygon)
                return ToPolygon((Polygon)geometry);
            // Any geometry not matched above is cast as a MultiPolygon; a single polygon is
            // unwrapped, as lines are.
            var polygons = ((MultiPolygon)geometry).Geometries.Cast<Polygon>().Select(ToPolygon).ToList();
            if (polygons.Count == 1) return polygons[0];
            var multiPolygon = new DoubleMultiPolygon();
            multiPolygon.AddRange(polygons);
            return multiPolygon;
        }

        private static DoublePoint ToPoint(Coordinate c)
        {
            var point = new DoublePoint(c.X, c.Y);
            // NaN marks an absent ordinate, so Z and M are set only when the source has them, and
            // HasZ reflects the file.
            if (!double.IsNaN(c.Z)) point.Z = c.Z;
            if (!double.IsNaN(c.M)) point.M = c.M;
            return point;
        }

        private static DoubleLine ToLine(Coordinate[] coordinates)
        {
            var line = new DoubleLine();
            line.AddRange(coordinates.Select(ToPoint));
            return line;
        }

        private static DoublePolygon ToPolygon(Polygon polygon)
        {
            var result = new DoublePolygon();
            // The shell goes first and the holes follow; ToPolygon(DoublePolygon, bool) reads the
            // rings back in the same order.
            result.Add(ToLine(polygon.ExteriorRing.Coordinates));
            result.AddRange(polygon.InteriorRings.Select(r => ToLine(r.Coordinates)));
            return result;
        }

        /// <summary>
        /// The shape type for geometryType (for None, the type of the first shape); a Z type when
        /// any shape has Z.
        /// </summary>
        public static ShapeType GetShapeType(IList<IGeometryShape> shapes, GeometryType geometryType)
        {
            // For None, the first non-null shape decides the type; when all shapes are null the
            // file is written as points.
            if (geometryType == GeometryType.None)
            {
                IGeometryShape first = shapes.FirstOrDefault(s => s != null);
                geometryType = first == null ? GeometryType.Point : first.Type;
            }
            // A single shape with Z makes the whole file a ZM type, so 2D shapes in it are written
            // with Z 0.
            bool hasZ = shapes.Any(s => s != null && s.HasZ);
            switch (geometryType)
            {
                case GeometryType.Point:
                    return hasZ ? ShapeType.PointZM : ShapeType.Point;
                case GeometryType.MultiPoint:
                    return hasZ ? ShapeType.MultiPointZM : ShapeType.MultiPoint;
                // Lines and multi lines both become PolyLine; the default covers polygons and any
                // other type.
                case GeometryType.Line:
                case GeometryType.MultiLine:
                    return hasZ ? ShapeType.PolyLineZM : ShapeType.PolyLine;
                default:
                    return hasZ ? ShapeType.PolygonZM : ShapeType.Polygon;
            }
        }

        /// <summary>
        /// The geometry a writer of the given type takes; an empty one (written as a null shape)
        /// for no shape or a shape of another kind.
        /// </summary>
        public static Geometry ToGeometry(IGeometryShape shape, ShapeType type)
        {
            // Only the four ZM types set z; for PolyLine, for example, z is false and any Z values
            // are dropped.
            bool z = type == ShapeType.PointZM || type == ShapeType.MultiPointZM || type == ShapeType.PolyLineZM || type == ShapeType.PolygonZM;
            switch (type)
            {
                case ShapeType.Point:
                case ShapeType.PointZM:
                    // A shape of another kind gives an empty point, which the writer stores as a
                    // null shape.
                    return shape is DoublePoint ? Factory.CreatePoint(ToCoordinate((DoublePoint)shape, z)) : Factory.CreatePoint();
                case ShapeType.MultiPoint:
                case ShapeType.MultiPointZM:
                    // A lone DoublePoint is accepted here and written as a one-point multipoint
                    // through GetPoints.
                    if (shape is DoublePoint || shape is DoubleMultiPoint)
                        return Factory.CreateMultiPointFromCoords(shape.GetPoints().Select(p => ToCoordinate(p, z)).ToArray());
                    return Factory.CreateMultiPoint();
                case ShapeType.PolyLine:
                case ShapeType.PolyLineZM:
                    // Even a single line is wrapped in a MultiLineString, which matches how
                    // ToShape unwraps one-part records when reading.
                    if (shape is DoubleLine)
                        return Factory.CreateMultiLineString(new[] { ToLineString((DoubleLine)shape, z) });
                    if (shape is DoubleMultiLine)
                        return Factory.CreateMultiLineString(((DoubleMultiLine)shape).Select(l => ToLineString(l, z)).ToArray());
                    return Factory.CreateMultiLineString();
                default:
                    if (shape is DoublePolygon)
                        return Factory.CreateMultiPolygon(new[] { ToPolygon((DoublePolygon)shape, z) });
                    if (shape is DoubleMultiPolygon)
                        return Factory.CreateMultiPolygon(((DoubleMultiPolygon)shape).Select(p => ToPolygon(p, z)).ToArray());
                    return Factory.CreateMultiPolygon();
            }
        }

        private static Coordinate ToCoordinate(DoublePoint point, bool z)
        {
            // For example, the 2D point (1, 2) written to a PointZM file becomes (1, 2, 0).
            return z ? new CoordinateZ(point.X, point.Y, point.HasZ ? point.Z : 0) : new Coordinate(point.X, point.Y);
        }

        private static LineString ToLineString(DoubleLine line, bool z)
        {
            return Factory.CreateLineString(line.Select(p => ToCoordinate(p, z)).ToArray());
        }

        private static Polygon ToPolygon(DoublePolygon polygon, bool z)
        {
            // The closing test compares X and Y only. An open ring of 4 points gains a fifth point
            // that copies the first. A ring whose ends differ only in Z counts as closed and is
            // not changed.
            LinearRing[] rings = polygon.Select(ring =>
            {
                List<Coordinate> coords = ring.Select(p => ToCoordinate(p, z)).ToList();
                // Rings are closed here when the polygon keeps them open.
                if (!coords[0].Equals2D(coords[coords.Count - 1]))
                    coords.Add(coords[0].Copy());
                return Factory.CreateLinearRing(coords.ToArray());
            }).ToArray();
            // The first ring is the shell and every later ring is a hole.
            return Factory.CreatePolygon(rings[0], rings.Skip(1).ToArray());
        }
    }
}
