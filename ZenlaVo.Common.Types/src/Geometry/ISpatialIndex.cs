/*
 * A spatial index of objects keyed by DoubleBox envelopes. Remove needs both the envelope and the
 * item, and Query can either return a list or feed an ISpatialIndexItemVisitor.
 */
using System.Collections;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Geometry
{
    public interface ISpatialIndex
    {
        int Count { get; }

        void Insert(DoubleBox envelope, object item);

        bool Remove(DoubleBox envelope, object item);

        IList QueryAll();

        IList Query(DoubleBox envelope);

        void Query(DoubleBox envelope, ISpatialIndexItemVisitor visitor);
    }
}
