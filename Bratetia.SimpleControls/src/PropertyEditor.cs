using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Editor of the property grid for a property holding an object: the object's own properties
	/// are edited in a dialog of their own.
	/// </summary>
	public class PropertyEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService edSvc = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (value == null || edSvc == null)
				return value;
			using (Form form = new Form())
			{
				PropertyGrid grid = new PropertyGrid();
				grid.Dock = DockStyle.Fill;
				grid.SelectedObject = value;
				form.Text = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.DisplayName : value.GetType().Name;
				form.Controls.Add(grid);
				edSvc.ShowDialog(form);
				if (context != null)
					context.OnComponentChanged();
			}
			return value;
		}
	}
}
