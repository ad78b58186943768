using System.Drawing;
using Bratetia.Geometry;
using Bratetia.Image.KML;
using Tests.RasterSources;
using Xunit;

namespace Tests.BratetiaImage
{
    public class ThreadPoolTilesImagesTests
    {
        [Fact]
        public void TilesThatFailAreLeftOut()
        {
            var tiles = new TileInfoBox { IMax = 1, XMax = 40, YMax = 20 };
            // The request for tile 1_0 gets no image, so that tile fails to load.
            using (var server = new LocalHttpServer(u => u.AbsolutePath.EndsWith("1_0.png") ? null : LocalHttpServer.Png(20, 20, Color.Red)))
            using (var bmp = new Bitmap(40, 20))
            using (var g = Graphics.FromImage(bmp))
            {
                var bmpRef = bmp;
                var pool = new ThreadPoolTilesImages(server.BaseUrl.TrimEnd('/'), tiles, "capa", "25830", new XBox(0, 0, 40, 20), ref bmpRef);
                pool.Load();
                pool.Paint(g, bmp);
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(5, 10).ToArgb());
                // The failed tile leaves the right half untouched and transparent, while the good
                // tile is still drawn.
                Assert.Equal(0, bmp.GetPixel(35, 10).A);
            }
        }
    }
}
