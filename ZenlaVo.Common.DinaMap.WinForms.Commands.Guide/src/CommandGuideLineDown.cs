/*
 * Moves the guide-layer selection to the next line and, if the Croquis ZoomToSelection preference
 * is on, zooms to it. The enabled state is recomputed when the guide layer manager reports a
 * selection change and when the guide layer changes.
 */
using System;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideLineDown : CommandBase
    {
        private static string MSG_Description;

        private readonly IGuideLayerManager guideLayerManager;

        private IFramework framework;

        static CommandGuideLineDown()
        {
            MSG_Description = "Selecciona la línea siguiente";

            Helpers.TranslateMessages<CommandGuideLineDown>();
        }

        public CommandGuideLineDown(IFramework framework, IGuideLayerManager guideLayerManager)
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
            return
                Document.GuideLayer != null
                && guideLayerManager.CurrentLine < guideLayerManager.LineCount - 1;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            guideLayerManager.SelectNextLine();

            // Without the preference the selection still moves, but the view stays where it is.
            if (framework.PreferencesManager.Preferences.Croquis.ZoomToSelection)
            {
                guideLayerManager.ZoomToSelection();
            }
        }
    }
}
