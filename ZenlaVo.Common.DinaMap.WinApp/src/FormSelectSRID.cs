namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Geometry;

	/// <summary>
	/// Asks for a coordinate system among those the program knows.
	/// </summary>
	public class FormSelectSRID : Form, ISelectSRID
	{
		private static string MSG_Title = "Sistema de coordenadas";

		static FormSelectSRID()
		{
			Helpers.TranslateMessages<FormSelectSRID>();
		}

		private readonly ComboBox comboSRID = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };

		public FormSelectSRID()
		{
			// Listed at once (a data source fills the list only once shown), so Select can preselect.
			foreach (Srid srid in Enum.GetValues(typeof(Srid)))
				comboSRID.Items.Add(srid);
			Controls.Add(OkCancelPanel.Create(this));
			Controls.Add(comboSRID);
			Text = MSG_Title;
			ClientSize = new Size(320, 60);
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
		}

		public Srid SRID { get; set; }

		/// <summary>
		/// True when the user accepts; SRID then holds the chosen system.
		/// </summary>
		public bool Select()
		{
			comboSRID.SelectedItem = SRID;
			if (ShowDialog() != DialogResult.OK || comboSRID.SelectedItem == null)
				return false;
			SRID = (Srid)comboSRID.SelectedItem;
			return true;
		}
	}

	/// <summary>
	/// The accept and cancel buttons of the program's dialogs, docked at their foot.
	/// </summary>
	internal static class OkCancelPanel
	{
		private static string MSG_Accept = "Aceptar";
		private static string MSG_Cancel = "Cancelar";

		static OkCancelPanel()
		{
			Helpers.TranslateMessages(typeof(OkCancelPanel));
		}

		public static Control Create(Form form)
		{
			var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
			var buttonCancel = new Button { Text = MSG_Cancel, DialogResult = DialogResult.Cancel };
			var buttonAccept = new Button { Text = MSG_Accept, DialogResult = DialogResult.OK };
			panel.Controls.Add(buttonCancel);
			panel.Controls.Add(buttonAccept);
			form.AcceptButton = buttonAccept;
			form.CancelButton = buttonCancel;
			return panel;
		}
	}
}
