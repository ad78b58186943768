/*
 * Lets the user pick a folder with FolderBrowserDialog and, if accepted, sets the provider's Url
 * to that path; cancelling returns false and leaves the provider unchanged.
 */
using System;
using System.Windows.Forms;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
	public class SelectDirectoryProvider : ISelectDirectoryProvider
	{
		public bool Open(IProvider provider, string title)
		{
			using (var openDialog = new FolderBrowserDialog())	
			{
				openDialog.Description = title;

				DialogResult dialogResult = openDialog.ShowDialog();
				Application.DoEvents();
				if (dialogResult != DialogResult.OK)
					return false;
			
				provider.Url = new Uri(openDialog.SelectedPath);
				return true;
			}
		}
	}
}
