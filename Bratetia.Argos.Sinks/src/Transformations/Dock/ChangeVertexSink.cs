/*
 * Feeds every sink call into a private SqlGeometryBuilder, sending each figure start and line end
 * through ChangePoint first. Because ChangePoint's body is empty, coordinates reach the builder
 * unchanged.
 */
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Transformations.Dock
{
    internal class ChangeVertexSink : IGeometrySink
    {
        private SqlGeometryBuilder builder;

        public ChangeVertexSink()
        {
            builder = new SqlGeometryBuilder();
        }

        /// <summary>
        /// Takes the coordinates by ref so it can rewrite them in place before AddLine or
        /// BeginFigure hands them to the builder; z and m bypass it.
        /// </summary>
        private void ChangePoint(ref double x, ref double y)
        {
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            ChangePoint(ref x, ref y);
            builder.AddLine(x, y, z, m);
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            ChangePoint(ref x, ref y);
            builder.BeginFigure(x, y, z, m);
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            builder.BeginGeometry(type);
        }

        public void EndFigure()
        {
            builder.EndFigure();
        }

        public void EndGeometry()
        {
            builder.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            builder.SetSrid(srid);
        }

        #endregion
    }
}
