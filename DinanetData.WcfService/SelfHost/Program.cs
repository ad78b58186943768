// Short self-host example of the WCF data service (in production it is hosted by IIS): serves
// DinanetDataService over HTTP until Enter is pressed (or, started by the DinanetWCF vector provider, until
// that provider ends the process). The argument is either the address (default
// http://localhost:8733/DinanetData) or the GUID the provider passes, which gives the address the provider
// connects to: http://localhost:8080/DinanetDataWcf/<guid>. Clients open a project with OpenPcf and then
// query its layers; the data servers that project files name are loaded first, so the service finds them.
using System;
using System.ServiceModel;

namespace DinanetData.WcfService.SelfHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Guid addressId;
            string argument = args.Length > 0 ? args[0] : "http://localhost:8733/DinanetData";
            bool startedByProvider = Guid.TryParse(argument, out addressId);
            Uri address = startedByProvider ? new Uri("http://localhost:8080/DinanetDataWcf/" + addressId) : new Uri(argument);
            Type[] dataServers = { typeof(Bratetia.DataServer.Croquis.CroquisServer), typeof(Bratetia.DataServer.Shape.ShapeServer), typeof(Bratetia.DataServer.WKT.WKTServer) };
            using (ServiceHost host = new ServiceHost(typeof(DinanetDataService), address))
            {
                host.AddServiceEndpoint(typeof(IDinanetDataService), new BasicHttpBinding(), "");
                host.Open();
                foreach (Type dataServer in dataServers)
                    Console.WriteLine("Servidor de datos: {0}", dataServer.Assembly.GetName().Name);
                Console.WriteLine("DinanetDataService en {0}. Pulse Intro para terminar.", address);
                if (startedByProvider)
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                Console.ReadLine();
            }
        }
    }
}
