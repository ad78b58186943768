/*
 * Opens the topology configuration dialog modally for the current document, using the application
 * icon. The using block disposes the form once ShowDialog returns.
 */
using System.Drawing;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Document
{
    /// <summary>
    /// CommandConfigureTopology
    /// </summary>
    public class CommandConfigureTopology : CommandBase
    {
        private readonly IApp app;

        /// <summary>
        /// CommandConfigureTopology
        /// </summary>
        public CommandConfigureTopology(IFramework framework, ICommandManager commandManager, IApp app)
            : base(commandManager)
        {
            this.app = app;
            Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;

        }

        public override void OnActivated()
        {
            base.OnActivated();
            using (var formConfigureTopology = new FormConfigureTopology(Document))
            {
                // The 'as' cast leaves Icon null instead of throwing when app.Icon is not a
                // System.Drawing.Icon.
                formConfigureTopology.Icon = app.Icon as Icon;
                formConfigureTopology.ShowDialog();
            }
        }
    }
}
