/*
 * Zoom-redo command: enabled only when the selected visualization has a next extension, and on
 * activation moves the visualization to that extension. Enabled is re-evaluated whenever the
 * selected visualization or its extension changes.
 */
namespace ZenlaVo.Common.DinaMap.Commands.View
{
    #region Using Directives

    using ZenlaVo.Common.DinaMap.CommandSupport;
    using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;

    #endregion

    public class CommandZoomRedo : CommandBase
    {
        #region Constructors

        public CommandZoomRedo(ICommandManager commandManager)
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
            return Document.SelectedVisualization != null && Document.SelectedVisualization.NextExtension != null;
        }

        public override void OnSelectedVisualizationChanged()
        {
            base.OnSelectedVisualizationChanged();
            // CanEnable already requires a selected visualization, so this gives the same result
            // as the base check and also covers any case where the base leaves Enabled unchanged.
            Enabled = CanEnable();
        }

        public override void OnVisualizationExtensionChanged(VisualizationExtensionChangeEventArgs e)
        {
            base.OnVisualizationExtensionChanged(e);
            // Re-evaluated after every extension change, so once NextExtension becomes null the
            // command turns itself off.
            Enabled = CanEnable();
        }

        public override void OnActivated()
        {
            base.OnActivated();
            Document.SelectedVisualization.SetNextExtension();
        }

        #endregion
    }
}
