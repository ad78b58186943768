/*
 * Passes a geometry on to the target sink with its structure unchanged, but snaps each vertex onto
 * a vertex stored in the VertexHash. A vertex is snapped only when exactly one stored vertex lies
 * within the tolerance of it. Candidates are gathered from the whole-unit cells that cover the
 * tolerance box around the point, then filtered by squared distance. Vertices listed in
 * invalidVertex are forwarded untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks
{
    public class GlueGeometryVertexSink : IGeometrySink
    {
        #region Fields
        private VertexHash vertexList;
        private double tolerance;
        private IGeometrySink target;
        private int srid;
        /// <summary>
        /// This list is optional; when it is null, every vertex is eligible for snapping, and
        /// otherwise membership is decided by HashCoordinate equality through Contains.
        /// </summary>
        private List<VertexHash.HashCoordinate> invalidVertex;
        #endregion

        #region IGeometrySink Implementation

        public GlueGeometryVertexSink(VertexHash vertexList, double tolerance, IGeometrySink target)
            : this(vertexList, tolerance, null, target)
        { }

        public GlueGeometryVertexSink(VertexHash vertexList, double tolerance, List<VertexHash.HashCoordinate> invalidVertex, IGeometrySink target)
        {
            this.vertexList = vertexList;
            this.tolerance = tolerance;
            this.target = target;
            this.invalidVertex = invalidVertex;
        }

        public void AddLine(double x, double y, double? z, double? m)
        {
            double newX, newY;
            // Only the position is corrected, so each figure keeps the same number of vertices and
            // its z and m values.
            GetVertexCorrected(x, y, out newX, out newY);
            target.AddLine(newX, newY, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            double newX, newY;
            GetVertexCorrected(x, y, out newX, out newY);
            target.BeginFigure(newX, newY, z, m);
        }


        public void BeginGeometry(OpenGisGeometryType type)
        {
            target.BeginGeometry(type);
        }

        public void EndFigure()
        {
            target.EndFigure();
        }

        public void EndGeometry()
        {
            target.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            this.srid = srid;
            target.SetSrid(srid);
        }

        #endregion

        /// <summary>
        /// Returns the input point unchanged when it is excluded, when no stored vertex lies in the
        /// surrounding cells, or when the match within tolerance is not unique.
        /// </summary>
        private void GetVertexCorrected(double inX, double inY, out double fixX, out double fixY)
        {
            // If a vertex is already in our list we do not touch him
            if (this.invalidVertex != null)
            {
                VertexHash.HashCoordinate invTest = new VertexHash.HashCoordinate(inX, inY);
                if (this.invalidVertex.Contains(invTest))
                {
                    fixX = inX;
                    fixY = inY;
                    return;
                }
            }

            // Squaring the tolerance lets it be compared directly with Distance2 without taking a
            // square root; a tolerance of 0.5 gives 0.25.
            double tol2 = Math.Pow(tolerance, 2);
            // The search box is taken in whole-unit cells, truncated as the vertices are stored;
            // example: x 10.4 with tolerance 0.5 gives cells 9 to 10.
            int minX = (int)(inX - this.tolerance);
            int minY = (int)(inY - this.tolerance);
            int maxX = (int)(inX + this.tolerance);
            int maxY = (int)(inY + this.tolerance);

            // This holds the stored vertices from every cell in the box, and it can include
            // vertices that are farther away than the tolerance.
            List<VertexHash.CoordinateDouble> actualVertexList = new List<VertexHash.CoordinateDouble>();

            for (int fixedX = minX; fixedX <= maxX; fixedX++)
            {
                for (int fixedY = minY; fixedY <= maxY; fixedY++)
                {
                    VertexHash.HashCoordinate hc = new VertexHash.HashCoordinate(fixedX, fixedY);
                    actualVertexList.AddRange(vertexList.GetVertex(hc));
                }
            }

            if (actualVertexList.Count == 0)
            {
                fixX = inX;
                fixY = inY;
                return;
            }

            VertexHash.CoordinateDouble nearestHash = null;
            int andFixed = 0;
            double minDistance = double.MaxValue;
            for (int i = 0; i < actualVertexList.Count; i++)
            {
                double distance2 = actualVertexList[i].Distance2(inX, inY);
                // The comparison is strict, so a stored vertex at exactly the tolerance distance
                // does not count as a candidate.
                if (distance2 < tol2)
                {
                    if (andFixed == 0)
                    {
                        minDistance = distance2;
                        nearestHash = actualVertexList[i];
                    }
                    else if (distance2 < minDistance)
                    {
                        nearestHash = actualVertexList[i];
                    }
                    andFixed++;
                }

            }
            // Snapping happens only on a single match; for example, with a tolerance of 0.5 and
            // candidates at distances 0.3 and 0.4, andFixed reaches 2 and the input point is kept.
            if (andFixed == 1)
            {
                fixX = nearestHash.X;
                fixY = nearestHash.Y;
                return;
            }

            fixX = inX;
            fixY = inY;
        }

    }
}
