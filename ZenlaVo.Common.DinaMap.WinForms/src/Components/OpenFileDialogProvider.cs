/*
 * Wraps a standard OpenFileDialog so the user can pick one or more files, which are stored as the
 * provider's Url. CheckFileExists defaults to true, and AsReadOnly keeps the read-only box state
 * from the last accepted dialog.
 */
using System;
using System.Windows.Forms;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
	// ReSharper disable once InconsistentNaming
    public class OpenFileDialogProvider : IOpenFileProvider
    {
        public OpenFileDialogProvider()
		{
			CheckFileExists = true;
		}

		public bool AsReadOnly
		{
			get; private set;
		}

		public bool CheckFileExists
		{
			get; set;
		}

        public bool Open(IProvider provider, string title, string filter, bool multiSelect)
		{
			using (var openFile = new OpenFileDialog())
			{
				openFile.Title = title;
				openFile.CheckFileExists = CheckFileExists;
				openFile.Multiselect = multiSelect;
				openFile.Filter = filter;
				// The read-only checkbox is offered only when the provider is a vector provider.
				openFile.ShowReadOnly = provider is IVectorProvider;

				DialogResult dialogResult = openFile.ShowDialog();
				Application.DoEvents();

				if (dialogResult != DialogResult.OK)
					return false;

				AsReadOnly = openFile.ReadOnlyChecked;

				// Several selected files are joined with semicolons into one string before it
				// becomes a Uri.
				string path = Helpers.ListToString(openFile.FileNames, ";");
				provider.Url = new Uri(path);
				
				return true;
			}
		}
    }
}
