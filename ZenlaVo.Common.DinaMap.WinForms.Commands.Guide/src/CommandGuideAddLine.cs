/*
 * Creates a new guide-layer line whose attributes are copied from a parent-layer geometry picked
 * with the mouse. While the command is active, each mouse move converts the cursor to map
 * coordinates, picks the first cached parent geometry that contains it and redraws, and the
 * end-of-paint callback highlights that pick. The cache of parent geometries is built lazily from
 * the current view box and discarded on activation and on every change of view extent. A mouse-up
 * with a pick adds one entity through an undoable edit operation and then ends the command.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.Preferences;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideAddLine : CommandUI
    {
        private readonly IDataSourceManager dataSourceManager;
        private readonly IPreferencesManager preferencesManager;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IGeometryLibrary library;
        private readonly INotification notification;

        /// <summary>
        /// Parent layer of the guide layer, captured at activation; attribute values and the
        /// highlight are read from it.
        /// </summary>
        protected VectorLayer rLayer;
        /// <summary>
        /// Visual counterpart of rLayer in the selected visualization; while it is null or not
        /// visible in the current extent, the cache is not built and nothing can be picked.
        /// </summary>
        private VisualVectorLayer vlayer;
        /// <summary>
        /// Parent geometries in the current view, already transformed to the document SRID; null
        /// means not built yet.
        /// </summary>
        protected IList<IGeometryEntity> rGeometries;
        /// <summary>
        /// Current pick. It stays set when the cursor leaves every geometry, so the last hovered
        /// geometry is still the one used on mouse-up.
        /// </summary>
        protected IGeometryEntity rGeometry;

        private static string MSG_Description = "Crea una nueva línea con los atributos heredados de la capa padre y geometría vacía";
        private static string MSG_GuideLineCreate = "Crear nueva línea";

        #region Constructors

        static CommandGuideAddLine()
        {
            ZenlaVo.Common.Types.Helpers.TranslateMessages<CommandGuideAddLine>();
        }

        public CommandGuideAddLine(IFramework framework)
            : base(framework)
        {
            dataSourceManager = framework.DataSourceManager;
            preferencesManager = framework.PreferencesManager;
            undoRedoManager = framework.UndoRedoManager;
            library = framework.GeometryLibrary;
            notification = framework.Notification;

            CommandType = CommandType.ViewWithMouse;
            EnabledWithVisualization = true;
            Description = MSG_Description;
        }

        #endregion

        #region Control events

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            Enabled = CanEnable();
        }
        public override void OnParentLayerChanged(VectorLayerEventArgs e)
        {
            base.OnParentLayerChanged(e);
            Enabled = CanEnable();
        }

        #endregion

        /// <summary>
        /// Unlike the selection-based guide commands, this one needs no selected entities, only an
        /// editable guide layer that has a parent.
        /// </summary>
        protected override bool CanEnable()
        {
            if (Document.GuideLayer == null ||
            Document.GuideLayer.ParentLayer == null ||
            Document.GuideLayer.Metadata == null ||
            Document.GuideLayer.Metadata.ReadOnly)
                return false;

            return true;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            rLayer = Document.GuideLayer.ParentLayer;
            if (rLayer != null)
                vlayer = Document.SelectedVisualization.SearchVectorLayer(rLayer);

            // Clearing the cache and the pick makes the next mouse move rebuild them for the
            // current parent layer and view.
            rGeometries = null;
            rGeometry = null;

            Paint();
        }

        /// <summary>
        /// Regenera el bitmap actual
        /// </summary>
        protected void Paint()
        {
            CommandManager.RedrawCurrentBitmap();
        }

        #region Control events

        public override void OnVisualizationExtensionChanged(VisualizationExtensionChangeEventArgs e)
        {
            base.OnVisualizationExtensionChanged(e);

            // The cached geometries were chosen by the old view box, so they are dropped and
            // rebuilt on the next mouse move.
            rGeometries = null;
            rGeometry = null;
        }

        #region Mouse events

        public override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Viewer pixel coordinates are converted to vector coordinates so they can be tested
            // against the cached shapes.
            var point = Trf.ViewerToVector(e.X, e.Y);

            Select(point);

            // Redrawing on every move lets OnVisualizationEndPaint paint the highlight for the
            // current pick.
            Paint();
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // A click with nothing picked does nothing, and the command stays active.
            if (rGeometry == null)
                return;

            VectorLayer layer = Document.GuideLayer;
            var entity = new GeometryEntity(null, layer.Metadata);
            // Attribute copying follows the query's parent-layer columns. Each value is read from
            // the picked geometry under the column's LayerAttributeName and written to the new
            // entity under the column's Name. With no query, or no parent layer on it, the entity
            // is added without copied values.
            var query = dataSourceManager.GetQuery(layer, false);
            if (query != null && query.ParentLayer != null)
            {
                foreach (var column in query.ParentLayer.Columns)
                {
                    Object obj = rLayer.Metadata.GetValue(rGeometry, column.LayerAttributeName);
                    layer.Metadata.SetValue(entity, column.Name, obj);
                }
            }

            var operations = new GeometryEditOperations();
            operations.AddNew(entity);

            #region Store undo / perform
            // A false result or an exception cancels the undo step; on a false result the method
            // returns before Terminate, so the command stays active for another click.
            using (var step = undoRedoManager.NewEditStep(MSG_GuideLineCreate))
            {
                try
                {
                    if (!layer.PerformEditOperations(operations, notification))
                    {
                        step.Cancel();
                        return;
                    }
                }
                catch { step.Cancel(); throw; }
            }
            #endregion

            Terminate();
        }

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// Builds the cache only once per view extent and only while the parent's visual layer is
        /// visible. It then scans the cache in order and stops at the first geometry whose shape
        /// contains the point, so with overlapping geometries A then B under the cursor, A is
        /// picked. The ID check only skips reassigning the geometry already picked.
        /// </summary>
        private void Select(ZenlaVo.Common.Types.Geometry.DoublePoint point)
        {
            if (rGeometries == null && vlayer != null && vlayer.IsVisibleInExtension())
            {
                // The box and SRID come from the current viewer transformation, so the query
                // matches what is on screen. Each result is then moved to the document SRID so it
                // shares coordinates with the converted cursor point.
                IList<IGeometryEntity> geometryCollection = rLayer.GetGeometriesContainedInBox(Trf.VectorBox, Trf.SRID);
                rGeometries = new List<IGeometryEntity>();
                foreach (var item in geometryCollection)
                {
                    var geometry = Trf.FastTrfGroup.TransformToDocumentSRID(item);
                    rGeometries.Add(geometry);
                }
            }

            if (rGeometries == null)
                return;

            foreach (var item in rGeometries)
            {
                if (library.Contains(item.Shape, point))
                {
                    if (rGeometry != null && rGeometry.ID == item.ID)
                        break;

                    rGeometry = item;

                    break;
                }
            }
        }

        #endregion

        #region Viewer events

        public override void OnVisualizationEndPaint(LayerPainterEventArgs e)
        {
            base.OnVisualizationEndPaint(e);

            // Only the selected visualization is decorated, and nothing is drawn once the command
            // is off.
            if (e.Visualization != Document.SelectedVisualization || State == CommandState.Off) return;

            if (rGeometry != null)
            {
                // The highlight is a solid crimson fill with a white outline of width 4; the
                // settings object is disposed as soon as the single geometry is drawn.
                var viewerDrawing = new GeometryDrawing((Graphics)e.Graphics, Trf, library, dataSourceManager, preferencesManager);
                using (var settings = new VisualVectorLayerSettingsUI())
                {
                    DrawingTool drawingProperties = settings;
                    drawingProperties.FillVisible = true;
                    drawingProperties.FillStyle = BrushStyle.Sólido;
                    drawingProperties.SolidBrush.Color = Color.Crimson;
                    drawingProperties.LineVisible = true;
                    drawingProperties.LineColor = Color.White;
                    drawingProperties.LineWidth = 4;
                    viewerDrawing.DrawGeometry(rLayer, rGeometry, settings);
                }
            }
        }

        #endregion
    }
}
