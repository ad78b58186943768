using Microsoft.SqlServer.Types;
using System;

namespace Bratetia.Argos.Sinks
{
    /// <summary>
    /// This is an output sink used to round the points of a geometry,
    /// This sink is used only to visualize geometries, its not accurated
    /// method to manipulate geometries, because it just calculates all the
    /// geometries in SqlGeography notation.
    /// </summary>
    public class RoundSink : IGeometrySink
    {
        /// <summary>
        /// Only x and y are rounded; z and m pass through unchanged.
        /// </summary>
        private IGeometrySink outputSink;
        private int decimals;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="decimals">The number of decimals used to round the 
        /// points of the geometries.</param>
        /// <param name="outputSink">The output sink.</param>
        public RoundSink(int decimals, IGeometrySink outputSink)
        {
            this.outputSink = outputSink;
            this.decimals = decimals;
        }

        #region IGeometrySink Members

        /// <summary>
        /// See <see cref="IGeometrySink.AddLine"/>.
        /// </summary>
        public void AddLine(double x, double y, double? z, double? m)
        {
            // Math.Round uses banker's rounding, so 0.125 rounded to 2 decimals gives 0.12.
            outputSink.AddLine(Math.Round(x, decimals), Math.Round(y, decimals), z, m);
        }
        /// <summary>
        /// See <see cref="IGeometrySink.BeginFigure"/>.
        /// </summary>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            outputSink.BeginFigure(Math.Round(x, decimals), Math.Round(y, decimals), z, m);
        }
        /// <summary>
        /// See <see cref="IGeometrySink.BeginGeometry"/>.
        /// </summary>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            outputSink.BeginGeometry(type);
        }
        /// <summary>
        /// See <see cref="IGeometrySink.EndFigure"/>.
        /// </summary>
        public void EndFigure()
        {
            outputSink.EndFigure();
        }
        /// <summary>
        /// See <see cref="IGeometrySink.EndGeometry"/>.
        /// </summary>
        public void EndGeometry()
        {
            outputSink.EndGeometry();
        }

        /// <summary>
        /// See <see cref="IGeometrySink.SetSrid"/>.
        /// </summary>
        public void SetSrid(int srid)
        {
            outputSink.SetSrid(srid);
        }

        #endregion
    }
}
