// Stand-in for GeoAPI's IEllipsoid: the axes and flattening of a datum's ellipsoid.
namespace GeoAPI.CoordinateSystems
{
    public interface IEllipsoid
    {
        ILinearUnit AxisUnit { get; }
        double SemiMajorAxis { get; }
        double SemiMinorAxis { get; }
        double InverseFlattening { get; }
        bool IsIvfDefinitive { get; }
    }
}
