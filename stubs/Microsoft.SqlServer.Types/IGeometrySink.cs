// Stand-in for Microsoft.SqlServer.Types (the served package needs a Windows-only native library).
namespace Microsoft.SqlServer.Types
{
    /// <summary>
    /// Receives a geometry as calls: SetSrid, then BeginGeometry/EndGeometry pairs nested as the
    /// geometries nest, each figure (point, line or ring) a BeginFigure, AddLine calls and EndFigure.
    /// </summary>
    public interface IGeometrySink
    {
        void SetSrid(int srid);
        void BeginGeometry(OpenGisGeometryType type);
        void BeginFigure(double x, double y, double? z, double? m);
        void AddLine(double x, double y, double? z, double? m);
        void EndFigure();
        void EndGeometry();
    }

    /// <summary>The sink of the builder; the program calls only the members of IGeometrySink on it.</summary>
    public interface IGeometrySink110 : IGeometrySink
    {
    }
}
