using Bratetia.Data.Server;

namespace Bratetia.DataServer.Croquis
{
    /// <summary>"Propiedades" form of a Croquis data server: its settings in a property grid.</summary>
    public class FrmCroquisServer : FrmServerProperties
    {
        public FrmCroquisServer(CroquisServer server) : base(server)
        {
        }
    }
}
