using System;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Docked panel of CommandLayerManager: lists the vector layers that share a name and lets the
	/// user give each one another name in the grid.
	/// </summary>
	public class FormDockedLayerManager : DockedForm
	{
		private static string MSG_LayerRenamed = "Capa renombrada";
		private static string MSG_NoDuplicatedLayers = "No hay capas duplicadas";

		private readonly Document document;
		private readonly ILogger logger;
		private readonly IStatusMessage statusMessage;
		private readonly CommandLayerManager command;
		private readonly DataGridView grid;
		private readonly Label labelInfo;

		static FormDockedLayerManager()
		{
			Helpers.TranslateMessages<FormDockedLayerManager>();
		}

		public FormDockedLayerManager(Document document, ILogger logger, IStatusMessage statusMessage, CommandLayerManager command)
		{
			this.document = document;
			this.logger = logger;
			this.statusMessage = statusMessage;
			this.command = command;
			HideOnClose = true;

			grid = new DataGridView
			{
				Dock = DockStyle.Fill,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				RowHeadersVisible = false,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
			};
			grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "LayerName", HeaderText = "Nombre" });
			grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "InternalName", HeaderText = "Nombre interno", ReadOnly = true });
			grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Provider", HeaderText = "Proveedor", ReadOnly = true });
			grid.CellEndEdit += grid_CellEndEdit;
			labelInfo = new Label { Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft };
			Controls.Add(grid);
			Controls.Add(labelInfo);
			ClientSize = new Size(300, 300);
			grid.Translate();
			Helpers.Translate(this);
		}

		/// <summary>
		/// Refills the grid with the layers the command finds duplicated, one row a layer.
		/// </summary>
		public void CheckForDuplicateLayers()
		{
			grid.Rows.Clear();
			foreach (VectorLayer layer in command.GetDuplicateLayers())
			{
				int index = grid.Rows.Add(layer.LayerName, layer.InternalName, layer.Provider != null ? layer.Provider.ToString() : String.Empty);
				grid.Rows[index].Tag = layer;
			}
			labelInfo.Text = grid.Rows.Count == 0 ? MSG_NoDuplicatedLayers : String.Empty;
		}

		/// <summary>
		/// A new, non-empty name is given to the row's layer; the list is then checked again, so a
		/// layer whose name is no longer shared leaves it.
		/// </summary>
		private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			var layer = grid.Rows[e.RowIndex].Tag as VectorLayer;
			string name = Convert.ToString(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
			if (layer == null || String.IsNullOrEmpty(name) || name == layer.LayerName)
				return;
			string message = MSG_LayerRenamed + ": " + layer.LayerName + " -> " + name;
			layer.LayerName = name;
			logger.Log(LoggerLevel.Info, message);
			statusMessage.SendMessage(message);
			BeginInvoke(new Action(CheckForDuplicateLayers));
		}
	}
}
