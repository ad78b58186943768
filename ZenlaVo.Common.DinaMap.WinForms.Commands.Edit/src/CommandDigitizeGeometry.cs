/*
 * Collects the vertices of a new point, multipoint, line or polygon from point providers, mouse
 * clicks and keys. After each change it asks for a redraw, and a preview is drawn on top of the
 * selected visualization. Provider input from NewVectorPoint and NewViewPoint, and clicks from
 * OnMouseUp, go into the shared Points list, while mouse moves update mobilePoint, the cursor
 * preview. Holding Control starts a circle: pc1 keeps the first circle point, and later positions
 * replace Points with a sampled circumference. GeometryEnded decides when a click completes the
 * shape, and OnEnded is then the hook subclasses use to consume Points.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Mallas = ZenlaVo.Common.Types.Interfaces.Mallas;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    /// <summary>
    /// Single or multi-point digitizer.
    /// Digitize line, polygon or simple point.
    /// Digitized point can be from external tool, mouse or keyboard.
    /// It constructs mobil geometry based on active layer type for preview (history points + mouse position).
    /// </summary>
    public abstract class CommandDigitizeGeometry : CommandPointable, IDigitizer
    {
        /// <summary>
        /// Snap tolerance in screen pixels; OverPoint converts it to map units through
        /// Trf.ViewerToVectorD, so the snap area is the same size on screen at any zoom.
        /// </summary>
        private const int OVERPOINT_VIEWER_DISTANCE = 10;

        protected Font FontToolTip = new Font("verdana", 8);

        private const uint DefaultCircumferencePoints = 24;

        /// <summary>
        /// Number of vertices taken from the circumference when a circle is digitized; subclasses
        /// may override the default of 24.
        /// </summary>
        protected virtual uint CircumferencePoints
        {
            get { return DefaultCircumferencePoints; }
        }

        //Path Drawing points
        protected DoublePoint pc1;
        /// <summary>
        /// Preview position under the cursor; it is cleared whenever a point is really added, so
        /// the preview is not drawn on top of the new vertex.
        /// </summary>
        protected DoublePoint mobilePoint;
        /// <summary>
        /// Set by GetLocationPoint when the cursor snapped onto an existing vertex; OnMouseUp then
        /// stores a Clone of that point instead of the same vertex instance.
        /// </summary>
        protected bool IsOverPoint;

        /// <summary>
        /// Vertices collected so far, in the SRID of Trf; the field is readonly, so the list is
        /// cleared and refilled, never replaced, and a circle replaces its whole content.
        /// </summary>
        protected readonly List<DoublePoint> Points;
        /// <summary>
        /// Drives the completion rules in GeometryEnded, the snap candidates in GetGeometryPoints
        /// and the shape built in GetShape.
        /// </summary>
        protected GeometryType GeometryType;

        /// <summary>
        /// Static, so one drawing style is shared by every instance; only the first constructor
        /// call builds it and later instances reuse it.
        /// </summary>
        private static VisualVectorLayerSettingsUI drawingSettingsUI;

        protected CommandDigitizeGeometry(IFramework framework)
            : base(framework)
        {
            Points = new List<DoublePoint>();

            if (drawingSettingsUI == null)
            {
                drawingSettingsUI = new VisualVectorLayerSettingsUI
                    {
                        LineVisible = true,
                        LineColor = Color.Red,
                        LineWidth = 3,
                        FillVisible = true,
                        FillStyle = DocumentModel.Settings.BrushStyle.Sólido,
                        SolidBrush = {Color = Color.Navy, Opacity = 25},
                        SymbolVisible = true,
                        MarksVisible = true,
                        MarksLineColor = Color.Blue,
                        MarksFillColor = Color.Chocolate,
                        MarksNumberingVisible = true
                    };
            }
        }

        #region providers

        protected override void SubscribePointProviders()
        {
            // Suscribe provider 
            PointProvidersService.SubscribeAll(NewVectorPoint, NewViewPoint);
        }

        protected override void UnsubscribePointProviders()
        {
            // having 0 providers is valid if the command is not active (suspended, not activated...)
            PointProvidersService.UnsubscribeAll(NewVectorPoint, NewViewPoint);
        }

        /// <summary>
        /// Reprojects the point into the command's SRID when they differ, then appends it. With
        /// Control held, the first such point becomes pc1 and the next one replaces Points with the
        /// sampled circumference, discarding the points added by AddPoint.
        /// </summary>
        private void NewVectorPoint(IPointProvider pointProvider, DoublePoint point)
        {
            // check format
            if (point.SRID != Trf.SRID)
                point = Framework.GeoTrfFactory.CreateProjector(point.SRID, Trf.SRID, Mallas.NETWORK).Trf(point);

            AddPoint(point);

            if (IsCircle())
            {
                if (pc1 == null)
                    pc1 = point;
                else
                    SetCircumferencePoints(point);
            }

            // The provided point is now a real vertex, so the cursor preview is dropped before
            // repainting.
            mobilePoint = null;

            Paint();
        }

        public virtual void AddPoint(DoublePoint point)
        {
            Points.Add(point);
        }

        /// <summary>
        /// Screen coordinates from a provider are turned into map coordinates with Trf and then
        /// follow the same path as vector points.
        /// </summary>
        private void NewViewPoint(IPointProvider pointProvider, int x, int y)
        {
            DoublePoint vectorPoint = Trf.ViewerToVector(x, y);
            NewVectorPoint(pointProvider, vectorPoint);
        }

        #endregion

        #region state machine

        public override void OnActivated()
        {
            base.OnActivated();
            // Points, mobilePoint and pc1 are reset, so a circle left unfinished does not carry
            // over into the next activation.
            Points.Clear();
            mobilePoint = null;
            pc1 = null;

            // Tells listeners that editing started; OnDeactivated and OnInterrupted send Cancel as
            // the matching end.
            CommandManager.OnUserDataChanged(EditOperation.Start);
        }

        public override void OnResumed()
        {
            base.OnResumed();
            Paint();

            CommandManager.OnUserDataChanged(EditOperation.Start);
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();
            Paint();

            CommandManager.OnUserDataChanged(EditOperation.Cancel);
        }

        public override void OnInterrupted()
        {
            base.OnInterrupted();

            CommandManager.OnUserDataChanged(EditOperation.Cancel);
        }

        /// <summary>
        /// Reprojects every collected point and the preview point in place, so the unfinished
        /// geometry keeps its position on the map after the SRID change.
        /// </summary>
        public override void OnSRIDChanged(int fromSRID, int toSRID)
        {
            base.OnSRIDChanged(fromSRID, toSRID);

            IGeoTrf geoTrf = Framework.GeoTrfFactory.CreateProjector(fromSRID, toSRID, Mallas.NETWORK);
            foreach (DoublePoint point in Points)
            {
                point.ChangeSRID(geoTrf);
            }

            if (mobilePoint != null)
            {
                mobilePoint.ChangeSRID(geoTrf);
            }

            // A suspended command draws nothing, so it is repainted only when not suspended.
            if (State != CommandState.Suspended)
                Paint();
        }

        #endregion

        public override void OnUserDataChanged(object userData)
        {
            base.OnUserDataChanged(userData);

            // Only an Active command reacts: Undo removes one vertex, Stop terminates the command
            // and Finished runs the OnEnded hook; other operations and non-EditOperation data are
            // ignored.
            if (State == CommandState.Active && userData is EditOperation)
            {
                switch ((EditOperation)userData)
                {
                    case EditOperation.Undo:
                        RemoveLastPoint();
                        break;
                    case EditOperation.Stop:
                        Terminate();
                        break;
                    case EditOperation.Finished:
                        OnEnded();
                        break;
                }
            }
        }

        /// <summary>
        /// Hook run when the geometry is complete: on a closing click, on releasing a circle, on
        /// the Return key or on a Finished operation. It does nothing here.
        /// </summary>
        protected virtual void OnEnded()
        { }

        #region mouse events

        public override void OnMouseDown(MouseEventArgs e)
        {
            // Other buttons return before the base handler runs.
            if(e.Button != MouseButtons.Left)
                return;

            base.OnMouseDown(e);

            // With no vertices yet and Control held, the press position becomes pc1 and starts a
            // circle drag; the cursor preview is dropped because the circumference is drawn
            // instead.
            if (Points.Count == 0 && IsCircle())//Add first circle point to circumference
            {
                pc1 = Trf.ViewerToVector(e.X, e.Y);
                mobilePoint = null;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            // Moves with no button or with the left button update the preview; drags with any
            // other button are ignored.
            if (e.Button != MouseButtons.None && e.Button != MouseButtons.Left)
                return;

            // Without pc1 the snapped cursor becomes the preview point. With pc1 and Control still
            // held, the circle is rebuilt for the cursor position; if Control was released,
            // nothing changes.
            if (pc1 == null)
                mobilePoint = GetLocationPoint(e.X, e.Y);
            else if(IsCircle())
            {
                DoublePoint pc2 = GetLocationPoint(e.X, e.Y);
                SetCircumferencePoints(pc2);
            }

            Paint();
        }

        /// <summary>
        /// Replaces all collected points with CircumferencePoints vertices taken from the circle
        /// built from pc1 and the given point, for example 24 points by default.
        /// </summary>
        private void SetCircumferencePoints(DoublePoint point)
        {
            IList<DoublePoint> circumference = GetCircumference(point).GetPoints(CircumferencePoints);

            Points.Clear();
            Points.AddRange(circumference);
        }

        private DoubleCircumference GetCircumference(DoublePoint point)
        {
            return new DoubleCircumference(pc1, point);
        }

        protected virtual bool IsCircle()
        {
            // Circle mode is read from the live Control key state on each call and is not stored.
            return (Control.ModifierKeys & Keys.Control) == Keys.Control;
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            // Unlike OnMouseDown, the base handler runs for every button before the left-button
            // check.
            base.OnMouseUp(e);

            if (e.Button != MouseButtons.Left)
                return;

            mobilePoint = null;

            DoublePoint point = GetLocationPoint(e.X, e.Y);

            // A pending circle ends on release: the final circumference is built from the release
            // position, OnEnded runs, and pc1 is cleared so the next press starts fresh.
            if (pc1 != null)
            {
                SetCircumferencePoints(point);
                OnEnded();
                pc1 = null;
            }
            else
            {
                if (IsOverPoint)
                    point = point.Clone() as DoublePoint;

                // A completing click goes to FinishGeometry instead of AddPoint, and the return
                // skips the Paint below. For example, for a line with vertices A and B, clicking
                // again on B (snapped, so equal to B) ends it without adding a second B.
                if (GeometryEnded(point))
                {
                    FinishGeometry(point);
                    OnEnded();
                    return;
                }
                else
                {
                    AddPoint(point);
                }
            }

            Paint();
        }

        /// <summary>
        /// Virtual method: call when geometry is ended.
        /// Adds the point if you digitize a simple point.
        /// </summary>
        /// <param name="point"></param>
        protected virtual void FinishGeometry(DoublePoint point)
        {
            // For a single point, GeometryEnded is true on the first click, so that point is only
            // ever added here; other types already hold their last vertex.
            if (GeometryType == GeometryType.Point)
                Points.Add(point);
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // KeyData includes modifiers, so only the bare keys match, and Back or Delete removes
            // one vertex per press.
            switch (e.KeyData)
            {
                case Keys.Back:
                case Keys.Delete:
                    RemoveLastPoint();
                    break;
                case Keys.Return:
                    OnEnded();
                    break;
            }
        }

        /// <summary>
        /// Removes the most recent vertex and repaints; on an empty list nothing happens and no
        /// repaint is requested.
        /// </summary>
        protected virtual void RemoveLastPoint()
        {
            int count = Points.Count;
            if (count > 0)
            {
                Points.RemoveAt(count - 1);
                Paint();
            }
        }
        #endregion

        #region virtual methods

        /// <summary>
        /// Indicate the process is finished.
        /// Virtual method: can be overrided to add additional conditions.
        /// </summary>
        protected virtual bool GeometryEnded(DoublePoint point)
        {
            bool ended;

            // Point ends on the first click (no vertex yet). MultiPoint ends when a click equals
            // the last vertex. Line ends when a click repeats the last vertex with at least two
            // vertices. Polygon ends when a click equals the first vertex with at least three
            // vertices; for example, with A, B and C, clicking on A closes it. Other types never
            // end by a click. Equality depends on the snapping in GetLocationPoint placing the
            // click exactly on the vertex.
            switch (GeometryType)
            {
                case GeometryType.Point:
                    ended = Points.Count == 0;
                    break;
                case GeometryType.MultiPoint:
                    ended = (Points.Count > 0) &&
                        point.Equals(Points[Points.Count - 1]);
                    break;
                case GeometryType.Line:
                case GeometryType.MultiLine:
                    ended = (Points.Count > 1) &&
                        point.Equals(Points[Points.Count - 1]);
                    break;
                case GeometryType.Polygon:
                case GeometryType.MultiPolygon:
                    ended = (Points.Count > 2) &&
                        point.Equals(Points[0]);
                    break;
                default:
                    ended = false;
                    break;
            }

            return ended;
        }

        /// <summary>
        /// Virtual method: Gets the next digitized point.
        /// It inhibits over-snap points from viewer.
        /// </summary>
        protected virtual DoublePoint GetLocationPoint(int x, int y)
        {
            DoublePoint point = Trf.ViewerToVector(x, y);

            // Snapping needs existing vertices, so the first point is never snapped, and the check
            // on Points.Count guards the indexing in GetGeometryPoints.
            if (Points.Count > 0)
            {
                IList<DoublePoint> points = GetGeometryPoints();

                DoublePoint overPoint = OverPoint(point, points);
                IsOverPoint = overPoint != null;
                if (IsOverPoint)
                    point = overPoint;
            }

            return point;
        }

        protected IList<DoublePoint> GetGeometryPoints()
        {
            IList<DoublePoint> points;

            // Snap candidates: for lines, the first and last vertex; for multipoints, every point;
            // for all other types, including polygons, only the first vertex, which is the one a
            // polygon closes on. Points must not be empty.
            switch (GeometryType)
            {
                case GeometryType.Line:
                case GeometryType.MultiLine:
                    points = new DoublePoint[] { Points[0], Points.Last() };
                    break;
                case GeometryType.MultiPoint:
                    points = Points;
                    break;
                default:
                    points = new DoublePoint[] { Points[0] };
                    break;
            }

            return points;
        }

        /// <summary>
        /// Virtual method: Funcion that calculates is a point set is on the actual point.
        /// It's used to disable over-snap points from Viewer
        /// </summary>
        protected virtual DoublePoint OverPoint(DoublePoint point, IList<DoublePoint> points)
        {
            // The cursor point and the 10-pixel tolerance in map units define a box; the first
            // candidate inside it is returned, or null when none is inside.
            double distance = Trf.ViewerToVectorD(OVERPOINT_VIEWER_DISTANCE);
            var box = new DoubleBox(point, distance, distance);
            return points.FirstOrDefault(box.Contains);
        }

        protected void Paint()
        {
            // Only requests a redraw; the preview itself is drawn later in
            // OnVisualizationEndPaint.
            CommandManager.RedrawCurrentBitmap();
        }

        /// <summary>
        /// Cursor legend
        /// </summary>
        protected virtual string CursorTip
        {
            get { return ""; }
        }

        /// <summary>
        /// Gets the geometry to paint.
        /// </summary>
        protected virtual IGeometryShape GetShape()
        {
            // Falls back to simpler shapes for too few vertices. For lines, one vertex gives a
            // point. For polygons, one vertex gives a point and two give a line, so A and B show
            // the segment A-B, and A, B and C show a polygon ring. The Point type shows only the
            // last vertex.
            if (Points.Count == 0)
                return null;

            // A new list, so the returned shape does not share the live Points list that later
            // clicks change.
            List<DoublePoint> aux = new List<DoublePoint>(Points);

            switch (GeometryType)
            {
                case GeometryType.Point:
                    return new DoublePoint(Trf.SRID, aux[aux.Count - 1]);
                case GeometryType.MultiPoint:
                    return new DoubleMultiPoint(Trf.SRID, aux);
                case GeometryType.Line:
                    if (aux.Count == 1)
                        return new DoublePoint(Trf.SRID, aux[0]);

                    return new DoubleLine(Trf.SRID, aux);
                case GeometryType.MultiLine:
                    {
                        if (aux.Count == 1)
                            return new DoublePoint(Trf.SRID, aux[0]);

                        DoubleLine line = new DoubleLine(Trf.SRID, aux);

                        return new DoubleMultiLine(Trf.SRID) { line };
                    }
                case GeometryType.Polygon:
                    {
                        if (aux.Count == 1)
                            return new DoublePoint(Trf.SRID, aux[0]);

                        if (aux.Count == 2)
                            return new DoubleLine(Trf.SRID, aux);

                        DoubleLine line = new DoubleLine(Trf.SRID, aux);

                        return new DoublePolygon(Trf.SRID)
                                                    {
                                                        line
                                                    };
                    }
                case GeometryType.MultiPolygon:
                    {
                        if (aux.Count == 1)
                            return new DoublePoint(Trf.SRID, aux[0]);

                        if (aux.Count == 2)
                            return new DoubleLine(Trf.SRID, aux);

                        DoubleLine line = new DoubleLine(Trf.SRID, aux);
                        DoublePolygon polygon = new DoublePolygon(Trf.SRID)
                                                    {
                                                        line
                                                    };
                        return new DoubleMultiPolygon(Trf.SRID) { polygon };
                    }
            }
            // Types not handled above draw nothing.
            return null;
        }

        protected virtual IGeometryEntity GetDrawEntity()
        {
            IGeometryShape shape = GetShape();

            if (shape != null)
                return new GeometryEntity(shape);

            return null;
        }
        #endregion

        public override void OnVisualizationEndPaint(LayerPainterEventArgs e)
        {
            base.OnVisualizationEndPaint(e);

            // Draws only on the selected visualization, only when the command is not suspended,
            // only with a selected vector layer, and only when there is a shape or a preview
            // point.
            if (e.Visualization != Document.SelectedVisualization || State == CommandState.Suspended)
                return;

            if (Document.SelectedVectorLayer == null)
                return;

            IGeometryEntity entity = GetDrawEntity();

            if (entity == null && mobilePoint == null)
                return;

            DrawEntity(e, entity);
        }

        protected virtual void DrawEntity(LayerPainterEventArgs e, IGeometryEntity entity)
        {
            var gr = (Graphics)(e.Graphics);

            // The old smoothing mode is restored in finally, so later painters on this Graphics
            // keep their setting even if drawing throws.
            SmoothingMode oldSmoothingMode = gr.SmoothingMode;
            gr.SmoothingMode = SmoothingMode.HighQuality;

            try
            {
                var gd = new GeometryDrawing(gr, Trf,
                    Framework.GeometryLibrary, Framework.DataSourceManager, Framework.PreferencesManager);

                if (entity != null)
                    gd.DrawGeometry(Document.SelectedVectorLayer, entity, drawingSettingsUI);

                // The preview point is drawn after the entity, so it appears on top of it.
                if (mobilePoint != null)
                {
                    gd.DrawPoint(mobilePoint, drawingSettingsUI);
                }
            }
            finally
            {
                gr.SmoothingMode = oldSmoothingMode;
            }
        }
    }
}
