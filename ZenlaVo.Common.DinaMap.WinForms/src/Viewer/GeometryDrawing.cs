/*
 * Renders vector geometries, the current selection and text labels onto a GDI+ Graphics for a map
 * viewer. Each instance wraps one Graphics and one viewer transformation. The public entry points
 * first store the layer's data-source query. Then, for each entity, DoDrawGeometry picks a
 * DrawingTool: either the layer settings or a thematic condition matched by attribute value or by
 * an '&&'-joined expression. It dispatches the shape through a map from geometry type to draw
 * method, and draws a label whose template is filled with attribute values. Static properties hold
 * selection-mark and label-clipping options shared by every instance.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Viewer {
    using Data;
    using DocumentModel;
    using DocumentModel.Settings;
    using DrawingProperties;
    using Interfaces;
    using Preferences;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Text;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Geometry;

    public partial class GeometryDrawing {
        /// <summary>
        /// Default message prefix logged by GetValue when a requested column is not in the query's
        /// columns; assigned in the static constructor before the TranslateMessages call.
        /// </summary>
        private static string MSG_AttributeDoesNotExist;
        /// <summary>
        /// Half the side, in pixels, of the square or circle drawn for a vertex mark, so each mark
        /// occupies an 8 by 8 pixel box centred on the vertex.
        /// </summary>
        private const int pointRadius = 4;
        /// <summary>
        /// Dispatch table from geometry type to draw method, built per instance because the targets
        /// are instance methods. Looking up a type that is not among its six keys throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<GeometryType, DrawFunc> drawingActions;
        /// <summary>
        /// Shared by all instances: centred horizontally with LineAlignment Far, so a label's
        /// bottom edge sits on the anchor point and the text appears above it.
        /// </summary>
        private readonly static StringFormat sfLabel;
        /// <summary>
        /// Small 4 by 4 marker drawn just under each label anchor; built once in the static
        /// constructor.
        /// </summary>
        private readonly static Bitmap bmpLabel;
        private readonly static Font fontMarksNumbering;
        /// <summary>
        /// Static and therefore shared; DrawPointNumber rewrites its alignments on every call, so
        /// every call must reset them before choosing a placement.
        /// </summary>
        private readonly static StringFormat sfMarksNumbering;
        private readonly Graphics Graphics;
        private readonly IViewerTransformation Trf;
        private readonly IGeometryLibrary library;
        private readonly IDataSourceManager dataSourceManager;
        private readonly IPreferencesManager preferencesManager;
        /// <summary>
        /// Set by both DrawGeometry(VectorLayer, ...) and DrawGeometries(VectorLayer, ...) before
        /// any entity is drawn, then read by GetValue during thematic matching and labelling.
        /// Attribute lookups use whichever query was stored by the last such call.
        /// </summary>
        private IDataSourceQuery internalQuery;
        /// <summary>
        /// True only when the transformation's SRID is neither projected nor UTM projected;
        /// GetImageRectangle then scales ground-unit symbol sizes by GroundFactor before converting
        /// them.
        /// </summary>
        private readonly bool ApplyGroundFactor;
        private readonly double GroundFactor;
        /// <summary>
        /// Multiplier for symbol sizes given in UnitMode.Puntos, derived from the Graphics DPI in
        /// the constructor.
        /// </summary>
        private readonly float PaperFactor;
        /// <summary>
        /// Both the separator between attribute and value in a calculated-expression term and the
        /// operator stored in every parsed Expression.
        /// </summary>
        private const string EqualsOp = "=";
        /// <summary>
        /// Separator between terms of a calculated expression; every term must match for the
        /// condition to apply.
        /// </summary>
        private const string AndOp = "&&";

        static GeometryDrawing() {
            MSG_AttributeDoesNotExist = "No existe el atributo";
            Helpers.TranslateMessages(typeof(GeometryDrawing));
        
            sfLabel = new StringFormat {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Far
            };
            // A 4x4 bitmap is filled black on its top-left 3x3 area and outlined in white on the
            // rectangle 0..3, so the marker reads on both light and dark backgrounds.
            bmpLabel = new Bitmap(4, 4);
            using(Graphics gr = Graphics.FromImage(bmpLabel)) {
                gr.FillRectangle(Brushes.Black, 0, 0, 3, 3);
                gr.DrawRectangle(Pens.White, 0, 0, 3, 3);
            }
            fontMarksNumbering = new Font("Arial", 7, FontStyle.Bold);
            sfMarksNumbering = new StringFormat {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center
            };
            // Labels are clipped by default; the other static flags keep their C# defaults, so
            // selection marks are off until set.
            ClipLabels = true;
        }

        /// <summary>
        /// Checked by DrawSelection: when true, these four values replace the marks settings read
        /// from preferences. When false, the preference values are left untouched.
        /// </summary>
        public static bool SelectionMarksVisible { get; set; }
        public static bool SelectionMarksNumberingVisible { get; set; }
        public static Color SelectionMarksLineColor { get; set; }
        public static Color SelectionMarksFillColor { get; set; }

        public static bool ClipLabels { get; set; }

        public GeometryDrawing(Graphics graphics, IViewerTransformation trf, IGeometryLibrary library, IDataSourceManager dataSourceManager, IPreferencesManager preferencesManager) {
            Graphics = graphics;
            Trf = trf;
            this.library = library;
            this.dataSourceManager = dataSourceManager;
            this.preferencesManager = preferencesManager;

            // Every target shares the DrawFunc signature, so a shape and its DrawingTool can be
            // passed on without knowing the concrete geometry class.
            drawingActions = new Dictionary<GeometryType, DrawFunc>() {
                { GeometryType.Point, DrawPoint },
                { GeometryType.MultiPoint, DrawMultiPoint },
                { GeometryType.Line, DrawLine },
                { GeometryType.MultiLine, DrawMultiLine },
                { GeometryType.Polygon, DrawPolygon },
                { GeometryType.MultiPolygon, DrawMultiPolygon },
            };

            // Both SRID flags false means coordinates are not projected, so sizes in ground units
            // need the extra GroundFactor scaling.
            if(!Trf.SridInfo.IsProjected && !Trf.SridInfo.IsUtmProjected) {
                GroundFactor = GetGroundFactor();
                ApplyGroundFactor = true;
            }
            // Computed once per instance, since the Graphics and its DPI are fixed for the
            // instance's lifetime.
            PaperFactor = GetPaperFactor(Graphics);
        }

        private static double GetGroundFactor() {
            return 8.993216059187306e-06;
        }

        private static float GetPaperFactor(Graphics graphics) {
            // The mean of horizontal and vertical DPI divided by 254. At 96 DPI on both axes this
            // gives 96 / 254 ≈ 0.378, so a symbol size of 20 becomes about 7.56 pixels.
            return ((graphics.DpiX + graphics.DpiY) / 2.0f) / 254.0f;
        }

        /// <summary>
        /// Two passes: first the selected entities with the Selection appearance preferences, then
        /// the selected sub-geometries with the SelectionSubGeometries preferences. The second pass
        /// runs even when the entity selection is empty.
        /// </summary>
        public void DrawSelection(Visualization visualization) {
            if(visualization == null || Trf == null)
                return;

            VectorLayer vectorLayer = visualization.Document.SelectedVectorLayer;
            // The guide layer is never drawn as a selection, and a hidden visual layer suppresses
            // both passes.
            if(vectorLayer == null || vectorLayer == visualization.Document.GuideLayer)
                return;

            VisualVectorLayer visualLayer = visualization.SearchVectorLayer(vectorLayer);
            if(visualLayer == null || !visualLayer.Visible)
                return;

            Selection selection = vectorLayer.Selection;
            if(selection != null && selection.Count != 0) {
                // The settings object is disposed by the using block, so it is only valid while
                // this pass draws.
                using(VisualVectorLayerSettingsUI props = new VisualVectorLayerSettingsUI(preferencesManager.Preferences.Appearance.Selection)) {
                    if(SelectionMarksVisible) {
                        props.MarksVisible = SelectionMarksVisible;
                        props.MarksNumberingVisible = SelectionMarksNumberingVisible;
                        props.MarksLineColor = SelectionMarksLineColor;
                        props.MarksFillColor = SelectionMarksFillColor;
                    }

                    IGeometryEntity[] entities = selection.GetEntities();
                    // Goes through DrawGeometries, so the layer query is set, attributes are
                    // prefetched and labels and thematic styles apply to the selection as well.
                    DrawGeometries(vectorLayer, entities, props);
                }
            }

            SelectionSubGeometries selectionSubGeometries = vectorLayer.SelectionSubGeometries;
            if(selectionSubGeometries == null || selectionSubGeometries.Count() == 0)
                return;

            Preferences.DrawingToolPreferences drawingToolPreferences = preferencesManager.Preferences.Appearance.SelectionSubGeometries;
            using(VisualVectorLayerSettingsUI props = new VisualVectorLayerSettingsUI(drawingToolPreferences)) {
                if(SelectionMarksVisible) {
                    props.MarksVisible = SelectionMarksVisible;
                    props.MarksNumberingVisible = SelectionMarksNumberingVisible;
                    props.MarksLineColor = SelectionMarksLineColor;
                    props.MarksFillColor = SelectionMarksFillColor;
                }

                // Sub-geometry shapes go straight to the type dispatch, with no label, no thematic
                // lookup and no smoothing change.
                foreach(IGeometryShape shape in selectionSubGeometries.GetShapes()) {
                    DrawGeometry(shape, props);
                }
            }
        }

        #region DrawGeometry

        /// <summary>
        /// Builds temporary settings from the visual layer and disposes them once the whole batch
        /// is drawn.
        /// </summary>
        public void DrawGeometries(VisualVectorLayer vlayer, ICollection<IGeometryEntity> geometries) {
            using(VisualVectorLayerSettingsUI properties = new VisualVectorLayerSettingsUI(vlayer)) {
                DrawGeometries(vlayer.Layer, geometries, properties);
            }
        }

        public void DrawGeometry(VisualVectorLayer vlayer, IGeometryEntity entity) {
            // Entities without a non-empty shape are skipped here, so no settings object is
            // created for them.
            if(!Helpers.HasNonEmptyShape(entity))
                return;

            using(VisualVectorLayerSettingsUI properties = new VisualVectorLayerSettingsUI(vlayer)) {
                DrawGeometry(vlayer.Layer, entity, properties);
            }
        }

        /// <summary>
        /// Single-entity counterpart of DrawGeometries. It always antialiases, and it does not
        /// prefetch attributes.
        /// </summary>
        public void DrawGeometry(VectorLayer layer, IGeometryEntity entity, VisualVectorLayerSettingsUI properties) {
            if(layer == null)
                throw new ArgumentNullException("layer");

            if(!Helpers.HasNonEmptyShape(entity))
                return;

            // Must precede DoDrawGeometry, because thematic matching and labels read attribute
            // values through internalQuery.
            internalQuery = dataSourceManager.GetQuery(layer, false);

            SmoothingMode old = Graphics.SmoothingMode;
            Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try {
                DoDrawGeometry(layer.Document, layer.Metadata, entity, properties);
            }
            catch(Exception ex) {
                // Errors are logged and not rethrown; the finally block still restores the
                // caller's smoothing mode.
                ExceptionHandler.LogException(ex);
            }
            finally {
                Graphics.SmoothingMode = old;
            }
        }

        public void DrawGeometries(VectorLayer layer, ICollection<IGeometryEntity> entities, VisualVectorLayerSettingsUI properties) {
            if(layer == null)
                throw new ArgumentNullException("layer");

            // Empty or null input and layers without metadata draw nothing; GetDrawingTool would
            // otherwise throw on null metadata.
            if(entities == null || entities.Count == 0 || layer.Metadata == null)
                return;

            internalQuery = dataSourceManager.GetQuery(layer, false);
            // Attributes for the whole batch are fetched before the loop, so per-entity lookups in
            // GetValue can be served from that prefetch.
            ViewOperations.Prefetch.PrefetchAttributes(layer, internalQuery, entities);

            double areaVisibleInHa = Trf.AreaVisible / 10000;
            SmoothingMode old = Graphics.SmoothingMode;
            // Antialiasing is dropped for wide views. For example, 30,000,000 visible units over
            // 10,000 is 3000, which is above 2000 and selects Default.
            Graphics.SmoothingMode = areaVisibleInHa > 2000 ? SmoothingMode.Default : SmoothingMode.AntiAlias;
            try {
                // The try wraps the whole loop, so an exception from one entity stops the
                // remaining entities; it is logged and smoothing is restored.
                foreach(IGeometryEntity entity in entities) {
                    DoDrawGeometry(layer.Document, layer.Metadata, entity, properties);
                }
            }
            catch(Exception ex) {
                ExceptionHandler.LogException(ex);
            }
            finally {
                Graphics.SmoothingMode = old;
            }
        }

        /// <summary>
        /// Draws a bare shape with a given tool; the dispatch throws for a geometry type missing
        /// from drawingActions.
        /// </summary>
        public void DrawGeometry(IGeometryShape geometry, DrawingTool drawingTool) {
            DrawFunc drawingAction = drawingActions[geometry.Type];
            drawingAction(geometry, drawingTool);
        }

        /// <summary>
        /// Order per entity: choose the tool, draw the shape, then the label, so the label is
        /// painted over its own geometry.
        /// </summary>
        private void DoDrawGeometry(Document document, LayerMetadata metadata, IGeometryEntity entity, VisualVectorLayerSettingsUI properties) {
            if(!Helpers.HasNonEmptyShape(entity))
                return;

            DrawingTool drawingTool = GetDrawingTool(document, metadata, entity, properties);

            // The key comes from entity.Type, while the shape passed on is entity.Shape; each
            // target casts the shape to the class matching that type.
            DrawFunc drawingAction = drawingActions[entity.Type];
            drawingAction(entity.Shape, drawingTool);

            // A matched thematic condition supplies the label only when it is active, has text
            // visible and has a non-blank template; otherwise the layer's label settings are used
            // even when the shape took the condition's style.
            if(HasThematicLabel(drawingTool)) {
                DrawLabel(document, metadata, entity, (ThematicConditionSettingsUI) drawingTool);
            } else {
                DrawLabel(document, metadata, entity, properties);
            }
        }

        private static bool HasThematicLabel(DrawingTool tool) {
            ThematicConditionSettingsUI thematicTool = tool as ThematicConditionSettingsUI;
            if(thematicTool == null)
                return false;

            // Uses IsNullOrWhiteSpace, while DrawLabel's own check only uses IsNullOrEmpty; a
            // blank-only template therefore falls back to the layer label here.
            return thematicTool.Active && thematicTool.TextVisible && (!string.IsNullOrWhiteSpace(thematicTool.TextLabel));
        }

        /// <summary>
        /// Checks run from cheapest to costliest: flags and font, template, scale range, anchor
        /// points, and only then the attribute-filled text.
        /// </summary>
        private void DrawLabel(Document document, LayerMetadata metadata, IGeometryEntity entity, VisualVectorLayerSettingsUI properties) {
            if(!properties.TextVisible || properties.TextFont == null || properties.TextBrush == null)
                return;

            if(string.IsNullOrEmpty(properties.TextLabel))
                return;

            if(IsOutOfRange(properties.TextMinArea, properties.TextMaxArea))
                return;

            List<IntPoint> points = GetLabelPoints(entity);
            if(points.Count == 0)
                return;

            string label = GetLabel(document, metadata, entity, properties.TextLabel);
            if(string.IsNullOrEmpty(label))
                return;

            DrawLabel(label, points, properties.TextFont, properties.TextBrush, properties.TextColor);
        }

        /// <summary>
        /// Same sequence as the layer overload, reading the text settings from the matched thematic
        /// condition.
        /// </summary>
        private void DrawLabel(Document document, LayerMetadata metadata, IGeometryEntity entity, ThematicConditionSettingsUI properties) {
            if(!properties.TextVisible || properties.TextFont == null || properties.TextBrush == null)
                return;

            if(string.IsNullOrEmpty(properties.TextLabel))
                return;

            if(IsOutOfRange(properties.TextMinArea, properties.TextMaxArea))
                return;

            List<IntPoint> points = GetLabelPoints(entity);
            if(points.Count == 0)
                return;

            string label = GetLabel(document, metadata, entity, properties.TextLabel);
            if(string.IsNullOrEmpty(label))
                return;

            DrawLabel(label, points, properties.TextFont, properties.TextBrush, properties.TextColor);
        }

        /// <summary>
        /// Saves and restores smoothing and text hints so that label antialiasing does not leak
        /// into later geometry drawing.
        /// </summary>
        private void DrawLabel(string label, IEnumerable<IntPoint> points, Font textFont, Brush textBrush, Color textColor) {
            SmoothingMode sm = Graphics.SmoothingMode;
            System.Drawing.Text.TextRenderingHint trh = Graphics.TextRenderingHint;
            Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            try {
                Color c = textColor;
                // Luma-style weighted brightness of the text colour. Yellow (255,255,0) gives 76.2
                // + 149.7 = 225, which is above 127, so the outline is black; dark text gets a
                // white outline.
                int luminosidad = (int) ((0.299 * c.R) + (0.587 * c.G) + (0.114 * c.B));
                Brush backBrush = luminosidad > 127 ? Brushes.Black : Brushes.White;

                foreach(var p in points) {
                    // The outline is drawn first so the main text lands on top; the marker image
                    // is offset by 2 to centre its 4-pixel width under the anchor.
                    DrawStringBackgroung(p, textFont, backBrush, label);
                    Graphics.DrawString(label, textFont, textBrush, p.X, p.Y, sfLabel);
                    Graphics.DrawImageUnscaled(bmpLabel, p.X - 2, p.Y);
                }
            }
            finally {
                Graphics.SmoothingMode = sm;
                Graphics.TextRenderingHint = trh;
            }
        }

        /// <summary>
        /// Null label points are dropped. When ClipLabels is on, only points that fall inside the
        /// current clip bounds are kept, converted to viewer coordinates using the shape's SRID.
        /// </summary>
        private List<IntPoint> GetLabelPoints(IGeometryEntity entity) {
            return library.LabelPoints(entity.Shape)
                .Where(labelPoint => labelPoint != null)
                .Select(labelPoint => Trf.VectorToViewer(labelPoint, entity.Shape.SRID))
                .Where(p => !ClipLabels || Graphics.ClipBounds.Contains(p.X, p.Y)).ToList();
        }

        /// <summary>
        /// True when the label should be hidden at the current scale. The visible area is divided
        /// by 10000 before comparing. With 5,000,000 visible, that gives 500; a minimum of 100 and
        /// a maximum of 0 (meaning no upper limit) keeps the label, while a maximum of 300 hides
        /// it.
        /// </summary>
        private bool IsOutOfRange(double textMinArea, double textMaxArea) {
            double areaVisibleInHa = Trf.AreaVisible / 10000;
            double textMaxAreaActual = textMaxArea > 0 ? textMaxArea : double.MaxValue;

            // A zero or negative visible area always hides labels.
            return areaVisibleInHa <= 0.0
                || areaVisibleInHa < textMinArea
                || areaVisibleInHa > textMaxAreaActual;
        }

        /// <summary>
        /// Draws the text four times at one-pixel offsets to form an outline behind the real text.
        /// </summary>
        private void DrawStringBackgroung(IntPoint p, Font font, Brush brush, string str) {
            for(int x = -1; x <= 1; x++) {
                for(int y = -1; y <= 1; y++) {
                    // Of the nine offsets in the 3x3 grid, this skips the centre and the four
                    // diagonals. Only left, right, up and down remain.
                    if(!(x == y || x == -y)) {
                        Graphics.DrawString(str, font, brush, p.X + x, p.Y + y, sfLabel);
                    }
                }
            }
        }

        #endregion

        #region DoGeometry

        /// <summary>
        /// A point is skipped unless it shows a symbol or a fill. Marks alone do not trigger
        /// drawing, because DoDrawPoint is then never reached.
        /// </summary>
        public void DrawPoint(IGeometryShape geometry, DrawingTool drawingTool) {
            if(!drawingTool.SymbolVisible && !drawingTool.FillVisible)
                return;

            // The cast assumes the dispatch key matched the concrete class; a mismatch throws
            // InvalidCastException here.
            DoDrawPoint((DoublePoint) geometry, geometry.SRID, drawingTool);
        }

        private void DrawLine(IGeometryShape geometry, DrawingTool drawingTool) {
            if(!drawingTool.LineVisible)
                return;

            DoDrawLine((DoubleLine) geometry, geometry.SRID, drawingTool);
        }

        private void DrawPolygon(IGeometryShape geometry, DrawingTool drawingTool) {
            if(!drawingTool.FillVisible && !drawingTool.LineVisible)
                return;

            DoDrawPolygon((DoublePolygon) geometry, geometry.SRID, drawingTool);
        }

        /// <summary>
        /// The visibility test is done once for the collection, then each member point is drawn
        /// with the parent's SRID.
        /// </summary>
        private void DrawMultiPoint(IGeometryShape geometry, DrawingTool drawingTool) {
            if(!drawingTool.SymbolVisible && !drawingTool.FillVisible)
                return;

            foreach(DoublePoint point in (DoubleMultiPoint) geometry)
                DoDrawPoint(point, geometry.SRID, drawingTool);
        }

        private void DrawMultiLine(IGeometryShape geometry, DrawingTool drawingTool) {
            if(!drawingTool.LineVisible)
                return;

            foreach(DoubleLine line in (DoubleMultiLine) geometry)
                DoDrawLine(line, geometry.SRID, drawingTool);
        }

        private void DrawMultiPolygon(IGeometryShape geometry, DrawingTool drawingTool) {
            if(!drawingTool.FillVisible && !drawingTool.LineVisible)
                return;

            foreach(DoublePolygon polygon in (DoubleMultiPolygon) geometry)
                DoDrawPolygon(polygon, geometry.SRID, drawingTool);
        }

        /// <summary>
        /// Symbol image and fill share the rectangle from GetImageRectangle; the fill is painted
        /// after the image, so a visible fill covers it. Failures are logged per point and do not
        /// stop the caller.
        /// </summary>
        private void DoDrawPoint(DoublePoint point, int srid, DrawingTool drawingTool) {
            try {
                IntPoint p = Trf.VectorToViewer(point, srid);
                RectangleF rect = GetImageRectangle(p, drawingTool);

                if(drawingTool.SymbolVisible && (drawingTool.SymbolImage != null)) {
                    Graphics.DrawImage(drawingTool.SymbolImage, rect);
                }
                if(drawingTool.FillVisible && (drawingTool.FillBrush != null)) {
                    Graphics.FillRectangle(drawingTool.FillBrush, rect);
                }
                if(drawingTool.MarksVisible) {
                    using (SolidBrush b = new SolidBrush(drawingTool.MarksFillColor))
                    using (Pen p0 = new Pen(drawingTool.MarksLineColor)) {
                        // The mark is a circle of radius pointRadius centred on the viewer point,
                        // independent of the symbol size.
                        Rectangle rectangle = new Rectangle(p.X - pointRadius, p.Y - pointRadius, 2 * pointRadius, 2 * pointRadius);
                        Graphics.FillEllipse(b, rectangle);
                        Graphics.DrawEllipse(p0, rectangle);
                    }
                }
            } catch(Exception ex) {
                ExceptionHandler.LogException(ex);
            }
        }

        private void DoDrawLine(DoubleLine line, int srid, DrawingTool properties) {
            try {
                // Lines whose bounding box misses the current view are skipped before any
                // coordinate conversion.
                if (!Trf.Overlaps(line.Box, srid))
                    return;

                List<IntPoint> points = null;
                // Viewer points are collected only when marks are requested, so the list stays
                // null otherwise.
                if (properties.MarksVisible) {
                    points = new List<IntPoint>();
                }

                using (GraphicsPath path = new GraphicsPath()) {
                    IntPoint prev = null;
                    foreach (DoublePoint doublePoint in line) {
                        IntPoint p = Trf.VectorToViewer(doublePoint, srid);
                        if (points != null) {
                            points.Add(p);
                        }
                        // Each point after the first adds a segment from the previous point; a
                        // one-point line yields an empty path.
                        if (prev != null) {
                            path.AddLine(prev.X, prev.Y, p.X, p.Y);
                        }
                        prev = p;
                    }
                    // Unlike polygons, lines do not check LineVisible here, because DrawLine and
                    // DrawMultiLine already returned when it is false.
                    if (properties.LinePen != null) {
                        try {
                            // The back pen is drawn first so the main pen lies on top of it,
                            // producing a cased line.
                            if (properties.LineBackColorPen != null) {
                                Graphics.DrawPath(properties.LineBackColorPen, path);
                            }
                            Graphics.DrawPath(properties.LinePen, path);
                        } catch (OutOfMemoryException) { } //Si está corrupto el shape
                    }
                    if (points != null) {
                        using (SolidBrush b = new SolidBrush(properties.MarksFillColor))
                        using (Pen p0 = new Pen(properties.MarksLineColor)) {
                            // Numbers start at 1. The first and last vertices have a null
                            // neighbour, which GetAnguloCuadrante maps to 0 when choosing where
                            // the number goes.
                            for (int i = 0; i < points.Count; i++) {
                                IntPoint p = points[i];
                                Rectangle rectangle = new Rectangle(p.X - pointRadius, p.Y - pointRadius, 2 * pointRadius, 2 * pointRadius);
                                Graphics.FillEllipse(b, rectangle);
                                Graphics.DrawEllipse(p0, rectangle);
                                if (properties.MarksNumberingVisible) {
                                    IntPoint prevP = i > 0 ? points[i - 1] : null;
                                    IntPoint nextP = i < points.Count - 1 ? points[i + 1] : null;
                                    DrawPointNumber((i + 1).ToString(), p, prevP, nextP);
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                ExceptionHandler.LogException(ex);
            }
        }

        /// <summary>
        /// Each ring becomes a closed figure of one path, so filling applies to the combined path.
        /// Marks are collected per ring and drawn after fill and outline.
        /// </summary>
        private void DoDrawPolygon(DoublePolygon pol, int srid, DrawingTool properties) {
            try {
                if (!Trf.Overlaps(pol.Box, srid))
                    return;

                List<List<IntPoint>> points = null;
                if (properties.MarksVisible) { points = new List<List<IntPoint>>(); }

                using (GraphicsPath path = new GraphicsPath()) {
                    foreach (DoubleLine line in pol) {
                        List<IntPoint> linePoints = null;
                        if (points != null) {
                            linePoints = new List<IntPoint>();
                            points.Add(linePoints);
                        }
                        IntPoint prev = null;
                        for (int i = 0; i < line.Count; i++) {
                            DoublePoint ps = line[i];
                            IntPoint p = Trf.VectorToViewer(ps, srid);
                            // The ring's last point is not marked. When the ring is closed it
                            // repeats the first point. For a ring A,B,C,D,A, marks are A to D
                            // numbered 1 to 4.
                            if (linePoints != null && i != line.Count - 1) { linePoints.Add(p); }
                            if (prev != null) { path.AddLine(prev.X, prev.Y, p.X, p.Y); }
                            prev = p;
                        }
                        // Closing the figure joins the last point back to the first, even when the
                        // ring's data does not repeat it.
                        path.CloseFigure();
                    }

                    try {
                        if (properties.SymbolVisible && (properties.SymbolImage != null)) {
                            DoublePoint[] labels = library.LabelPoints(pol);
                            // The symbol is anchored at the first label point from the library, or
                            // at the centre of the bounding box when there is none or it is null.
                            DoublePoint point = labels.Length == 0 || labels[0] == null ? pol.Box.Center : labels[0];
                            IntPoint p = Trf.VectorToViewer(point, srid);
                            RectangleF rect = GetImageRectangle(p, properties);
                            Graphics.DrawImage(properties.SymbolImage, rect);
                        }
                        // Fill is painted before the outline so the outline stays visible on top.
                        if (properties.FillVisible && (properties.FillBrush != null)) {
                            Graphics.FillPath(properties.FillBrush, path);
                        }
                        if (properties.LineVisible && (properties.LinePen != null)) {
                            if (properties.LineBackColorPen != null) {
                                Graphics.DrawPath(properties.LineBackColorPen, path);
                            }
                            Graphics.DrawPath(properties.LinePen, path);
                        }
                    } catch(OutOfMemoryException) { //NO IMPLEMENTAR NADA
                    } catch(OverflowException) { //TAMPOCO
                    }

                    // Marks are drawn even when filling or outlining was abandoned above, since
                    // those exceptions are caught inside this block.
                    if (points != null) {
                        using (SolidBrush b = new SolidBrush(properties.MarksFillColor))
                        using (Pen p0 = new Pen(properties.MarksLineColor)) {
                            foreach (List<IntPoint> poly in points) {
                                for (int i = 0; i < poly.Count; i++) {
                                    IntPoint p = poly[i];
                                    Rectangle rectangle = new Rectangle(p.X - pointRadius, p.Y - pointRadius, 2 * pointRadius, 2 * pointRadius);
                                    // The ring's first vertex gets a square and the others get
                                    // circles, which shows where each ring starts.
                                    if (i == 0) {
                                        Graphics.FillRectangle(b, rectangle);
                                        Graphics.DrawRectangle(p0, rectangle);
                                    } else {
                                        Graphics.FillEllipse(b, rectangle);
                                        Graphics.DrawEllipse(p0, rectangle);
                                    }
                                    if (properties.MarksNumberingVisible) {
                                        // Neighbours wrap around the ring. The first vertex's
                                        // previous neighbour is the last marked one, and the last
                                        // marked vertex's next neighbour is the first.
                                        IntPoint prevP = i > 0 ? poly[i - 1] : poly[poly.Count - 1];
                                        IntPoint nextP = i < poly.Count - 1 ? poly[i + 1] : poly[0];
                                        DrawPointNumber((i + 1).ToString(), p, prevP, nextP);
                                    }
                                }
                            }
                        }
                    }
                }
            } catch(Exception ex) {
                ExceptionHandler.LogException(ex);
            }
        }

        //Rodea el punto con cinco strings (cuatro para el contorno y uno en azul para el contenido)
        private void DrawPointNumber(string s, IntPoint p, IntPoint p0, IntPoint p2) {
            // Each neighbour's direction code (0 to 4) decides which side of the vertex is free
            // for the number.
            int cuadranteP0 = GetAnguloCuadrante(p, p0);
            int cuadranteP2 = GetAnguloCuadrante(p, p2);

            // The default placement is 4 pixels to the right, vertically centred. It only changes
            // when a neighbour lies to the right.
            int ox = 4;
            int oy = 1;
            sfMarksNumbering.Alignment = StringAlignment.Near;
            sfMarksNumbering.LineAlignment = StringAlignment.Center;

            // If a neighbour is to the right, the number moves above, unless a neighbour is up.
            // Then it moves left, unless a neighbour is left, and then below. For a vertex with
            // its previous point to the left (3) and next to the right (1), no neighbour is up, so
            // the number is drawn above.
            if(cuadranteP0 == 1 || cuadranteP2 == 1) {
                if(cuadranteP0 != 2 && cuadranteP2 != 2) {
                    ox = 0;
                    oy = -3;
                    sfMarksNumbering.Alignment = StringAlignment.Center;
                    sfMarksNumbering.LineAlignment = StringAlignment.Far;
                } else if(cuadranteP0 != 3 && cuadranteP2 != 3) {
                    ox = -4;
                    oy = 1;
                    sfMarksNumbering.Alignment = StringAlignment.Far;

                } else if(cuadranteP0 != 4 && cuadranteP2 != 4) {
                    ox = 0;
                    oy = 3;
                    sfMarksNumbering.Alignment = StringAlignment.Center;
                    sfMarksNumbering.LineAlignment = StringAlignment.Near;
                }
            }

            int x = p.X + ox;
            int y = p.Y + oy;
            Graphics.DrawString(s, fontMarksNumbering, Brushes.White, x - 1, y - 1, sfMarksNumbering);
            Graphics.DrawString(s, fontMarksNumbering, Brushes.White, x - 1, y + 1, sfMarksNumbering);
            Graphics.DrawString(s, fontMarksNumbering, Brushes.White, x + 1, y - 1, sfMarksNumbering);
            Graphics.DrawString(s, fontMarksNumbering, Brushes.White, x + 1, y + 1, sfMarksNumbering);
            Graphics.DrawString(s, fontMarksNumbering, Brushes.Navy, x, y, sfMarksNumbering);
        }

        /// <summary>
        /// Returns 1 for a neighbour to the right, 2 above, 3 left and 4 below on screen, and 0
        /// when either point is null. Other directions can also give 0.
        /// </summary>
        private static int GetAnguloCuadrante(IntPoint p1, IntPoint p2) {
            if(p1 == null || p2 == null)
                return 0;

            double dy = p2.Y - p1.Y;
            double dx = p2.X - p1.X;
            // The sign is flipped because screen Y grows downward. With a neighbour straight above
            // (dx 0, dy -10), Atan2 gives -90, so a is 90, which yields code 2.
            double a = -Math.Atan2(dy, dx) * (180 / Math.PI);
            if(a < 0D) {
                a = 360D + a;
            }
            // Angles under 90 are shifted by 360, so directions near 0 are all tested against 360.
            // A neighbour to the right (a = 0) becomes 360, which yields code 1.
            if(a < 90D) {
                a += 360;
            }
            if(Math.Abs(360D - a) < 45D) {
                return 1;
            }
            if(Math.Abs(90D - a) < 45D) {
                return 2;
            }
            if(Math.Abs(180D - a) < 45D) {
                return 3;
            }
            if(Math.Abs(270D - a) < 45D) {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Returns a rectangle of the symbol's size centred on p. Sizes in Puntos scale by the
        /// paper factor. Other units are treated as ground distances, scaled by GroundFactor when
        /// coordinates are unprojected, then converted to viewer units.
        /// </summary>
        private RectangleF GetImageRectangle(IntPoint p, DrawingTool properties) {
            float width = properties.SymbolSize.Width;
            float heigth = properties.SymbolSize.Height;
            if(properties.SymbolUnitMode == UnitMode.Puntos) {
                width *= PaperFactor;
                heigth *= PaperFactor;
            } else {
                if(ApplyGroundFactor) {
                    width *= (float) GroundFactor;
                    heigth *= (float) GroundFactor;
                }
                width = Trf.VectorToViewerD(width);
                heigth = Trf.VectorToViewerD(heigth);
            }

            return new RectangleF(p.X - width / 2f, p.Y - heigth / 2f, width, heigth);
        }

        #endregion

        #region Thematic

        /// <summary>
        /// Returns the layer settings unless thematics are visible, have at least one condition and
        /// name an attribute. The literal "Expresión calculada" switches to expression matching
        /// instead of a single attribute.
        /// </summary>
        private DrawingTool GetDrawingTool(Document document, LayerMetadata metadata, IGeometryEntity entity, VisualVectorLayerSettingsUI properties) {
            if(metadata == null)
                throw new ArgumentNullException("metadata");

            string attributeName = properties.Thematic.AttributeName;
            if(!properties.Thematic.Visible || properties.Thematic.Conditions.Count() <= 0 || string.IsNullOrEmpty(attributeName))
                return properties;

            if(attributeName != "Expresión calculada") {
                return GetAttributeDrawingTool(document, metadata, entity, properties, attributeName);
            } else {
                return GetExpressionDrawingTool(properties, entity);
            }
        }

        /// <summary>
        /// Conditions are tried in list order and the first match wins. A null attribute value, or
        /// no match, leaves the entity with the layer settings.
        /// </summary>
        private DrawingTool GetAttributeDrawingTool(Document document, LayerMetadata metadata, IGeometryEntity entity, VisualVectorLayerSettingsUI properties, string attributeName) {
            object value = GetValueEx(document, metadata, entity, attributeName);
            if(value == null)
                return properties;

            foreach(ThematicConditionSettingsUI condition in properties.Thematic.Conditions) {
                if(ConditionMatch(condition.Condition, value))
                    return condition;
            }

            return properties;
        }

        private static bool ConditionMatch(ThematicConditionSettings condition, object value) {
            if(!condition.Active)
                return false;

            // A condition with no operator or no value is switched off on the shared settings
            // object, so later entities skip it at the Active check.
            if(string.IsNullOrEmpty(condition.Op) || string.IsNullOrEmpty(condition.Value)) {
                condition.Active = false;
                return false;
            }

            return ConditionMatchEx(condition.Op, condition.Value, value);
        }

        /// <summary>
        /// Compares an attribute value with a condition's text value. For example, an int 12 with
        /// "&lt;=" and "15" converts both to long and returns true. An unknown operator, or a type
        /// not listed, returns false except for "=", "&lt;&gt;" and "Contains".
        /// </summary>
        private static bool ConditionMatchEx(string op, string expectedValue, object value) {
            Type tp = value.GetType();
            bool bt = tp == typeof(DateTime);

            // Equality and inequality for every type except DateTime compare the text forms
            // ignoring case. So "ABC" equals "abc", but a double 5 does not equal "5.0".
            if(op == "=" && !bt) {
                return string.Compare(value.ToString(), expectedValue, true) == 0;
            }

            if(op == "<>" && !bt) {
                return string.Compare(value.ToString(), expectedValue, true) != 0;
            }

            // Contains works on the text form of any type, ignoring case in the current culture.
            if(op == "Contains") {
                return value.ToString().IndexOf(expectedValue, StringComparison.CurrentCultureIgnoreCase) != -1;
            }

            if(tp == typeof(string)) {
                string sv = value.ToString();
                // Ordering of strings is textual and ignores case, so "10" sorts before "9".
                int compare = string.Compare(sv, expectedValue, true);

                if(op == "<")
                    return compare < 0;
                if(op == ">")
                    return compare > 0;
                if(op == "<=")
                    return compare <= 0;

                return op == ">=" && compare >= 0;
            }

            // DateTime reaches this point for "=" and "<>" as well, since those were excluded
            // above, and the expected text is parsed with Convert.
            if(tp == typeof(DateTime)) {
                DateTime tv = Convert.ToDateTime(value);
                DateTime tExp = Convert.ToDateTime(expectedValue);

                if(op == "=")
                    return tv == tExp;
                if(op == "<>")
                    return tv != tExp;
                if(op == "<")
                    return tv < tExp;
                if(op == ">")
                    return tv > tExp;
                if(op == "<=")
                    return tv <= tExp;

                return op == ">=" && tv >= tExp;
            }

            // Signed and small integral types are widened to long. A non-numeric expected value
            // makes Convert throw.
            if(tp == typeof(bool) || tp == typeof(byte) || tp == typeof(sbyte) || tp == typeof(short) || tp == typeof(ushort)
                || tp == typeof(int) || tp == typeof(uint) || tp == typeof(long)) {
                long iv = Convert.ToInt64(value);
                long iExp = Convert.ToInt64(expectedValue);

                if(op == "<")
                    return iv < iExp;
                if(op == ">")
                    return iv > iExp;
                if(op == "<=")
                    return iv <= iExp;

                return op == ">=" && iv >= iExp;
            }

            // ulong is handled apart because values above long.MaxValue would not fit the long
            // conversion.
            if(tp == typeof(ulong)) {
                ulong ulv = Convert.ToUInt64(value);
                ulong ulExp = Convert.ToUInt64(expectedValue);

                if(op == "<")
                    return ulv < ulExp;
                if(op == ">")
                    return ulv > ulExp;
                if(op == "<=")
                    return ulv <= ulExp;

                return op == ">=" && ulv >= ulExp;
            }

            // Both sides become double; the expected text is parsed by Convert using the current
            // culture.
            if(tp == typeof(float) || tp == typeof(double)) {
                double dv = Convert.ToDouble(value);
                double bExp = Convert.ToDouble(expectedValue);

                if(op == "<")
                    return dv < bExp;
                if(op == ">")
                    return dv > bExp;
                if(op == "<=")
                    return dv <= bExp;

                return op == ">=" && dv >= bExp;
            }

            if(tp == typeof(decimal)) {
                decimal dec1 = Convert.ToDecimal(value);
                decimal dec2 = Convert.ToDecimal(expectedValue);

                if(op == "<")
                    return dec1 < dec2;
                if(op == ">")
                    return dec1 > dec2;
                if(op == "<=")
                    return dec1 <= dec2;

                return op == ">=" && dec1 >= dec2;
            }

            return false;
        }

        #region GetLabel

        /// <summary>
        /// Fills a template where [field] or [field:format] is replaced by the attribute value.
        /// With num = 12 and area = 35.456, "Lot [num]\n[area:0.00]" becomes "Lot 12", a line
        /// break, then "35.46". An entity with no attributes gets the template back unchanged,
        /// without the line-break replacement.
        /// </summary>
        private string GetLabel(Document document, LayerMetadata metadata, IGeometryEntity entity, string textLabel) {
            if(string.IsNullOrEmpty(textLabel))
                return null;

            if(entity.Attributes == null || entity.Attributes.Length == 0)
                return textLabel;
            
            string s = textLabel;
            // The two-character text backslash-n in the template becomes a real line break.
            s = s.Replace(@"\n", "\n");

            StringBuilder res = new StringBuilder();
            int start = 0;
            while(true) {
                int oindex = s.IndexOf('[', start);
                if(oindex == -1) {
                    res.Append(s.Substring(start));
                    break;
                }

                // Text before each '[' is copied literally; a '[' without a later ']' is copied
                // with the rest of the template as is.
                res.Append(s.Substring(start, oindex - start));

                int cindex = s.IndexOf(']', oindex + 1);
                if(cindex == -1) {
                    res.Append(s.Substring(oindex));
                    break;
                }

                string field = s.Substring(oindex + 1, cindex - oindex - 1).Trim();
                string format = null;
                // Everything after the first colon is the format string, applied through a
                // composite format item.
                int i = field.IndexOf(':');
                if(i != -1) {
                    format = field.Substring(i + 1).Trim();
                    field = field.Substring(0, i).Trim();
                }

                object value;
                try {
                    // A lookup failure is logged and treated as a missing value, so the rest of
                    // the label is still built.
                    value = GetValue(document, metadata, entity, field);
                } catch(Exception ex) {
                    value = null;
                    ExceptionHandler.LogException(ex);
                }
                // When the data-source view gives nothing, the layer metadata is asked, provided
                // it knows the field.
                if(value == null && metadata.ExistAttribute(field)) {
                    value = metadata.GetValue(entity, field);
                }

                // A field with no value contributes nothing, leaving the surrounding literal text
                // in place.
                if(value != null) {
                    if(string.IsNullOrEmpty(format)) {
                        res.Append(value.ToString());
                    } else {
                        res.AppendFormat("{0:" + format + "}", value);
                    }
                }
                start = cindex + 1;
            }
            return res.ToString();
        }

        /// <summary>
        /// Same two-step lookup as in GetLabel: the data-source view first, then the metadata.
        /// Exceptions from GetValue are not caught here.
        /// </summary>
        private object GetValueEx(Document document, LayerMetadata metadata, IGeometryEntity entity, string attributeName) {
            object value = GetValue(document, metadata, entity, attributeName);
            if(value == null && metadata.ExistAttribute(attributeName)) {
                value = metadata.GetValue(entity, attributeName);
            }
            return value;
        }

        private object GetValue(Document document, LayerMetadata metadata, IGeometryEntity entity, string field) {
            DataSourceView dsv = internalQuery as DataSourceView;
            if(dsv == null || dsv.DataSource.AutoGenerated)
                return null;

            if(dsv.Columns.TryIndexOf(field) == -1) {
                ExceptionHandler.LogException(new Exception(MSG_AttributeDoesNotExist + " " + field));
                return null;
            }

            return dsv.GetInternalSingleValue(document, metadata, entity, field);
        }

        #endregion Label

        #region Expression

        /// <summary>
        /// Only active conditions with a non-blank value are tested, and the first whose expression
        /// matches supplies the style.
        /// </summary>
        private DrawingTool GetExpressionDrawingTool(VisualVectorLayerSettingsUI properties, IGeometryEntity entity) {
            DrawingTool condition = properties.Thematic.Conditions
                .Where(c => c.Active && !string.IsNullOrWhiteSpace(c.Value))
                .FirstOrDefault(c => ConditionMatch(c, entity));

            return condition == null ? properties : condition;
        }

        private bool ConditionMatch(ThematicConditionSettingsUI condition, IGeometryEntity entity) {
            // The document and metadata come from the condition's own layer, not from the entity's
            // caller.
            Document document = condition.Layer.Layer.Document;
            LayerMetadata metadata = condition.Layer.Layer.Metadata;
            // Every term must match, and a null value fails its term. A value that yields no valid
            // terms makes All return true, so such a condition matches every entity.
            return GetExpressions(condition).All(e => {
                object value = GetValueEx(document, metadata, entity, e.Attribute);
                return value != null && ConditionMatchEx(e.Operator, e.Value, value);
            });
        }

        private static IEnumerable<Expression> GetExpressions(ThematicConditionSettingsUI conditionUi) {
            // For example, `[kind] = "A" && [zone]=3` splits into two terms. Empty pieces between
            // separators are dropped.
            string[] operands = conditionUi.Value.Split(new string[] { AndOp }, StringSplitOptions.RemoveEmptyEntries);
            if(operands.Length < 1)
                return new Expression[0];

            return operands.Select(GetExpression)
                .Where(c => c != null).ToArray();
        }

        private static Expression GetExpression(string text) {
            // Only the first two parts are used, so any text after a second '=' is ignored. A term
            // without both sides yields null and is dropped by GetExpressions.
            string[] operands = text.Split(new string[] { EqualsOp }, StringSplitOptions.RemoveEmptyEntries);
            if(operands.Length < 2)
                return null;
            
            // Surrounding brackets and spaces are removed from the attribute name, and quotes from
            // the value. `[kind] = "A"` becomes attribute kind with value A.
            string attributeName = operands[0].Trim().Trim('[', ']').Trim();
            string expectedValue = operands[1].Trim().Trim('"');

            return new Expression {
                Attribute = attributeName,
                Operator = EqualsOp,
                Value = expectedValue
            };
        }

        #endregion Expression

        #endregion Thematic

        /// <summary>
        /// Common signature of the six shape methods stored in drawingActions.
        /// </summary>
        private delegate void DrawFunc(IGeometryShape geometry, DrawingTool drawingTool);
    }
}
