/*
 * Fills the geometry of each selected guide-layer entity with what is left of its parent shape
 * after its brothers' shapes are subtracted, as one undoable edit. Three triggers re-run CanEnable
 * to set Enabled: the guide layer manager's selection event, a change of selected layer and a
 * change of parent layer. On activation the command builds the new shapes in memory and collects
 * them as update operations. It then applies them to the guide layer inside an undo step, and any
 * exception, including a missing parent shape, goes to the shared exception handler.
 */
using System;
using System.Linq;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideAddGeometryShape : CommandBase
    {
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotification notification;
        private readonly GeometryEdit geometryEdit;
        private readonly IGuideLayerManager guideLayerManager;

        private static string MSG_Description = "Nuevo croquis de las líneas seleccionadas (nueva geometría = geometría padre - geometría hermanos)";
        private static string MSG_GuideLineAddGeometryShape = "Rellenar geometrías en la capa guía";
        private static string MSG_ParentGeometryNoFound = "No se ha encontrado geometría padre";

        #region Constructors

        /// <summary>
        /// Runs once for this type before its first use, so Helpers.TranslateMessages is called
        /// before any constructor assigns Description from MSG_Description.
        /// </summary>
        static CommandGuideAddGeometryShape()
        {
            ZenlaVo.Common.Types.Helpers.TranslateMessages<CommandGuideAddGeometryShape>();
        }

        public CommandGuideAddGeometryShape(IFramework framework, IGuideLayerManager guideLayerManager, GeometryEdit geometryEdit)
            : base(framework.CommandManager)
        {
            undoRedoManager = framework.UndoRedoManager;
            notification = framework.Notification;
            this.guideLayerManager = guideLayerManager;
            this.geometryEdit = geometryEdit;

            EnabledWithVisualization = true;
            Description = MSG_Description;
            // The handler stays attached for the command's lifetime, so every selection change in
            // the guide layer manager re-evaluates Enabled.
            guideLayerManager.SelectedEntitiesChanged += new EventHandler(guideLayerManager_SelectedEntitiesChanged);
        }

        #endregion

        #region GuideLayerManager events

        private void guideLayerManager_SelectedEntitiesChanged(object sender, EventArgs e)
        {
            Enabled = CanEnable();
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
        /// Enabled only for an editable guide layer with a parent layer and at least one selected
        /// entity, and only while no selected entity has a non-empty shape yet. A single selected
        /// entity with a shape disables it, which is the reverse of the rule in
        /// CommandGuideDeleteGeometryShape.
        /// </summary>
        protected override bool CanEnable()
        {
            if (Document.GuideLayer == null ||
                Document.GuideLayer.ParentLayer == null ||
                Document.GuideLayer.Metadata == null ||
                Document.GuideLayer.Metadata.ReadOnly ||
                guideLayerManager.SelectionCount == 0)
                return false;

            return !guideLayerManager.GetSelectedEntities().Any(ZenlaVo.Common.Types.Helpers.HasNonEmptyShape);
        }

        public override void OnActivated()
        {
            try
            {
                base.OnActivated();

                var operations = new GeometryEditOperations();
                foreach (IGeometryEntity entity in guideLayerManager.GetSelectedEntities())
                {
                    var parentShape = guideLayerManager.GetParentShape(entity);
                    // A missing or empty parent aborts the whole run before any edit operation is
                    // performed; the exception is caught below and passed to the exception
                    // handler.
                    if (parentShape == null || parentShape.IsEmpty)
                        throw new ApplicationException(MSG_ParentGeometryNoFound);

                    var brothersShape = guideLayerManager.GetBrothersShape(entity);

                    // Example: a 10 by 10 parent square whose brothers cover its left half gives
                    // the right 5 by 10 half as the entity's new shape.
                    var newShape = geometryEdit.Difference(parentShape, brothersShape);
                    entity.Shape = newShape;
                    operations.Update(entity);
                }

                // No undo step is opened when no update was recorded.
                if (operations.Changes == 0)
                    return;

                #region Store undo / perform
                // A false result from PerformEditOperations or an exception cancels the undo step,
                // so a failed edit leaves no entry to undo; the exception is rethrown to the outer
                // handler.
                using (var step = undoRedoManager.NewEditStep(MSG_GuideLineAddGeometryShape))
                {
                    try
                    {
                        if (!Document.GuideLayer.PerformEditOperations(operations, notification))
                        {
                            step.Cancel();
                            return;
                        }
                    }
                    catch { step.Cancel(); throw; }
                }
                #endregion

                // Commands are refreshed because the new shapes change CanEnable results,
                // including this command's own.
                CommandManager.RedrawCurrentBitmap();
                CommandManager.RefreshAllCommands();
            }
            catch (Exception x)
            {
                ZenlaVo.Common.Types.ExceptionHandler.HandleException(x);
            }
        }
    }
}
