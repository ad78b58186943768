/*
 * A dialog that asks for an Access .mdb file path and an optional password. The browse button
 * fills the path from an open-file prompt. The OK and Cancel buttons end the modal dialog through
 * their DialogResult values. A caller can seed MDbFile and Password before showing the dialog and
 * reads both back after it closes; nothing here checks that the file exists.
 */
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.WinForms;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Data.DataSourceProviders
{
	/// <summary>
	/// Dialog that asks for the Access (.mdb) file of a data source and its optional password.
	/// </summary>
	public class FormSelectAccessDatabase : Form
	{
		private static string MSG_MdbFile = "Base de datos Access";
		private static string MSG_Password = "Contraseña";

		static FormSelectAccessDatabase()
		{
			// A static constructor runs before the first instance is built, so the constructor
			// always reads the MSG_ fields after this call.
			Helpers.TranslateMessages<FormSelectAccessDatabase>();
		}

		private readonly TextBox textMdbFile;
		private readonly TextBox textPassword;

		public FormSelectAccessDatabase()
		{
			var labelMdbFile = new Label { Text = MSG_MdbFile, Location = new Point(8, 10), AutoSize = true };
			textMdbFile = new TextBox { Location = new Point(8, 28), Width = 300, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			var buttonBrowse = new Button { Text = "...", Location = new Point(314, 27), Size = new Size(30, 22), Anchor = AnchorStyles.Top | AnchorStyles.Right };
			buttonBrowse.Click += (sender, e) =>
			{
				// A null result leaves whatever path is already typed in the box.
				string file = Util.GetOpenFile(MSG_MdbFile, "*.mdb");
				if (file != null)
					textMdbFile.Text = file;
			};
			var labelPassword = new Label { Text = MSG_Password, Location = new Point(8, 58), AutoSize = true };
			// The password is masked with the system character and is kept only in this text box.
			textPassword = new TextBox { Location = new Point(8, 76), Width = 336, UseSystemPasswordChar = true, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			// Setting DialogResult on the button closes a modal dialog with that result, so no
			// click handler is needed.
			var buttonOK = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Location = new Point(158, 112), Size = new Size(90, 26), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var buttonCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new Point(254, 112), Size = new Size(90, 26), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

			Controls.AddRange(new Control[] { labelMdbFile, textMdbFile, buttonBrowse, labelPassword, textPassword, buttonOK, buttonCancel });
			ClientSize = new Size(352, 146);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			// Enter triggers OK and Esc triggers Cancel.
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			Text = MSG_MdbFile;
			// This runs last, once every control and the title are in place.
			Helpers.Translate(this);
		}

		/// <summary>
		/// This passes straight through to the text box, so a value set before showing becomes the
		/// initial text.
		/// </summary>
		public string MDbFile
		{
			get { return textMdbFile.Text; }
			set { textMdbFile.Text = value; }
		}

		public string Password
		{
			get { return textPassword.Text; }
			set { textPassword.Text = value; }
		}
	}
}
