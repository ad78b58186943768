/*
 * Defines a source of raster images listed by layer name, which renders a box in a given SRID into
 * a width-by-height bitmap and reports source SRIDs.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers.Wms;

namespace ZenlaVo.Common.Types.Sources
{
    public interface IImageSource : ISource
    {
        string SourceType { get; }
        int GetSourceSridForPoint(string imageName, DoublePoint wgs84LonLatPoint);
        /// <summary>
        /// The bitmap is returned as Object, and imageFormat is null when the caller omits it.
        /// </summary>
        Object GetBitmap(string imageName, int srid, DoubleBox box, int width, int height, string imageFormat = null);
        String[] GetLayerNames();

        List<GeoDataSridInfo> GetAllGeoDataSrid();

        void UnloadProvider();
    }
}
