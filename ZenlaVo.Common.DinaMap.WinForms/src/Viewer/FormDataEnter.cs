/*
 * Builds one labelled editor per ColumnInfo and, when the user confirms, converts what was entered
 * into an object array that GetData returns. SetData must be called before the dialog is shown,
 * since the conversion in OnFormClosing walks columns and editors by the same index. A failed
 * conversion keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
    /// <summary>
    /// Dialog asking for one value per grid column, used to assign the same values to many cells.
    /// An empty box gives null; other text is converted to the column's data type.
    /// </summary>
    public class FormDataEnter : Form
    {
        private static string MSG_InvalidValue = "Valor no válido para";

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so messages
        /// are prepared before any validation.
        /// </summary>
        static FormDataEnter()
        {
            Helpers.TranslateMessages<FormDataEnter>();
        }

        private readonly TableLayoutPanel table;
        private readonly List<Control> editors = new List<Control>();
        private List<ColumnInfo> columns = new List<ColumnInfo>();
        /// <summary>
        /// Stays an empty array until an OK close succeeds; a cancelled dialog keeps the previous
        /// result.
        /// </summary>
        private object[] data = new object[0];

        public FormDataEnter()
        {
            table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
            DialogLayout.AddOkCancel(this, new Size(360, 260), table);
            Helpers.Translate(this);
        }

        public void SetData(List<ColumnInfo> columnInfos)
        {
            columns = columnInfos;
            table.Controls.Clear();
            editors.Clear();
            table.RowCount = columns.Count;
            foreach (var column in columns)
            {
                string caption = column.SourceColumn.Caption;
                table.Controls.Add(new Label { Text = string.IsNullOrEmpty(caption) ? column.SourceColumn.Name : caption, AutoSize = true, Anchor = AnchorStyles.Left });
                // Boolean columns get a three-state box that starts indeterminate, so leaving it
                // untouched yields null instead of false.
                Control editor = column.Column.DataType == typeof(bool)
                    ? (Control)new CheckBox { ThreeState = true, CheckState = CheckState.Indeterminate }
                    : new TextBox { Dock = DockStyle.Fill };
                editors.Add(editor);
                table.Controls.Add(editor);
            }
        }

        /// <summary>
        /// The values entered, in the order of the columns given to SetData.
        /// </summary>
        public object[] GetData()
        {
            return data;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only an OK close is validated; a cancel closes without touching data.
            if (DialogResult != DialogResult.OK)
                return;

            var values = new object[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                var check = editors[i] as CheckBox;
                if (check != null)
                {
                    values[i] = check.CheckState == CheckState.Indeterminate ? null : (object)check.Checked;
                    continue;
                }
                string text = editors[i].Text.Trim();
                // Blank text leaves that slot null.
                if (text.Length == 0)
                    continue;
                try
                {
                    // Converts using the user's culture, e.g. "3,5" becomes 3.5 for a double
                    // column under a comma-decimal culture.
                    values[i] = Convert.ChangeType(text, columns[i].Column.DataType, CultureInfo.CurrentCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    Util.ErrorMsg(MSG_InvalidValue + " " + columns[i].Column.ColumnName);
                    editors[i].Focus();
                    // Cancelling the close keeps the dialog open with the bad field focused, and
                    // data keeps its old value.
                    e.Cancel = true;
                    return;
                }
            }
            data = values;
        }
    }
}
