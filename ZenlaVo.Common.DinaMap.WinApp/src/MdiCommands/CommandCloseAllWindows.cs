/*
 * Command that closes every child window of the main form. It is hidden and disabled while
 * functional limitation is set, a flag read once at construction.
 */
namespace ZenlaVo.Common.DinaMap.WinApp.MdiCommands
{
    using System.Windows.Forms;
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.DinaMap.Interfaces;

	/// <summary>
	/// Captions "Close all windows"
	/// </summary>
	public class CommandCloseAllWindows : CommandBase
	{
		private readonly bool functioanlLimitation;

		public CommandCloseAllWindows(IFramework framework, ICommandManager commandManager) : base(commandManager)
		{
			EnabledWithVisualization = true;

			functioanlLimitation = framework.PreferencesManager.FunctionalLimitation;
			// CanEnable returns the same cached value, so the initial state matches later checks.
			Visible = Enabled = !functioanlLimitation;
		}

		public override void OnActivated()
		{
			base.OnActivated();
			foreach (Form child in FormMain.Instance.Children)
			{
				child.Close();
			}
		}

		protected override bool CanEnable()
		{
			return !functioanlLimitation;
		}
	}
}
