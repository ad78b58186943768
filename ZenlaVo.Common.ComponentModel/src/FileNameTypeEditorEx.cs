/*
 * Modal editor that builds an open-file filter from the property's display name and then delegates
 * the editing to FileNameEditorEx.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing.Design;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
	/// <summary>
	/// Summary description for FileNameTypeEditorEx.
	/// </summary>
	public class FileNameTypeEditorEx : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			string dlgFilter = context.PropertyDescriptor.DisplayName;
			// The display name must contain '(' or Substring throws; for example "Imagen (*.bmp)"
			// yields "*.bmp" and the filter "Imagen (*.bmp) | *.bmp".
			string trimChars = dlgFilter.Substring(dlgFilter.LastIndexOf('(')).Trim(new char[] {'('}).Trim(new char[] {')'});
			dlgFilter = dlgFilter + " | " + trimChars;

			var FNED = new FileNameEditorEx(dlgFilter);

			return FNED.EditValue(context, provider, value);
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
