/*
 * Callback passed to ISpatialIndex.Query(envelope, visitor); VisitItem takes one item.
 */
namespace ZenlaVo.Common.Types.Geometry
{
    public interface ISpatialIndexItemVisitor
    {
        void VisitItem(object item);
    }
}
