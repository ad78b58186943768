/*
 * Modal dialog with a single masked box for a password, read through Pwd once it closes with
 * Aceptar or Cancelar, by button, Enter or Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.Preferences
{
	/// <summary>
	/// Pide la clave de las preferencias del usuario; vacía, se usa la clave estándar del usuario.
	/// </summary>
	internal class FrmSetDinaNetPwd : Form
	{
		private TextBox txtPwd;

		public FrmSetDinaNetPwd()
		{
			Label label1 = new Label { Text = "Clave", Location = new Point(3, 12), AutoSize = true };
			this.txtPwd = new TextBox { Location = new Point(0x37, 12), Size = new Size(220, 20), PasswordChar = '*', TabIndex = 0 };
			Button btnOk = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Location = new Point(0x37, 48), TabIndex = 1 };
			Button btnCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new Point(0xb4, 48), TabIndex = 2 };
			base.Controls.AddRange(new Control[] { label1, this.txtPwd, btnOk, btnCancel });
			this.AcceptButton = btnOk;
			this.CancelButton = btnCancel;
			base.ClientSize = new Size(290, 84);
			base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Clave de usuario";
		}

		public string Pwd
		{
			// An empty box becomes null, so callers test for null rather than "" to know nothing
			// was typed; any other text, spaces included, is returned as it is.
			get { return this.txtPwd.Text.Length == 0 ? null : this.txtPwd.Text; }
		}
	}
}
