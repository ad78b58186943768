// Stand-in for GeoAPI's ICoordinateSystem: a coordinate system and the authority code
// (EPSG) it was defined with. SharpMap.CoordinateSystems' stand-in implements it over ProjNET.
namespace GeoAPI.CoordinateSystems
{
    public interface ICoordinateSystem
    {
        /// <summary>Authority code of the definition, -1 when it has none.</summary>
        long AuthorityCode { get; }
    }
}
