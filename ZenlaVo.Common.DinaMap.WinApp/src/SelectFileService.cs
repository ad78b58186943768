namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System.Windows.Forms;
	using ZenlaVo.Common.Types.Interfaces;

	/// <summary>
	/// Asks for one or more existing files with the open file dialog.
	/// </summary>
	public class SelectFileService : ISelectFileService
	{
		/// <summary>
		/// The chosen files, or null when cancelled.
		/// </summary>
		public string[] Execute(string description, string filter, string root, bool multiSelect)
		{
			using (var dialog = new OpenFileDialog { Title = description, Filter = filter, InitialDirectory = root, Multiselect = multiSelect, CheckFileExists = true })
				return dialog.ShowDialog() == DialogResult.OK ? dialog.FileNames : null;
		}
	}
}
