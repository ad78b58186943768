// Stand-in for the old NetTopologySuite ShapefileHeader and ShapeGeometryType (not served): the
// values are those of the .shp header, as NetTopologySuite.IO.Esri.Shapefile reads them.
namespace ZenlaVo.Common.ShapeIO
{
    public enum ShapeGeometryType
    {
        NullShape = 0,
        Point = 1,
        PolyLine = 3,
        Polygon = 5,
        MultiPoint = 8,
        PointZ = 11,
        PolyLineZ = 13,
        PolygonZ = 15,
        MultiPointZ = 18,
        PointM = 21,
        PolyLineM = 23,
        PolygonM = 25,
        MultiPointM = 28,
        MultiPatch = 31
    }

    public class ShapefileHeader
    {
        public ShapefileHeader(ShapeGeometryType shapeType)
        {
            ShapeType = shapeType;
        }

        public ShapeGeometryType ShapeType { get; private set; }
    }
}
