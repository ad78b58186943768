// Stand-in for GeoAPI's IEnvelope: the bounds of a rectangle, as the old NetTopologySuite
// quadtree takes them.
namespace GeoAPI.Geometries
{
    public interface IEnvelope
    {
        double MinX { get; }
        double MaxX { get; }
        double MinY { get; }
        double MaxY { get; }
    }
}
