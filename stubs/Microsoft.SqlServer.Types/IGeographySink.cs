// Stand-in for Microsoft.SqlServer.Types (the served package needs a Windows-only native library).
namespace Microsoft.SqlServer.Types
{
    /// <summary>As IGeometrySink, for geographies: figures take latitude first, then longitude.</summary>
    public interface IGeographySink
    {
        void SetSrid(int srid);
        void BeginGeography(OpenGisGeographyType type);
        void BeginFigure(double latitude, double longitude, double? z, double? m);
        void AddLine(double latitude, double longitude, double? z, double? m);
        void EndFigure();
        void EndGeography();
    }
}
