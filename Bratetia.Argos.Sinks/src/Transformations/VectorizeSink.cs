/*
 * Turns a geometry stream into a list of edge vectors, each running from the previous vertex to
 * the next and tagged with the last SRID set. BeginFigure only moves the start point, so separate
 * figures are never joined by an edge, though all of them append to the same list.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Transformations
{
    class VectorizeSink: IGeometrySink
    {
        double xa;
        double ya;
        List<Vector> vectores;
        int srid;

        public VectorizeSink()
        {
            vectores = new List<Vector>();
        }

        public List<Vector> Vectores
        {
            get
            {
                return vectores;
            }
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            // A figure of n points yields n−1 vectors.
            vectores.Add(new Vector(new double[] { xa, ya, x, y }, srid));
            xa = x;
            ya = y;
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            xa = x;
            ya = y;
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
            this.srid = srid;
        }

        #endregion
    }
}
