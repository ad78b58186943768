/*
 * Rebuilds a polygon ring by ring into builder, moving chosen vertices onto replacement positions
 * from a dictionary keyed by the running vertex index. ReplacePoint keeps a window of previous,
 * pending and incoming vertex and writes the pending one only when its successor arrives, so a
 * replacement can be tested against both neighbours. A replacement is used only when both segments
 * joining it to those neighbours are within tolerance and pass Relations.SegmentOnlyTouchGeometry
 * against the original. The first vertex written for a ring is saved for EndFigure to close the
 * ring, and ConstructedGeometry should be read only after EndGeometry closes the outer geometry.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Transformations.Dock {
    partial class ReplaceVertexSink : IGeometrySink {
        private SqlGeometryBuilder builder;
        private Dictionary<int, double[]> replacements;
        /// <summary>
        /// Vertex index over all rings; matches the keys of replacements.
        /// </summary>
        private int n;
        /// <summary>
        /// Vertex index within the current ring; 0 means the ring has just started.
        /// </summary>
        private int nr;
        /// <summary>
        /// Ring index: 0 for the exterior ring, then interior rings 1, 2 and so on as EndFigure
        /// advances it.
        /// </summary>
        private int r;
        /// <summary>
        /// Previous vertex (x0, y0), pending vertex (x1, y1) and first written vertex (xp, yp),
        /// each with matching Z and M.
        /// </summary>
        private double x0;
        private double y0;
        private double x1;
        private double y1;
        private double xp;
        private double yp;
        private double? z0;
        private double? z1;
        private double? m0;
        private double? m1;
        private double? zp;
        private double? mp;
        /// <summary>
        /// Receives each written vertex, so ReplacePoint writes through whichever builder call its
        /// caller passes.
        /// </summary>
        private delegate void AddPointDelegate(double x, double y, double? z, double? m);
        private double tolerance;
        private SqlGeometry original;

        public SqlGeometry ConstructedGeometry {
            get { 
                return builder.ConstructedGeometry;
            }
        }

        public ReplaceVertexSink(Dictionary<int,double[]> Replacements,SqlGeometry Original,double Tolerance) {
            tolerance = Tolerance;
            original = Original;
            replacements = Replacements;
            builder = new SqlGeometryBuilder();
            n = nr = r = 0;
        }

        private void ReplacePoint(double x, double y, double? z, double? m, AddPointDelegate AddPoint) {
            if (nr == 0) {
                SqlGeometry pol;
                if (r == 0) pol= original.STExteriorRing();
                else pol = original.STInteriorRingN(r);
                // STPointN is 1-based and the last point repeats the first, so STNumPoints - 1 is
                // the start's predecessor: for A, B, C, D, A it is D.
                SqlGeometry lastPoint = pol.STPointN((int)pol.STNumPoints() - 1);
                x0 = (double)lastPoint.STX;
                y0 = (double)lastPoint.STY;
                // Z and M keep their previous value when the point has none.
                if (!lastPoint.Z.IsNull) z0 = (double)lastPoint.Z;
                if (!lastPoint.M.IsNull) m0 = (double)lastPoint.M;
                x1 = x;
                y1 = y;
                z1 = z;
                m1 = m;                
            } else {
                // n - 1 is the index of the pending vertex, because n was already advanced when it
                // arrived.
                if (replacements.ContainsKey(n - 1)) {
                    double rx = replacements[n - 1][0];
                    double ry = replacements[n - 1][1];
                    SqlGeometry b = CreateSegment(x0, y0, rx, ry);
                    SqlGeometry e = CreateSegment(x, y, rx, ry);
                    // Both the segment from the previous vertex and the one from the next vertex
                    // to the replacement must be short and only touch the original; otherwise the
                    // vertex stays where it was, and Z and M always come from the pending vertex.
                    if ((b.STLength() <= tolerance) &&
                        (e.STLength() <= tolerance) &&
                        (Relations.SegmentOnlyTouchGeometry(b,original)) &&
                        (Relations.SegmentOnlyTouchGeometry(e,original))) {
                        //puntos coincidentes
                        AddPoint(rx, ry, z1, m1);
                        // The ring's first written point is kept so EndFigure can close the ring
                        // on it, even when it was replaced.
                        if (nr == 1) {
                            xp = rx;
                            yp = ry;
                            zp = z1;
                            mp = m1;
                        }
                    } else {                        
                        AddPoint(x1, y1, z1, m1);
                        if (nr == 1) {
                            xp = x1;
                            yp = y1;
                            zp = z1;
                            mp = m1;
                        }
                    }
                } else {
                    AddPoint(x1, y1, z1, m1);
                    if (nr == 1) {
                        xp = x1;
                        yp = y1;
                        zp = z1;
                        mp = m1;
                    }
                }
                // Shift the window. For ring A, B, C, D, A: the call with B decides A using D and
                // B, C decides B, D decides C, the final A decides D, and the closing A stays
                // pending.
                x0 = x1;
                y0 = y1;
                z0 = z1;
                m0 = m1;
                x1 = x;
                y1 = y;
                z1 = z;
                m1 = m;
            }
            n++;
            nr++;
        }

        /// <summary>
        /// Builds a two-point line in the original's SRID to measure and test one candidate
        /// segment.
        /// </summary>
        private SqlGeometry CreateSegment(double x0, double y0,double x1,double y1) {
            SqlGeometryBuilder b = new SqlGeometryBuilder();
            b.SetSrid((int)original.STSrid);
            b.BeginGeometry(OpenGisGeometryType.LineString);
            b.BeginFigure(x0, y0);
            b.AddLine(x1, y1);
            b.EndFigure();
            b.EndGeometry();
            return b.ConstructedGeometry;
        }

        public void BeginGeometry(OpenGisGeometryType type) {
            builder.BeginGeometry(type);
        }

        public void EndFigure() {
            // Closes the ring on the saved first point rather than its own closing vertex, so a
            // replaced start vertex is repeated at the end.
            builder.AddLine(xp, yp, zp, mp);
            builder.EndFigure();
            r++;
        }

        public void EndGeometry() {
            builder.EndGeometry();
        }

        public void SetSrid(int srid) {
            builder.SetSrid(srid);
        }
    }
}
