// Stand-in for GeoAPI's IPrimeMeridian: the meridian longitudes count from.
namespace GeoAPI.CoordinateSystems
{
    public interface IPrimeMeridian
    {
        IAngularUnit AngularUnit { get; }
        double Longitude { get; }
    }
}
