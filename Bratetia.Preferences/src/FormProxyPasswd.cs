/*
 * Modal dialog asking for a proxy user name and password, the password masked while typed; Usuario
 * can be preset before showing it, and both fields are read back after it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.Preferences
{
	/// <summary>
	/// Pide el usuario y la clave del proxy.
	/// </summary>
	internal class FormProxyPasswd : Form
	{
		private TextBox txtUsuario;
		private TextBox txtPassword;

		public FormProxyPasswd()
		{
			Label label1 = new Label { Text = "Usuario", Location = new Point(3, 12), AutoSize = true };
			Label label2 = new Label { Text = "Clave", Location = new Point(3, 44), AutoSize = true };
			// The tab order runs user, password, Aceptar, Cancelar, so typing flows from one box
			// to the next.
			this.txtUsuario = new TextBox { Location = new Point(0x37, 12), Size = new Size(220, 20), TabIndex = 0 };
			this.txtPassword = new TextBox { Location = new Point(0x37, 44), Size = new Size(220, 20), PasswordChar = '*', TabIndex = 1 };
			Button btnOk = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Location = new Point(0x37, 80), TabIndex = 2 };
			Button btnCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new Point(0xb4, 80), TabIndex = 3 };
			base.Controls.AddRange(new Control[] { label1, label2, this.txtUsuario, this.txtPassword, btnOk, btnCancel });
			// Enter closes the dialog as OK and Escape as Cancel, because both buttons carry a
			// DialogResult.
			this.AcceptButton = btnOk;
			this.CancelButton = btnCancel;
			base.ClientSize = new Size(290, 116);
			base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Usuario del proxy";
		}

		public string Usuario
		{
			get { return this.txtUsuario.Text; }
			set { this.txtUsuario.Text = value; }
		}

		/// <summary>
		/// Read-only, unlike Usuario: the password box cannot be preset from outside.
		/// </summary>
		public string Password
		{
			get { return this.txtPassword.Text; }
		}
	}
}
