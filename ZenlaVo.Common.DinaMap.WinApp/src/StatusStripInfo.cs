namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Geometry;

	/// <summary>
	/// The main window's status strip: a message, the position under the pointer and the visible
	/// extent in ground units, and the selection statistics, fed by the document's events. May be
	/// called from any thread: the labels change on the window's thread.
	/// </summary>
	public class StatusStripInfo : StatusStrip, IDisplayStatusInfo
	{
		private static string MSG_Selected = "Seleccionados";

		static StatusStripInfo()
		{
			Helpers.TranslateMessages<StatusStripInfo>();
		}

		private readonly ToolStripStatusLabel labelMessage = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
		private readonly ToolStripStatusLabel labelPosition = new ToolStripStatusLabel();
		private readonly ToolStripStatusLabel labelExtension = new ToolStripStatusLabel();
		private readonly ToolStripStatusLabel labelSelection = new ToolStripStatusLabel();

		public StatusStripInfo()
		{
			// Of fixed height: sized to its items, it shrinks while they are empty.
			AutoSize = false;
			Height = 24;
			Items.AddRange(new ToolStripItem[] { labelMessage, labelPosition, labelExtension, labelSelection });
		}

		public void Initialize(IFramework framework)
		{
			Document document = framework.CommandManager.Document;
			document.VisualizationPositionChanged += (s, e) => DisplayPosition(e.Visualization, e.Position);
			document.VisualizationExtensionChanged += (s, e) => { if (e.Visualization == document.SelectedVisualization) DisplayExtension(e.Visualization); };
			document.SelectedVisualizationChanged += delegate
			{
				DisplayExtension(document.SelectedVisualization);
				if (document.SelectedVisualization == null)
					DisplayPosition(null, null);
			};
			// Once the views have taken the new system.
			document.SRIDChanged += delegate { if (IsHandleCreated) BeginInvoke((Action)(() => DisplayExtension(document.SelectedVisualization))); };
		}

		public void DisplayMessage(string msg)
		{
			OnUIThread(() => labelMessage.Text = msg);
		}

		/// <summary>
		/// The documents' position events carry the point in ground units already.
		/// </summary>
		public void DisplayPosition(Visualization visualization, DoublePoint pt)
		{
			OnUIThread(() => labelPosition.Text = pt == null ? "" : "X: " + Format(visualization, pt.X) + "  Y: " + Format(visualization, pt.Y));
		}

		public void DisplayExtension(Visualization visualization)
		{
			BoxEntity box = visualization == null || visualization.Trf == null ? null : visualization.Trf.VectorBox;
			OnUIThread(() => labelExtension.Text = box == null ? "" : string.Format("{0} {1}, {2} {3}",
				Format(visualization, box.XMin), Format(visualization, box.YMin), Format(visualization, box.XMax), Format(visualization, box.YMax)));
		}

		public void DisplaySelection(Selection selection)
		{
			OnUIThread(() => labelSelection.Text = selection == null ? "" : string.Format("{0}: {1} {2}", selection.Layer, MSG_Selected, selection.Count));
		}

		/// <summary>
		/// Metres to the centimetre, degrees to six places.
		/// </summary>
		private static string Format(Visualization visualization, double value)
		{
			bool degrees = visualization != null && visualization.Trf != null && visualization.Trf.SridInfo != null && !visualization.Trf.SridInfo.IsProjected;
			return value.ToString(degrees ? "F6" : "F2");
		}

		private void OnUIThread(Action action)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke(action);
			else
				action();
		}
	}
}
