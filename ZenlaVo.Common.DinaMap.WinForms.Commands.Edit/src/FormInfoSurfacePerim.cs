using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// Modeless window of CommandInfoSurfacePerim: the surface and perimeter of each given geometry,
	/// measured by the framework's geometry library in the geometry's own reference system, and
	/// their totals. Closing it only hides it.
	/// </summary>
	public class FormInfoSurfacePerim : Form
	{
		private readonly IFramework framework;
		private readonly ListView listView;
		private readonly Label labelTotal;

		public FormInfoSurfacePerim(IFramework framework)
		{
			this.framework = framework;
			listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
			listView.Columns.Add("ID", 80);
			listView.Columns.Add("Superficie (m²)", 120, HorizontalAlignment.Right);
			listView.Columns.Add("Perímetro (m)", 120, HorizontalAlignment.Right);
			labelTotal = new Label { Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
			Controls.Add(listView);
			Controls.Add(labelTotal);
			Text = "Superficie y perímetro";
			ClientSize = new Size(340, 240);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			Helpers.Translate(this);
		}

		/// <summary>
		/// Fills one row per geometry with a shape; the totals add up every row.
		/// </summary>
		public void SetGeometries(IEnumerable<IGeometryEntity> entities)
		{
			Double totalSurface = 0, totalPerimeter = 0;
			Int32 count = 0;
			listView.BeginUpdate();
			listView.Items.Clear();
			foreach (IGeometryEntity entity in entities)
			{
				if (entity == null || entity.Shape == null || entity.Shape.IsEmpty)
					continue;
				Double surface = framework.GeometryLibrary.Area(entity.Shape);
				Double perimeter = framework.GeometryLibrary.Perimeter(entity.Shape);
				totalSurface += surface;
				totalPerimeter += perimeter;
				count++;
				listView.Items.Add(new ListViewItem(new[] { entity.ID.ToString(), surface.ToString("N2"), perimeter.ToString("N2") }));
			}
			listView.EndUpdate();
			labelTotal.Text = String.Format("{0} geometrías. Superficie: {1:N2} m². Perímetro: {2:N2} m", count, totalSurface, totalPerimeter);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}
	}
}
