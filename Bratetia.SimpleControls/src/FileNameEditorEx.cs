using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// An extended editor that allows to change the filter for the
	/// dialog box
	/// </summary>
	/// <example>
	/// using System;
	///	using System.ComponentModel;
	///	using System.Windows.Forms;
	///	using System.Windows.Forms.Design;
	///	using System.Drawing;
	///	using System.Drawing.Design;
	///	using System.Text;
	///	using System.Reflection;
	///	using System.IO;
	///	using Bratetia.SimpleControls;
	///	namespace Bratetia.SimpleControls.Examples
	///	{
	///		public class MyControl : EditableObjectControl
	///		{		
	///			public MyControl()
	///			{
	///				SetEditor();
	///			}
	///			private void SetEditor()
	///			{
	///			Editor = new FileNameEditorEx("Application (App)|*.App
	///				|Archivo Tasks (Txt)|*.txt|Cualquier Archivo|*.*");
	///			}
	///		}
	///	}
	///</example>
	public class FileNameEditorEx : FileNameEditor
	{
		private string filter = "";
		/// <summary>
		/// Initializes a new instance of <see cref="FileNameEditorEx"></see>
		/// </summary>
		/// <param name="dlgFilter">Specify the filter for the Open dialog box</param>
		public FileNameEditorEx(string  dlgFilter)
		{			
			// The filter is stored as given and only applied when the dialog is created.
			filter = dlgFilter;
		}
		/// <summary>
		/// Called when the open dialog has been created
		/// </summary>
		/// <param name="dlg">Dialog box created</param>
		protected override void InitializeDialog (OpenFileDialog dlg)
		{
			// A null or empty filter leaves the dialog's own filter in place.
			if(filter != null && !filter.Equals(""))
			{
				// The filter uses OpenFileDialog syntax, pairs of "description|pattern" separated
				// by "|", e.g. "Text (Txt)|*.txt|Any|*.*".
				dlg.Filter = filter;
			}		
		}
	}
}
