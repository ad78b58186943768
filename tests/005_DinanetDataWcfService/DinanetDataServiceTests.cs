using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using DinanetData.WcfService;
using Xunit;

namespace Tests.DinanetDataWcfService
{
    public class DinanetDataServiceTests
    {
        [Fact]
        public void SelfHostedServiceAnswersOverHttp()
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
