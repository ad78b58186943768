/*
 * Runs the KML tile-server raster provider end to end against a local server that offers a tile
 * catalogue and orange 256x256 tiles under raster/orto@25830/. Settings are loaded first, then the
 * asynchronous open is awaited through a callback and an event. The tiles for a view are then
 * listed, their URLs and combined boxes are checked, and one tile is fetched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Xunit;
using ZenlaVo.Common.GeoTilesService.Catalog;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Image.StdRemoteKmlSource;
using ZenlaVo.Common.Net;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Xml;
using Resolver = ZenlaVo.Common.WindsorDependencyResolver.WindsorDependencyResolver;

namespace Tests.RasterSources
{
    public class KmlImageServerProviderTests
    {
        [Fact]
        public void OpensFromSettingsAndServesTheTilesCoveringTheView()
        {
            var catalog = new GeoTilesServiceCatalog
            {
                Layer = new List<LayerCatalog>
                {
                    new LayerCatalog { LayerName = "orto", SRID = new List<int> { 25830 }, LevelOfDetail = 20, LayerType = LayerType.Raster }
                }
            };
            string catalogXml = new XmlSerialization().Serialize(catalog);
            using (var server = new LocalHttpServer(uri =>
                uri.AbsolutePath == "/tiles/Catalog.aspx" ? LocalHttpServer.Text("text/xml", catalogXml)
                : uri.AbsolutePath.StartsWith("/tiles/raster/orto@25830/") ? LocalHttpServer.Png(256, 256, Color.Orange)
                : null))
            {
                var provider = new KmlImageServerProvider(null, new GeoTrfFactory(), new StdHttpWebRequestFactory(null), new Resolver());
                var properties = new RasterProviderProperties { Settings = new KmlServerProviderSettings() };
                ((KmlServerProviderSettings)properties.Settings).Settings.Url = server.BaseUrl + "tiles";

                // As a document loads it: settings first, then the asynchronous open must answer.
                provider.LoadSettings(properties);
                var opened = new ManualResetEvent(false);
                bool result = false;
                // The callback sets the event after storing its result. The 10 s wait makes an
                // open that never answers fail the test instead of blocking it.
                provider.OpenAsync(null, state => { result = state.Result; opened.Set(); });
                Assert.True(opened.WaitOne(10000));
                Assert.True(result);
                Assert.Equal(new[] { "orto" }, provider.Layers);

                var view = new DoubleBox(440000, 4470000, 442000, 4471500);
                TileData[] tiles = provider.GetUrlTiles("orto", view, 25830, 400, 300);

                Assert.NotEmpty(tiles);
                // Each tile URL ends in three dot-separated numbers and .img, under the layer@SRID
                // folder.
                Assert.All(tiles, tile => Assert.Matches(@"/tiles/raster/orto@25830/\d+\.\d+\.\d+\.img$", tile.Url));
                DoubleBox covered = DoubleBox.Union(tiles.Select(tile => tile.Box));
                // The union of the tile boxes must enclose the view on all four sides.
                Assert.True(covered.XMin <= view.XMin && covered.YMin <= view.YMin && covered.XMax >= view.XMax && covered.YMax >= view.YMax);
                Assert.Equal(Color.Orange.ToArgb(), LocalHttpServer.CentreColor(provider.RequestTile(tiles[0], null).ImageData).ToArgb());
            }
        }
    }
}
