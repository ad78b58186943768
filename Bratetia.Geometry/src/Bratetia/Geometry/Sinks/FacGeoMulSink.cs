/*
 * Wraps another sink, multiplying every X and Y coordinate by a fixed factor before forwarding it,
 * passing Z, M and structure calls through unchanged, and replacing three SRIDs with other codes.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry.Sinks
{
    /// <summary>
    /// Multiplies X and Y by a fixed ratio and maps SRIDs to the scaled codes.
    /// </summary>
    public class FacGeoMulSink : IGeometrySink
    {
        /// <summary>
        /// Applied to both X and Y in BeginFigure and AddLine; for example x = 2 reaches the target
        /// sink as 23860928.
        /// </summary>
        private const double _gctUtmRatio = 11930464d;

        private IGeometrySink _targetSink;

        public FacGeoMulSink(IGeometrySink targetSink)
        {
            _targetSink = targetSink;
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            // Z and M are forwarded unscaled, so only the planar coordinates change.
            _targetSink.AddLine(x * _gctUtmRatio, y * _gctUtmRatio, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            _targetSink.BeginFigure(x * _gctUtmRatio, y * _gctUtmRatio, z, m);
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
            // Only 4230, 4258 and 4326 are replaced; any other SRID reaches the target sink
            // unchanged.
            switch (srid)
            {
                case 4230:
                    _targetSink.SetSrid(994230);
                    break;
                case 4258:
                    _targetSink.SetSrid(994258);
                    break;
                case 4326:
                    _targetSink.SetSrid(994326);
                    break;
                default:
                    _targetSink.SetSrid(srid);
                    break;
            }
        }

        #endregion
    }
}
