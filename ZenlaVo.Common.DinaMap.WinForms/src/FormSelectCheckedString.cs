/*
 * Modal check-list dialog: the caller sets Label and the items through DataSource or SetList, may
 * check them all with CheckAllItems, shows the form, and on OK reads CheckedItems.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Dialog that picks any number of items of a list by checking them.
    /// </summary>
    public class FormSelectCheckedString : Form
    {
        private readonly Label label;
        private readonly CheckedListBox listBox;

        public FormSelectCheckedString()
        {
            label = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
            listBox = new CheckedListBox { Dock = DockStyle.Fill, IntegralHeight = false, CheckOnClick = true };
            // The list box is added before the label so that it is laid out after the top label
            // and the bottom panel, filling the space between them instead of lying under them.
            DialogLayout.AddOkCancel(this, new Size(320, 360), listBox, label);
            Helpers.Translate(this);
        }

        public string Label
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public IEnumerable DataSource
        {
            set { SetList(value); }
        }

        public void SetList(IEnumerable list)
        {
            // Replacing the items also drops every check; a null list leaves the box empty.
            listBox.Items.Clear();
            if (list != null)
                foreach (object item in list)
                    listBox.Items.Add(item);
        }

        public void CheckAllItems(bool check)
        {
            for (int i = 0; i < listBox.Items.Count; i++)
                listBox.SetItemChecked(i, check);
        }

        public CheckedListBox.CheckedItemCollection CheckedItems
        {
            get { return listBox.CheckedItems; }
        }
    }
}
