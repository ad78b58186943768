/*
 * Carries the guide-layer selection over to the guide layer's parent layer. It is enabled while a
 * guide layer exists and the guide layer manager has a selection, and it rechecks this on
 * guide-layer, selected-layer and selection changes. Activation collects the parent entities of
 * every selected guide entity, makes the parent layer the selected vector layer, and adds those
 * entities to its selection.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideSelectParent : CommandBase
    {
        private static string MSG_Description;

        private readonly IGuideLayerManager guideLayerManager;

        static CommandGuideSelectParent()
        {
            MSG_Description = "Selecciona la entidad en la capa padre";
            
            Helpers.TranslateMessages<CommandGuideSelectParent>();
        }

        public CommandGuideSelectParent(IFramework framework, IGuideLayerManager guideLayerManager)
            : base(framework.CommandManager)
        {
            this.guideLayerManager = guideLayerManager;

            Description = MSG_Description;

            EnabledWithVisualization = true;
        }

        public override void OnGuideLayerChanged()
        {
            base.OnGuideLayerChanged();

            Enabled = CanEnable();
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();

            Enabled = CanEnable();
        }

        public override void OnSelectionChanged(SelectionEventArgs e)
        {
            base.OnSelectionChanged(e);

            Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            return Document.GuideLayer != null && guideLayerManager.SelectionCount > 0;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            var currentVectorLayer = Document.GuideLayer;
            // The enable rule does not look at ParentLayer, so a guide layer without a parent can
            // reach this point; the command then returns without changing anything.
            if (currentVectorLayer == null || currentVectorLayer.ParentLayer == null)
            {
                return;
            }

            var layerEntities = new List<IGeometryEntity>();
            foreach (var guideEntity in guideLayerManager.GetSelectedEntities())
            {
                // Parent entities are appended as returned, so two guide entities that share a
                // parent add that parent to the list twice.
                layerEntities.AddRange(guideLayerManager.GetParentEntities(guideEntity));
            }

            // When no selected guide entity has a parent, the selected layer and its selection
            // stay unchanged.
            if (layerEntities.Count > 0)
            {
                Document.SelectedVectorLayer = currentVectorLayer.ParentLayer;
                // The selected layer is switched first, so reading Document.SelectedVectorLayer
                // back gives the parent layer whose selection receives the entities.
                Document.SelectedVectorLayer.Selection.AddRange(layerEntities, true);
            }
        }
    }
}
