/*
 * File-name property editor whose open-file dialog uses the filter passed to the constructor.
 */
using System.Windows.Forms;

namespace ZenlaVo.Common.ComponentModel
{
	/// <summary>
	/// Summary description for FileNameEditorEx.
	/// </summary>
	public class FileNameEditorEx : System.Windows.Forms.Design.FileNameEditor
	{
		private readonly string filter = "";

		public FileNameEditorEx(string dlgFilter)
		{
			filter = dlgFilter;
		}

		protected override void InitializeDialog(OpenFileDialog dlg)
		{
			// A null or empty filter leaves the dialog's default filter unchanged.
			if (filter != null && !filter.Equals("")) dlg.Filter = filter;
		}
	}
}
