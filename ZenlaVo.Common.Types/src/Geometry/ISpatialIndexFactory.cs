/*
 * Creates new ISpatialIndex instances without callers naming the index type.
 */
namespace ZenlaVo.Common.Types.Geometry
{
    public interface ISpatialIndexFactory
    {
        ISpatialIndex CreateSpatialIndex();
    }
}
