/*
 * Per-point coordinate transform that returns new X, Y, Z and M through out parameters.
 */
namespace Bratetia.Argos.Sinks
{
    public delegate void TransformXYZMDelegate(
        double X,
        double Y,
        double? Z,
        double? M,
        out double TrX, out double TrY, out double? TrZ, out double? TrM);
}
