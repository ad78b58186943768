// Stand-in for GeoAPI's IAngularUnit: an angle unit.
namespace GeoAPI.CoordinateSystems
{
    public interface IAngularUnit
    {
        double RadiansPerUnit { get; }
    }
}
