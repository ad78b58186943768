/*
 * Shows a declarant form for the document's guide layer and mirrors the declarant's description in
 * the command's tooltip. One form is built in the constructor and reused. The tooltip is refreshed
 * whenever an undo/redo edit step is committed and whenever the guide layer changes. The command
 * can be enabled only while the document has a guide layer.
 */
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Edit;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class CommandShowDeclarant : CommandUI
    {
        private readonly FormDeclarant _formDeclarant;
        public CommandShowDeclarant(IFramework framework)
            : base(framework)
        {
            EnabledWithVisualization = true;
            _formDeclarant = new FormDeclarant(Document, framework);
            framework.UndoRedoManager.EditStepCommited += UndoRedoManager_EditStepCommited;
        }

        private void UndoRedoManager_EditStepCommited(UndoRedoManagerAction arg1, EditStepChanges arg2)
        {
            UpdateDeclarant();
        }

        protected override bool CanEnable()
        {
            if (Document.GuideLayer == null)
                return false;
            return true;
        }

        public override void OnActivated()
        {
            base.OnActivated();
            if (Document.GuideLayer == null)
                return;
            // The declarant is re-read just before the dialog opens, so edits made since the last
            // tooltip refresh are shown.
            _formDeclarant.ReadDeclarante();
            _formDeclarant.ShowDialog();
        }

        public override void OnUpdatedGeometries(GeometriesEventArgs args)
        {
        }

        public override void OnGuideLayerChanged()
        {
            Enabled = CanEnable();
            UpdateDeclarant();
        }

        private void UpdateDeclarant()
        {
            _formDeclarant.ReadDeclarante();
            if (_formDeclarant == null || _formDeclarant.Declarante == null)
            {
                // With no declarant read, the tooltip is set to an empty string rather than left
                // with an old description.
                ToolTipText = "";
                return;
            }
            ToolTipText = _formDeclarant.Declarante.Description();
        }
    }
}
