using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>
	/// Edits a layer's <see cref="ThematicSettingsUI"/> in <see cref="FormThematicEditor"/>, opened
	/// from the property grid's button.
	/// </summary>
	public class ThematicPropertyEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			var service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (service == null)
				return value;

			using (var form = new FormThematicEditor(value))
			{
				service.ShowDialog(form);
				// The form gives the edited copy after OK and the original after Cancel.
				return form.Value ?? value;
			}
		}
	}
}
