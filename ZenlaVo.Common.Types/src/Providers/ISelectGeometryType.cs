/*
 * Returns a GeometryType value chosen by the implementer.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Providers
{
    public interface ISelectGeometryType
    {
        GeometryType SelectType();
    }
}
