/*
 * Keeps a geometry together with its edges as vectors, one list per ring, and can rebuild it with
 * extra vertices. The constructor streams the exterior ring and each interior ring through a fresh
 * VectorizeSink. DensifyGeometry then replays those vectors, split by the StretchMatrix keys and
 * the new coordinate lists, into a geometry sink or a SqlGeometryBuilder. Only points, line
 * strings and polygons can be rebuilt.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;
using Bratetia.Argos.Sinks.Transformations;

namespace Bratetia.Argos.Sinks.Stretching
{
    class VectorizedGeometry
    {
        public List<List<Vector>> Rings;
        public SqlGeometry Geometry;

        public VectorizedGeometry(SqlGeometry geometry)
        {
            this.Geometry = geometry;

            VectorizeSink vSink = new VectorizeSink();
            Rings = new List<List<Vector>>();
            // Rings[0] is the exterior ring (or a non-polygon's own edges), with interior rings following in order.
            SqlGeometry exterior = geometry.STExteriorRing();
            (exterior.IsNull ? geometry : exterior).Populate(vSink);
            Rings.Add(vSink.Vectores);

            // Interior rings are numbered from 1, so the loop runs up to and including
            // STNumInteriorRing.
            for (int i = 1; i <= geometry.STNumInteriorRing(); i++)
            {
                vSink = new VectorizeSink();
                geometry.STInteriorRingN(i).Populate(vSink);
                Rings.Add(vSink.Vectores);
            }
        }

        /// <summary>
        /// Yields every vector ring by ring, exterior first, in stored order.
        /// </summary>
        public IEnumerable<Vector> GetAllVectors()
        {
            foreach (List<Vector> ring in Rings)
            {
                foreach (Vector v in ring)
                {
                    yield return v;
                }
            }
        }

        public SqlGeometry DensifyGeometry(StretchMatrix matrix, IList<double> newX, IList<double> newY)
        {
            SqlGeometryBuilder builder = new SqlGeometryBuilder();
            this.DensifyGeometry(matrix, builder, newX, newY);
            // The builder is complete once the overload returns, since that overload either ends
            // the geometry or throws.
            return builder.ConstructedGeometry;
        }

        public void DensifyGeometry(StretchMatrix matrix, IGeometrySink target, IList<double> newX, IList<double> newY)
        {
            switch (Geometry.STGeometryType().Value)
            {
                case "Point":
                    // A point has no edges to split, so it is copied unchanged; Populate already
                    // ends the geometry, hence return rather than break.
                    Geometry.Populate(target);
                    return;
                case "LineString":
                    target.SetSrid(Geometry.STSrid.Value);
                    target.BeginGeometry(OpenGisGeometryType.LineString);
                    this.PopulateRing(this.Rings[0], matrix, target, newX, newY);
                    break;
                case "Polygon":
                    target.SetSrid(Geometry.STSrid.Value);
                    target.BeginGeometry(OpenGisGeometryType.Polygon);
                    foreach (List<Vector> ring in this.Rings)
                    {
                        this.PopulateRing(ring, matrix, target, newX, newY);
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
            target.EndGeometry();
        }

        private void PopulateRing(List<Vector> ring, StretchMatrix matrix, IGeometrySink target, IList<double> newX, IList<double> newY)
        {
            bool first = true;
            foreach (Vector v0 in ring)
            {
                // Each edge is replaced by the pieces Split returns for the matrix's X and Y keys
                // and the newX and newY lists.
                foreach (Vector v in v0.Split(matrix.mX.Keys, matrix.mY.Keys, newX, newY))
                {
                    // Only the first piece's start opens the figure, and after that each piece's
                    // end is added, since consecutive pieces share endpoints; z and m are dropped.
                    if (first)
                    {
                        target.BeginFigure(v.X1, v.Y1, null, null);
                        first = false;
                    }
                    target.AddLine(v.X2, v.Y2, null, null);
                }
            }
            target.EndFigure();
        }
    }
}
