/*
 * Modal prompt for one line of text, built in code: the caller sets Label and InputText, shows the
 * form, and on OK reads InputText back; Enter and Escape close it through the accept and cancel
 * buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Dialog that asks for one line of text under a label.
	/// </summary>
	public class FormInputString : Form
	{
		private readonly Label label;
		private readonly TextBox textBox;

		public FormInputString()
		{
			label = new Label { Location = new Point(10, 10), Size = new Size(300, 20) };
			textBox = new TextBox { Location = new Point(10, 32), Width = 300, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			// The buttons' DialogResult closes the modal form with that result, so no click
			// handler is needed.
			var buttonOK = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Location = new Point(124, 64), Size = new Size(90, 26) };
			var buttonCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new Point(220, 64), Size = new Size(90, 26) };
			Controls.AddRange(new Control[] { label, textBox, buttonOK, buttonCancel });
			ClientSize = new Size(320, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			Helpers.Translate(this);
		}

		public String Label
		{
			get { return label.Text; }
			set { label.Text = value; }
		}

		/// <summary>
		/// The text is kept whether OK or Cancel closed the dialog, so callers check the dialog
		/// result before using it.
		/// </summary>
		public String InputText
		{
			get { return textBox.Text; }
			set { textBox.Text = value; }
		}
	}
}
