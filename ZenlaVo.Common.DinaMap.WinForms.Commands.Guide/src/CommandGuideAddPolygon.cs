/*
 * Lets the user digitize a shape and merges it into every selected guide-layer entity, clipped so
 * each result stays inside the entity's parent shape and outside its brothers' shapes. Digitizing
 * comes from CommandDigitizeGeometry. Activation first makes the guide layer the selected layer
 * and takes the expected geometry type from its metadata, and OnEnded receives the finished shape.
 * The shape is checked, the per-entity results are gathered as update operations, and these are
 * applied to the guide layer inside an undo step.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Edit;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    // Operaciones de edición de líneas de la capa guía
    public class CommandGuideAddPolygon : CommandDigitizeGeometry
    {
        private readonly IGuideLayerManager guideLayerManager;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IGeometryLibrary library;
        private readonly INotification notification;
        private readonly GeometryEdit geometryEdit;

        private static string MSG_Description = "Añade un trozo a las líneas seleccionadas. La tecla RETROCESO borra el último punto. Para terminar pulse INTRO o cierre el área.Para añadir circulos mantener presionada la tecla CTRL";
        private static string MSG_GuideLineAddPolygon = "Añadir trozo a los elementos seleccionados";
        private static string MSG_GeometryIncomplete = "La geometría creada no está completa";
        private static string MSG_GeometryInvalid = "La geometría creada no es válida";
        private static string MSG_GeometryEmpty = "La geometría creada es vacía";
        private static string MSG_ParentGeometryNoFound = "No se ha encontrado geometría padre";

        #region Constructors

        /// <summary>
        /// Runs Helpers.TranslateMessages once for this type before the first instance sets
        /// Description from MSG_Description.
        /// </summary>
        static CommandGuideAddPolygon()
        {
            ZenlaVo.Common.Types.Helpers.TranslateMessages<CommandGuideAddPolygon>();
        }

        public CommandGuideAddPolygon(IFramework framework, IGuideLayerManager guideLayerManager, GeometryEdit geometryEdit)
            : base(framework)
        {
            undoRedoManager = framework.UndoRedoManager;
            library = framework.GeometryLibrary;
            notification = framework.Notification;
            this.guideLayerManager = guideLayerManager;
            this.geometryEdit = geometryEdit;

            // Stacked over the current tool while digitizing: Backspace drops the last point, Enter or
            // closing the area finishes.
            CommandType = CommandType.Edition;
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
        public override void OnParentLayerChanged(DocumentModel.EventArguments.VectorLayerEventArgs e)
        {
            base.OnParentLayerChanged(e);
            Enabled = CanEnable();
        }

        #endregion

        /// <summary>
        /// Needs an editable guide layer with a parent and at least one selected entity; whether
        /// those entities already have shapes does not matter, because the drawn shape is added to
        /// whatever they hold.
        /// </summary>
        protected override bool CanEnable()
        {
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
            // The selected layer and geometry type are set before base.OnActivated, so digitizing
            // starts on the guide layer with the type it expects.
            Document.SelectedVectorLayer = Document.GuideLayer;
            this.GeometryType = Document.GuideLayer.Metadata.EntityType;
            base.OnActivated();
        }

        protected override void OnEnded()
        {
            base.OnEnded();

            // A null shape ends the method with no message and no edit.
            IGeometryShape shape = GetShape();
            if (shape == null) return;

            #region Check shape
            // The checks run in order and stop at the first failure: the type must match the one
            // taken from the guide layer metadata, the library must judge the shape valid, and the
            // shape must have at least one part. Each failure shows an error and leaves all
            // entities unchanged.
            if (shape.Type != GeometryType)
            {
                Util.ErrorMsg(MSG_GeometryIncomplete);
                return;
            }
            else if (!library.IsValid(shape))
            {
                Util.ErrorMsg(MSG_GeometryInvalid);
                return;
            }
            else if (shape.ShapeCount == 0)
            {
                Util.ErrorMsg(MSG_GeometryEmpty);
                return;
            }
            #endregion

            var operations = new GeometryEditOperations();
            foreach (var entity in guideLayerManager.GetSelectedEntities())
            {
                var parentShape = guideLayerManager.GetParentShape(entity);
                // This exception propagates out of OnEnded, since nothing here catches it; it is
                // raised before any edit operation is applied.
                if (parentShape == null || parentShape.IsEmpty)
                    throw new ApplicationException(MSG_ParentGeometryNoFound);

                var brothersShape = guideLayerManager.GetBrothersShape(entity);
                // The order matters: union first, then remove the brothers, then clip to the
                // parent. Example on one axis: take a parent 0..10, a brother 0..3, an existing
                // shape 4..5 and a drawn piece 2..12. The union is 2..12, removing the brother
                // leaves 3..12, and clipping to the parent gives 3..10.
                IGeometryShape newShape = geometryEdit.Union(entity.Shape, shape);
                newShape = geometryEdit.Difference(newShape, brothersShape);
                newShape = geometryEdit.Intersection(newShape, parentShape);
                
                entity.Shape = newShape;
                operations.Update(entity);
            }

            if (operations.Changes == 0)
                return;

            #region Store undo / perform
            // A false result or an exception cancels the step, so no undo entry remains; only a
            // successful edit reaches Terminate and the redraw.
            using (var step = undoRedoManager.NewEditStep(MSG_GuideLineAddPolygon))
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

            Terminate();
            CommandManager.RedrawCurrentBitmap();
        }
    }
}
