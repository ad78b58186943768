namespace Internals
{
  partial class LoginForm
  {
    private void InitializeComponent()
    {
      this.pnlControlesPassword = new System.Windows.Forms.Panel();
      this.lblUsuario = new System.Windows.Forms.Label();
      this.tbUsuario = new System.Windows.Forms.TextBox();
      this.lblPassword = new System.Windows.Forms.Label();
      this.tbPassword = new System.Windows.Forms.TextBox();
      this.btnOk = new Bratetia.SimpleControls.Button();
      this.btnCancelar = new Bratetia.SimpleControls.Button();
      this.pnlControlesPassword.SuspendLayout();
      this.SuspendLayout();
      this.lblUsuario.Location = new System.Drawing.Point(8, 12);
      this.lblUsuario.Size = new System.Drawing.Size(80, 20);
      this.lblUsuario.Text = "Usuario";
      this.tbUsuario.Location = new System.Drawing.Point(96, 10);
      this.tbUsuario.Size = new System.Drawing.Size(180, 20);
      this.lblPassword.Location = new System.Drawing.Point(8, 40);
      this.lblPassword.Size = new System.Drawing.Size(80, 20);
      this.lblPassword.Text = "Password";
      this.tbPassword.Location = new System.Drawing.Point(96, 38);
      this.tbPassword.Size = new System.Drawing.Size(180, 20);
      this.tbPassword.UseSystemPasswordChar = true;
      this.pnlControlesPassword.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblUsuario, this.tbUsuario, this.lblPassword, this.tbPassword });
      this.pnlControlesPassword.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnlControlesPassword.Size = new System.Drawing.Size(290, 68);
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOk.Location = new System.Drawing.Point(120, 76);
      this.btnOk.Size = new System.Drawing.Size(75, 23);
      this.btnOk.Text = "Aceptar";
      this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancelar.Location = new System.Drawing.Point(201, 76);
      this.btnCancelar.Size = new System.Drawing.Size(75, 23);
      this.btnCancelar.Text = "Cancelar";
      this.AcceptButton = this.btnOk;
      this.CancelButton = this.btnCancelar;
      this.ClientSize = new System.Drawing.Size(290, 108);
      this.Controls.AddRange(new System.Windows.Forms.Control[] { this.btnOk, this.btnCancelar, this.pnlControlesPassword });
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "LoginForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.pnlControlesPassword.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
