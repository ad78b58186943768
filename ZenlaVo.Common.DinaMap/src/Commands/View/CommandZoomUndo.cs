/*
 * Zoom-undo command: enabled only when the selected visualization has a previous extension, and on
 * activation moves the visualization back to it. Enabled is re-evaluated whenever the selected
 * visualization or its extension changes.
 */
namespace ZenlaVo.Common.DinaMap.Commands.View
{
    #region Using Directives

    using ZenlaVo.Common.DinaMap.CommandSupport;
    using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;

    #endregion

    public class CommandZoomUndo : CommandBase
    {
        #region Constructors

        public CommandZoomUndo(ICommandManager commandManager)
            : base(commandManager)
        {
            // If no visualization is selected at construction time, this turns the command off
            // straight away.
            EnabledWithVisualization = true;
        }

        #endregion

        #region Methods

        protected override bool CanEnable()
        {
            return Document.SelectedVisualization != null && Document.SelectedVisualization.PreviousExtension != null;
        }

        public override void OnSelectedVisualizationChanged()
        {
            base.OnSelectedVisualizationChanged();
            // CanEnable also checks for a selected visualization, so this matches the base result
            // when the flag is on and also catches the case where the base leaves Enabled
            // unchanged.
            Enabled = CanEnable();
        }

        public override void OnVisualizationExtensionChanged(VisualizationExtensionChangeEventArgs e)
        {
            base.OnVisualizationExtensionChanged(e);
            // Re-evaluated after every extension change, so the command turns itself off once
            // PreviousExtension becomes null.
            Enabled = CanEnable();
        }

        public override void OnActivated()
        {
            base.OnActivated();

            Document.SelectedVisualization.SetPreviousExtension();
        }

        #endregion
    }
}
