/*
 * Command that keeps a thematic legend in step with the document and shows the legend editor when
 * activated. The document events are subscribed directly in the constructor: a selection or
 * selected-element change rebuilds the legend from the selected visualization or clears it, and a
 * removed visualization layer clears it. Like the properties command, it is disabled and hidden
 * under functional limitation and disabled while the legend view is visible.
 */
namespace ZenlaVo.Common.DinaMap.Commands
{
    using System;

    using ZenlaVo.Common.DinaMap.CommandSupport;
    using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
    using ZenlaVo.Common.DinaMap.Interfaces;
    using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;

    public class CommandShowThematicLegend : CommandBase
    {
        private readonly IVisualThematic visualThematic;
        private readonly bool functionalLimitation;

        public CommandShowThematicLegend(IFramework framework,ICommandManager commandManager,IVisualThematic visualThematic)
            : base(commandManager)
        {
            this.visualThematic = visualThematic;
            // Both events route to RefreshLegend. No unsubscription appears in this class, so the
            // document keeps this command referenced for as long as it raises these events.
            Document.SelectedVisualizationChanged += RefreshLegend;
            Document.VisualizationSelectedElementChanged +=RefreshLegend;
            Document.VisualizationLayerRemoved+=document_VectorLayerRemoved;
            functionalLimitation = framework.PreferencesManager.FunctionalLimitation;
            Enabled = !functionalLimitation;
            Visible = !functionalLimitation;
        }

        private void document_VectorLayerRemoved(object sender, VisualElementEventArgs visualElementEventArgs)
        {
            // Clears the legend only while a visualization is selected; with none selected the
            // event is ignored.
            if (Document.SelectedVisualization != null)
            {
                visualThematic.Clear();
            }
        }

        private void RefreshLegend(object sender,EventArgs e)
        {
            // Sender and arguments are ignored; the legend is rebuilt from whatever is currently
            // selected.
            if (Document.SelectedVisualization != null)
            {
                visualThematic.RefreshLegend(Document.SelectedVisualization);
            }
            else
            {
                visualThematic.Clear();
            }
        }
        public override void OnUserDataChanged(object userData)
        {
            base.OnUserDataChanged(userData);
             if (userData is IVisualThematic)
                Enabled = !visualThematic.Visible && !functionalLimitation;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            visualThematic.ShowEditor();
            if (Document.SelectedVisualization!=null)
                visualThematic.Edit(Document.SelectedVisualization);
        }
    }
}
