// Stand-in for GeoAPI's IHorizontalDatum: a datum and its ellipsoid.
namespace GeoAPI.CoordinateSystems
{
    public interface IHorizontalDatum
    {
        IEllipsoid Ellipsoid { get; }
    }
}
