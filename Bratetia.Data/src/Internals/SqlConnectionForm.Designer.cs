using System.Windows.Forms;

namespace Internals {
  internal partial class SqlConnectionForm {
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.label6 = new Label();
      this.aliasTextBox = new TextBox();
      this.label1 = new Label();
      this.serverTextBox = new TextBox();
      this.label2 = new Label();
      this.databaseTextBox = new TextBox();
      this.integratedSecurityCheckBox = new CheckBox();
      this.label3 = new Label();
      this.userTextBox = new TextBox();
      this.label4 = new Label();
      this.passwordTextBox = new TextBox();
      this.storePasswordCheckBox = new CheckBox();
      this.label5 = new Label();
      this.descriptionTextBox = new TextBox();
      this.enabledCheckBox = new CheckBox();
      this.button1 = new Bratetia.SimpleControls.Button();
      this.button2 = new Bratetia.SimpleControls.Button();
      this.SuspendLayout();
      Label[] labels = { label6, label1, label2, label3, label4, label5 };
      string[] texts = { "Nombre corto", "Servidor de la BD", "Base de datos", "Usuario", "Password", "Descripción" };
      TextBox[] boxes = { aliasTextBox, serverTextBox, databaseTextBox, userTextBox, passwordTextBox, descriptionTextBox };
      for (int i = 0; i < labels.Length; i++) {
        labels[i].Location = new System.Drawing.Point(8, 10 + i * 28);
        labels[i].Size = new System.Drawing.Size(120, 20);
        labels[i].Text = texts[i];
        boxes[i].Location = new System.Drawing.Point(130, 8 + i * 28);
        boxes[i].Size = new System.Drawing.Size(220, 20);
      }
      this.passwordTextBox.UseSystemPasswordChar = true;
      this.integratedSecurityCheckBox.Location = new System.Drawing.Point(8, 178);
      this.integratedSecurityCheckBox.Size = new System.Drawing.Size(200, 20);
      this.integratedSecurityCheckBox.Text = "Seguridad integrada";
      this.storePasswordCheckBox.Location = new System.Drawing.Point(8, 202);
      this.storePasswordCheckBox.Size = new System.Drawing.Size(200, 20);
      this.storePasswordCheckBox.Text = "Almacenar el password";
      this.enabledCheckBox.Location = new System.Drawing.Point(8, 226);
      this.enabledCheckBox.Size = new System.Drawing.Size(200, 20);
      this.enabledCheckBox.Text = "Habilitado";
      this.button1.Location = new System.Drawing.Point(194, 256);
      this.button1.Size = new System.Drawing.Size(75, 23);
      this.button1.Text = "Aceptar";
      this.button1.Click += new System.EventHandler(this.button1_Click);
      this.button2.DialogResult = DialogResult.Cancel;
      this.button2.Location = new System.Drawing.Point(275, 256);
      this.button2.Size = new System.Drawing.Size(75, 23);
      this.button2.Text = "Cancelar";
      this.AcceptButton = this.button1;
      this.CancelButton = this.button2;
      this.ClientSize = new System.Drawing.Size(360, 290);
      this.Controls.AddRange(new Control[] { label6, aliasTextBox, label1, serverTextBox, label2, databaseTextBox, label3, userTextBox, label4, passwordTextBox, label5, descriptionTextBox, integratedSecurityCheckBox, storePasswordCheckBox, enabledCheckBox, button1, button2 });
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.Name = "SqlConnectionForm";
      this.Text = "Conexión SQL Server";
      this.ResumeLayout(false);
    }

    /// <summary>Writes the fields back into the database edited.</summary>
    private void button1_Click(object sender, System.EventArgs e) {
      dataBase.UseIntegratedSecurity = integratedSecurityCheckBox.Checked;
      dataBase.ServerBD = serverTextBox.Text;
      dataBase.ServerAlias = aliasTextBox.Text;
      dataBase.DB = databaseTextBox.Text;
      dataBase.User = userTextBox.Text;
      dataBase.Password = passwordTextBox.Text;
      dataBase.StorePassword = storePasswordCheckBox.Checked;
      dataBase.Description = descriptionTextBox.Text;
      dataBase.Enabled = enabledCheckBox.Checked;
      DialogResult = DialogResult.OK;
    }
  }
}
