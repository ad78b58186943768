// Short self-host example of the WCF data service (in production it is hosted by IIS): serves
// DinanetDataService over HTTP at the address given (default http://localhost:8733/DinanetData)
// until Enter is pressed. Clients open a project with OpenPcf and then query its layers.
using System;
using System.ServiceModel;

namespace DinanetData.WcfService.SelfHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Uri address = new Uri(args.Length > 0 ? args[0] : "http://localhost:8733/DinanetData");
            using (ServiceHost host = new ServiceHost(typeof(DinanetDataService), address))
            {
                host.AddServiceEndpoint(typeof(IDinanetDataService), new BasicHttpBinding(), "");
                host.Open();
                Console.WriteLine("DinanetDataService en {0}. Pulse Intro para terminar.", address);
                Console.ReadLine();
            }
        }
    }
}
