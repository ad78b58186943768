/*
 * Lets the user draw a shape and cuts it out of every selected guide-layer entity. It is enabled
 * only when the guide layer has a parent, its metadata is not read-only, and at least one selected
 * entity has a non-empty shape. Activation makes the guide layer the selected layer and takes its
 * entity type as the geometry type before the base digitizer starts. When drawing ends, the shape
 * is checked for type, validity and emptiness. Each selected entity's shape is then replaced by
 * its difference with the drawn shape, and the updates are applied to the guide layer inside one
 * undo step, which is cancelled if the layer rejects them or throws.
 */
using System;
using System.Linq;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Edit;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideSubtractPolygon : CommandDigitizeGeometry
    {
        private static string MSG_Description;
        private static string MSG_GuideLineRemovePolygon;
        private static string MSG_GeometryIncomplete;
        private static string MSG_GeometryInvalid;
        private static string MSG_GeometryEmpty;
        
        private readonly IUndoRedoManager undoRedoManager;

        /// <summary>
        /// Used only to check that the drawn shape is valid.
        /// </summary>
        private readonly IGeometryLibrary library;

        private readonly INotification notification;

        /// <summary>
        /// Supplies the Difference operation applied to each selected entity.
        /// </summary>
        private readonly GeometryEdit geometryEdit;

        private readonly IGuideLayerManager guideLayerManager;

        static CommandGuideSubtractPolygon()
        {
            MSG_Description = "Quita un trozo a las líneas seleccionadas. La tecla RETROCESO borra el último punto. Para terminar pulse INTRO o cierre el áreaPara quitar circulos mantener presionada la tecla CTRL";
            MSG_GuideLineRemovePolygon = "Quitar trozo a los elementos seleccionados de la capa guía ";
            MSG_GeometryIncomplete = "La geometría creada no está completa";
            MSG_GeometryInvalid = "La geometría creada no es válida";
            MSG_GeometryEmpty = "La geometría creada es vacía";

            Helpers.TranslateMessages<CommandGuideSubtractPolygon>();
        }

        public CommandGuideSubtractPolygon(IFramework framework, IGuideLayerManager guideLayerManager, GeometryEdit geometryEdit)
            : base(framework)
        {
            undoRedoManager = framework.UndoRedoManager;
            library = framework.GeometryLibrary;
            notification = framework.Notification;
            this.guideLayerManager = guideLayerManager;
            this.geometryEdit = geometryEdit;

            // Stacked over the current tool, so the guide selection remains after the command runs, and the
            // subtraction depends on that selection.
            CommandType = ZenlaVo.Common.DinaMap.CommandSupport.CommandType.DontClear;
            EnabledWithVisualization = true;
            Description = MSG_Description;

            guideLayerManager.SelectedEntitiesChanged += this.guideLayerManager_SelectedEntitiesChanged;
        }

        private void guideLayerManager_SelectedEntitiesChanged(object sender, EventArgs e)
        {
            Enabled = CanEnable();
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();

            Enabled = CanEnable();
        }

        public override void OnParentLayerChanged(ZenlaVo.Common.DinaMap.DocumentModel.EventArguments.VectorLayerEventArgs e)
        {
            base.OnParentLayerChanged(e);

            Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            if (Document.GuideLayer == null
                || Document.GuideLayer.ParentLayer == null
                || Document.GuideLayer.Metadata == null
                || Document.GuideLayer.Metadata.ReadOnly
                || guideLayerManager.SelectionCount == 0)
            {
                return false;
            }

            // Passes only if some selected entity has a shape that Helpers.HasNonEmptyShape
            // accepts.
            return guideLayerManager.GetSelectedEntities().Any(Helpers.HasNonEmptyShape);
        }

        public override void OnActivated()
        {
            // Both values are set before base.OnActivated runs, so the base digitizer starts with
            // the guide layer selected and its entity type in place.
            Document.SelectedVectorLayer = Document.GuideLayer;

            GeometryType = Document.GuideLayer.Metadata.EntityType;

            base.OnActivated();
        }

        protected override void OnEnded()
        {
            base.OnEnded();

            // With a null shape the method returns quietly, without an error message and without
            // terminating.
            IGeometryShape shape = GetShape();
            if (shape == null)
            {
                return;
            }

            // This check and the two below each show an error and return before any entity is
            // changed; the drawn shape must match the guide layer's entity type, be valid and
            // contain at least one part.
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

            // Each entity's Shape is assigned in this loop and then recorded as an update. The
            // layer receives the whole batch later through PerformEditOperations. A selected line
            // that crosses the drawn area keeps only its parts outside that area.
            var geometryEditOps = new GeometryEditOperations();
            foreach (var selectedEntity in guideLayerManager.GetSelectedEntities())
            {
                var newShape = this.geometryEdit.Difference(selectedEntity.Shape, shape);
                selectedEntity.Shape = newShape;
                geometryEditOps.Update(selectedEntity);
            }

            // With no recorded changes there is nothing to apply, so no undo step is created and
            // the command is not terminated.
            if (geometryEditOps.Changes == 0)
            {
                return;
            }

            // All updates share one undo entry labelled MSG_GuideLineRemovePolygon. A false result
            // or an exception cancels the step, and the exception is rethrown after cancelling.
            using (var editStep = undoRedoManager.NewEditStep(MSG_GuideLineRemovePolygon))
            {
                try
                {
                    if (!Document.GuideLayer.PerformEditOperations(geometryEditOps, notification))
                    {
                        editStep.Cancel();
                        return;
                    }
                }
                catch
                {
                    editStep.Cancel();
                    throw;
                }
            }

            // Terminate and the redraw are reached only after the edit operations succeed; each
            // early return above skips both.
            Terminate();

            CommandManager.RedrawCurrentBitmap();
        }
    }
}
