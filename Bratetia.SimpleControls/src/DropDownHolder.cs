using System;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Borderless form that shows an editor's drop-down control; it hides itself when it loses
	/// the focus or on Escape, which ends EditorServiceProvider.DropDownControl.
	/// </summary>
	internal class DropDownHolder : Form
	{
		public DropDownHolder()
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.KeyPreview = true;
		}

		/// <summary>
		/// Puts ctl in the holder, replacing any earlier control, and sizes the holder to it.
		/// </summary>
		public void SetControl(Control ctl)
		{
			this.Controls.Clear();
			this.ClientSize = ctl.Size;
			ctl.Dock = DockStyle.Fill;
			this.Controls.Add(ctl);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			this.Hide();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.Escape)
				this.Hide();
		}
	}
}
