// Stand-in for GeoAPI's IProjection: the projection method and its parameters.
namespace GeoAPI.CoordinateSystems
{
    public interface IProjection
    {
        /// <summary>True when the other projection has the same method and parameter values.</summary>
        bool EqualParams(object obj);
    }
}
