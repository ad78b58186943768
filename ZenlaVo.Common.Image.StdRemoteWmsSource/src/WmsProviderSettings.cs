/*
 * Stores the WMS provider's persisted state: server URL and chosen image format, written by
 * StoreSettings and read back by LoadSettings.
 */
using ZenlaVo.Common.Types.Providers;


namespace ZenlaVo.Common.Image.StdRemoteWmsSource
{
    public class WmsProviderSettings : ProviderSettings<WmsProviderSettings.InnerSettings>
    {
        public class InnerSettings
        {
            public string ImageFormat { get; set; }

            public string Url { get; set; }
        }
    }
}
