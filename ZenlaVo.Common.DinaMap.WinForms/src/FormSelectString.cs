/*
 * Shows a modal list of objects and returns the one the user picks. SetList copies the objects
 * into both the private items list and the ListBox in the same order, so an index found in items
 * is also the ListBox index, and the SelectedItem and SelectedText setters rely on that. Each
 * row's text and the selected value come from GetMember, which reads a named property by
 * reflection and falls back to the object itself. The static Select fills a new form, applies the
 * preselection, shows it and returns the choice only on OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Dialog that picks one item of a list. Items are shown by their DisplayMember property, and
    /// SelectedValue gives their ValueMember property; an item without that property stands for
    /// itself in both.
    /// </summary>
    public class FormSelectString : Form, ISelectItem
    {
        private readonly Label label;
        private readonly ListBox listBox;
        /// <summary>
        /// Mirror of the ListBox items, kept so lookups can use List&lt;object&gt;.IndexOf and
        /// FindIndex.
        /// </summary>
        private readonly List<object> items = new List<object>();
        private object dataSource;

        public FormSelectString()
        {
            label = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
            listBox = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, FormattingEnabled = true };
            DialogLayout.AddOkCancel(this, new Size(320, 300), listBox, label);

            // Rows are drawn with the DisplayMember text; a DisplayMember that names no property
            // shows the item's own string.
            listBox.Format += (s, e) => e.Value = GetMember(e.ListItem, DisplayMember, true);
            // Setting DialogResult on the modal dialog closes it as OK, but only when a row is
            // selected.
            listBox.DoubleClick += (s, e) => { if (listBox.SelectedIndex >= 0) { DialogResult = DialogResult.OK; } };
            Helpers.Translate(this);
        }

        public string Label
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public string DisplayMember { get; set; }

        public string ValueMember { get; set; }

        /// <summary>
        /// The list to choose from: any IEnumerable (a list, an array, Enum.GetValues...).
        /// </summary>
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                // A value that is not IEnumerable reaches SetList as null and leaves the list
                // empty, though the getter still returns that value.
                SetList(value as IEnumerable);
            }
        }

        public void SetList(IEnumerable list)
        {
            items.Clear();
            if (list != null)
                foreach (object item in list)
                    items.Add(item);

            listBox.BeginUpdate();
            listBox.Items.Clear();
            listBox.Items.AddRange(items.ToArray());
            listBox.EndUpdate();
            // The first row is preselected so OK without a click returns it; an empty list leaves
            // SelectedItem null.
            if (listBox.Items.Count > 0)
                listBox.SelectedIndex = 0;
        }

        public object SelectedItem
        {
            get { return listBox.SelectedItem; }
            set
            {
                // Matches by Equals; an item not in the list leaves the selection as it was.
                int index = items.IndexOf(value);
                if (index >= 0)
                    listBox.SelectedIndex = index;
            }
        }

        public object SelectedValue
        {
            get
            {
                object item = SelectedItem;
                return item == null ? null : GetMember(item, ValueMember, false);
            }
        }

        /// <summary>
        /// Selects the first item shown with this text (case-insensitive); other text changes nothing.
        /// </summary>
        public string SelectedText
        {
            get { return SelectedItem == null ? null : (string)GetMember(SelectedItem, DisplayMember, true); }
            set
            {
                // The first item whose display text matches wins, e.g. "roads" selects an item
                // shown as "Roads".
                int index = items.FindIndex(item => string.Equals((string)GetMember(item, DisplayMember, true), value, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    listBox.SelectedIndex = index;
            }
        }

        private static object GetMember(object item, string member, bool asText)
        {
            object result = item;
            if (item != null && !string.IsNullOrEmpty(member))
            {
                var property = item.GetType().GetProperty(member);
                if (property != null)
                    result = property.GetValue(item, null);
            }
            // Property names are looked up with Type.GetProperty, so case must match; for text,
            // Convert.ToString turns a null value into an empty string.
            return asText ? Convert.ToString(result) : result;
        }

        /// <summary>
        /// Shows the list with selectedItem preselected and returns the chosen item, or null when
        /// the dialog is cancelled.
        /// </summary>
        public static object Select(string title, string description, IList list, object selectedItem)
        {
            using (var form = new FormSelectString())
            {
                form.Text = title;
                form.Label = description;
                form.SetList(list);
                if (selectedItem != null)
                    form.SelectedItem = selectedItem;

                DialogResult result = form.ShowDialog();
                Application.DoEvents();
                // Cancel, or closing the window, returns null; the form is disposed on leaving the
                // using block.
                return result == DialogResult.OK ? form.SelectedItem : null;
            }
        }

        object ISelectItem.Select(string title, string description, IList list, object selectedItem)
        {
            return Select(title, description, list, selectedItem);
        }
    }
}
