/*
 * Tests KmlVectorServerProvider against a tile server run on this machine by an HttpListener, and
 * against a request factory that refuses to create requests. The first test starts a background
 * thread that answers any path ending in /Catalog.aspx with the XML catalog, any path under
 * /kml/vector/POZOS@25830/ with base64 text of one serialized point, and anything else with 404,
 * recording each path it sees. The provider then opens, lists layers and fetches geometries for a
 * box, and the test checks the point and the tile path it asked for. The second test checks that
 * RequestTile still calls back when no request can be made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.GeoTilesService.Catalog;
using ZenlaVo.Common.IO;
using ZenlaVo.Common.Net;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.StdRemoteKmlSource;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.StdRemoteKmlSource
{
    public class KmlVectorServerProviderTests
    {
        [Fact]
        public void CatalogLayersAndTileGeometriesAreReadFromTheServer()
        {
            // Binding to port 0 lets the system pick an unused port; the listener is stopped at
            // once so the HttpListener below can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/kml";
            free.Stop();

            // The tile server on this machine: its catalog, and every tile of the layer holding one
            // point, as base64 text of the binary geometry stream. Anything else is not found.
            var catalog = new GeoTilesServiceCatalog();
            // LevelOfDetail 10 is the level the last assertion expects as the "10." prefix of the
            // tile name.
            catalog.Layer.Add(new LayerCatalog { LayerName = "POZOS", LayerType = LayerType.Vector, GeometryType = GeometryType.Point, LevelOfDetail = 10, SRID = { 25830 } });
            // A single point with ID 7, inside the box asked for below (440000–441000 by
            // 4470000–4471000).
            var tile = new List<IGeometryEntity> { new GeometryEntity(new DoublePoint(25830, 440500, 4470500), false, new object[0]) { ID = 7 } };
            // Filled by the server thread and read by the test thread, so the server adds to it
            // under a lock.
            var requested = new List<string>();
            var listener = new HttpListener();
            // HttpListener prefixes must end with a slash.
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once the listener is closed, GetContext throws HttpListenerException and the
                    // thread returns.
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    lock (requested) requested.Add(path);
                    if (path.EndsWith("/Catalog.aspx"))
                        new XmlSerializer(typeof(GeoTilesServiceCatalog)).Serialize(context.Response.OutputStream, catalog);
                    else if (path.StartsWith("/kml/vector/POZOS@25830/"))
                    {
                        // Every tile under the layer gets the same body, whatever its level and
                        // indices.
                        byte[] body = Encoding.UTF8.GetBytes(Convert.ToBase64String(BinaryGeometrySerializer.Write(tile, null)));
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    // Closing the response sends it; on the 404 branch no body is written.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                var provider = new KmlVectorServerProvider(null, new GeoTrfFactory(), new WindsorDependencyResolver(), new StdHttpWebRequestFactory(new StdWebProxyFactory(null)));
                provider.Url = new Uri(url);
                Assert.True(provider.Open());
                Assert.Equal(new[] { "POZOS" }, provider.Layers);

                var points = provider.GetGeometries("POZOS", 25830, new DoubleBox(440000, 4470000, 441000, 4471000), null);

                var point = (DoublePoint)points.Single().Shape;
                Assert.Equal(7, points[0].ID);
                Assert.Equal(440500, point.X);
                Assert.Contains(requested, p => p.StartsWith("/kml/vector/POZOS@25830/10.") && p.EndsWith(".gzip"));
            }
            finally
            {
                // Closing the listener also ends the server thread through the exception caught
                // above.
                listener.Close();
            }
        }

        [Fact]
        public void TileRequestEndsWhenNoRequestCanBeCreated()
        {
            // Internet access is turned off, so the factory refuses to create the tile request.
            var factory = new StdHttpWebRequestFactory(new StdWebProxyFactory(null)) { AllowCreate = false };
            var provider = new KmlVectorServerProvider(null, new GeoTrfFactory(), new WindsorDependencyResolver(), factory);
            VectorData data = null;
            // The request runs on its own thread so that the timed Join can fail the test instead
            // of hanging it; the callback stores what it receives.
            var request = new Thread(() => provider.RequestTile(new TileData { Url = "http://127.0.0.1/kml/vector/POZOS@25830/10.1.1.gzip" }, "tile", d => data = d)) { IsBackground = true };
            request.Start();

            Assert.True(request.Join(10000));
            // The callback still arrives with the user data passed in and an empty geometry list.
            Assert.Equal("tile", data.UserData);
            Assert.Empty(data.Geometries);
        }
    }
}
