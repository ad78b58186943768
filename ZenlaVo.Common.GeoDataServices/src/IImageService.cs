/*
 * Contract for services that render a GeoDataSourceInfo into an image covering a box in a given
 * SRID, at a pixel size and with a chosen interpolation. A service can also list the source's
 * per-SRID layer info and unload the provider kept for a source.
 */
using System.Collections.Generic;
using System.Drawing;
using ZenlaVo.Common.Types.Drawing;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Sources;

namespace ZenlaVo.Common.GeoDataServices
{
    public interface IImageService
    {
        Bitmap GetTransformedImage(
			GeoDataSourceInfo geoDataSourceInfo,
            int srid,
            DoubleBox box,
            int width,
            int height,
            InterpolationType interpolationType);

        /// <summary>
        /// Takes the same inputs as GetTransformedImage but returns encoded bytes instead of a
        /// Bitmap.
        /// </summary>
        byte[] GetTransformedImageData(GeoDataSourceInfo geoDataSourceInfo, int srid, DoubleBox extension,
            int width, int height, InterpolationType interpolationType);

        /// <summary>
        /// Devuelve una lista de capas GeoData del proveedor
        /// </summary>
		List<GeoDataSridInfo> GetGeoDataSridInfo(GeoDataSourceInfo geoDataSourceInfo);

        void UnloadProvider(GeoDataSourceInfo geoDataSourceInfo);

        byte[] GetTransformedImageInClusterMultiRequest(GeoDataSourceInfo dataSourceInfo, int srid,
            int width, int height,
            InterpolationType interpolationType,
            int tileK, int tileJ, int clusterSize, int levelOfDetail,
            string mimeType);
    }
}
