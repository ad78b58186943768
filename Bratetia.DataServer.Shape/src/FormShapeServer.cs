using Bratetia.Data.Server;

namespace Bratetia.DataServer.Shape
{
    /// <summary>"Propiedades" form of a shape file data server: its settings in a property grid.</summary>
    public class FormShapeServer : FrmServerProperties
    {
        public FormShapeServer(ShapeServer server) : base(server)
        {
        }
    }
}
