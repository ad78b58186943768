/*
 * Modal property-grid editor for string arrays: it opens a DirRasterEditorForm with the current
 * value and returns the form's list on OK, otherwise the original array.
 */
#region

using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
	/// <summary>
	/// Summary description for DirCollectionTypeEditorEx.
	/// </summary>
	public class DirCollectionTypeEditorEx : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			// A value that is not a string[] becomes null, which the form shows as an empty list.
			var arrayStr = value as string[];

			var dlg = new DirRasterEditorForm(arrayStr);
			if (dlg.ShowDialog() == DialogResult.OK)
				return dlg.Directorios;

			return arrayStr;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
