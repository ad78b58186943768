/*
 * Image source that can also describe a remote source, given its Uri, as ImageSourceInfo.
 */
using System;
using ZenlaVo.Common.Types.Drawing;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Sources;

namespace ZenlaVo.Common.GeoDataServices {
    public interface IRemoteImageSource : IImageSource {

        ImageSourceInfo GetImageSourceInfo(Uri uri);
    }
}
