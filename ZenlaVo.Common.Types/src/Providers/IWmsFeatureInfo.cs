/*
 * Carries a WMS feature-info result as raw text Content plus the Format string that describes it.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Providers
{
    public interface IWmsFeatureInfo
    {
        string Content { get; }
        string Format { get; }
    }
}
