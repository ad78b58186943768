/*
 * Moves the guide-layer selection to the previous line and, if the Croquis ZoomToSelection
 * preference is on, zooms to it. The enabled state is recomputed when the guide layer manager
 * reports a selection change and when the guide layer changes.
 */
using System;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideLineUp : CommandBase
    {
        private static string MSG_Description;

        private readonly IGuideLayerManager guideLayerManager;

        private IFramework framework;
        
        static CommandGuideLineUp()
        {
            MSG_Description = "Selecciona la línea anterior";

            Helpers.TranslateMessages<CommandGuideLineUp>();
        }

        public CommandGuideLineUp(IFramework framework, IGuideLayerManager guideLayerManager)
            : base(framework.CommandManager)
        {
            this.guideLayerManager = guideLayerManager;

            Description = MSG_Description;

            Enabled = false;

            this.framework = framework;
            guideLayerManager.SelectedEntitiesChanged += this.guideLayerManager_SelectedEntitiesChanged;
        }

        private void guideLayerManager_SelectedEntitiesChanged(object sender, EventArgs e)
        {
            Enabled = CanEnable();
        }

        public override void OnGuideLayerChanged()
        {
            Enabled = CanEnable();
        }

        protected override bool CanEnable()
        {
            // Line indexes start at 0, so any positive CurrentLine has a predecessor. At
            // CurrentLine 0 the command is disabled, even though a guide layer is loaded.
            return
                Document.GuideLayer != null
                && guideLayerManager.CurrentLine > 0;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            guideLayerManager.SelectPrevLine();

            // Without the preference the selection still moves, but the view stays where it is.
            if (framework.PreferencesManager.Preferences.Croquis.ZoomToSelection)
            {
                guideLayerManager.ZoomToSelection();
            }
        }
    }
}
