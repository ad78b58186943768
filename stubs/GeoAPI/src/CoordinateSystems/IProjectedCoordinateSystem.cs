// Stand-in for GeoAPI's IProjectedCoordinateSystem: a projection of a geographic system.
namespace GeoAPI.CoordinateSystems
{
    public interface IProjectedCoordinateSystem : ICoordinateSystem
    {
        IGeographicCoordinateSystem GeographicCoordinateSystem { get; }
        ILinearUnit LinearUnit { get; }
        IProjection Projection { get; }
    }
}
