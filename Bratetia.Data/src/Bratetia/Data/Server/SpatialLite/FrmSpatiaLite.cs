using Bratetia.Data.Server;

namespace Bratetia.Data.Server.SpatialLite
{
    /// <summary>"Propiedades" form of a SpatiaLite data server: its settings in a property grid.</summary>
    public class FrmSpatiaLite : FrmServerProperties
    {
        public FrmSpatiaLite(SpatialLiteDataBase server) : base(server)
        {
        }
    }
}
