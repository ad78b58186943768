/*
 * Hosts a stub DinaNet data service over WCF on a free loopback port and points DinanetWCFProvider
 * at it. The tests check how layers are told apart from tables, how a box query reaches the
 * service, and what happens to an oid that was prefetched but is unknown to the service. Each test
 * opens a ServiceHost, runs the provider against it and closes the host in finally, so the port is
 * released even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.IO;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Vector.DinanetWCF;
using ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.DinanetWCF
{
    public class DinanetWCFProviderTests
    {
        // The DinaNet data service, answering on this machine: one polygon layer and one table.
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class DataService : IDinanetDataService
        {
            /// <summary>
            /// With InstanceContextMode.Single the host serves this very object, so the test can
            /// read Box after a call.
            /// </summary>
            public string Box;

            /// <summary>
            /// PROVINCIA gets entity type NONE from LayerInfo, so the provider lists it among the
            /// tables instead of the layers.
            /// </summary>
            public string[] Layers() => new[] { "RECINTO", "PROVINCIA" };
            public LayerInfo LayerInfo(string layer) => new LayerInfo
            {
                LayerName = layer,
                EntityType = layer == "RECINTO" ? "POLYGON" : "NONE",
                AttributeInfos = new[] { new ZenlaVo.Common.Vector.DinanetWCF.DinanetData.WcfService.AttributeInfo { Name = "DN_OID", TypeFullName = "System.Int64" } }
            };
            public int DataSRID(int zone) => 25800 + zone;
            public byte[] GetGeometriesByBox(string layer, double x1, double y1, double x2, double y2, DateTime dateTime)
            {
                // Records the layer and the box as received, so the test can check that the
                // provider passed the box through unchanged.
                Box = layer + " " + string.Join(" ", new[] { x1, y1, x2, y2 });
                // The ring runs over box corners and closes on its first point, so its Box equals
                // the query box.
                var ring = new DoubleLine(25830, new[] { new DoublePoint(x1, y1), new DoublePoint(x2, y1), new DoublePoint(x2, y2), new DoublePoint(x1, y1) });
                // The entity carries ID 42 and a single attribute value, 42L, matching the one
                // DN_OID attribute.
                var entity = new GeometryEntity(new DoublePolygon(25830, new[] { ring }), false, new object[] { 42L }) { ID = 42 };
                return BinaryGeometrySerializer.Write(new List<IGeometryEntity> { entity }, new List<int> { 0 });
            }
            public void OpenPcf(string pcf) { }
            public void ClosePcf() { }
            public Extension GetExtension(string layer, Dictionary<string, string> filter, DateTime dateTime) => null;
            public byte[] GetGeometriesByOids(string layer, long[] oids, DateTime dateTime) => null;
            public byte[] GetGeometriesByFilter(string layer, Dictionary<string, string> filter, DateTime dateTime) => null;
            public byte[] GetAttributesByFilter(string layer, Dictionary<string, string> filter, DateTime dateTime) => null;
            public byte[] GetAttributesByOids(string layer, long[] oids, DateTime dateTime) => null;
        }

        [Fact]
        public void RemoteServiceLayersAndGeometriesAreReadThroughTheConfiguredChannel()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped at once so
            // the service host can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var service = new DataService();
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(IDinanetDataService), new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue },
                "http://127.0.0.1:" + port + "/dinanet/service.svc");
            host.Open();
            try
            {
                var provider = new DinanetWCFProvider(null, new GeoTrfFactory(), new WindsorDependencyResolver(), null, new DefaultPreferencesManager());
                // The provider gets the base address and reaches the endpoint that the host serves
                // at service.svc below it.
                provider.Url = new Uri("http://127.0.0.1:" + port + "/dinanet");
                // Allowed is static, so setting it affects every provider in the process.
                DinanetWCFProvider.Allowed = false; // checked for .pcf files only
                Assert.True(provider.Open());

                Assert.Equal(new[] { "RECINTO" }, provider.Layers);
                Assert.Equal(new[] { "PROVINCIA" }, provider.Tables);
                // The lower-case name finds RECINTO, so this lookup does not depend on case.
                Assert.Equal(GeometryType.Polygon, provider.GetMetadata("recinto").EntityType);

                var box = new DoubleBox(440000, 4470000, 441000, 4471000);
                var entities = provider.GetGeometries("RECINTO", 25830, box, null);
                // The doubles are whole numbers and print without decimals, which gives this exact
                // string.
                Assert.Equal("RECINTO 440000 4470000 441000 4471000", service.Box);
                Assert.Equal(42, entities.Single().ID);
                // The stub built the ring from the query box, so the polygon's Box equals it.
                Assert.Equal(box, entities[0].Shape.Box);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void AnOidTheServiceDidNotReturnGivesNoGeometryWhenAskedForByItsCode()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var host = new ServiceHost(new DataService());
            host.AddServiceEndpoint(typeof(IDinanetDataService), new BasicHttpBinding(), "http://127.0.0.1:" + port + "/dinanet/service.svc");
            host.Open();
            try
            {
                var provider = new DinanetWCFProvider(null, new GeoTrfFactory(), new WindsorDependencyResolver(), null, new DefaultPreferencesManager());
                provider.Url = new Uri("http://127.0.0.1:" + port + "/dinanet");
                DinanetWCFProvider.Allowed = false;
                Assert.True(provider.Open());

                // The prefetch caches an empty entity for oid 7, which the service does not know.
                var date = new DateTime(2020, 3, 1);
                // The stub returns null from GetAttributesByOids for every request.
                provider.PrefetchAttributes("RECINTO", "DN_OID", new List<long> { 7 }, date);
                var criteria = new Dictionary<string, string> { { "DN_OID", "7" } };
                // Asking by code for oid 7 must yield an empty list, so there is no geometry to
                // transform to SRID 4258.
                Assert.Empty(provider.GetTransformedGeometries("RECINTO", 4258, criteria, date));
            }
            finally
            {
                host.Close();
            }
        }
    }
}
