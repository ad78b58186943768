/*
 * Pans with a left-button drag: the cached bitmap is shifted live while the mouse moves, and the
 * visualization itself moves once mouse capture ends. p0 holds the press point and p1 the latest
 * drag point, both in viewer pixels. The capture-changed handler converts them to vector
 * coordinates, passes them to Zoom.MoveTo and resets both.
 */
using System.Windows.Forms;

using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.DinaMap.ViewOperations;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Desplaza el contenido de la vista
	/// </summary>
	public class CommandPan : CommandUI
	{
		private IntPoint p0;
		private IntPoint p1;

		public CommandPan(IFramework framework)
			: base(framework)
		{
			CommandType = CommandType.StackOne;
			EnabledWithVisualization = true;
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Left)
				return;
			p0 = new IntPoint(e.X, e.Y);
			p1 = null;
			// The handler runs only when the canvas has captured the mouse, and it unsubscribes
			// itself when capture is released, so each press adds at most one subscription.
			if(Canvas.Capture)
				Canvas.MouseCaptureChanged += Canvas_MouseCaptureChanged;
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Left)
				return;
			var p = new IntPoint(e.X, e.Y);
			// A drag that arrives without a recorded press takes its first position as the start
			// point.
			if(p0 == null)
			{
				p0 = p;
				return;
			}
			// The bitmap is shifted only when the position changes: with p0 at (100,50) and the
			// mouse at (130,40) it moves by 30, -10.
			if(p1 == null || p1.X != p.X || p1.Y != p.Y)
			{
				p1 = p;
				Painter.MoveCurrentBitmap(p1.X - p0.X, p1.Y - p0.Y);
			}
		}

		private void Canvas_MouseCaptureChanged(object sender, System.EventArgs e)
		{
			if(!Canvas.Capture)
			{
				Canvas.MouseCaptureChanged -= Canvas_MouseCaptureChanged;
				// A click without movement leaves p1 null, so the view does not move.
				if(p0 != null && p1 != null)
					Zoom.MoveTo(Document.SelectedVisualization, Trf.ViewerToVector(p0), Trf.ViewerToVector(p1));
				p0 = p1 = null;
			}
		}
	}
}
