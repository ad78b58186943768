/*
 * Stores the GpsServer provider's settings as a list of path strings and wraps them in the generic
 * ProviderSettings type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.GpsServer
{
    public class GpsServerProviderInnerSettings
    {
        [XmlArrayItem("Path")]
        public List<string> Paths { get; set; }

        /// <summary>
        /// Starts with an empty list, so Paths is never null after construction.
        /// </summary>
        public GpsServerProviderInnerSettings()
        {
            Paths = new List<string>();
        }
    }

    /// <summary>
    ///   GpsServer provider settings
    /// </summary>
    public class GpsServerProviderSettings : ProviderSettings<GpsServerProviderInnerSettings>
    {
    }
}
