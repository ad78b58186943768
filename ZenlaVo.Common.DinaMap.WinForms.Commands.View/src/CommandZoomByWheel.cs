/*
 * Handles wheel zoom and middle-button panning. Each wheel event is copied into a shared field
 * under a lock, and an auto-reset event is signalled. A worker thread started in the constructor
 * waits on that event, sleeps 200 ms and takes only the latest stored event, so a burst of notches
 * collapses into one zoom. A middle-button drag shifts the current bitmap by its offset from the
 * press point. When mouse capture ends, the visualization is moved from the press point to the
 * last point and the cursor is restored.
 */
using System.Threading;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Zoom con wheel
	/// </summary>
    public class CommandZoomByWheel : CommandUI
    {
		private readonly object syncObject = new object();

		private readonly EventWaitHandle waitHandle;
        private MouseEventArgs lastMouseEventArgs;
		private IntPoint p0;
		private IntPoint p1;
		private Cursor lastMouse;

		public CommandZoomByWheel(IFramework framework)
			: base(framework)
		{
			CommandType = CommandType.General;
			EnabledWithVisualization = true;
			// With AutoReset, one WaitOne consumes the signal, and several Set calls made before
			// the wait count as one.
			waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
			Helpers.BeginThread(Worker);
		}

		public override void OnMouseWheel(MouseEventArgs e)
		{
			// A private copy is stored so the worker thread does not hold the caller's event
			// object.
			MouseEventArgs lastMouseEventArgs = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);

			lock (syncObject)
			{
				this.lastMouseEventArgs = lastMouseEventArgs;
			}

			waitHandle.Set();
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Middle)
				return;

			lastMouse = Canvas.Cursor;
			Canvas.Cursor = Cursors.NoMove2D;

			if (!Canvas.Focused)
			{
				Form form = Canvas.FindForm();
				if (form != null)
					form.Activate();
				Canvas.Parent.Focus();
			}

			p0 = new IntPoint(e.X, e.Y);
            p1 = null;
			// The release handler is attached only when the canvas holds capture; otherwise no pan
			// is applied for this press.
			if (Canvas.Capture)
				Canvas.MouseCaptureChanged += Canvas_MouseCaptureChanged;
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if ((e.Button != MouseButtons.Middle) || !Canvas.Focused)
				return;

			IntPoint p = new IntPoint(e.X, e.Y);

			// If no press point was recorded, the first middle-button move serves as the start.
			if (p0 == null)
				p0 = p;

			else if ((p1 == null) || (p1.X != p.X) || (p1.Y != p.Y))
			{
				// The bitmap moves only when the point changes. For example, a press at (100,100)
				// and a move to (130,90) shift the bitmap by (30,-10).
				p1 = p;

				Painter.MoveCurrentBitmap(p1.X - p0.X, p1.Y - p0.Y);
			}
		}

		private void Canvas_MouseCaptureChanged(object sender, System.EventArgs e)
		{
			if (!Canvas.Capture)
			{
				Canvas.Cursor = lastMouse;
				Canvas.MouseCaptureChanged -= Canvas_MouseCaptureChanged;

				// A press and release without a move leaves p1 null, so nothing moves.
				if ((p0 != null) && (p1 != null))
					Zoom.MoveTo(Document.SelectedVisualization, Trf.ViewerToVector(p0), Trf.ViewerToVector(p1));

				p0 = p1 = null;
			}
		}

		private void Worker()
		{
			while (true)
            {
                try
                {
					waitHandle.WaitOne();

					// Wheel events arriving during this sleep overwrite the stored one. For
					// example, with three notches in 100 ms, only the third is processed. The
					// signals they set make the next wait return at once, and that pass finds null
					// and skips.
					Thread.Sleep(200);

					MouseEventArgs mouseEventArgs;
					lock (syncObject)
					{
						mouseEventArgs = lastMouseEventArgs;
						lastMouseEventArgs = null;
					}

					if (mouseEventArgs != null)
						Process(mouseEventArgs);
                }
                catch (System.Exception ex)
                {
                    // Exceptions are logged and the loop continues, so one failing zoom does not
                    // stop the worker.
                    ExceptionHandler.LogException(ex);
                }
            }
		}

		private void Process(MouseEventArgs args)
		{
            // This runs on the worker thread. A delta of exactly zero takes the 4.0 branch.
            if (args.Delta >= 0)
                Zoom.ZoomAtPoint(LayerViewer.Visualization, args.X, args.Y, 4.0);
            else
                Zoom.ZoomAtPoint(LayerViewer.Visualization, args.X, args.Y, -2.0);
		}
	}
}
