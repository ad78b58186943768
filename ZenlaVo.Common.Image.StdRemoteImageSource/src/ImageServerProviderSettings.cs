/*
 * Persists the image server provider's only setting: the server URL as a string.
 */
using System;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Image.StdRemoteImageSource
{
    public class ImageServerProviderSettings : ProviderSettings<ImageServerProviderSettings.InnerSettings>
    {
        public class InnerSettings
        {
            public String Url { get; set; }
        }
    }
}
