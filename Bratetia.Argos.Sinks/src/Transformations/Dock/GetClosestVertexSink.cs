using System.Collections.Generic;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Transformations.Dock
{
    // This is a sink used exclusively to search for the nearest vertexes given a point
    //  Instead of calculate the distances of the point with every vertex in the geometry
    //  we match the x and y value of the target and then calculate the distance till we
    //  reach the tolerance distance (so far the distance between the two points is
    //  greather than tolerance it means its not possible to match a vertex in the buffer).

    /// <summary>
    /// This sink is used exclusively to search vertexes given a point.
    /// </summary>
    internal class GetClosestVertexSink : IGeometrySink
    {
        #region Fields
        private double tolerance;
        /// <summary>
        /// Set in SetPoint and never read by the shown code.
        /// </summary>
        private double D;
        /// <summary>
        /// Candidate vertex ordinals keyed by distance, nearest first; rebuilt on each SetSrid.
        /// </summary>
        public SortedList<double, List<int>> Points;
        private List<int> nPoint;
        /// <summary>
        /// Ordinal of the vertex in stream order, counted across all figures and reset in SetSrid.
        /// </summary>
        private int n;
        private double mX;
        private double mY;
        private SqlGeometry matchPoint;
        private SqlGeometry original;
        #endregion

        #region Constructor
        public GetClosestVertexSink(SqlGeometry Original, double Tolerance)
        {
            original = Original;
            tolerance = Tolerance;
        }
        #endregion

        // here we set the point to calculate
        public void SetPoint(double x, double y)
        {
            D = double.MaxValue;
            // SRID 0 on both points, so the distance is planar in the shape's own units.
            matchPoint = SqlGeometry.Point(x, y, 0);
            this.mX = x;
            this.mY = y;
        }

        private void CheckPoint(double x, double y)
        {
            List<int> nPoints;
            double d = (double)SqlGeometry.Point(x, y, 0).STDistance(matchPoint);
            if (d <= tolerance)
            {
                SqlGeometryBuilder sb = new SqlGeometryBuilder();
                sb.SetSrid((int)original.STSrid);
                sb.BeginGeometry(OpenGisGeometryType.LineString);
                sb.BeginFigure(x, y);
                sb.AddLine(this.mX, this.mY);
                sb.EndFigure();
                sb.EndGeometry();
                SqlGeometry geo = sb.ConstructedGeometry;

                // A vertex counts only when the segment from it to the search point just touches
                // the original shape.
                if (Relations.SegmentOnlyTouchGeometry(geo, original))
                {
                    if (!Points.ContainsKey(d))
                    {
                        Points.Add(d, new List<int>());
                    }
                    // A vertex ordinal already listed under another distance is not added again.
                    bool m = true;
                    foreach (double dist in Points.Keys)
                    {
                        if (dist != d)
                        {
                            nPoints = Points[dist];
                            foreach (int nPoint in nPoints)
                            {
                                if (nPoint == this.n)
                                {
                                    m = false;
                                    break;
                                }
                            }
                        }
                        if (!m)
                            break;
                    }
                    if (m)
                        Points[d].Add(this.n);
                }
            }
            // Advances for every vertex, matched or not, so ordinals stay in line with stream
            // order.
            this.n++;
        }

        #region IGeometrySink Impl
        public void AddLine(double x, double y, double? z, double? m)
        {
            CheckPoint(x, y);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            CheckPoint(x, y);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
        }

        public void EndFigure()
        {
        }

        public void EndGeometry()
        {
        }

        public void SetSrid(int srid)
        {
            // SetSrid starts every stream, so it resets the counter and the results; SetPoint must
            // have been called before the vertices arrive.
            n = 0;
            Points = new SortedList<double, List<int>>();
        }

        #endregion
    }
}
