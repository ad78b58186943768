/*
 * Removes the guide items selected in the guide layer manager as one undoable edit step.
 * Enablement is recomputed from the document's guide layer and the manager's selection count
 * whenever the selection, the selected vector layer or the parent layer changes. On activation it
 * asks for confirmation, queues one delete per selected entity, and applies the batch through the
 * guide layer inside an undo step. It then redraws, passes the manager's selection to its data
 * viewer and refreshes the state of every command.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    /// <summary>
    /// Deletes the selected guide items after confirmation, as one undoable edit.
    /// </summary>
    public class CommandGuideDeleteLine : CommandBase
    {
        /// <summary>
        /// These are set once in the constructor. The manager supplies both the selection to delete
        /// and the data viewer that is resynchronized afterwards.
        /// </summary>
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotification notification;
        private readonly IGuideLayerManager guideLayerManager;

        private static string MSG_Description = "Borra las líneas seleccionadas";
        private static string MSG_GuideLineDelete = "Borrar líneas en la capa guía";

        #region Constructors

        static CommandGuideDeleteLine()
        {
            ZenlaVo.Common.Types.Helpers.TranslateMessages<CommandGuideDeleteLine>();
        }

        public CommandGuideDeleteLine(IFramework framework, IGuideLayerManager guideLayerManager)
            : base(framework.CommandManager)
        {
            this.guideLayerManager = guideLayerManager;
            this.undoRedoManager = framework.UndoRedoManager;
            this.notification = framework.Notification;

            EnabledWithVisualization = true;
            Description = MSG_Description;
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

        protected override bool CanEnable()
        {
            // All conditions must hold: a guide layer with a parent layer, non-read-only metadata,
            // and at least one selected item. For example, a read-only guide layer with three
            // selected items keeps the command disabled.
            if (Document.GuideLayer == null ||
                Document.GuideLayer.ParentLayer == null ||
                Document.GuideLayer.Metadata == null ||
                Document.GuideLayer.Metadata.ReadOnly ||
                guideLayerManager.SelectionCount == 0)
                return false;

            return true;
        }

        public override void OnActivated()
        {
            // The base activation runs before the confirmation prompt, so it still happens when
            // the user answers Cancel.
            base.OnActivated();

            // Confirmación
            if (!Util.OKCancelMsg(MSG_Description))
                return;

            var layer = Document.GuideLayer;

            // Borrar las entidades seleccionadas
            IList<IGeometryEntity> list = guideLayerManager.GetSelectedEntities();
            var operations = new GeometryEditOperations();
            // Queues deletions from the last selected item back to the first.
            for (int i = list.Count - 1; i > -1; i--)
            {
                var item = list[i];
                operations.Delete(item);
            }

            // When nothing was queued, no undo step is opened and nothing is redrawn.
            if (operations.Changes == 0)
                return;

            #region Guardar y registrar la edición
            // If the layer throws, the step is cancelled and the exception is rethrown to the
            // caller; no redraw or reselection follows.
            using (var step = undoRedoManager.NewEditStep(MSG_GuideLineDelete))
            {
                try
                {
                    // The step is cancelled only when the layer refuses the edit, and the method
                    // then returns.
                    if (!layer.PerformEditOperations(operations, notification))
                    {
                        step.Cancel();
                        return;
                    }
                }
                catch { step.Cancel(); throw; }
            }
            #endregion

            // These run only after the edit is stored. The current selection is handed to the
            // manager's data viewer so the grid matches it, and all commands are refreshed because
            // their enablement depends on that selection.
            CommandManager.RedrawCurrentBitmap();
            guideLayerManager.DataViewer.SelectEntities(guideLayerManager.GetSelectedEntities());
            CommandManager.RefreshAllCommands();
        }
    }
}
