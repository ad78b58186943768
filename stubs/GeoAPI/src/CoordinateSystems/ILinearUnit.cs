// Stand-in for GeoAPI's ILinearUnit: a length unit.
namespace GeoAPI.CoordinateSystems
{
    public interface ILinearUnit
    {
        double MetersPerUnit { get; }
    }
}
