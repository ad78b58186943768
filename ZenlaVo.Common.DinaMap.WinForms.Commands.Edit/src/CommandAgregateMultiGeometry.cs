/*
 * Moves the marked sub-geometries of a polygonal layer into the single selected entity, as parts
 * of its multi-shape, and takes them off the entities they came from. CanEnable recomputes the
 * enabled state on each layer, selection, sub-geometry selection or metadata change, and it also
 * stores the layer that OnActivated works on. OnActivated first grows the principal shape in
 * memory under a cancellable notification region. It then queues updates and deletions in one
 * GeometryEditOperations batch and applies them inside a single undo step. A cancel during the
 * first loop, a refused batch or an exception in the update phase puts the saved shapes back
 * through RevertParts.
 */
#region

using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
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
    /// CommandAgregateMultiGeometry. Class that adds the marked subgeometries to the selected entity.
    /// </summary>
    public class CommandAgregateMultiGeometry : CommandUI
    {
        #region Constants & Fields

        static string MSG_Description = "Agrega las subgeometrias marcadas a la entidad seleccionada";
        static string MSG_FussionGeometries = "Agregando geometrías";
        /// <summary>
        /// The first placeholder is the running count of parts moved so far and the second is the
        /// number of all marked parts, including those already inside the principal.
        /// </summary>
        static string MSG_FussionGeometry = "Agregando geometría {0} de {1}";
        static string MSG_UpdatingGeometries = "Actualizando geometrías";
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotification notification;
        private readonly GeometryEdit geometryEdit;
        /// <summary>
        /// Every CanEnable call reassigns this, and OnActivated reads it without a check, so it
        /// relies on CanEnable having run for the current layer.
        /// </summary>
        private VectorLayer layer;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// CommandAgregateMultiGeometry constructor.
        /// </summary>
        /// <param name="framework">Framework.</param>
        public CommandAgregateMultiGeometry(IFramework framework, GeometryEdit geometryEdit)
            : base(framework)
        {
            undoRedoManager = framework.UndoRedoManager;
            notification = framework.Notification;
            this.geometryEdit = geometryEdit;
            EnabledWithVisualization = true;
            Description = MSG_Description;
        }

        #endregion

        #region Overrides of Command

        static CommandAgregateMultiGeometry()
        {
            Helpers.TranslateMessages<CommandFussionGeometry>();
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
        /// If the command is associated to a vector layer, refresh its status.
        /// </summary>
        /// <param name="e">The selection event arguments.</param>
        public override void OnSelectionSubGeometriesChanged(SelectionSubGeometriesEventArgs e)
        {
            base.OnSelectionSubGeometriesChanged(e);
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

            // The guide layer is never edited by this command, whatever its metadata says.
            if (layer == Document.GuideLayer)
                return false;

            // The command is enabled only for a writable polygonal layer with exactly one selected
            // entity, the one that receives the parts, and at least one marked sub-geometry.
            return !layer.Metadata.ReadOnly &&
                   geometryEdit.IsPolygonal(layer.Metadata.EntityType) && layer.Selection.Count == 1 &&
                   !(layer.SelectionSubGeometries.Count() < 1);
        }

        /// <summary>
        /// Execution with OK.
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            // The selection may have changed since CanEnable ran, so the same counts are checked
            // again; returning here terminates nothing and leaves the selection as it was.
            if ((layer.Selection.Count != 1)
                || (layer.SelectionSubGeometries.Count() < 1))
                return;
            string message = MSG_FussionGeometries;
            using (NotificationRegion region = notification.Begin(message))
            {
                List<SubGeometryEntity> list = layer.SelectionSubGeometries.List;
                IGeometryEntity principal = layer.Selection[0];
                // Only a top-level entity can receive parts; when the selected entity has a
                // parent, the command does nothing and is not terminated.
                if (principal.Parent != null) return;
                // p counts only the parts actually moved. For example, with four marked parts of
                // which one already belongs to the principal, the progress messages show 1, 2 and
                // 3 against a total of 4.
                var p = 0;
                // The shapes as they were before any part moved, put back on a cancel.
                var originals = new List<KeyValuePair<IGeometryEntity, IGeometryShape>>
                {
                    new KeyValuePair<IGeometryEntity, IGeometryShape>(principal, principal.Shape == null ? null : principal.Shape.Clone())
                };
                foreach (var entity in list)
                {
                    // Parts whose parent is the principal are skipped here and again in the second
                    // loop, so they are neither added to it nor removed from it.
                    if (entity.Parent.ID != principal.ID)
                    {
                        p++;
                        message = string.Format(MSG_FussionGeometry, p, list.Count);
                        region.SendMessage(message);
                        // When the user cancels part-way, the parts already added are taken off
                        // the in-memory principal shape, and no edit step is recorded.
                        if (region.Cancelled)
                        {
                            RevertParts(originals);
                            return;
                        }
                        // Only the in-memory principal shape changes here; nothing reaches the
                        // layer until PerformEditOperations.
                        geometryEdit.AddShapeToMultiShape(principal, entity.Shape);
                    }
                }
                var editOperation = new GeometryEditOperations();
                region.SendMessage(MSG_UpdatingGeometries);
                using (IEditStep step = undoRedoManager.NewEditStep(MSG_FussionGeometries))
                {
                    try
                    {
                        // The principal is queued for update before any source entity, whose
                        // shapes are still untouched at this point.
                        editOperation.Update(principal);
                        foreach (var entity in list)
                        {
                            if (entity.Parent.ID != principal.ID)
                            {
                                // Each source parent is cloned only on its first part, so a parent
                                // giving up two parts is restored to its shape from before either
                                // removal.
                                if (!originals.Any(o => ReferenceEquals(o.Key, entity.Parent)))
                                    originals.Add(new KeyValuePair<IGeometryEntity, IGeometryShape>(entity.Parent, entity.Parent.Shape.Clone()));
                                geometryEdit.RemoveShapeFromMultiShape(entity.Parent, entity.Shape);
                                var shape = entity.Parent.Shape;
                                // A parent left with no parts, or with a null shape, is deleted
                                // instead of being updated with an empty geometry.
                                if (shape == null || shape.ShapeCount == 0)
                                {
                                    editOperation.Delete(entity.Parent);
                                }
                                else
                                {
                                    editOperation.Update(entity.Parent);
                                }
                            }
                        }
                        // When the layer refuses the batch, the undo step is cancelled and every
                        // saved shape is put back, so the in-memory entities hold their values
                        // from before the command.
                        if (!layer.PerformEditOperations(editOperation, notification))
                        {
                            step.Cancel();
                            RevertParts(originals);
                            return;
                        }
                    }
                    catch
                    {
                        // The step is cancelled and the shapes restored before the exception is
                        // rethrown to the caller.
                        step.Cancel();
                        RevertParts(originals);
                        throw;
                    }
                }
            }
            // This is reached only after a successful commit; every early return above skips
            // terminating and clearing the selection.
            Terminate();
            layer.Selection.Clear();
            layer.SelectionSubGeometries.Clear();
        }

        /// <summary>
        /// Each saved clone is assigned back as its entity's shape, principal first; an entity
        /// whose shape was null gets null again.
        /// </summary>
        private static void RevertParts(List<KeyValuePair<IGeometryEntity, IGeometryShape>> originals)
        {
            foreach (var original in originals)
                original.Key.Shape = original.Value;
        }

        #endregion
    }
}
