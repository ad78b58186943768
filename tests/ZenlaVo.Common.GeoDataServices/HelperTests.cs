/*
 * Checks Helper's format lookups: both spellings of gzipped GeoJSON, in either case, give a JSON
 * MIME type with gzip encoding, and a blank jpg tile starts with the JPEG marker bytes.
 */
using Xunit;
using ZenlaVo.Common.GeoDataServices;

namespace Tests.GeoDataServices
{
    public class HelperTests
    {
        [Theory]
        [InlineData("gj.gz")]
        [InlineData("GJ.GZIP")]
        public void GzippedGeoJsonIsServedAsJsonWithGzipEncoding(string format)
        {
            Assert.Equal("application/json", Helper.GetMimeType(format));
            Assert.Equal("gzip", Helper.GetContentEncoding(format));
        }

        [Fact]
        public void BlankTileOfAJpgLayerIsAJpegImage()
        {
            byte[] bytes = Helper.GetDefaultBitmapBytes(256, 256, "jpg");
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { bytes[0], bytes[1] });
        }
    }
}
