/*
 * Pairs a string-keyed dictionary of GeoDataSridInfo with a flag. Both are set only through the
 * constructor, and the dictionary passed in is stored as given.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types.Sources;

namespace ZenlaVo.Common.GeoDataServices
{

    public class ImageSourceInfo
    {
        public Dictionary<string, GeoDataSridInfo> Images { get; private set; }

        public bool UsesNewFormat { get; private set; }

        public ImageSourceInfo(Dictionary<string, GeoDataSridInfo> images, bool usesNewFormat)
        {
            Images = images;
            UsesNewFormat = usesNewFormat;
        }
    }
}
