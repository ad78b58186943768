/*
 * Ends the guide data viewer's pending edit and then saves the guide layer, but only when one is
 * loaded and it reports changes. Save is virtual, so a subclass can replace the work done after
 * the base activation.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Guide
{
    public class CommandGuideSave : CommandGuideBase
    {
        private static string MSG_Description;

        private IDataSourceManager DataSourceManager { get; set; }

        static CommandGuideSave()
        {
            MSG_Description = "Salvar los cambios";

            Helpers.TranslateMessages<CommandGuideSave>();
        }

        public CommandGuideSave(IFramework framework, IGuideLayerManager guideLayerManager)
            : base(framework, guideLayerManager)
        {
            DataSourceManager = framework.DataSourceManager;
            Description = MSG_Description;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            Save();
        }

        protected virtual void Save()
        {
            var guideLayer = Document.GuideLayer;
            // With no guide layer loaded, activation does nothing, and the viewer's edit is not
            // ended.
            if (guideLayer == null)
            {
                return;
            }

            // EndEdit comes before IsModified, so an edit still open in the viewer counts as a
            // change and gets saved.
            GuideLayerManager.DataViewer.EndEdit();

            if (guideLayer.IsModified())                
            {
                guideLayer.Save();
            }
        }

    }
}
