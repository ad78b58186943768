/*
 * Lets the user digitize a line or closed area and uses it to cut every selected entity of a
 * writable polygonal layer into pieces. GetShape turns the digitized points into a point, a
 * multi-line or a polygon. OnEnded runs when digitizing ends and checks that shape; then, for each
 * selected entity, it reprojects a copy, splits the entity, queues the first piece as an update
 * and queues the rest as new entities. All changes reach the layer as one GeometryEditOperations
 * batch inside one undo step. CanEnable stores the layer and metadata that OnEnded relies on.
 */
#region

using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

#endregion

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    /// <summary>
    /// CommandSplitGeometry. Class that splits the selected polygonal geometries of a vector layer with a digitized geometry.
    /// </summary>
    public class CommandSplitGeometry : CommandDigitizeGeometry
    {
        #region Constants & Fields

        static string MSG_Description = "Dividir geometrías: La tecla RETROCESO borra el último punto. Para terminar pulse INTRO o cierre el área";
        static string MSG_GeometryIncomplete = "La geometría creada no está completa";
        static string MSG_GeometryInvalid = "La geometría creada no es válida";
        static string MSG_GeometryEmpty = "La geometría creada es vacía";
        static string MSG_SplitGeometries = "Dividir geometría";
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IGeometryLibrary library;
        private readonly INotification notification;
        private readonly GeometryEdit geometryEdit;
        private VectorLayer layer;
        private LayerMetadata metadata;
        private readonly IGeoTrfFactory geoTrfFactory;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// CommandSplitGeometry constructor.
        /// </summary>
        /// <param name="framework">Framework.</param>
        public CommandSplitGeometry(IFramework framework, GeometryEdit geometryEdit, IGeoTrfFactory geoTrfFactory)
            : base(framework)
        {
            this.geoTrfFactory = geoTrfFactory;
            undoRedoManager = framework.UndoRedoManager;
            library = framework.GeometryLibrary;
            notification = framework.Notification;
            this.geometryEdit = geometryEdit;
            CommandType = CommandType.StackMany;
            EnabledWithVisualization = true;
            Description = MSG_Description;
        }

        #endregion

        #region Overrides of Command

        static CommandSplitGeometry()
        {
            Helpers.TranslateMessages<CommandSplitGeometry>();
        }

        /// <summary>
        /// If the command is associated to a layer, refresh its status.
        /// </summary>
        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            Enabled = CanEnable();
        }

        protected override IGeometryShape GetShape()
        {
            // Having no points yields null, which OnEnded treats as nothing to do.
            if (Points.Count == 0)
                return null;

            List<DoublePoint> pointList = new List<DoublePoint>(Points);

            // A single point is returned as a point, which OnEnded rejects as incomplete.
            if (pointList.Count == 1)
                return new DoublePoint(Trf.SRID, pointList[0]);

            var line = new DoubleLine(Trf.SRID, pointList);
            // The path becomes a polygon only when IsOverPoint is set and it has at least three
            // points. For example, two points give a one-line multi-line even with IsOverPoint
            // set.
            if (IsOverPoint && pointList.Count > 2)
            {
                return new DoublePolygon(Trf.SRID) { line };
            }
            return new DoubleMultiLine(Trf.SRID) { line };
        }

        /// <summary>
        /// If the command is associated to a vector layer, refresh its status.
        /// </summary>
        /// <param name="e">The selection event arguments.</param>
        public override void OnSelectionChanged(SelectionEventArgs e)
        {
            base.OnSelectionChanged(e);
            Enabled = CanEnable();
        }

        /// <summary>
        /// Changes actual configuration.
        /// </summary>
        /// <param name="e">MetaData changes.</param>
        public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
        {
            base.OnVectorLayerMetadataChanged(e);
            Enabled = CanEnable();
        }

        /// <summary>
        /// Decides if the command is enabled or not.
        /// </summary>
        /// <returns>True if the command is enabled, false if not.</returns>
        protected override bool CanEnable()
        {
            layer = Document.SelectedVectorLayer;
            if (Document.SelectedVisualization == null || layer == null || layer.Metadata == null)
                return false;

            if (layer == Document.GuideLayer)
                return false;

            metadata = layer.Metadata;
            // Every refresh sets GeometryType, so it follows the vector layer selected at the last
            // CanEnable call.
            GeometryType = metadata.EntityType;
            return !metadata.ReadOnly && geometryEdit.IsPolygonal(metadata.EntityType) && layer.Selection.Count > 0;
        }

        protected override void OnEnded()
        {
            base.OnEnded();
            // The selection may have been emptied while digitizing; then nothing is changed and
            // the command is not terminated.
            if (layer.Selection.Count == 0) return;
            var shape = GetShape();
            if (shape == null) return;

            // Only line, multi-line or polygon cutters are accepted, so a single digitized point
            // gets the incomplete message.
            if (shape.Type != GeometryType.Line && shape.Type != GeometryType.MultiLine && shape.Type != GeometryType.Polygon)
            {
                Util.ErrorMsg(MSG_GeometryIncomplete);
                return;
            }
            if (!library.IsValid(shape))
            {
                Util.ErrorMsg(MSG_GeometryInvalid);
                return;
            }
            if (shape.ShapeCount == 0)
            {
                Util.ErrorMsg(MSG_GeometryEmpty);
                return;
            }

            var editOperation = new GeometryEditOperations();
            foreach (var e in layer.Selection.GetEntities())
            {
                // A copy of the digitized shape is reprojected into the SRID of the entity's shape
                // before the split, so both geometries share one reference system.
                var cutter = shape.Clone();
                // The digitized shape itself is never reprojected; each entity gets a fresh clone,
                // so entities with different SRIDs each start from the original coordinates.
                cutter.ChangeSRID(geoTrfFactory.CreateProjector(cutter.SRID, e.Shape.SRID, Mallas.ETRS89));
                var shapes = new NTS.GeometryLibrary(geoTrfFactory).PoligonizeGAreaWithAdditionalSegments(e.Shape, cutter, e.Type);
                // New pieces get the original attributes only when the layer metadata has
                // CopyOnDivide set; otherwise they are created with null attributes.
                var attributes = metadata.CopyOnDivide ? e.Attributes : null;
                // The first piece is written back to the original entity and each further piece
                // becomes a new entity; a cut giving three pieces yields one update and two
                // creations.
                geometryEdit.UpdateGeometry(editOperation, layer, e, shapes[0]);
                for (int i = 1; i < shapes.Count; i++)
                    geometryEdit.CreateGeometry(editOperation, layer, shapes[i], attributes);
            }
            // With no queued changes, the method returns without opening an undo step or
            // terminating.
            if (editOperation.Changes == 0) return;
            using (IEditStep step = undoRedoManager.NewEditStep(MSG_SplitGeometries))
            {
                try
                {
                    // On refusal the step is cancelled and Terminate is skipped, as it also is
                    // when an exception is rethrown.
                    if (!layer.PerformEditOperations(editOperation, notification))
                    {
                        step.Cancel();
                        return;
                    }
                }
                catch
                {
                    step.Cancel();
                    throw;
                }
            }
            Terminate();
        }

        #endregion
    }
}
