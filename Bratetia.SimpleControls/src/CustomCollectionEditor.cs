/*
 * Lets a list property be edited in a modal window: a list box on the left holds the list's
 * entries, a property grid edits the selected one, and buttons add, remove, accept or cancel. The
 * real list is only rewritten when the window closes with OK; the editor then clears it, refills
 * it in the window's order and tells the context the component changed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Editor of the property grid for the lists of the configuration. "Añadir" asks the list
	/// (IEditableCollection.SelectItems, with the edited object as sender) for the new items and
	/// adds each one; on "Aceptar" the list takes the edited items, "Cancelar" leaves it as it was.
	/// </summary>
	public class CustomCollectionEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IList list = value as IList;
			IWindowsFormsEditorService edSvc = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			// Without an IList value or an editor service from the host, the value is handed back
			// unchanged and no window opens.
			if (list == null || edSvc == null)
				return value;
			using (CollectionForm form = new CollectionForm(list, context == null ? null : context.Instance))
			{
				if (edSvc.ShowDialog(form) == DialogResult.OK)
				{
					// Clearing and re-adding keeps the edited order and drops removed entries; the
					// same list instance is returned.
					list.Clear();
					foreach (object item in form.Items.Items)
						list.Add(item);
					if (context != null)
						context.OnComponentChanged();
				}
			}
			return value;
		}

		private class CollectionForm : Form
		{
			internal readonly ListBox Items = new ListBox();
			private readonly PropertyGrid grid = new PropertyGrid();

			internal CollectionForm(IList list, object owner)
			{
				// The title comes from a Caption property found by reflection on the list's type,
				// such as "Ficheros Raster" for RasterCollection; lists without one get a generic
				// title.
				System.Reflection.PropertyInfo caption = list.GetType().GetProperty("Caption");
				Text = caption != null ? Convert.ToString(caption.GetValue(list, null)) : "Editor de Colecciones";
				Width = 600; Height = 400;
				foreach (object item in list)
					Items.Items.Add(item);
				Items.Dock = DockStyle.Left; Items.Width = 200;
				Items.SelectedIndexChanged += delegate { grid.SelectedObject = Items.SelectedItem; };
				grid.Dock = DockStyle.Fill;
				// Reassigning the selected item to its own slot makes the list box redraw its
				// text, so an edited name shows at once.
				grid.PropertyValueChanged += delegate { Items.Items[Items.SelectedIndex] = Items.SelectedItem; };
				FlowLayoutPanel buttons = new FlowLayoutPanel();
				buttons.Dock = DockStyle.Bottom; buttons.Height = 32;
				AddButton(buttons, "Añadir", delegate
				{
					IEditableCollection editable = list as IEditableCollection;
					object[] added = editable != null ? editable.SelectItems(owner) : null;
					// A null result, as when a picker dialog is cancelled, adds nothing; each
					// non-null item becomes the selection in turn, so the last one opens in the
					// grid.
					if (added != null)
						foreach (object item in added)
							if (item != null)
								Items.SelectedIndex = Items.Items.Add(item);
				});
				AddButton(buttons, "Eliminar", delegate
				{
					if (Items.SelectedIndex >= 0)
						Items.Items.RemoveAt(Items.SelectedIndex);
				});
				AcceptButton = AddButton(buttons, "Aceptar", delegate { DialogResult = DialogResult.OK; });
				CancelButton = AddButton(buttons, "Cancelar", delegate { DialogResult = DialogResult.Cancel; });
				Controls.Add(grid);
				Controls.Add(Items);
				Controls.Add(buttons);
			}

			private static System.Windows.Forms.Button AddButton(Control parent, string text, EventHandler click)
			{
				System.Windows.Forms.Button button = new System.Windows.Forms.Button();
				button.Text = text;
				button.Click += click;
				parent.Controls.Add(button);
				return button;
			}
		}
	}
}
