/*
 * Merges all selected polygons of the active vector layer into one shape, writes it into the last
 * selected entity and deletes the other selected entities, all in a single undoable edit step. The
 * three change handlers re-run CanEnable, which also stores the active layer in the layer field
 * that OnActivated reads later, so activation depends on an earlier CanEnable call. OnActivated
 * folds the selection with pairwise unions inside a cancellable progress region, cleans the
 * result, rejects multi-part results on layers that do not accept them, and only then opens the
 * edit step.
 */
using System;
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
    [Command(1851597492u)]
    public class CommandFussionGeometry : CommandUI
    {
        private static string MSG_Description = "El resultado de la unión se copia en la última geometría seleccionada";

        private static string MSG_FussionGeometries = "Fusionando geometrías";

        private static string MSG_FussionGeometry = "Fusionando geometría {0} de {1}";

        private static string MSG_CantDoByMultiShape = "La operación no se puede realizar.\n\nEl resultado de la unión son {0} geometrías y la capa resultante no admite geometrías multi-shape.";

        private static string MSG_UpdatingGeometries = "Actualizando geometrías";

        private readonly IUndoRedoManager undoRedoManager;

        private readonly INotification notification;

        private readonly GeometryEdit geometryEdit;

        /// <summary>
        /// Set to the document's selected vector layer, possibly null, on each CanEnable call;
        /// OnActivated dereferences it, so it must be non-null by then.
        /// </summary>
        private VectorLayer layer;

        /// <summary>
        /// Runs once per type before first use, so the helper has processed the message fields
        /// before any instance constructor reads MSG_Description.
        /// </summary>
        static CommandFussionGeometry()
        {
            Helpers.TranslateMessages<CommandFussionGeometry>();
        }

        public CommandFussionGeometry(IFramework framework, GeometryEdit geometryEdit)
            : base(framework)
        {
            undoRedoManager = framework.UndoRedoManager;
            notification = framework.Notification;
            this.geometryEdit = geometryEdit;
            base.EnabledWithVisualization = true;
            base.Description = MSG_Description;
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

        public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
        {
            base.OnVectorLayerMetadataChanged(e);
            base.Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            layer = base.Document.SelectedVectorLayer;
            // With no visualization, layer or layer metadata the command stays disabled; the guide
            // layer is excluded next.
            if (base.Document.SelectedVisualization == null || layer == null || layer.Metadata == null)
            {
                return false;
            }
            if (layer == base.Document.GuideLayer)
            {
                return false;
            }
            // Needs a writable layer of polygonal entity type and at least two selected entities,
            // because the union fold needs two inputs.
            return !layer.Metadata.ReadOnly && geometryEdit.IsPolygonal(layer.Metadata.EntityType) && layer.Selection.Count > 1;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            // With fewer than two selected entities, activation ends with no change and no edit
            // step.
            if (layer.Selection.Count < 2)
            {
                return;
            }
            string text = MSG_FussionGeometries;
            using (NotificationRegion notificationRegion = notification.Begin(text))
            {
                IGeometryShape geometryShape = null;
                int num = 0;
                IGeometryEntity[] entities = layer.Selection.GetEntities();
                // Left fold: for entities A, B, C the shape becomes A, then Union(A, B), then
                // Union(Union(A, B), C), with progress "1 de 3", "2 de 3", "3 de 3".
                foreach (IGeometryEntity geometryEntity in entities)
                {
                    num++;
                    text = string.Format(MSG_FussionGeometry, num, entities.Length);
                    notificationRegion.SendMessage(text);
                    if (notificationRegion.Cancelled)
                    {
                        // Cancelling leaves the layer untouched, because nothing has been written
                        // and no edit step is open yet; Terminate is not reached.
                        return;
                    }
                    geometryShape = ((geometryShape != null) ? geometryEdit.Union(geometryShape, geometryEntity.Shape) : geometryEntity.Shape);
                }
                if (geometryShape == null || geometryShape.IsEmpty)
                {
                    return;
                }
                // Despeckle works on the shape object itself, so its emptiness is checked again
                // afterwards.
                geometryEdit.Despeckle(geometryShape);
                if (geometryShape.IsEmpty)
                {
                    return;
                }
                // For example, if the union has ShapeCount 3 on a layer whose entity type is not
                // multi-shape, the error shows 3 and nothing is written.
                if (geometryShape.ShapeCount > 1 && !geometryEdit.IsMultiShape(layer.Metadata.EntityType))
                {
                    Util.CriticalError(MSG_CantDoByMultiShape, geometryShape.ShapeCount);
                    return;
                }
                GeometryEditOperations geometryEditOperations = new GeometryEditOperations();
                notificationRegion.SendMessage(MSG_UpdatingGeometries);
                using (IEditStep editStep = undoRedoManager.NewEditStep(MSG_FussionGeometries))
                {
                    try
                    {
                        // The last entity in the selection array receives the merged shape and is
                        // updated rather than recreated.
                        IGeometryEntity survivingEntity = entities[entities.Length - 1];
                        geometryEdit.AssignShapeToEntity(layer, survivingEntity, geometryShape);
                        geometryEditOperations.Update(survivingEntity);
                        foreach (IGeometryEntity entity in entities)
                        {
                            // Entities are compared by ID so that the surviving entity is not also
                            // queued for deletion.
                            if (entity.ID != survivingEntity.ID)
                            {
                                geometryEditOperations.Delete(entity);
                            }
                        }
                        // The queued update and deletions are applied together; a false result
                        // cancels the edit step and skips both Terminate and the selection clear.
                        if (!layer.PerformEditOperations(geometryEditOperations, notification))
                        {
                            editStep.Cancel();
                            return;
                        }
                    }
                    catch
                    {
                        // An exception also cancels the step, then propagates to the caller
                        // unchanged.
                        editStep.Cancel();
                        throw;
                    }
                }
            }
            // Reached only when the edit step block completes without cancelling.
            Terminate();
            layer.Selection.Clear();
        }
    }
}
