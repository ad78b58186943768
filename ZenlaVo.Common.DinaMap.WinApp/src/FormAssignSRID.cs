namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Geometry;
	using ZenlaVo.Common.Vector.Sources;

	/// <summary>
	/// Asks for the coordinate system of files that state none and writes it beside each file
	/// (its .prj), where the providers read it.
	/// </summary>
	public class FormAssignSRID : Form
	{
		private static string MSG_Title = "Asignar sistema de coordenadas";
		private static string MSG_File = "Archivo";
		private static string MSG_SRID = "Sistema de coordenadas";

		static FormAssignSRID()
		{
			Helpers.TranslateMessages<FormAssignSRID>();
		}

		private readonly ComboBox comboShared = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
		private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
		private readonly DataGridViewComboBoxColumn columnSRID = new DataGridViewComboBoxColumn { DataSource = Enum.GetValues(typeof(Srid)), ValueType = typeof(Srid), Width = 200 };

		public FormAssignSRID(IApp app)
		{
			comboShared.DataSource = Enum.GetValues(typeof(Srid));
			columnSRID.HeaderText = MSG_SRID;
			grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = MSG_File, ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
			grid.Columns.Add(columnSRID);
			// The system chosen above goes to every file.
			comboShared.SelectedIndexChanged += delegate
			{
				foreach (DataGridViewRow row in grid.Rows)
					row.Cells[1].Value = comboShared.SelectedItem;
			};
			Controls.Add(grid);
			Controls.Add(comboShared);
			Controls.Add(OkCancelPanel.Create(this));
			Text = MSG_Title;
			Icon = app.Icon as Icon;
			ClientSize = new Size(560, 300);
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>
		/// Shows the files; on accepting, each one given a system gets it written. With a shared
		/// system only the common choice is offered. Providers open on worker threads: the dialog
		/// runs on the main window's thread while the caller waits.
		/// </summary>
		public void SetFiles(IEnumerable<string> files, bool sharedSRID)
		{
			if (FormMain.Instance != null && FormMain.Instance.MainForm.InvokeRequired)
			{
				FormMain.Instance.MainForm.Invoke((Action)(() => SetFiles(files, sharedSRID)));
				return;
			}
			foreach (string file in files)
				grid.Rows.Add(file, Srid.NoDefinido);
			columnSRID.ReadOnly = sharedSRID;
			if (ShowDialog() != DialogResult.OK)
				return;
			grid.EndEdit();
			foreach (DataGridViewRow row in grid.Rows)
			{
				var srid = (Srid)row.Cells[1].Value;
				if (srid != Srid.NoDefinido)
					PrjFile.WriteSRID((string)row.Cells[0].Value, (int)srid);
			}
		}
	}
}
