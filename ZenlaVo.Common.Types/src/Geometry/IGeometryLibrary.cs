/*
 * Groups spatial operations on IGeometryShape values: the predicates Contains, Intersects and
 * IsValid, the measures Area and Perimeter, overlays returning new shapes (Difference, Union,
 * Intersection, Buffer, Clip), repair through MakeValid and Check, and label point placement.
 */
namespace ZenlaVo.Common.Types.Geometry
{
    public interface IGeometryLibrary
    {
        DoublePoint[] LabelPoints(IGeometryShape geometry);
        bool Contains(IGeometryShape geometry1, IGeometryShape geometry2);
        bool Contains(IGeometryShape geometry1, IGeometryShape geometry2, double buffer);
        bool Intersects(IGeometryShape geometry1, IGeometryShape geometry2);
        /// <summary>
        /// Intersects is declared for both argument orders with a DoubleBox, so a caller can pass a
        /// box without turning it into a shape first.
        /// </summary>
        bool Intersects(DoubleBox box, IGeometryShape geometry);
        bool Intersects(IGeometryShape geometry, DoubleBox box);
        double Area(IGeometryShape geometry);
        double Perimeter(IGeometryShape geometry);
        IGeometryShape Difference(IGeometryShape geometry1,IGeometryShape geometry2);
        IGeometryShape Union(IGeometryShape geometry1,IGeometryShape geometry2);
        IGeometryShape Intersection(IGeometryShape geometry1,IGeometryShape geometry2);
        IGeometryShape Buffer(IGeometryShape geometry,double distance);
        IGeometryShape Buffer(IGeometryShape geometry, double distance, double tolerance);
        /// <summary>
        /// Unlike IsValid, Check accepts only a DoubleMultiPolygon and returns nothing.
        /// </summary>
        void Check(DoubleMultiPolygon geometry);
        bool IsValid(IGeometryShape geometry);
        IGeometryShape MakeValid(IGeometryShape geometry);
        IGeometryShape Clip(DoubleBox dBox, IGeometryShape shape);
    }
}
