/*
 * Lets the user digitize an area and cuts it out of every selected entity of a writable polygonal
 * layer. CanEnable runs on each layer, selection or metadata change; it stores the layer and sets
 * GeometryType to the layer's entity type. OnEnded then requires the digitized shape to be of that
 * same type, valid and non-empty. Each selected entity is replaced by its difference with the
 * digitized area, and all replacements reach the layer as one GeometryEditOperations batch within
 * one undo step.
 */
#region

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
    /// CommandSubstractHole. Class that removes a digitized area from the selected geometries of a vector layer.
    /// </summary>
    public class CommandSubstractHole : CommandDigitizeGeometry
    {
        #region Constants & Fields

        static string MSG_Description = "Hacer hueco: La tecla RETROCESO borra el último punto. Para terminar pulse INTRO o cierre el área";
        static string MSG_GeometryIncomplete = "La geometría creada no está completa";
        static string MSG_GeometryInvalid = "La geometría creada no es válida";
        static string MSG_GeometryEmpty = "La geometría creada es vacía";
        static string MSG_SubstractHole = "Quitar trozo";
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IGeometryLibrary library;
        private readonly INotification notification;
        private readonly GeometryEdit geometryEdit;
        private VectorLayer layer;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// CommandSubstractHole constructor.
        /// </summary>
        /// <param name="framework">Framework.</param>
        public CommandSubstractHole(IFramework framework, GeometryEdit geometryEdit)
            : base(framework)
        {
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

        static CommandSubstractHole()
        {
            Helpers.TranslateMessages<CommandSubstractHole>();
        }

        /// <summary>
        /// If the command is associated to a layer, refresh its status.
        /// </summary>
        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            Enabled = CanEnable();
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
            if (Document.SelectedVisualization == null || layer == null)
                return false;

            if (layer == Document.GuideLayer)
                return false;

            LayerMetadata metadata = layer.Metadata;
            if (metadata == null)
                return false;

            // OnEnded requires the digitized shape to match this type exactly, so the expected
            // type follows the layer selected at the last refresh.
            GeometryType = metadata.EntityType;
            return !metadata.ReadOnly && geometryEdit.IsPolygonal(metadata.EntityType) && layer.Selection.Count > 0;
        }

        protected override void OnEnded()
        {
            base.OnEnded();
            // The selection may have been emptied while digitizing; then nothing changes and the
            // command is not terminated.
            if (layer.Selection.Count == 0) return;
            var shape = GetShape();
            if (shape == null) return;

            // Any shape whose type differs from the layer's entity type is reported as incomplete,
            // not as invalid.
            if (shape.Type != GeometryType)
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
            foreach (var entity in layer.Selection.GetEntities())
            {
                // The same digitized shape is used for every entity, with no change of reference
                // system.
                var difference = geometryEdit.Difference(entity.Shape, shape);

                // An entity whose difference is null or empty, for example when the area covers
                // the whole entity, is left unchanged rather than deleted.
                if (difference == null || difference.ShapeCount == 0) continue;
                geometryEdit.UpdateGeometry(editOperation, layer, entity, difference);
            }
            // If no entity changed, no undo step is opened and the command is not terminated.
            if (editOperation.Changes == 0) return;
            using (IEditStep step = undoRedoManager.NewEditStep(MSG_SubstractHole))
            {
                try
                {
                    // On refusal, and on an exception that is then rethrown, the step is cancelled
                    // and Terminate is skipped.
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
