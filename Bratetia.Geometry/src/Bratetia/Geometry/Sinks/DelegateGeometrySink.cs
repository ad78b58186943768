/*
 * Passes each sink call on to another IGeometrySink, but runs the coordinates of BeginFigure and
 * AddLine through a TransformXYZMDelegate first. Geometry, figure-end and SRID calls are forwarded
 * unchanged, so the structure of the stream stays the same and only point values change.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry.Sinks
{
    public class DelegateGeometrySink : IGeometrySink
    {
        /// <summary>
        /// Called once for each point with the incoming x, y, z and m; its four out values are what
        /// the output sink receives.
        /// </summary>
        private TransformXYZMDelegate _transformDelegate;

        private IGeometrySink _outputSink;
        /// <summary>
        /// Can be swapped between calls; every forward reads the current value.
        /// </summary>
        public IGeometrySink OutputSink 
        {
            get { return _outputSink; }
            set { _outputSink = value; }
        }
        

        /// <summary>
        /// Scratch fields that receive the delegate's out values; each coordinate call overwrites
        /// them before forwarding.
        /// </summary>
        private double _transformX;
        private double _transformY;
        private double? _tranformZ;
        private double? _transformM;


        public DelegateGeometrySink(TransformXYZMDelegate transformDelegate, IGeometrySink outputSink)
        {
            _transformDelegate = transformDelegate;
            _outputSink = outputSink;
        }


        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            _transformDelegate(x, y, z, m, out _transformX, out _transformY, out _tranformZ, out _transformM);
            _outputSink.AddLine(_transformX, _transformY, _tranformZ, _transformM);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            _transformDelegate(x, y, z, m, out _transformX, out _transformY, out _tranformZ, out _transformM);
            _outputSink.BeginFigure(_transformX, _transformY, _tranformZ, _transformM);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            _outputSink.BeginGeometry(type);
        }

        public void EndFigure()
        {
            _outputSink.EndFigure();
        }

        public void EndGeometry()
        {
            _outputSink.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            _outputSink.SetSrid(srid);
        }

        #endregion   
    }
}
