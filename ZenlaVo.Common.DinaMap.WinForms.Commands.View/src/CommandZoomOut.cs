/*
 * Zooms out by a left-button drag whose length picks the factor. The press records the origin.
 * Each move computes a factor from the Manhattan distance in 50-pixel steps and previews the
 * result by redrawing the current bitmap into a box stepped in or out. While a drag is active, the
 * end-paint handler draws a line from the origin to the cursor with a "zoom x 1/n" label. The
 * release, or a provider point, applies linearZoom with the last factor around the press point and
 * resets the shared drag state.
 */
using System;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Geometry;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    /// <summary>
    /// Disminuir zoom
    /// </summary>
    public class CommandZoomOut : CommandPointable
    {
        /// <summary>
        /// Each 50 pixels of drag distance raises the factor by one.
        /// </summary>
        private const int NumPixelChange = 50;

        /// <summary>
        /// This is true from a left press until the release, deactivation or a move without the
        /// left button. It gates the preview and the overlay.
        /// </summary>
        private bool check;

        /// <summary>
        /// This holds the factor last applied to the preview; 0 means no step yet.
        /// </summary>
        private int fact;

        private int lastX;
        private int lastY;

        private int newX;
        private int newY;

        private BoxEntity lastBox;
        /// <summary>
        /// This counts steps out minus steps in during the current preview.
        /// </summary>
        private int contZoomOut;

        private readonly Font font = new Font("Verdana", 16);
        private readonly StringFormat format = new StringFormat {LineAlignment = StringAlignment.Far};
        private readonly Pen pen = new Pen(Color.DarkBlue, 2);

        public CommandZoomOut(IFramework framework)
            : base(framework)
        {
            CommandType = CommandType.GeometricEdition;
            EnabledWithVisualization = true;
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();

            check = false;

            CommandManager.RedrawCurrentBitmap();
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            fact = 0;

            check = true;

            lastX = newX = e.X;
            lastY = newY = e.Y;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            newX = e.X;
            newY = e.Y;

            // This runs on every move, even without a button. While there is no net outward step,
            // fact is forced back to 0, so the next move counts as a step out.
            if (contZoomOut < 1)
            {
                fact = 0;
                contZoomOut = 0;
                CommandManager.RedrawCurrentBitmap();
            }

            // A move without the left button, or without a press, cancels the preview.
            if ((e.Button != MouseButtons.Left) || !check)
            {
                check = false;
                CommandManager.RedrawCurrentBitmap();
                return;
            }

            int _fact;
            _fact = CalculateFactor();

            int sign = _fact;

            BoxEntity ext = null;

            if (lastBox != null)
                ext = lastBox;

            // For example, a press at (100,100) and a move to (160,130) give 90/50+1 = 2, which
            // differs from 0, so the preview steps out once. Moving on to (200,160) gives 4, which
            // is one more step out, since each change applies a single step whatever the jump.
            if (fact != _fact)
            {

                if (sign > fact)
                {
                    ext = Zoom.ZoomAtPointBox(Document.SelectedVisualization, lastBox, lastX, lastY, 1.0, false);

                    contZoomOut++;
                }
                else if (sign < fact)
                {
                    ext = Zoom.ZoomAtPointBox(Document.SelectedVisualization, lastBox, lastX, lastY, 1.0, true);

                    contZoomOut--;
                }
                else
                    return;

                fact = sign;
            }

            if (ext != null)
            {
                // The vector box is converted to screen coordinates, and the current bitmap is
                // drawn scaled into it.
                var iBox = Document.SelectedVisualization.Trf.VectorToViewer(ext);

                Painter.DrawCurrentBitmap(iBox.XMin, iBox.YMin, iBox.Width, iBox.Height);
                lastBox = ext;
            }
        }

        public override void OnVisualizationEndPaint(LayerPainterEventArgs e)
        {
           // The overlay is drawn only while the command is active, for the selected
           // visualization, and during a drag.
           if (State != CommandState.NoActive)
                if (e.Visualization == Document.SelectedVisualization)
                    if (check)
                    {
                        var g = (Graphics) e.Graphics;
                        g.SmoothingMode = SmoothingMode.AntiAlias;

                        g.DrawLine(pen, lastX, lastY, newX, newY);
						// The label is one more than the factor, so a distance of 90 pixels gives
						// factor 2 and the text "zoom x 1/3".
						int _fact = CalculateFactor() + 1;
						string sign = "zoom x 1/" + _fact;
						g.DrawString(sign, font, pen.Brush, lastX, lastY, format);
                    }
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button != MouseButtons.Left)
                return;

            // The zoom is centred on the press point, not on the release point.
            ZoomOut(lastX, lastY);
        }

        private void ZoomOut(int x, int y)
        {
            check = false;
            contZoomOut = 0;

            // A click without a drag leaves fact at 0, which is raised to 1 here.
            if (fact == 0)
                fact = 1;

            Zoom.linearZoom(Document.SelectedVisualization, null, x, y, fact);

            // For a mouse release, x,y is the press point, so this redraws only when the mouse
            // moved.
            if ((x != newX) || (y != newY))
                CommandManager.RedrawCurrentBitmap();

            lastBox = null;
            fact = 0;
        }

        private int CalculateFactor()
        {
            // For example, with dx=-30 and dy=80 the sum is 110, 110/50 is 2 in integer division,
            // and the result is 3.
            return (Math.Abs(newX - lastX) + Math.Abs(newY - lastY))/NumPixelChange + 1;
        }

        private void NewViewPoint(IPointProvider provider, int x, int y)
        {
            ZoomOut(x, y);
        }

        protected override void NewVectorPoint(IPointProvider pointProvider, ZenlaVo.Common.Types.Geometry.DoublePoint point)
        {
            if (Trf == null)
                return;

            base.NewVectorPoint(pointProvider, point);

            // The point is projected using its own SRID before zooming at that screen position.
            ZenlaVo.Common.Types.Geometry.IntPoint p = Trf.VectorToViewer(point, point.SRID);

            ZoomOut(p.X, p.Y);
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
