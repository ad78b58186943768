/*
 * Clears the geometry of the selected guide-layer entities after the user confirms, as one
 * undoable edit. Enabled is re-evaluated on the guide layer manager's selection event and on
 * changes of the selected or parent layer. After a successful edit the command redraws, pushes the
 * same selection back to the data viewer and refreshes every command, because emptied shapes
 * change which guide commands can run.
 */
using System;
using System.Linq;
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
    public class CommandGuideDeleteGeometryShape : CommandBase
    {
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotification notification;
        private readonly IGuideLayerManager guideLayerManager;

        private static string MSG_Description = "Borra la geometría de las líneas seleccionadas";
        private static string MSG_GuideLineDeleteGeometryShape = "Borrar geometrías en la capa guía";

        #region Constructors

        static CommandGuideDeleteGeometryShape()
        {
            ZenlaVo.Common.Types.Helpers.TranslateMessages<CommandGuideDeleteGeometryShape>();
        }

        public CommandGuideDeleteGeometryShape(IFramework framework, IGuideLayerManager guideLayerManager)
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
            if (Document.GuideLayer == null ||
                Document.GuideLayer.ParentLayer == null ||
                Document.GuideLayer.Metadata == null ||
                Document.GuideLayer.Metadata.ReadOnly ||
                guideLayerManager.SelectionCount == 0)
                return false;

            // Enabled only when at least one selected entity has a non-empty shape; on activation,
            // selected entities that are already empty are still updated with a null shape.
            return guideLayerManager.GetSelectedEntities().Any(ZenlaVo.Common.Types.Helpers.HasNonEmptyShape);
        }

        public override void OnActivated()
        {
            try
            {
                base.OnActivated();

                // The entity list is taken before the confirmation dialog, and the dialog reuses
                // the command description as its prompt; choosing Cancel returns with nothing
                // changed.
                var layer = Document.GuideLayer;

                // Entidades seleccionadas
                var selectedEntities = guideLayerManager.GetSelectedEntities();

                // Confirmación
                if (!Util.OKCancelMsg(MSG_Description))
                    return;

                // Limpiar la geometría de las entidades seleccionadas
                var operations = new GeometryEditOperations();
                foreach (IGeometryEntity entity in selectedEntities)
                {
                    // A null Shape empties the geometry, while the entity itself is kept and goes
                    // through an update, not a removal.
                    entity.Shape = null;
                    operations.Update(entity);
                }

                // No undo step is opened when no update was recorded.
                if (operations.Changes == 0)
                    return;

                #region Guardar y registrar la edición
                // A false result or an exception cancels the undo step; the exception is rethrown
                // and reaches the handler below.
                using (var step = undoRedoManager.NewEditStep(MSG_GuideLineDeleteGeometryShape))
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

                CommandManager.RedrawCurrentBitmap();

                // Actualizar selección
                guideLayerManager.DataViewer.SelectEntities(guideLayerManager.GetSelectedEntities());

                // Refrescar todos los botones, ya que se ha cambiado el contenido de los comandos
                CommandManager.RefreshAllCommands();

            }
            catch (Exception x)
            {
                // Every failure, including rethrown edit errors, is reported through the shared
                // handler instead of escaping OnActivated.
                ZenlaVo.Common.Types.ExceptionHandler.HandleException(x);
            }
        }
    }
}
