/*
 * Builds the legend for a docked window from either a view or a single vector layer. RefreshLegend
 * gathers the view's visible vector layers, or only the given layer. For each layer whose thematic
 * is visible and has conditions, it adds the layer's name as a plain string, followed by one
 * LegendCase per active condition. The list box is owner-drawn, so listLegend_DrawItem tells names
 * from cases by their type and paints a line and fill sample only for cases. Edit and
 * UnloadElement route to RefreshLegend and Clear.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.ThematicLegend
{
	using System.Drawing;
	using System.Windows.Forms;
	using WeifenLuo.WinFormsUI.Docking;
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
	using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
	using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.WinControls;

	/// <summary>
	/// Docked legend of the thematic drawing of a view's visible vector layers (or of one layer):
	/// each layer's name, then a line and fill sample and the condition of each active case.
	/// </summary>
	public class FormDockedShowThematic : DockedForm, IVisualThematic
	{
		private static string MSG_Title = "Leyenda temática";

		static FormDockedShowThematic()
		{
			// The static constructor runs before any instance constructor, so whatever translation
			// it applies to MSG_Title is in place before the tab text is set.
			Helpers.TranslateMessages<FormDockedShowThematic>();
		}

		/// <summary>
		/// OwnerDrawFixed makes every row 20 pixels high and leaves all painting to
		/// listLegend_DrawItem. With IntegralHeight off, the list fills its pane without snapping
		/// to whole rows.
		/// </summary>
		private readonly ListBox listLegend = new ListBox { Dock = DockStyle.Fill, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 20, IntegralHeight = false };

		public FormDockedShowThematic(ICommandManager commandManager)
		{
			PersistString = "ThematicLegend";
			Text = TabText = MSG_Title;
			ShowHint = DockState.DockRight;
			HideOnClose = true;
			Controls.Add(listLegend);
			listLegend.DrawItem += listLegend_DrawItem;
			// Every Show or Hide raises VisibleChanged, so each change of visibility is reported
			// to the command manager with this window as the data.
			VisibleChanged += delegate { commandManager.OnUserDataChanged(this); };
		}

		public void ShowEditor()
		{
			Show();
		}

		public void HideEditor()
		{
			Hide();
		}

		public void Edit(VisualElement visualElement)
		{
			RefreshLegend(visualElement);
		}

		public void UnloadElement()
		{
			Clear();
		}

		public void Clear()
		{
			listLegend.Items.Clear();
		}

		public void RefreshLegend(VisualElement selectedVisualElement)
		{
			Clear();
			var visualization = selectedVisualElement as Visualization;
			// An element that is neither a Visualization nor a VisualVectorLayer, null included,
			// yields an empty array and leaves the list cleared.
			VisualVectorLayer[] layers = visualization != null
				? visualization.VectorLayers.VisibleVisualVectorLayers
				: selectedVisualElement is VisualVectorLayer ? new[] { (VisualVectorLayer)selectedVisualElement } : new VisualVectorLayer[0];
			foreach (VisualVectorLayer layer in layers)
			{
				ThematicSettings thematic = layer.Settings.ThematicSettings;
				// A layer with conditions but none of them active still passes this test, so only
				// its name is shown.
				if (thematic == null || !thematic.Visible || thematic.Conditions.Count == 0)
					continue;
				listLegend.Items.Add(layer.Name);
				foreach (ThematicConditionSettings condition in thematic.Conditions)
					if (condition.Active)
						listLegend.Items.Add(new LegendCase(thematic.AttributeName, condition));
			}
		}

		private void listLegend_DrawItem(object sender, DrawItemEventArgs e)
		{
			// DrawItem can be raised with index -1, for instance when the list is empty.
			if (e.Index < 0)
				return;
			e.DrawBackground();
			object item = listLegend.Items[e.Index];
			var legendCase = item as LegendCase;
			// Items that are not cases are the layer names added by RefreshLegend; they are drawn
			// bold, 2 pixels in.
			if (legendCase == null)
			{
				using (var bold = new Font(e.Font, FontStyle.Bold))
					e.Graphics.DrawString(item.ToString(), bold, Brushes.Black, e.Bounds.X + 2, e.Bounds.Y + 3);
				return;
			}
			// The sample starts 12 pixels in, is 24 pixels wide and leaves 3 pixels above and
			// below; with ItemHeight 20 it measures 24 by 14.
			var sample = new Rectangle(e.Bounds.X + 12, e.Bounds.Y + 3, 24, e.Bounds.Height - 6);
			FillSettings fill = legendCase.Condition.FillSettings;
			if (fill.Visible)
				using (var brush = new SolidBrush(DrawingTool.LoadColor(fill.SolidColor, Color.Transparent)))
					e.Graphics.FillRectangle(brush, sample);
			LineSettings line = legendCase.Condition.LineSettings;
			// The border width is clamped to 1..3 so it stays inside the sample: a width of 0.5
			// draws 1, and 8 draws 3.
			using (var pen = new Pen(DrawingTool.LoadColor(line.Color, Color.Black), System.Math.Max(1, System.Math.Min(line.Width, 3))))
				e.Graphics.DrawRectangle(pen, sample);
			// The case text starts 6 pixels right of the sample, at the same 3-pixel top margin as
			// the layer names.
			e.Graphics.DrawString(legendCase.ToString(), e.Font, Brushes.Black, sample.Right + 6, e.Bounds.Y + 3);
		}

		/// <summary>
		/// One case of a layer's thematic drawing, shown as "attribute condition".
		/// </summary>
		private class LegendCase
		{
			public LegendCase(string attributeName, ThematicConditionSettings condition)
			{
				AttributeName = attributeName;
				Condition = condition;
			}

			public string AttributeName { get; private set; }
			public ThematicConditionSettings Condition { get; private set; }

			public override string ToString()
			{
				// The condition's own ToString supplies the text after the attribute name.
				return AttributeName + " " + Condition;
			}
		}
	}
}
