// Stand-in for GeoAPI's IMathTransform: converts one point (x, y[, z]) into the target system.
namespace GeoAPI.CoordinateSystems.Transformations
{
    public interface IMathTransform
    {
        double[] Transform(double[] point);
    }
}
