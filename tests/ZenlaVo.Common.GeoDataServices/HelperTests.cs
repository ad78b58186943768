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
    }
}
