using Bratetia.Data.Server;

namespace Bratetia.DataServer.WKT
{
    /// <summary>"Propiedades" form of a WKT data server: its settings in a property grid.</summary>
    public class FrmWKTServer : FrmServerProperties
    {
        public FrmWKTServer(WKTServer server) : base(server)
        {
        }
    }
}
