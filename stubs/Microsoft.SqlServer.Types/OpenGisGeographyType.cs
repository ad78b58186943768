// Stand-in for Microsoft.SqlServer.Types (the served package needs a Windows-only native library).
namespace Microsoft.SqlServer.Types
{
    /// <summary>Geography types, numbered as in well-known binary.</summary>
    public enum OpenGisGeographyType
    {
        Point = 1,
        LineString = 2,
        Polygon = 3,
        MultiPoint = 4,
        MultiLineString = 5,
        MultiPolygon = 6,
        GeometryCollection = 7
    }
}
