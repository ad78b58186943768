/*
 * Tests the image-server raster provider against a local HTTP server. The server answers
 * imageinfo.aspx with an XML image catalogue and imageserver.aspx with a solid green PNG of the
 * requested size. The provider is opened, its layers are checked and an image is requested. The
 * last request's query is then checked for name, size, zone and box corners. The second test
 * reruns the first under a culture that uses a decimal comma.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using Xunit;
using ZenlaVo.Common.GeoDataServices;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Image.StdRemoteImageSource;
using ZenlaVo.Common.Net;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Xml;
using Resolver = ZenlaVo.Common.WindsorDependencyResolver.WindsorDependencyResolver;

namespace Tests.RasterSources
{
    public class ImageServerProviderTests
    {
        [Fact]
        public void RequestsTheBoxFromTheImageServerAndReturnsItsImage()
        {
            var images = new List<GeoDataSridInfo>
            {
                new GeoDataSridInfo { ImageName = "Orto", BoxSRID = new List<DoubleBoxSRID> { new DoubleBoxSRID(25830, new DoubleBox(-6, 36, 0, 44)) } }
            };
            // The catalogue is the serialized list of GeoDataSridInfo.
            string info = new XmlSerialization().Serialize(images);
            using (var server = new LocalHttpServer(uri =>
                uri.AbsolutePath == "/img/imageinfo.aspx" ? LocalHttpServer.Text("text/xml", info)
                : uri.AbsolutePath == "/img/imageserver.aspx" ? LocalHttpServer.Png(int.Parse(HttpUtility.ParseQueryString(uri.Query)["Width"]), int.Parse(HttpUtility.ParseQueryString(uri.Query)["Height"]), Color.Green)
                : null))
            {
                var resolver = new Resolver();
                // Both registrations are made before the provider is built; the resolver is passed
                // to it twice below.
                resolver.AddComponentInstance(typeof(IHttpWebRequestFactory), typeof(StdHttpWebRequestFactory), new StdHttpWebRequestFactory(null));
                resolver.AddComponent("RemoteImageSource", typeof(IRemoteImageSource), typeof(StdRemoteImageSource), Lifestyle.Transient);
                var provider = new ImageServerProvider(new EmptyOpenUrlProvider(), new GeoTrfFactory(), resolver, resolver);
                provider.Url = new Uri(server.BaseUrl + "img");
                Assert.True(provider.Open());
                // The catalogue name Orto is listed as ORTO.
                Assert.Equal(new[] { "ORTO" }, provider.Layers);

                var box = new DoubleBox(440000, 4470000, 441000, 4470750);
                // The layer is asked for as "orto", yet the query check below expects Name=ORTO.
                RasterData[] data = provider.RequestImage("orto", null, box, 25830, 64, 48);

                Assert.Equal(Color.Green.ToArgb(), LocalHttpServer.CentreColor(data.Single().ImageData).ToArgb());
                var query = HttpUtility.ParseQueryString(server.Requests.Last().Query);
                // Zone 30 matches the UTM zone of SRID 25830, the SRID the box is given in.
                Assert.Equal(new[] { "ORTO", "64", "48", "30" }, new[] { query["Name"], query["Width"], query["Height"], query["Zone"] });
                // The corners are checked within a range rather than for equality, and they are
                // parsed with the invariant culture, so a decimal point is expected.
                Assert.InRange(double.Parse(query["x1"], System.Globalization.CultureInfo.InvariantCulture), 440000, 440000.01);
                Assert.InRange(double.Parse(query["y2"], System.Globalization.CultureInfo.InvariantCulture), 4470750, 4470750.01);
            }
        }

        [Fact]
        public void UnderACommaCultureTheBoxIsStillSentWithDecimalPoints()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
            try
            {
                // Running the whole first test under es-ES shows the corners are still sent in
                // invariant form, since its assertions parse them with the invariant culture.
                RequestsTheBoxFromTheImageServerAndReturnsItsImage();
            }
            finally
            {
                // Restores the thread's culture so later code on this thread is unaffected.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
