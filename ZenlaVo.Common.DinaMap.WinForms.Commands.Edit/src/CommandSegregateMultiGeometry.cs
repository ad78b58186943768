/*
 * Takes the marked parts out of multi-part geometries and turns them into new entities on the same
 * layer. It makes one entity per part or, when the JoinSegregated preference is set, a single
 * entity holding the union of all parts. CanEnable, called on each layer, selection, sub-geometry
 * selection or metadata change, stores the layer and its metadata, which OnActivated and
 * DoSegregate then use. OnActivated filters the marked parts and hands them to DoSegregate.
 * DoSegregate queues the parent updates or deletions and the new entities in one
 * GeometryEditOperations batch applied inside one undo step. The selection is cleared and the
 * command terminated whether or not anything was done.
 */
#region

using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

#endregion

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    /// <summary>
    /// CommandSegregateMultiGeometry. Class that separates the marked parts of multigeometries into new entities.
    /// </summary>
    public class CommandSegregateMultiGeometry : CommandUI
    {
        #region Constants & Fields

        static string MSG_Description =
            "Separa partes de una multigeometría creando nuevas entidades." +
            "\nLos atributos de las entidades creadas son copia de los atributos de las entidades padre.";

        static string MSG_SegregateGeometries = "Segregando geometrías";
        static string MSG_UpdatingGeometries = "Actualizando geometrías";
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotification notification;
        private readonly GeometryEdit geometryEdit;
        /// <summary>
        /// Every CanEnable call reassigns this, and OnActivated and DoSegregate read it without a
        /// null check.
        /// </summary>
        private VectorLayer layer;
        /// <summary>
        /// DoSegregate passes this to every new GeometryEntity, so it must come from the same
        /// CanEnable call that set the current layer.
        /// </summary>
        private LayerMetadata metadata;
        private readonly IPreferencesManager preferencesManager;

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// CommandSegregateMultiGeometry constructor.
        /// </summary>
        /// <param name="framework">Framework.</param>
        public CommandSegregateMultiGeometry(IFramework framework, GeometryEdit geometryEdit)
            : base(framework)
        {
            preferencesManager = framework.PreferencesManager;
            undoRedoManager = framework.UndoRedoManager;
            notification = framework.Notification;
            this.geometryEdit = geometryEdit;
            CommandType = CommandType.Execute;
            EnabledWithVisualization = true;
            Description = MSG_Description;
        }

        #endregion

        #region Overrides of Command

        static CommandSegregateMultiGeometry()
        {
            Helpers.TranslateMessages<CommandSegregateMultiGeometry>();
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

            if (layer == Document.GuideLayer)
                return false;

            metadata = layer.Metadata;
            // No entity needs to be selected here; marked sub-geometries on a writable multi-shape
            // layer are enough.
            return !metadata.ReadOnly && geometryEdit.IsMultiShape(metadata.EntityType) &&
                   layer.SelectionSubGeometries.Count() > 0;
        }

        /// <summary>
        /// Execution with OK.
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            try
            {
                // Read-only state and marked parts are checked again because they may have changed
                // since the last CanEnable; the finally block still runs on this return.
                if (layer.Metadata.ReadOnly || layer.SelectionSubGeometries.Count() <= 0) return;
                // Parts without a parent, or whose parent is not a multi-shape type, are dropped;
                // ToArray takes a copy, so later changes to the sub-geometry selection do not
                // affect the loop.
                var selection =
                    layer.SelectionSubGeometries.List.Where(
                        entity => entity.Parent != null && geometryEdit.IsMultiShape(entity.Parent.Type)).ToArray();
                if (selection.Any())
                    DoSegregate(selection, layer);
            }
            finally
            {
                // The finally block runs on every path, including exceptions from DoSegregate, so
                // no marked parts remain after the command.
                layer.Selection.Clear();
                layer.SelectionSubGeometries.Clear();
                Terminate();
            }
        }

        #endregion

        #region Private methods

        private void DoSegregate(IEnumerable<SubGeometryEntity> entities, VectorLayer vectorLayer)
        {
            string message = MSG_SegregateGeometries;
            using (NotificationRegion region = notification.Begin(message))
            {
                region.SendMessage(MSG_UpdatingGeometries);
                using (IEditStep step = undoRedoManager.NewEditStep(MSG_SegregateGeometries))
                {
                    var additionalShapes = new List<IGeometryEntity>();
                    var editOperation = new GeometryEditOperations();
                    try
                    {
                        foreach (var entity in entities)
                        {
                            // Because the part is removed before the parent shape is read, a
                            // parent that loses all its parts shows up with an empty or null
                            // shape.
                            geometryEdit.RemoveShapeFromMultiShape(entity.Parent, entity.Shape);
                            var shape = entity.Parent.Shape;
                            // A parent emptied by the removal is deleted; otherwise it is queued
                            // for update with its remaining parts.
                            if (shape == null || shape.ShapeCount == 0)
                            {
                                editOperation.Delete(entity.Parent);
                            }
                            else
                            {
                                editOperation.Update(entity.Parent);
                            }
                            // The entity built here is never added to the layer directly; only its
                            // Shape and Attributes are read below, when the real entities are
                            // created.
                            additionalShapes.Add(new GeometryEntity(entity.Shape, metadata, entity.Parent.Attributes));
                        }
                        IGeometryShape[] shapes = additionalShapes.Select(e => e.Shape).ToArray();
                        // A merged entity gets the attributes of the first segregated part.
                        // Otherwise each created entity keeps its own parent's attributes.
                        object[] attributes = additionalShapes.Any() ? additionalShapes.First().Attributes : null;
                        // For example, segregating three parts with JoinSegregated set creates one
                        // entity with the union shape and the attributes of the first part's
                        // parent; without it, three entities are created, each with its own
                        // parent's attributes.
                        bool joinSegregated = preferencesManager.Preferences.Commands.SegregateMultigeometries.JoinSegregated;
                        if (joinSegregated)
                        {
                            shapes = new[] { geometryEdit.Union(additionalShapes) };
                        }
                        // Without joining, shapes has the same length and order as
                        // additionalShapes, so index i picks the attributes of the matching part.
                        for (int i = 0; i < shapes.Length; i++)
                        {
                            geometryEdit.CreateGeometry(editOperation, vectorLayer, shapes[i],
                                joinSegregated ? attributes : additionalShapes[i].Attributes);
                        }

                        // When the layer refuses the batch, the undo step is cancelled; no
                        // exception is raised, and OnActivated still clears the selection and
                        // terminates.
                        if (!layer.PerformEditOperations(editOperation, notification))
                            step.Cancel();
                    }
                    catch
                    {
                        // The exception reaches OnActivated, whose finally block still clears the
                        // selection and terminates the command.
                        step.Cancel();
                        throw;
                    }
                }
            }
        }

        #endregion
    }
}
