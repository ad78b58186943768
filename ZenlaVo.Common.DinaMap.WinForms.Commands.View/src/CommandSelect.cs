/*
 * Selects geometries in the map viewer by click or by rubber-band rectangle. A left press starts a
 * ReversibleFrame, left moves extend it, and the release converts the screen point to vector
 * coordinates and hands it to NewPoint. Points from external point providers also reach NewPoint,
 * through NewVectorPoint and NewViewPoint. NewPoint reads the modifier keys to choose Add, Remove
 * or New. It then selects by the dragged rectangle if that rectangle is non-empty, or otherwise by
 * the point, using multi-geometry mode when Alt is held. The shared frame field is discarded on
 * activation, interruption, resume and deactivation, and deactivation also clears the selected
 * layer's selections.
 */
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    /// <summary>
    /// Comando de selección de geometrías
    /// </summary>
    public class CommandSelect : CommandPointable
    {
        protected IGeometrySelector GeometrySelector { get; set; }
        /// <summary>
        /// This is non-null only from a left press until NewPoint or EndReversibleFrame. NewPoint
        /// uses it to decide between box selection and point selection.
        /// </summary>
        protected ReversibleFrame reversibleFrame;

        public CommandSelect(IFramework framework, IGeometrySelector geometrySelector)
            : base(framework)
        {
            GeometrySelector = geometrySelector;
            CommandType = CommandType.GeometricEdition;
            EnabledWithVisualization = true;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            // Dropping any leftover frame keeps a drag from an earlier session from turning the
            // next click into a box selection.
            EndReversibleFrame();
        }

        public override void OnInterrupted()
        {
            base.OnInterrupted();
            EndReversibleFrame();
        }

        public override void OnResumed()
        {
            base.OnResumed();
            EndReversibleFrame();
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();

            EndReversibleFrame();

            // Without a selected vector layer nothing is cleared. With one, both the geometry
            // selection and the sub-geometry selection are emptied.
            if (Document.SelectedVectorLayer != null)
            {
                Document.SelectedVectorLayer.Selection.Clear();
                Document.SelectedVectorLayer.SelectionSubGeometries.Clear();
            }
        }

        private void BeginReversibleFrame(MouseEventArgs e)
        {
            // Ending first means a second press without a release does not leave the previous
            // frame undisposed.
            EndReversibleFrame();

            reversibleFrame = new ReversibleFrame(Canvas, e.Location);
        }

        private void EndReversibleFrame()
        {
            if (reversibleFrame != null)
            {
                reversibleFrame.Dispose();
                reversibleFrame = null;
            }
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            
            CommandManager.RedrawCurrentBitmap();
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            BeginReversibleFrame(e);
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

            // A release with any other button throws the frame away and selects nothing.
            if (e.Button != MouseButtons.Left)
            {
                EndReversibleFrame();
                return;
            }

            // Mouse releases enter the same path as provider points, with a null provider.
            NewViewPoint(null, e.Location.X, e.Location.Y);
        }

        private void NewPoint(ZenlaVo.Common.Types.Geometry.DoublePoint point)
        {
            // The modifier keys must match exactly. Shift alone gives Add; Ctrl, or Ctrl+Alt,
            // gives Remove; anything else, including no key, Alt alone or Shift+Ctrl, gives New.
            SelectionOperation selectionOperation =
                Control.ModifierKeys == Keys.Shift ? SelectionOperation.Add :
                (Control.ModifierKeys == Keys.Control || Control.ModifierKeys == (Keys.Alt|Keys.Control)) ? SelectionOperation.Remove :
                SelectionOperation.New;

            if (reversibleFrame != null)
            {
                try
                {
                    // Rectangle is still read after Dispose. The finally block clears the field
                    // whether the box selection returns normally, throws, or the rectangle is
                    // empty.
                    reversibleFrame.Dispose();

                    System.Drawing.Rectangle rectangle = reversibleFrame.Rectangle;

                    // An empty rectangle, as from a click without a drag, falls through to point
                    // selection below.
                    if (!rectangle.IsEmpty)
                    {
                        IntBox box = new IntBox(
                            rectangle.Left,
                            rectangle.Top,
                            rectangle.Right,
                            rectangle.Bottom
                            );

                        // The screen box becomes a vector extent, and the polygon is built in that
                        // extent's SRID.
                        BoxEntity vectorExtent = Trf.ViewerToVector(box);

                        DoublePolygon polygon = new DoublePolygon(vectorExtent.SRID, vectorExtent);
                        
                        GeometrySelector.Select(Document.SelectedVisualization, selectionOperation, polygon, true);

                        return;
                    }
                }
                finally
                {
                    reversibleFrame = null;
                }
            }

            // En las lineas y poligonos cogemos la multi del punto
            if (Control.ModifierKeys == Keys.Alt || Control.ModifierKeys == (Keys.Alt|Keys.Control))
            {
                // With Ctrl+Alt, the operation chosen above is Remove, so points are removed in
                // multi mode.
                GeometrySelector.SelectInMulti(Document.SelectedVisualization, selectionOperation, point);
            }  else
            {
                GeometrySelector.Select(Document.SelectedVisualization, selectionOperation, point);
            }
        }
		
        protected override void SubscribePointProviders()
        {
            PointProvidersService.SubscribeAll(NewVectorPoint, NewViewPoint);
        }

        protected override void UnsubscribePointProviders()
        {
            PointProvidersService.UnsubscribeAll(NewVectorPoint, NewViewPoint);
        }

        protected override void NewVectorPoint(IPointProvider pointProvider, DoublePoint point)
        {
            // Without a transform, neither the base handling nor the selection runs.
            if (Trf == null)
                return;
            
            base.NewVectorPoint(pointProvider, point);

            NewPoint(point);
        }

        private void NewViewPoint(IPointProvider pointProvider, int x, int y)
        {
            // Unlike NewVectorPoint, this path does not check Trf for null.
            var point = Trf.ViewerToVector(x, y);

            NewPoint(point);
        }
    }
}
