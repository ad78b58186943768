/*
 * Contract for every type that renders itself as a KML fragment string.
 */
namespace ZenlaVo.Common.Kml
{
    public interface IKmlSerializable
    {
        string ToKml();
    }
}
