// Stand-in for GeoAPI's ICoordinateTransformation: a transformation between two coordinate
// systems, whose math transform converts the points.
namespace GeoAPI.CoordinateSystems.Transformations
{
    public interface ICoordinateTransformation
    {
        IMathTransform MathTransform { get; }
    }
}
