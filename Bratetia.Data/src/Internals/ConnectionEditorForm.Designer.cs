using System.Windows.Forms;

namespace Internals
{
    internal partial class ConnectionEditorForm
    {
        private void InitializeComponent()
        {
            this.labelConnectionString = new Label();
            this.connectionStringBox = new TextBox();
            this.labelServerAlias = new Label();
            this.serverAliasBox = new TextBox();
            this.labelDescription = new Label();
            this.descriptionBox = new TextBox();
            this.panelButtons = new Panel();
            this.buttonBuild = new Bratetia.SimpleControls.Button();
            this.buttonOk = new Bratetia.SimpleControls.Button();
            this.buttonCancel = new Bratetia.SimpleControls.Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            this.labelConnectionString.Location = new System.Drawing.Point(8, 8);
            this.labelConnectionString.Size = new System.Drawing.Size(140, 20);
            this.labelConnectionString.Text = "Cadena de conexión";
            this.connectionStringBox.Location = new System.Drawing.Point(150, 6);
            this.connectionStringBox.Size = new System.Drawing.Size(300, 20);
            this.labelServerAlias.Location = new System.Drawing.Point(8, 36);
            this.labelServerAlias.Size = new System.Drawing.Size(140, 20);
            this.labelServerAlias.Text = "Nombre corto";
            this.serverAliasBox.Location = new System.Drawing.Point(150, 34);
            this.serverAliasBox.Size = new System.Drawing.Size(300, 20);
            this.labelDescription.Location = new System.Drawing.Point(8, 64);
            this.labelDescription.Size = new System.Drawing.Size(140, 20);
            this.labelDescription.Text = "Descripción";
            this.descriptionBox.Location = new System.Drawing.Point(150, 62);
            this.descriptionBox.Size = new System.Drawing.Size(300, 20);
            this.buttonBuild.Location = new System.Drawing.Point(8, 6);
            this.buttonBuild.Size = new System.Drawing.Size(75, 23);
            this.buttonBuild.Text = "Editar";
            this.buttonBuild.Click += new System.EventHandler(this.buttonBuild_Click);
            this.buttonOk.Location = new System.Drawing.Point(294, 6);
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.Text = "Aceptar";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(375, 6);
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.Text = "Cancelar";
            this.panelButtons.Controls.AddRange(new Control[] { this.buttonBuild, this.buttonOk, this.buttonCancel });
            this.panelButtons.Dock = DockStyle.Bottom;
            this.panelButtons.Size = new System.Drawing.Size(460, 36);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(460, 128);
            this.Controls.AddRange(new Control[] { this.labelConnectionString, this.connectionStringBox, this.labelServerAlias, this.serverAliasBox, this.labelDescription, this.descriptionBox, this.panelButtons });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ConnectionEditorForm";
            this.Text = "Conexión OleDb";
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>Edits the connection string with its own editor.</summary>
        private void buttonBuild_Click(object sender, System.EventArgs e)
        {
            Bratetia.Data.OleDbConnectionString connection = new Bratetia.Data.OleDbConnectionString(connectionStringBox.Text);
            connection.EditarAtributos();
            connectionStringBox.Text = connection.ConnectionString;
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            database.ConnectionString = new Bratetia.Data.OleDbConnectionString(connectionStringBox.Text);
            database.ServerAlias = serverAliasBox.Text;
            database.Description = descriptionBox.Text;
            DialogResult = DialogResult.OK;
        }
    }
}
