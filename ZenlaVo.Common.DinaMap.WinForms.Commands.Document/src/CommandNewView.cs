/*
 * Each run creates a new visualization in the document and makes it the selected one. The command
 * is hidden and disabled under FunctionalLimitation.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    public class CommandNewView : CommandBase
    {
        public CommandNewView(IFramework framework, ICommandManager commandManager)
            : base(commandManager)
        {
            Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;

        }
        public override void OnActivated()
        {
            base.OnActivated();
            Document.SelectedVisualization = Document.CreateVisualization();
        }
    }
}
