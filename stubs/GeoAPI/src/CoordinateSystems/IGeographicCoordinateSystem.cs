// Stand-in for GeoAPI's IGeographicCoordinateSystem: latitude/longitude on a datum.
namespace GeoAPI.CoordinateSystems
{
    public interface IGeographicCoordinateSystem : ICoordinateSystem
    {
        IHorizontalDatum HorizontalDatum { get; }
        IAngularUnit AngularUnit { get; }
        IPrimeMeridian PrimeMeridian { get; }
    }
}
