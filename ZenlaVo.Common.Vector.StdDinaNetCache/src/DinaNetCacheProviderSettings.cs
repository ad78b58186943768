/*
 * Holds the cache folder paths that DinaNetCacheProvider stores project-relative and restores as
 * absolute; XML serialization writes each one as a Path element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.StdDinaNetCache
{
    public class DinaNetCacheProviderInnerSettings 
    {
        [XmlArrayItem("Path")]
        public List<string> Paths { get; set; }

        public DinaNetCacheProviderInnerSettings()
        {
            Paths  = new List<string>();
        }
    }

    public class DinaNetCacheProviderSettings : ProviderSettings<DinaNetCacheProviderInnerSettings>
    {
    }
}
