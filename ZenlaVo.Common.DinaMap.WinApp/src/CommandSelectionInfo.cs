/*
 * Keeps a selection-information display in step with the document. Whenever the selection changes
 * or another vector layer becomes the selected one, it reads that layer's Selection and hands it
 * to the injected IDisplaySelectionInfo.
 */
#region

using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;

#endregion

namespace ZenlaVo.Common.DinaMap.WinApp
{
    public class CommandSelectionInfo : CommandUI
    {
        private readonly IDisplaySelectionInfo displaySelectionInfo;

        public CommandSelectionInfo(IFramework framework, IDisplaySelectionInfo displaySelectionInfo) : base(framework)
        {
            this.displaySelectionInfo = displaySelectionInfo;
            // Set once at construction: the command is a Hover command and stays enabled while
            // visualization is active.
            CommandType = CommandType.Hover;
            EnabledWithVisualization = true;
        }

        public override void OnSelectionChanged(SelectionEventArgs e)
        {
            // The base handling runs before the display is refreshed.
            base.OnSelectionChanged(e);
            UpdateSelectionInfo();
        }

        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();
            UpdateSelectionInfo();
        }

        private void UpdateSelectionInfo()
        {
            // With no selected vector layer the display receives null. For example, after the
            // selected layer is cleared, DisplaySelectionInfo is called with null.
            Selection selection = Document.SelectedVectorLayer == null ? null : Document.SelectedVectorLayer.Selection;
            displaySelectionInfo.DisplaySelectionInfo(selection);
        }
    }
}
