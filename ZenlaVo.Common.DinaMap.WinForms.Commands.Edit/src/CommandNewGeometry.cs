/*
 * Turns a digitised shape into a new entity on the active vector layer. CanEnable caches the
 * selected layer in the protected Layer field, and every later step reads it. When capture ends,
 * OnEnded checks the shape against the layer's entity type and the geometry library. It then
 * cleans polygons of loops, and of areas already covered where the layer forbids overlap, and
 * builds creation edits into the geo field. PerformEditOperations applies that same field inside
 * one undo step, and the command terminates only if the apply succeeds. Each cleaning, creation
 * and apply step is virtual, so a subclass can replace one step while OnEnded keeps their order.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.CommandSupport.Attributes;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
    /// <summary>
    /// A capture command: the user digitises a shape, and OnEnded validates it and adds it to the
    /// active layer.
    /// </summary>
    [Command(1850753007u, CommandType.Capture)]
    public class CommandNewGeometry : CommandDigitizeGeometry
    {
        protected static string MSG_Description2 = "La tecla RETROCESO borra el último punto. Para terminar pulse INTRO o complete la geometría";

        private static string MSG_Description = "Crear nueva geometría: " + MSG_Description2;

        private static string MSG_GeometryIncomplete = "La geometría creada no está completa";

        private static string MSG_GeometryInvalid = "La geometría creada no es válida";

        private static string MSG_GeometryEmpty = "La geometría creada está vacía";

        private static string MSG_CreateGeometry = "Crear geometría";

        private readonly IUndoRedoManager undoRedoManager;

        private readonly IGeometryLibrary library;

        private readonly INotification notification;

        private readonly GeometryEdit geometryEdit;

        /// <summary>
        /// Set by CanEnable each time it runs and read by OnEnded and every virtual step, so it
        /// refers to the layer that was selected when enablement was last evaluated.
        /// </summary>
        protected VectorLayer Layer;

        /// <summary>
        /// OnEnded fills this through CreateEntities, and PerformEditOperations then reads it. A
        /// new instance per finished shape keeps edits from an earlier capture out of the next undo
        /// step.
        /// </summary>
        private GeometryEditOperations geo;

        static CommandNewGeometry()
        {
            Helpers.TranslateMessages<CommandNewGeometry>();
        }

        public CommandNewGeometry(IFramework framework, GeometryEdit geometryEdit)
            : base(framework)
        {
            undoRedoManager = framework.UndoRedoManager;
            library = framework.GeometryLibrary;
            notification = framework.Notification;
            this.geometryEdit = geometryEdit;
            base.CommandType = CommandType.Capture;
            base.EnabledWithVisualization = true;
            base.Description = MSG_Description;
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            base.Enabled = CanEnable();
        }

        public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
        {
            base.OnVectorLayerMetadataChanged(e);
            base.Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            Layer = base.Document.SelectedVectorLayer;
            if (base.Document.SelectedVisualization == null || Layer == null || Layer.Metadata == null)
            {
                return false;
            }
            if (Layer == base.Document.GuideLayer)
            {
                return false;
            }
            // Stores the layer's entity type as the expected shape type, which IsGeometryComplete
            // checks against.
            GeometryType = Layer.Metadata.EntityType;
            // A read-only layer still gets its expected type stored above, but the command stays
            // disabled.
            return !Layer.Metadata.ReadOnly;
        }

        protected override void OnEnded()
        {
            base.OnEnded();
            IGeometryShape shape = GetShape();
            // A null shape ends the method silently, unlike the incomplete, invalid and empty
            // cases, which each show an error.
            if (shape == null)
            {
                return;
            }
            // A shape whose type does not match the layer, such as a line left unclosed on a
            // polygon layer, counts as incomplete.
            if (!IsGeometryComplete(shape))
            {
                Util.ErrorMsg(MSG_GeometryIncomplete);
                return;
            }
            if (!library.IsValid(shape))
            {
                Util.ErrorMsg(MSG_GeometryInvalid);
                return;
            }
            // Only polygonal shapes are cleaned of loops and checked for overlap; points and lines
            // go straight to entity creation after the first validity check.
            if (geometryEdit.IsPolygonal(shape))
            {
                // Loops are removed first and validity is checked again, because the cleaned shape
                // can itself be invalid.
                shape = RemoveLoops(shape);
                if (!library.IsValid(shape))
                {
                    Util.ErrorMsg(MSG_GeometryInvalid);
                    return;
                }
                if (!Layer.Metadata.CanOverlap)
                {
                    // On a layer that cannot overlap, parts covered by existing shapes are
                    // removed; this can leave nothing, which the next check reports.
                    shape = SubstractBrothers(shape);
                }
                if (shape == null || shape.IsEmpty)
                {
                    Util.ErrorMsg(MSG_GeometryEmpty);
                    return;
                }
            }
            geo = new GeometryEditOperations();
            // The collection is passed here as a parameter, while PerformEditOperations reads the
            // field, so both work on the same instance only because it was assigned on the line
            // above.
            CreateEntities(geo, shape);
            // No undo step is opened when nothing was created.
            if (geo.Changes == 0)
            {
                return;
            }
            using (IEditStep editStep = undoRedoManager.NewEditStep(MSG_CreateGeometry))
            {
                try
                {
                    if (!PerformEditOperations(notification))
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
            // Reached only after a successful apply; a failed or throwing apply cancels the step
            // and leaves the command running.
            TerminateCommand();
        }

        protected virtual bool PerformEditOperations(INotification notification)
        {
            return Layer.PerformEditOperations(geo, notification);
        }

        protected virtual IGeometryShape SubstractBrothers(IGeometryShape shape)
        {
            return geometryEdit.SubstractBrothers(Layer, base.Trf, shape, 0);
        }

        protected virtual void TerminateCommand()
        {
            Terminate();
        }

        protected virtual IList<IGeometryEntity> CreateEntities(GeometryEditOperations geo, IGeometryShape shape)
        {
            // The cast selects the overload that takes an object array for attribute values and
            // passes null for it.
            return geometryEdit.CreateGeometry(geo, Layer, shape, (object[])null);
        }

        protected virtual IGeometryShape RemoveLoops(IGeometryShape shape)
        {
            // Buffering by a distance of 0 rebuilds the polygon and resolves self-intersecting
            // loops.
            return library.Buffer(shape, 0.0);
        }

        /// <summary>
        /// Only the overall type is compared, so for example a polygon captured on a line layer
        /// fails this check.
        /// </summary>
        protected virtual bool IsGeometryComplete(IGeometryShape shape)
        {
            return shape.Type == GeometryType;
        }
    }
}
