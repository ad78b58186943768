/*
 * A feature: a shape with a 64-bit ID, an untyped attribute array, a parent entity, a read-only
 * flag and cloning.
 */
namespace ZenlaVo.Common.Types.Geometry
{
    public interface IGeometryEntity
    {
        IGeometryShape Shape { get; set; }

        long ID { get; set; }
        object[] Attributes { get; set; }
        GeometryType Type { get; }

        IGeometryEntity Clone();

        IGeometryEntity Parent { get; set; }
        bool ReadOnly { get; set; }
    }
}
