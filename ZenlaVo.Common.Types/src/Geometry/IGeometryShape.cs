/*
 * A geometry value exposing its type, SRID, bounding box, point and part counts, Z and M flags and
 * WKT output. It also offers in-place edits (DeletePoint, DropDuplicatePoints,
 * DropDuplicateSegment) that return a bool. ChangeSRID takes an IGeoTrf rather than a target code.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    public interface IGeometryShape
    {
        GeometryType Type { get; }
        int SRID { get; set; }
        DoubleBox Box { get; }
        bool IsEmpty { get; }
        int ShapeCount { get; }
        int NumPoints { get; }
        int CoordDimension { get; }
        bool HasM { get; }
        bool HasZ { get; }
        List<IGeometryShape> GetShapes();
        IGeometryShape Clone();        
        void ChangeSRID(IGeoTrf geoTrf);
        string ToWKT();
        string ToWKT(int precision);
        bool DeletePoint(DoublePoint delPoint);
        List<DoublePoint> GetPoints();
        bool DropDuplicatePoints(double tol);
        bool DropDuplicateSegment();
    }
}
