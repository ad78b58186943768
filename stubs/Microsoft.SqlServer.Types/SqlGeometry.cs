// Stand-in for Microsoft.SqlServer.Types (the served package needs a Windows-only native library):
// a planar geometry with its SRID, the work done by NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.RelateNG;

namespace Microsoft.SqlServer.Types
{
    /// <summary>
    /// A planar geometry. Indexes (STPointN, STGeometryN, STInteriorRingN) start at 1. Every result
    /// keeps the SRID of the instance; an operation on a null instance, with a null argument or
    /// with an argument of another SRID gives null.
    /// </summary>
    public sealed class SqlGeometry : INullable
    {
        private readonly Geometry geometry;
        private int srid;

        internal SqlGeometry(Geometry geometry, int srid)
        {
            this.geometry = geometry;
            this.srid = srid;
        }

        public static SqlGeometry Null
        {
            get { return new SqlGeometry(null, 0); }
        }

        public bool IsNull
        {
            get { return geometry == null; }
        }

        public SqlInt32 STSrid
        {
            get { return IsNull ? SqlInt32.Null : srid; }
            set { srid = value.IsNull ? 0 : value.Value; }
        }

        public static SqlGeometry Point(double x, double y, int srid)
        {
            return new SqlGeometry(new GeometryFactory(new PrecisionModel(), srid).CreatePoint(new Coordinate(x, y)), srid);
        }

        public static SqlGeometry Parse(SqlString s)
        {
            return s.IsNull ? Null : STGeomFromText(new SqlChars(s), 0);
        }

        public static SqlGeometry STGeomFromText(SqlChars geometryTaggedText, int srid)
        {
            if (geometryTaggedText.IsNull) return Null;
            var reader = new WKTReader(new NtsGeometryServices(new PrecisionModel(), srid));
            try { return new SqlGeometry(reader.Read(new string(geometryTaggedText.Value)), srid); }
            catch (ParseException e) { throw new FormatException(e.Message, e); } // SQL Server's answer to bad text
        }

        /// <summary>The well-known text of the geometry, "Null" for a null instance.</summary>
        public override string ToString()
        {
            return IsNull ? "Null" : new WKTWriter().Write(geometry);
        }

        public void Populate(IGeometrySink sink)
        {
            if (!IsNull) ShapeWalker.Populate(geometry, srid, sink);
        }

        public SqlString STGeometryType()
        {
            return IsNull ? SqlString.Null : ShapeWalker.TypeOf(geometry).ToString();
        }

        public SqlBoolean STIsEmpty() { return IsNull ? SqlBoolean.Null : geometry.IsEmpty; }

        public SqlBoolean STIsValid() { return IsNull ? SqlBoolean.Null : geometry.IsValid; }

        public SqlGeometry MakeValid() { return Wrap(IsNull ? null : GeometryFixer.Fix(geometry)); }

        // Points and parts

        public SqlInt32 STNumPoints() { return IsNull ? SqlInt32.Null : geometry.NumPoints; }

        public SqlGeometry STPointN(int n)
        {
            if (IsNull || n < 1 || n > geometry.NumPoints) return Null;
            return Wrap(geometry.Factory.CreatePoint(geometry.Coordinates[n - 1]));
        }

        public SqlGeometry STStartPoint() { return STPointN(1); }

        public SqlDouble STX { get { return PointOrdinate(c => c.X); } }

        public SqlDouble STY { get { return PointOrdinate(c => c.Y); } }

        public SqlDouble Z { get { return PointOrdinate(c => c.Z); } }

        public SqlDouble M { get { return PointOrdinate(c => c.M); } }

        public bool HasZ { get { return !IsNull && Array.Exists(geometry.Coordinates, c => !double.IsNaN(c.Z)); } }

        public bool HasM { get { return !IsNull && Array.Exists(geometry.Coordinates, c => !double.IsNaN(c.M)); } }

        public SqlInt32 STNumGeometries()
        {
            return IsNull ? SqlInt32.Null : geometry.IsEmpty ? 0 : geometry.NumGeometries;
        }

        public SqlGeometry STGeometryN(int n)
        {
            if (IsNull || n < 1 || n > STNumGeometries().Value) return Null;
            return geometry is GeometryCollection ? Wrap(geometry.GetGeometryN(n - 1)) : this;
        }

        public SqlGeometry STExteriorRing()
        {
            var polygon = geometry as Polygon;
            return polygon == null || polygon.IsEmpty ? Null : Ring(polygon.ExteriorRing);
        }

        public SqlInt32 STNumInteriorRing()
        {
            var polygon = geometry as Polygon;
            return polygon == null ? SqlInt32.Null : polygon.NumInteriorRings;
        }

        public SqlGeometry STInteriorRingN(int n)
        {
            var polygon = geometry as Polygon;
            if (polygon == null || n < 1 || n > polygon.NumInteriorRings) return Null;
            return Ring(polygon.GetInteriorRingN(n - 1));
        }

        // Measures and derived geometries

        public SqlDouble STArea() { return IsNull ? SqlDouble.Null : geometry.Area; }

        public SqlDouble STLength() { return IsNull ? SqlDouble.Null : geometry.Length; }

        public SqlGeometry STEnvelope() { return Wrap(IsNull ? null : geometry.Envelope); }

        /// <summary>The centre of gravity of a polygon or multipolygon; null for other types.</summary>
        public SqlGeometry STCentroid()
        {
            if (IsNull || geometry.IsEmpty || !(geometry is Polygon || geometry is MultiPolygon)) return Null;
            return Wrap(geometry.Centroid);
        }

        public SqlGeometry STPointOnSurface() { return Wrap(IsNull ? null : geometry.InteriorPoint); }

        public SqlGeometry STBuffer(double distance) { return Wrap(IsNull ? null : geometry.Buffer(distance)); }

        /// <summary>
        /// A buffer whose arcs stray at most tolerance from the true circle; with relative the
        /// tolerance is a fraction of the diagonal of the geometry's envelope.
        /// </summary>
        public SqlGeometry BufferWithTolerance(double distance, double tolerance, bool relative)
        {
            if (IsNull) return Null;
            var env = geometry.EnvelopeInternal;
            double tol = relative ? tolerance * Math.Sqrt(env.Width * env.Width + env.Height * env.Height) : tolerance;
            double r = Math.Abs(distance);
            int segments = 1;
            if (tol > 0 && tol < r)
                segments = (int)Math.Ceiling(Math.PI / (4 * Math.Acos(1 - tol / r)));
            else if (tol <= 0)
                segments = BufferParameters.DefaultQuadrantSegments;
            return Wrap(geometry.Buffer(distance, segments));
        }

        // Operations with another geometry

        public SqlGeometry STUnion(SqlGeometry other)
        {
            if (!Both(other)) return Null;
            if (!IsCollection(geometry) && !IsCollection(other.geometry)) return Wrap(geometry.Union(other.geometry));
            return Wrap(geometry.Factory.CreateGeometryCollection(new[] { geometry, other.geometry }).Union());
        }

        public SqlGeometry STIntersection(SqlGeometry other)
        {
            if (!Both(other)) return Null;
            if (!IsCollection(geometry) && !IsCollection(other.geometry)) return Wrap(geometry.Intersection(other.geometry));
            var pieces = new List<Geometry>();
            foreach (Geometry a in Parts(geometry))
                foreach (Geometry b in Parts(other.geometry))
                    pieces.Add(a.Intersection(b));
            return Wrap(geometry.Factory.BuildGeometry(pieces).Union());
        }

        public SqlGeometry STDifference(SqlGeometry other)
        {
            if (!Both(other)) return Null;
            if (!IsCollection(geometry) && !IsCollection(other.geometry)) return Wrap(geometry.Difference(other.geometry));
            var pieces = new List<Geometry>();
            foreach (Geometry a in Parts(geometry))
            {
                Geometry rest = a;
                foreach (Geometry b in Parts(other.geometry))
                    rest = rest.Difference(b);
                pieces.Add(rest);
            }
            return Wrap(geometry.Factory.BuildGeometry(pieces).Union());
        }

        public SqlBoolean STContains(SqlGeometry other) { return STRelate(other, "T*****FF*"); }

        public SqlBoolean STIntersects(SqlGeometry other) { return Both(other) ? geometry.Intersects(other.geometry) : SqlBoolean.Null; }

        public SqlBoolean STRelate(SqlGeometry other, string intersectionPatternMatrix)
        {
            return Both(other) ? RelateNG.Relate(geometry, other.geometry, intersectionPatternMatrix) : SqlBoolean.Null;
        }

        public SqlDouble STDistance(SqlGeometry other) { return Both(other) ? geometry.Distance(other.geometry) : SqlDouble.Null; }

        // The overlay of NetTopologySuite takes no mixed collections: these are taken member by member.
        private static bool IsCollection(Geometry g)
        {
            return g.OgcGeometryType == OgcGeometryType.GeometryCollection;
        }

        private static IEnumerable<Geometry> Parts(Geometry g)
        {
            if (!IsCollection(g))
                yield return g;
            else
                for (int i = 0; i < g.NumGeometries; i++)
                    foreach (Geometry part in Parts(g.GetGeometryN(i)))
                        yield return part;
        }

        private bool Both(SqlGeometry other)
        {
            return !IsNull && other != null && !other.IsNull && other.srid == srid;
        }

        private SqlGeometry Wrap(Geometry g)
        {
            return g == null ? Null : new SqlGeometry(g, srid);
        }

        private SqlGeometry Ring(LineString ring)
        {
            return Wrap(ring.Factory.CreateLineString(ring.CoordinateSequence.Copy()));
        }

        private SqlDouble PointOrdinate(Func<Coordinate, double> ordinate)
        {
            var point = geometry as Point;
            if (point == null || point.IsEmpty) return SqlDouble.Null;
            double v = ordinate(point.Coordinate);
            return double.IsNaN(v) ? SqlDouble.Null : v;
        }
    }
}
