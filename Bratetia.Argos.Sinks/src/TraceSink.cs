/*
 * Passes every sink call unchanged to the target sink, while holding a header prefix and a
 * coordinate-tracing flag set at construction.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks
{
    public class TraceSink : IGeometrySink
    {
        private string header;
        private IGeometrySink target;
        private bool excludePoint;
        private bool traceC;

        public TraceSink(string header, bool traceCoordinates, IGeometrySink target)
        {
            this.target = target;
            // A non-empty header gets a trailing space; null or empty becomes "".
            if (string.IsNullOrEmpty(header))
                this.header = "";
            else
                this.header = header + " ";
            traceC = traceCoordinates;
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            // With coordinate tracing off, excludePoint is cleared at each figure's start and set
            // again by every AddLine that follows.
            if (!traceC)
                excludePoint = true;
            target.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            if (!traceC)
                excludePoint = false;
            target.BeginFigure(x, y, z, m);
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
