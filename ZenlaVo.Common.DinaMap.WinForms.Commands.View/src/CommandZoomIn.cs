/*
 * Zooms in by a left-button rubber-band frame or by a click. On release, a non-empty frame,
 * converted from screen to vector coordinates, becomes the selected visualization's current
 * extension. An empty frame zooms in around the click through linearZoom. Points from providers
 * also zoom in at their position, and vector points are converted to screen coordinates first.
 */
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Aumentar zoom
	/// </summary>
    public class CommandZoomIn : CommandPointable
    {
		private ReversibleFrame reversibleFrame;

		public CommandZoomIn(IFramework framework)
			: base(framework)
		{
			CommandType = CommandType.GeometricEdition;
			EnabledWithVisualization = true;
		}

		public override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;

			reversibleFrame = new ReversibleFrame(Canvas, e.Location);
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) 
				return;

			if (reversibleFrame != null)
				reversibleFrame.AddPoint(e.Location);
		}

		public override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (e.Button != MouseButtons.Left) 
				return;

			if (reversibleFrame == null) 
				return;

			try
			{
				// Rectangle is still read after Dispose. The finally block clears the field so the
				// next press starts fresh even if zooming throws.
				reversibleFrame.Dispose();

			    if (reversibleFrame.Rectangle.IsEmpty)
                {
                    ZoomIn(e.X, e.Y);
                }
				else
			    {
			        IntBox box = new IntBox(
						reversibleFrame.Rectangle.Left,
						reversibleFrame.Rectangle.Top,
						reversibleFrame.Rectangle.Right,
						reversibleFrame.Rectangle.Bottom
						);

					Document.SelectedVisualization.CurrentExtension = Trf.ViewerToVector(box);
			    }
			}
			finally
			{
				reversibleFrame = null;
			}
		}

		private void ZoomIn(int x, int y)
		{
			// The factor passed is -1, while CommandZoomOut passes a factor of at least 1 to the
			// same method.
			Zoom.linearZoom(Document.SelectedVisualization, null, x, y, -1);
		}

        private void NewViewPoint(IPointProvider provider, int x, int y)
		{
			ZoomIn(x, y);
		}

		protected override void NewVectorPoint(IPointProvider pointProvider, DoublePoint point)
		{
			if (Trf == null)
				return;

			base.NewVectorPoint(pointProvider, point);

			// The point is projected using its own SRID before being treated as a screen position.
			IntPoint p = Trf.VectorToViewer(point, point.SRID);

			ZoomIn(p.X, p.Y);
		}

		protected override void SubscribePointProviders()
		{
			PointProvidersService.SubscribeAll(NewVectorPoint, NewViewPoint);
		}

		protected override void UnsubscribePointProviders()
		{
			PointProvidersService.UnsubscribeAll(NewVectorPoint, NewViewPoint);
		}
	}
}
