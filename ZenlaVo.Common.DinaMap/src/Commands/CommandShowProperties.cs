/*
 * Command that opens the visual element editor and loads the selected visualization's selected
 * element into it. It starts disabled and hidden when the functional-limitation preference is set,
 * and is disabled while the editor is visible.
 */
namespace ZenlaVo.Common.DinaMap.Commands
{
    #region Using Directives

    using ZenlaVo.Common.DinaMap.CommandSupport;
    using ZenlaVo.Common.DinaMap.Interfaces;
    using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;

    #endregion

    public class CommandShowProperties : CommandBase
    {
        #region Fields

        private readonly IVisualElementEditor visualElementEditor;
        private readonly bool functionalLimitation;
        #endregion

        #region Constructors

        public CommandShowProperties(IFramework framework,ICommandManager commandManager,IVisualElementEditor visualElementEditor)
            : base(commandManager)
        {
            this.visualElementEditor = visualElementEditor;
            // The preference is read once here, so later preference changes are not picked up by
            // this command.
            functionalLimitation = framework.PreferencesManager.FunctionalLimitation;
            Enabled = !functionalLimitation;
            Visible = !functionalLimitation;
        }

        #endregion

        #region Methods

        public override void OnUserDataChanged(object userData)
        {
            base.OnUserDataChanged(userData);
            // Only user data that is an IVisualElementEditor triggers this. The check reads the
            // injected editor's Visible, not the userData object.
            if (userData is IVisualElementEditor)
                Enabled = !visualElementEditor.Visible&&!functionalLimitation;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            visualElementEditor.ShowEditor();
            // With no visualization selected, the editor is shown but nothing is loaded into it.
            if (Document.SelectedVisualization != null)
                visualElementEditor.Edit(Document.SelectedVisualization.SelectedVisualElement);
        }

        #endregion
    }
}
