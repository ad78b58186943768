/*
 * Opens the project preferences editor and, when the document has project preferences, passes them
 * to it for editing. ShowEditor runs even when ProjectPreferences is null, and Edit is called only
 * after ShowEditor returns.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    public class CommandShowProjectProperties : CommandBase
    {
        private readonly bool functionalLimitation;
        private readonly IProjectPreferencesEditor showProjProterties;

        public CommandShowProjectProperties(IFramework framework, ICommandManager commandManager,
            IProjectPreferencesEditor showProjProterties)
            : base(commandManager)
        {
            this.showProjProterties = showProjProterties;
            // FunctionalLimitation is read once here; Enabled and Visible both follow it, and this
            // class does not read the field again.
            functionalLimitation = framework.PreferencesManager.FunctionalLimitation;
            Enabled = !functionalLimitation;
            Visible = !functionalLimitation;        
        }

        public override void OnActivated()
        {
            base.OnActivated();
            showProjProterties.ShowEditor();
            if(Document.ProjectPreferences != null)
                showProjProterties.Edit(Document.ProjectPreferences);
        }
    }
}
