/*
 * Tests the WMS provider against a local server. The server answers GetCapabilities with a fixed
 * WMS 1.3.0 document, GetMap with a yellow PNG of the requested size, and anything else with a
 * 404. The first test checks that layers are listed by title and that GetMap carries the layer's
 * name, PNG format, CRS, size and a latitude-first box. The second test removes the CRS codes and
 * expects no extent.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Web;
using Tests.DinaMap;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Image.StdRemoteWmsSource;
using ZenlaVo.Common.Net;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using Resolver = ZenlaVo.Common.WindsorDependencyResolver.WindsorDependencyResolver;

namespace Tests.RasterSources
{
    public class WmsProviderTests
    {
        /// <summary>
        /// One named layer, orto, titled Ortofoto, sits inside an unnamed root that lists two CRS
        /// codes; GetMap lists JPEG and PNG formats.
        /// </summary>
        private const string Capabilities =
            "<WMS_Capabilities version=\"1.3.0\" xmlns=\"http://www.opengis.net/wms\"><Service><Name>WMS</Name></Service>" +
            "<Capability><Request><GetMap><Format>image/jpeg</Format><Format>image/png</Format></GetMap></Request>" +
            "<Layer><Title>Raiz</Title><CRS>EPSG:25830</CRS><CRS>EPSG:4326</CRS>" +
            "<Layer><Name>orto</Name><Title>Ortofoto</Title></Layer></Layer></Capability></WMS_Capabilities>";

        [Fact]
        public void GetMapAsksForTheBoxInTheLayersCrsAndReturnsThePng()
        {
            using (var server = new LocalHttpServer(uri =>
            {
                var query = HttpUtility.ParseQueryString(uri.Query);
                // Chooses the answer by the request parameter's value.
                return query["request"] == "GetCapabilities" ? LocalHttpServer.Text("text/xml", Capabilities)
                    : query["request"] == "GetMap" ? LocalHttpServer.Png(int.Parse(query["width"]), int.Parse(query["height"]), Color.Yellow)
                    : null;
            }))
            {
                var provider = new WmsProvider(null, new StdHttpWebRequestFactory(null), new GeoTrfFactory(), new RecordingLogger(), new Resolver());
                provider.Url = new Uri(server.BaseUrl + "wms");
                Assert.True(provider.Open());
                // Layers are listed by title, not by name.
                Assert.Equal(new[] { "Ortofoto" }, provider.Layers);

                // The image is asked for by title; the query check below expects the name orto.
                RasterData[] data = provider.RequestImage("Ortofoto", null, new DoubleBox(-3.75, 40.25, -3.5, 40.5), 4326, 80, 60);

                Assert.Equal(Color.Yellow.ToArgb(), LocalHttpServer.CentreColor(data.Single().ImageData).ToArgb());
                var getMap = HttpUtility.ParseQueryString(server.Requests.Last().Query);
                Assert.Equal("/wms", server.Requests.Last().AbsolutePath);
                // image/png is expected even though image/jpeg is listed first.
                Assert.Equal(new[] { "1.3.0", "orto", "image/png", "EPSG:4326", "80", "60" },
                    new[] { getMap["version"], getMap["layers"], getMap["format"], getMap["crs"], getMap["width"], getMap["height"] });
                // WMS 1.3.0 gives geographic boxes latitude first.
                Assert.Equal("40.25,-3.75,40.5,-3.5", getMap["bbox"]);
            }
        }

        [Fact]
        public void AServiceWithoutCrsCodesHasNoExtent()
        {
            // Removes both CRS elements, so no layer declares any CRS.
            string capabilities = Capabilities.Replace("<CRS>EPSG:25830</CRS><CRS>EPSG:4326</CRS>", "");
            using (var server = new LocalHttpServer(uri =>
                HttpUtility.ParseQueryString(uri.Query)["request"] == "GetCapabilities" ? LocalHttpServer.Text("text/xml", capabilities) : null))
            {
                var provider = new WmsProvider(null, new StdHttpWebRequestFactory(null), new GeoTrfFactory(), new RecordingLogger(), new Resolver());
                provider.Url = new Uri(server.BaseUrl + "wms");
                Assert.True(provider.Open());

                // The extent comes back as null rather than as an exception.
                Assert.Null(provider.GetExtension("Ortofoto", 25830));
            }
        }
    }
}
