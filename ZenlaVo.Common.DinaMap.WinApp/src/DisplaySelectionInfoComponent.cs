namespace ZenlaVo.Common.DinaMap.WinApp
{
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.Interfaces;

	/// <summary>
	/// Shows the selection's statistics in the main window's status bar; dropped while there is no
	/// main window.
	/// </summary>
	public class DisplaySelectionInfoComponent : IDisplaySelectionInfo
	{
		public void DisplaySelectionInfo(Selection selection)
		{
			if (FormMain.Instance != null)
				FormMain.Instance.DisplaySelectionInfo(selection);
		}
	}
}
