/*
 * Checks that the standard image service reprojects a geographic (4326) source image into a UTM
 * (25830) box. A fake source paints each pixel red or blue by which side of longitude -3.5 its
 * centre falls on. The test then finds where the colour changes in the top and bottom rows and
 * compares that with the meridian's column, computed separately through the same projector
 * factory.
 */
using System.Drawing;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Drawing;
using ZenlaVo.Common.Types.Geometry;
using Service = ZenlaVo.Common.Image.StdImageService.StdImageService;

namespace Tests.RasterSources
{
    public class StdImageServiceTests
    {
        /// <summary>A geographic image (WGS84) red west of the meridian 3.5 W and blue east of it.</summary>
        private class MeridianImage : Service.IImageSrc
        {
            public int SRID { get { return 4326; } }
            public DoubleBox Box { get { return new DoubleBox(-5, 39, -2, 42); } }
            public Bitmap GetImage(DoubleBox box, int width, int height)
            {
                var bmp = new Bitmap(width, height);
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bmp.SetPixel(x, y, box.XMin + (x + 0.5) * box.Width / width < -3.5 ? Color.Red : Color.Blue);
                return bmp;
            }
        }

        [Fact]
        public void ReprojectsAGeographicImageIntoAUtmBox()
        {
            var factory = new GeoTrfFactory();
            var box = new DoubleBox(450000, 4460000, 470000, 4480000);
            using (Bitmap img = Service.GetTransformedImage(25830, box, 100, 100, new MeridianImage(), factory, InterpolationType.NearestNeighbor))
            {
                Assert.Equal(new Size(100, 100), img.Size);
                var toUtm = factory.CreateProjector(4326, 25830);
                // The meridian crosses the top and bottom rows where its UTM x says; it leans in UTM.
                foreach (int row in new[] { 0, 99 })
                {
                    // Row 0 maps to YMax and row 99 to YMin, so 100 rows span 99 steps.
                    double y = box.YMax - row * box.Height / 99;
                    // Takes the latitude of this row at the box's middle easting; the meridian's
                    // easting is then computed at that latitude.
                    double lat = factory.CreateProjector(25830, 4326).Trf(new DoublePoint(460000, y)).Y;
                    // Turns the meridian's easting into a column on the same 0..99 scale as the
                    // rows.
                    double expected = (toUtm.Trf(new DoublePoint(-3.5, lat)).X - box.XMin) * 99 / box.Width;
                    int firstBlue = 0;
                    while (img.GetPixel(firstBlue, row).ToArgb() == Color.Red.ToArgb()) firstBlue++;
                    // Two columns of slack on either side allow for nearest-neighbour sampling.
                    Assert.InRange(firstBlue, expected - 2, expected + 2);
                    Assert.Equal(Color.Blue.ToArgb(), img.GetPixel(99, row).ToArgb());
                }
            }
        }
    }
}
