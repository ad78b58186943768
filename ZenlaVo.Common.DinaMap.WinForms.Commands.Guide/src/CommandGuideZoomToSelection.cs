/*
 * Zooms the map to the guide layer manager's current selection. It is enabled while a guide layer
 * exists and at least one entity is selected, and it rechecks this when the manager's selection
 * changes or the parent layer changes.
 */
using System;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideZoomToSelection : CommandBase
    {
        private static string MSG_Description;

        private readonly IGuideLayerManager guideLayerManager;

        static CommandGuideZoomToSelection()
        {
            MSG_Description = "Zoom a líneas seleccionadas";

            Helpers.TranslateMessages<CommandGuideZoomToSelection>();
        }

        public CommandGuideZoomToSelection(IFramework framework, IGuideLayerManager guideLayerManager)
            : base(framework.CommandManager)
        {
            this.guideLayerManager = guideLayerManager;

            Description = MSG_Description;

            // Starts disabled until a selection or parent-layer notification recomputes CanEnable.
            Enabled = false;

            guideLayerManager.SelectedEntitiesChanged += this.guideLayerManager_SelectedEntitiesChanged;
        }

        private void guideLayerManager_SelectedEntitiesChanged(object sender, EventArgs e)
        {
            Enabled = CanEnable();
        }

        public override void OnParentLayerChanged(ZenlaVo.Common.DinaMap.DocumentModel.EventArguments.VectorLayerEventArgs e)
        {
            base.OnParentLayerChanged(e);

            Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            return
                Document.GuideLayer != null
                && guideLayerManager.SelectionCount > 0;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // The zoom itself is left to the manager, the same call the line-step commands use
            // when their preference is set.
            guideLayerManager.ZoomToSelection();
        }
    }
}
