using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Bratetia.Geometry;
using Bratetia.Image.WMS;
using Bratetia.Image.WMTS;
using Tests.RasterSources;
using Xunit;

namespace Tests.BratetiaImage
{
    public class WmtsImageProviderTests
    {
        [Fact]
        public void DataDrawsEveryTileWithinTheMatrixLimits()
        {
            using (var server = new LocalHttpServer(u => LocalHttpServer.Png(100, 100, Color.Red)))
            {
                // A 540 m square view maps onto 200×200 pixels.
                var trf = new Transformation(new UtmBox(400010, 3000010, 400550, 3000550, 30), new RectangleF(0, 0, 200, 200));
                // At scale 1:10000 with the WMTS standard 0.28 mm pixel, a 100-pixel tile spans
                // 280 m. Two tiles cover 400000.5–400560.5 east and 3000000.5–3000560.5 north,
                // which encloses the whole view.
                var matrix = new TileMatrix { Identifier = "0", ScaleDenominator = "10000", TopLeftCorner = "400000.5 3000560.5", TileWidth = 100, TileHeight = 100, MatrixWidth = 2, MatrixHeight = 2 };
                var info = new InfoWmtsLayer { FormatImageItems = new List<string> { "image/png" } };
                info.TileMatrixSetList = new Dictionary<string, TileMatrixSet> { { SRS.GetSRS(trf.UtmBox).ID, new TileMatrixSet { Identifier = "m", TileMatrixList = new List<TileMatrix> { matrix } } } };
                // Rows and columns 0..1 allow all four tiles; tighter limits would leave corners
                // blank.
                info.TileMatrixLimits.Add(new TileMatrixLimits { TileMatrix = "0", MaxTileRow = 1, MaxTileCol = 1 });
                var wmts = new WmtsImageProvider { ServerUrl = server.BaseUrl };
                wmts.Images.Add(new WmtsImage { Name = "capa", InfoLayer = info, StyleSelected = "s" });
                var bmp = (Bitmap)wmts.Data("srv-capa", trf);
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(5, 5).ToArgb());
                // Opposite corners fall in tiles (0,0) and (1,1), so every tile must have been
                // drawn.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(195, 195).ToArgb());
            }
        }

        [Fact]
        public void CatalogListsEachLayerWithItsCrs()
        {
            const string xml = "<Capabilities><OperationsMetadata/><Contents><Layer><Identifier>capa</Identifier><Format>image/png</Format>" +
                "<TileMatrixSetLink><TileMatrixSet>m</TileMatrixSet></TileMatrixSetLink></Layer>" +
                "<TileMatrixSet><Identifier>m</Identifier><SupportedCRS>EPSG:25830</SupportedCRS></TileMatrixSet></Contents></Capabilities>";
            using (var server = new LocalHttpServer(u => LocalHttpServer.Text("text/xml", xml)))
            {
                var wmts = new WmtsImageProvider { ServerUrl = server.BaseUrl };
                // BuildLayerCatalog is private and reached by reflection; each key joins the layer
                // and its CRS list as "layer==>CRS;<==".
                var catalog = (IDictionary)typeof(WmtsImageProvider).GetMethod("BuildLayerCatalog", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wmts, null);
                Assert.Equal(new[] { "capa==>EPSG:25830;<==" }, catalog.Keys.Cast<string>());
            }
        }
    }
}
