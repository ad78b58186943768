/*
 * Holds the body and MIME format of a GetFeatureInfo response; both can be set only inside this
 * assembly.
 */
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Image.StdRemoteWmsSource
{
    public class WmsFeatureInfo : IWmsFeatureInfo
    {
        public string Content { get; internal set; }

        public string Format { get; internal set; }
    }
}
