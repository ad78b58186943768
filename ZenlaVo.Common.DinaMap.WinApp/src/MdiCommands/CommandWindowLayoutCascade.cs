namespace ZenlaVo.Common.DinaMap.WinApp.MdiCommands
{
	using ZenlaVo.Common.DinaMap.CommandSupport;

	/// <summary>
	/// Lays out child windows of an MDI window in a cascade arrangement.
	/// </summary>
	public class CommandWindowLayoutCascade : CommandBase
	{
		public CommandWindowLayoutCascade(ICommandManager commandManager) : base(commandManager)
		{
			EnabledWithVisualization = true;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			// Delegates to the main form, which must exist when this command is activated.
			FormMain.Instance.LayoutCascade();
		}
	}
}
