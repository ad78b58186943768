/*
 * Shows the logger as a docked panel when the logger is a DockedForm, and keeps the command
 * disabled while that panel is visible. With any other logger, activation does nothing.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Comando que permite visualizar el panel de registro (log)
	/// </summary>
    public class CommandShowLog : CommandBase
    {
		public CommandShowLog(ICommandManager commandManager, ILogger logger) 
			: base(commandManager)
		{
			// The as-cast leaves form null for loggers that are not a DockedForm, so nothing is
			// subscribed.
			form = logger as DockedForm;

			if (form != null)
				form.VisibleChanged += delegate { Enabled = !form.Visible; };
		}

		private readonly DockedForm form;

		public override void OnActivated()
		{
			base.OnActivated();

			if (form != null) 
				form.Show();
		}
	}
}
