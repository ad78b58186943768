namespace ZenlaVo.Common.DinaMap.WinApp.MdiCommands
{
	using ZenlaVo.Common.DinaMap.CommandSupport;

	/// <summary>
	/// Arranges the icon of minimized child windows.
	/// </summary>
	public class CommandWindowLayoutArrangeIcons : CommandBase
	{
		public CommandWindowLayoutArrangeIcons(ICommandManager commandManager) : base(commandManager)
		{
			EnabledWithVisualization = true;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			// Delegates to the main form, which must exist when the command is activated.
			FormMain.Instance.ArrangeIcons();
		}
	}
}
