using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>
	/// Drop-down editor of a <see cref="ListSelection{T}"/>: the items of its List are checked to
	/// form the selection. With MultiSelect off, checking an item unchecks the others. A result
	/// with fewer than MinSelection items leaves the value unchanged.
	/// </summary>
	public class MultiSelectionEditor<T> : UITypeEditor
	{
		public MultiSelectionEditor()
		{
			MinSelection = 0;
			MultiSelect = true;
		}

		public int MinSelection { get; set; }

		public bool MultiSelect { get; set; }

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			var listSelection = value as ListSelection<T>;
			var service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (listSelection == null || service == null)
				return value;

			using (var listBox = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None })
			{
				foreach (T item in listSelection.List)
					listBox.Items.Add(item, listSelection.Selection.Contains(item));
				listBox.Height = Math.Min(listBox.ItemHeight * (listBox.Items.Count + 1), 200);
				if (!MultiSelect)
					listBox.ItemCheck += (s, e) =>
					{
						if (e.NewValue != CheckState.Checked)
							return;
						for (int i = 0; i < listBox.Items.Count; i++)
							if (i != e.Index)
								listBox.SetItemChecked(i, false);
					};

				service.DropDownControl(listBox);

				var selection = listBox.CheckedItems.Cast<T>().ToList();
				return selection.Count < MinSelection ? value : new ListSelection<T>(listSelection.List, selection);
			}
		}
	}
}
