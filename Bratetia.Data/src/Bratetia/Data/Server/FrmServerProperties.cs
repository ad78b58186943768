/*
 * Shows any server object's public properties in a property grid that edits the object directly,
 * with one OK button that closes the dialog.
 */
using System.Windows.Forms;

namespace Bratetia.Data.Server
{
    /// <summary>"Propiedades" form of a data server: its settings in a property grid.</summary>
    public class FrmServerProperties : Form
    {
        public FrmServerProperties(object server)
        {
            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.SelectedObject = server;
            Bratetia.SimpleControls.Button ok = new Bratetia.SimpleControls.Button();
            ok.Text = "Aceptar";
            ok.DialogResult = DialogResult.OK;
            ok.Dock = DockStyle.Bottom;
            // The button is added last so that it docks first, leaving the grid to fill the space
            // above it.
            Controls.Add(grid);
            Controls.Add(ok);
            AcceptButton = ok;
            Text = "Propiedades";
            ClientSize = new System.Drawing.Size(400, 360);
            Bratetia.Globalization.Translator.T(this);
        }
    }
}
