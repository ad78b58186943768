using System.Windows.Forms;

namespace Bratetia.Data
{
    /// <summary>Asks the user for the credentials of a connection.</summary>
    public interface IQueryPasswords
    {
        DialogResult QueryPassword(string tipoConexion, string nombreUbicacion, ref string usuario, ref string password);
    }
}
