/*
 * Reads a geometry stream against a fixed polygon and collects input vertices grouped by hole: key
 * i for vertices inside the polygon's i-th hole and key 0 for the rest. Points are filed one by
 * one. A line is kept whole only if it stays off the polygon's interior. For a polygon, either its
 * exterior ring is kept when it stays off that interior, or the first interior ring whose hole
 * encloses the fixed polygon. Every call is also copied into allBuilder, whose collection
 * AllPopulated closes on first read, so all input must be sent before reading it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Types;
using Bratetia.Argos.Sinks.Transformations.Dock;

namespace Bratetia.Argos.Sinks.Transformations.Dock {
    class GetProjectingPointsSink:IGeometrySink {
        private SqlGeometry original;
        private OpenGisGeometryType actType;
        private int nRing;
        /// <summary>
        /// One list per ring of the fixed polygon, created up front for keys 0 to the hole count,
        /// so every targetRing value has an entry.
        /// </summary>
        public Dictionary<int,List<SqlGeometry>> Points;
        private SqlGeometryBuilder ringBuilder;
        private SqlGeometryBuilder allBuilder;
        private int targetRing;
        private SqlGeometry allPopulated;
        private SqlGeometry ring;
        /// <summary>
        /// Set once the current polygon's qualifying ring is found; later rings of that polygon are
        /// then not built.
        /// </summary>
        private bool ringFound = false;
        /// <summary>
        /// Each hole of the fixed polygon as a polygon, hole i at index i - 1, used for containment
        /// tests.
        /// </summary>
        private List<SqlGeometry> originalRings;

        public SqlGeometry AllPopulated {
            get {
                // Cached: the first read closes the outer GeometryCollection, so nothing more may
                // be sent to this sink afterwards.
                if (allPopulated == null) {
                    allBuilder.EndGeometry();
                    SqlGeometry a = allBuilder.ConstructedGeometry;
                    // The collection is unioned with its own first point, which leaves its point
                    // set unchanged and yields a single union result.
                    allPopulated = a.STUnion(a.STPointN(1));
                }
                return allPopulated;
            }
        }

        public GetProjectingPointsSink(SqlGeometry Original) {
            original = Original;
            Points = new Dictionary<int, List<SqlGeometry>>();
            // <= gives one entry for key 0 plus one per hole.
            for (int i = 0; i <= original.STNumInteriorRing(); i++) {
                Points.Add(i, new List<SqlGeometry>());
            }
            allBuilder = new SqlGeometryBuilder();
            allBuilder.SetSrid((int)original.STSrid);
            allBuilder.BeginGeometry(OpenGisGeometryType.GeometryCollection);
            originalRings = new List<SqlGeometry>();
            for (int i = 1; i <= original.STNumInteriorRing(); i++) {
                // A ring's WKT is turned into a polygon by text, e.g. LINESTRING (0 0, 1 0, 1 1, 0
                // 0) becomes POLYGON ((0 0, 1 0, 1 1, 0 0)).
                originalRings.Add(SqlGeometry.Parse(original.STInteriorRingN(i).ToString().Replace("LINESTRING (", "POLYGON ((") + ")"));                
            }
        }

        public void AddLine(double x, double y, double? z, double? m) {
            switch (actType) {
                // A point needs no figure building and is filed at once, on BeginFigure and on any
                // AddLine.
                case OpenGisGeometryType.Point: AddPoint(SqlGeometry.Point(x, y, (int)original.STSrid)); break;
                case OpenGisGeometryType.LineString: ringBuilder.AddLine(x, y, z, m); break;
                case OpenGisGeometryType.Polygon: if (!ringFound) ringBuilder.AddLine(x, y, z, m); break;
            }
            allBuilder.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m) {
            switch (actType) {
                case OpenGisGeometryType.Point:AddPoint(SqlGeometry.Point(x, y, (int)original.STSrid)); break;
                case OpenGisGeometryType.LineString:
                    ringBuilder = new SqlGeometryBuilder();
                    ringBuilder.SetSrid((int)original.STSrid);
                    ringBuilder.BeginGeometry(OpenGisGeometryType.LineString);
                    ringBuilder.BeginFigure(x, y, z, m);
                    break;
                case OpenGisGeometryType.Polygon:
                    if (!ringFound) {
                        ringBuilder = new SqlGeometryBuilder();
                        ringBuilder.SetSrid((int)original.STSrid);
                        ringBuilder.BeginGeometry(OpenGisGeometryType.Polygon);
                        ringBuilder.BeginFigure(x, y, z, m);
                    }
                    break;
            }
            allBuilder.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type) {
            actType = type;
            switch (actType) {
                // A new polygon restarts ring counting and the search for its qualifying ring.
                case OpenGisGeometryType.Polygon: nRing = 0; ringFound = false; break;
                // Collections are rejected; multi types pass because their children arrive as
                // Point, LineString or Polygon calls.
                case OpenGisGeometryType.GeometryCollection: throw new NotSupportedException();
                default: break;
            }
            allBuilder.BeginGeometry(type);
        }

        public void EndFigure() {
            if (actType == OpenGisGeometryType.Polygon) {
                if (!ringFound) {
                    ringBuilder.EndFigure();
                    ringBuilder.EndGeometry();
                    ring = ringBuilder.ConstructedGeometry;
                    targetRing = 0;
                    if (nRing == 0) {
                        // The DE-9IM pattern FF******* holds when the fixed polygon's interior
                        // meets neither the interior nor the boundary of this ring's polygon, so
                        // the input lies outside it or in a hole; the loop then finds which hole,
                        // leaving 0 if none.
                        ringFound = (bool)original.STRelate(ring, "FF*******");
                        for (int i = 0; ringFound && targetRing == 0 && i < originalRings.Count; i++) {
                            if (originalRings[i].STContains(ring)) targetRing = i + 1;
                        }                        
                    } else {
                        // An interior ring of the input qualifies when the hole it bounds contains
                        // the fixed polygon; targetRing stays 0, so its vertices go to key 0.
                        ringFound = (bool)ring.STContains(original);
                    }                    
                }
                nRing++;
            } else if (actType == OpenGisGeometryType.LineString) {
                ringBuilder.EndFigure();
                ringBuilder.EndGeometry();
                ring = ringBuilder.ConstructedGeometry;
                targetRing = 0;
                // Same pattern test as for a polygon's exterior ring: the line must not reach the
                // fixed polygon's interior.
                bool touches = (bool)original.STRelate(ring, "FF*******");
                for (int i = 0; touches && targetRing == 0 && i < originalRings.Count; i++) {
                    if (originalRings[i].STContains(ring)) targetRing = i + 1;
                }
                // All vertices of a qualifying line are kept, both ends included; SqlInt32
                // comparison yields SqlBoolean, hence the cast.
                for (int i = 1; touches && (bool)((SqlInt32)i <= ring.STNumPoints()); i++) {
                    Points[targetRing].Add(ring.STPointN(i));
                }
            }
            allBuilder.EndFigure();
        }

        public void EndGeometry() {
            if (actType == OpenGisGeometryType.Polygon && ringFound) {
                // < rather than <= skips the closing vertex, which repeats the ring's first one.
                for (int i = 1; (SqlInt32)i < ring.STNumPoints(); i++) {
                    Points[targetRing].Add(ring.STPointN(i));
                }
            }
            ringFound = false;
            allBuilder.EndGeometry();
        }

        public void SetSrid(int srid) {
            // The SRID is only checked, not forwarded, because allBuilder already took it from the
            // fixed polygon in the constructor.
            if ((SqlInt32)srid != original.STSrid) throw new Exception("SRID does not match");
        }

        private void AddPoint(SqlGeometry point) {
            targetRing = 0;
            // The first hole containing the point wins; a point in no hole, whether inside or
            // outside the polygon, goes to key 0.
            for (int i = 0; targetRing == 0 && i < originalRings.Count; i++) {
                if (originalRings[i].STContains(point)) targetRing = i + 1;
            }
            Points[targetRing].Add(point);
        }
    }
}
