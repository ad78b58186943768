/*
 * Reverses the direction of the selected lines on the active layer as soon as the command is
 * activated. CanEnable caches the selected layer in a field that Do reads. It enables the command
 * only for an editable linear layer with at least one selected entity. Do reverses the shapes in
 * place, records the entities as updates and applies them inside one undo step. It then reports
 * the result through the status message service.
 */
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.DinaMap.CommandSupport.Attributes;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    /// <summary>
    /// Reverses the point order of every selected line, including each part of a multi-part line.
    /// </summary>
    [Command(3604891790u)]
    public class CommandReverseLine : CommandUI
    {
        private static string MSG_Description = "Cambia el sentido de líneas";

        /// <summary>
        /// Written by CanEnable and read by ReverseSelection and Do, so activation relies on
        /// CanEnable having run since the last layer or selection change.
        /// </summary>
        private DinaMap.DocumentModel.VectorLayer layer;

        private readonly INotification notification;

        private readonly IStatusMessage statusMessage;

        private readonly IUndoRedoManager undoRedoManager;

        static CommandReverseLine()
        {
            Helpers.TranslateMessages<CommandReverseLine>();
        }

        public CommandReverseLine(IFramework framework)
            : base(framework)
        {
            base.Description = MSG_Description;
            // Stays disabled until one of the overridden layer or selection events calls
            // CanEnable.
            base.Enabled = false;
            notification = framework.Notification;
            statusMessage = framework.StatusMessage;
            undoRedoManager = framework.UndoRedoManager;
        }

        /// <summary>
        /// A shape of type Line is reversed as a whole, while any other type is split into its
        /// parts with GetShapes. Every part is cast to DoubleLine, which matches the linear layers
        /// CanEnable requires.
        /// </summary>
        private IGeometryEntity[] ReverseSelection()
        {
            // Entities without a shape, or with an empty one, are left out and are not updated.
            IGeometryEntity[] entities = (from e in layer.Selection.GetEntities()
                                       where e.HasNonEmptyShape()
                                       select e).ToArray();
            {
                // Each part is reversed in place, so the entity's own shape changes before the
                // edit is applied.
                foreach (DoubleLine item in entities.SelectMany((IGeometryEntity e) => (e.Shape.Type != GeometryType.Line) ? e.Shape.GetShapes() : new List<IGeometryShape> { e.Shape }).Cast<DoubleLine>())
                {
                    ((List<DoublePoint>)item).Reverse();
                }
                return entities;
            }
        }

        private void Do()
        {
            IGeometryEntity[] entities = ReverseSelection();
            // With nothing left to reverse, no undo step is created.
            if (!entities.Any())
            {
                return;
            }
            GeometryEditOperations geometryEditOperations = new GeometryEditOperations();
            // All remaining entities go into one update, so the whole selection is reversed as a
            // single undo step.
            geometryEditOperations.Update(entities);
            using (IEditStep editStep = undoRedoManager.NewEditStep(MSG_Description))
            {
                try
                {
                    if (!layer.PerformEditOperations(geometryEditOperations, notification))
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
            // Runs only after a successful apply, and shows whatever text the operations
            // collection returns from ToString.
            statusMessage.SendMessage(geometryEditOperations.ToString());
        }

        protected override bool CanEnable()
        {
            layer = base.Document.SelectedVectorLayer;
            if (base.Document.SelectedVisualization == null || layer == null || layer.Metadata == null || layer.Metadata.ReadOnly)
            {
                return false;
            }
            if (!Helpers.IsLineal(layer.Metadata.EntityType))
            {
                return false;
            }
            // One selected entity is enough here; whether its shape is empty is only checked later
            // by ReverseSelection.
            if (layer.Selection.Count <= 0)
            {
                return false;
            }
            return true;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            // Reversal starts at once on activation, with no user input in between.
            Do();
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
    }
}
