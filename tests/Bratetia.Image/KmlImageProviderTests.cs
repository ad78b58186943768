/*
 * Tests of KmlImageProvider against a LocalHttpServer. One checks that the tiles listed in the
 * server's XML are fetched and painted into the target bitmap. The other checks that the layer
 * configuration is read from the server's XML into DiRasterCfg.
 */
using System.Collections.Generic;
using System.Drawing;
using Bratetia.Geometry;
using Bratetia.Image.KML;
using Bratetia.Image.WMS;
using Tests.RasterSources;
using Xunit;

namespace Tests.BratetiaImage
{
    public class KmlImageProviderTests
    {
        [Fact]
        public void LayerTilesArePainted()
        {
            // The info describes a 40 by 20 m box at level 3, with tiles I 0 to 1 and J 0, so two
            // tiles side by side. Every request other than json2suelos.aspx gets a 20 by 20 red
            // PNG.
            const string info = "<r><Level>3</Level><IMin>0</IMin><IMax>1</IMax><JMin>0</JMin><JMax>0</JMax><XMin>400000</XMin><XMax>400040</XMax><YMin>3000000</YMin><YMax>3000020</YMax></r>";
            using (var server = new LocalHttpServer(u => u.AbsolutePath.EndsWith("json2suelos.aspx") ? LocalHttpServer.Text("text/xml", info) : LocalHttpServer.Png(20, 20, Color.Red)))
            using (var bmp = new Bitmap(40, 20))
            using (var g = Graphics.FromImage(bmp))
            {
                var box = new XBox(400000, 3000000, 400040, 3000020);
                var kml = new KmlImageProvider { ServerUrl = server.BaseUrl.TrimEnd('/') };
                // The configuration is keyed by layer name and then by the part after the colon of
                // the SRS ID for that box in zone 30.
                string crs = SRS.GetSRS(new UtmBox(box, 30)).ID.Split(':')[1];
                kml.DiRasterCfg = new Dictionary<string, Dictionary<string, structure_RasterLayerCfg>> { { "capa", new Dictionary<string, structure_RasterLayerCfg> { { crs, new structure_RasterLayerCfg() } } } };
                Assert.True(kml.LoadImages("capa", box, 30, bmp));
                kml.PaintImages(g, bmp, false);
                // Pixel (35, 10) lies in the right half of the 40-pixel-wide bitmap, so it is red
                // only if the second tile was painted.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(35, 10).ToArgb());
            }
        }

        [Fact]
        public void LayerConfigurationIsLoadedFromTheServer()
        {
            const string cfg = "<r><ConfigCapabilities><Layer><Name>Capa</Name><SourceName>fuente</SourceName><Format>png</Format><crs>25830</crs></Layer></ConfigCapabilities></r>";
            using (var server = new LocalHttpServer(u => LocalHttpServer.Text("text/xml", cfg)))
            {
                var kml = new KmlImageProvider { ServerUrl = server.BaseUrl.TrimEnd('/') };
                kml.getConfigLayers();
                // The server sends the name Capa, but the entry is found under capa and under the
                // crs text 25830.
                Assert.Equal("fuente", kml.DiRasterCfg["capa"]["25830"].SourceLayerName);
            }
        }
    }
}
