/*
 * Forwards each geometry sink call to a target sink, replacing every X and Y with the index that
 * matrix.mX or matrix.mY gives for that value. SRID, geometry and figure calls pass through
 * unchanged, so the target gets the same structure laid out on an index grid.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Stretching
{
    internal class StretchToMatrixSink : IGeometrySink
    {
        private IGeometrySink target;
        private StretchMatrix matrix;
        public StretchToMatrixSink(IGeometrySink target, StretchMatrix matrix)
        {
            this.target = target;
            this.matrix = matrix;
        }

        private double GetX(double x)
        {
            return matrix.mX.IndexOfKey(x);
        }
        private double GetY(double y)
        {
            return matrix.mY.IndexOfKey(y);
        }
        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            // Z and M are always passed as null, so the source's elevation and measure values are
            // lost.
            target.AddLine(GetX(x), GetY(y), null, null);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            target.BeginFigure(GetX(x), GetY(y), null, null);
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
            target.SetSrid(srid);
        }

        #endregion
    }
}
