/*
 * Extends the raster provider contract with WMS operations: querying feature info at a pixel of a
 * rendered view, looking up layers by name, and reporting the image formats, info formats and
 * version the provider supports.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers.Wms;

namespace ZenlaVo.Common.Types.Providers
{
    public interface IWmsProvider : IRasterProvider
    {
        /// <summary>
        /// x and y are pixel positions within a view of viewWidth by viewHeight that shows
        /// extension in srid.
        /// </summary>
        IWmsFeatureInfo GetFeatureInfo(List<string> layerNames, int x, int y, DoubleBox extension, int srid,
            int viewWidth, int viewHeight);

        string DefaultImageFormat { get; }
        WmsLayer GetLayerByName(string rasterName);
        List<string> ImageFormats { get; }
        string DefaultInfoFormat { get; }
        List<string> InfoFormats { get; }
        bool Initialized { get; }
        Dictionary<String, WmsLayer> WmsLayers { get; }
        string Version { get; }
    }
}
