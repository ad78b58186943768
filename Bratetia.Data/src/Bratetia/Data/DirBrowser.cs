/*
 * Wraps the designer folder browser dialog with a settable description and keeps the path chosen
 * in the last ShowDialog call.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;

namespace Bratetia.Data
{
	public class DirBrowser: FolderNameEditor
	{
		FolderNameEditor.FolderBrowser folderBrowser = new System.Windows.Forms.Design.FolderNameEditor.FolderBrowser();
		private string description = "Selecciona un directorio";
		private string returnPath = String.Empty;

		public DirBrowser()
		{
		}

		/// <summary>
		/// Description del diálogo
		/// </summary>
		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}

		/// <summary>
		/// Directorio seleccionado
		/// </summary>
		public string ReturnPath
		{
			get
			{
				return this.returnPath;
			}
		}

		/// <summary>
		/// Muestra el diálogo
		/// </summary>
		public DialogResult ShowDialog()
		{
			// Description and start location are reapplied on every call. ReturnPath holds the
			// chosen directory only after OK and is reset to an empty string otherwise, so a
			// cancel clears an earlier choice.
			folderBrowser.Description=description;
			folderBrowser.StartLocation=FolderNameEditor.FolderBrowserFolder.MyComputer;
			DialogResult res=folderBrowser.ShowDialog();
			if(res==DialogResult.OK)
			{
				returnPath=folderBrowser.DirectoryPath;
			}
			else
			{
				returnPath=String.Empty;
			}
			return res;
		}
	}
}
