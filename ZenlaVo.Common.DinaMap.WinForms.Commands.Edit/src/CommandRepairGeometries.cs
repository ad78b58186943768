/*
 * Repairs the selected entities of the active writable vector layer in place and applies the
 * results as one undoable edit step. CanEnable runs on layer and selection changes and stores the
 * selected layer that OnActivated then works on. Each entity's shape goes through a fixed sequence
 * of GeometryEdit calls; entities whose shape ends up empty are queued for deletion and the rest
 * for update. After a successful apply, the operations summary goes to the status message and the
 * selection is cleared.
 */
using ZenlaVo.Common.DinaMap.CommandSupport.Attributes;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    [Command(2390746932u)]
    public class CommandRepairGeometries : CommandUI
    {
        private static string MSG_RepairGeometries = "Reparar geometrías";

        private static string MSG_RepairGeometry = "Reparar geometría";

        private static string MSG_RepairingGeometry = "Reparando geometría {0} / {1}";

        private readonly IUndoRedoManager undoRedoManager;

        private readonly INotification notification;

        private readonly IStatusMessage statusMessage;

        private readonly GeometryEdit geometryEdit;

        private VectorLayer layer;

        static CommandRepairGeometries()
        {
            Helpers.TranslateMessages<CommandRepairGeometries>();
        }

        public CommandRepairGeometries(IFramework framework, GeometryEdit geometryEdit)
            : base(framework)
        {
            undoRedoManager = framework.UndoRedoManager;
            notification = framework.Notification;
            statusMessage = framework.StatusMessage;
            this.geometryEdit = geometryEdit;
            // Starts disabled; only the change handlers below can enable it.
            base.Enabled = false;
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            base.Enabled = CanEnable();
        }

        public override void OnSelectionChanged(SelectionEventArgs e)
        {
            base.OnSelectionChanged(e);
            base.Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            layer = base.Document.SelectedVectorLayer;
            if (base.Document.SelectedVisualization == null || layer == null || layer.Metadata == null)
            {
                return false;
            }
            // Any non-empty selection on a writable layer qualifies, whatever its entity type.
            return !layer.Metadata.ReadOnly && layer.Selection.Count > 0;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            if (layer.Selection.Count == 0)
            {
                return;
            }
            using (NotificationRegion notificationRegion = notification.Begin(MSG_RepairGeometries))
            {
                // The edit step is opened before the loop, so a cancel in the progress region or
                // an exception anywhere cancels the whole step.
                using (IEditStep editStep = undoRedoManager.NewEditStep(MSG_RepairGeometry))
                {
                    try
                    {
                        GeometryEditOperations geometryEditOperations = new GeometryEditOperations();
                        int num = 0;
                        IGeometryEntity[] entities = layer.Selection.GetEntities();
                        foreach (IGeometryEntity geometryEntity in entities)
                        {
                            // The pre-increment makes the counter start at 1, so the second of
                            // five entities shows "2 / 5".
                            notificationRegion.SendMessage(string.Format(MSG_RepairingGeometry, ++num, entities.Length));
                            if (notificationRegion.Cancelled)
                            {
                                editStep.Cancel();
                                return;
                            }
                            // Repair changes entity.Shape directly; its return value is ignored
                            // here, so entities it did not change are still queued for update.
                            Repair(geometryEntity);
                            if (geometryEntity.Shape.IsEmpty)
                            {
                                geometryEditOperations.Delete(geometryEntity);
                            }
                            else
                            {
                                geometryEditOperations.Update(geometryEntity);
                            }
                        }
                        if (!layer.PerformEditOperations(geometryEditOperations, notification))
                        {
                            editStep.Cancel();
                            return;
                        }
                        // The summary text comes from GeometryEditOperations.ToString().
                        statusMessage.SendMessage(geometryEditOperations.ToString());
                        layer.Selection.Clear();
                    }
                    catch
                    {
                        editStep.Cancel();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Holes are corrected first. The other three calls are joined with the non-short-circuit
        /// |, so each one runs even after an earlier one returns true, and the result is true when
        /// any of them returns true.
        /// </summary>
        public bool Repair(IGeometryEntity entity)
        {
            geometryEdit.CorrectHoles(entity.Shape);
            return geometryEdit.Simplify(entity.Shape) | geometryEdit.Despeckle(entity.Shape) | geometryEdit.RemoveLoops(entity);
        }
    }
}
