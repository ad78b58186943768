using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using DinanetData.WcfService;
using Xunit;

namespace Tests.DinanetDataWcfService
{
    public class DinanetDataServiceTests
    {
        [Fact]
        public void SelfHostedServiceAnswersOverHttp()
        {
            // Mono's WCF channels leave a completed TransactionScope as the ambient one of the thread
            // that opens them, so the service is used on a thread of its own that ends with the test.
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try { UseSelfHostedService(); }
                catch (Exception e) { failure = e; }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
                throw failure;
        }

        private static void UseSelfHostedService()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Uri address = new Uri("http://localhost:" + port + "/DinanetData");
            using (ServiceHost host = new ServiceHost(typeof(DinanetDataService), address))
            {
                host.AddServiceEndpoint(typeof(IDinanetDataService), new BasicHttpBinding(), "");
                host.Open();
                ChannelFactory<IDinanetDataService> factory = new ChannelFactory<IDinanetDataService>(new BasicHttpBinding(), new EndpointAddress(address));
                IDinanetDataService service = factory.CreateChannel();

                Assert.Equal(4326, service.DataSRID(28));
                Assert.Empty(service.Layers());
                factory.Close();
            }
        }
    }
}
