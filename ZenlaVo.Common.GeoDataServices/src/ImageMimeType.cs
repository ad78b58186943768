/*
 * Two small enums, one naming image formats and the other data formats.
 */
namespace ZenlaVo.Common.GeoDataServices
{
    public enum ImageMimeType
    {
        Jpeg,
        Png
    }

    public enum DataMimeType
    {
        Kml,
        Kmz,
        Wkt,
        Bin
    }
}
