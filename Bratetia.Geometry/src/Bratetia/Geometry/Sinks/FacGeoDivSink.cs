/*
 * Forwards a geometry stream to another sink, dividing each x and y by a fixed ratio, leaving z
 * and m as they are, and renumbering the SRID.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry.Sinks
{
    public class FacGeoDivSink : IGeometrySink
    {

        /// <summary>
        /// Divisor for x and y only; for example, an x of 23860928 reaches the target as 2.
        /// </summary>
        private const double _gctUtmRatio = 11930464d;

        private IGeometrySink _targetSink;

        public FacGeoDivSink(IGeometrySink targetSink)
        {
            _targetSink = targetSink;
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            _targetSink.AddLine(x / _gctUtmRatio, y / _gctUtmRatio, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            _targetSink.BeginFigure(x / _gctUtmRatio, y / _gctUtmRatio, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            _targetSink.BeginGeometry(type);
        }

        public void EndFigure()
        {
            _targetSink.EndFigure();
        }

        public void EndGeometry()
        {
            _targetSink.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            // Only 994230, 994258 and 994326 are mapped, to 4230, 4258 and 4326 (the value less
            // 990000); any other SRID, including one already in the short form, is sent on as 0.
            switch (srid)
            {
                case 994230:
                    _targetSink.SetSrid(4230);
                    break;
                case 994258:
                    _targetSink.SetSrid(4258);
                    break;
                case 994326:
                    _targetSink.SetSrid(4326);
                    break;
                default:
                    _targetSink.SetSrid(0);
                    break;
            }
        }

        #endregion
    }
}
