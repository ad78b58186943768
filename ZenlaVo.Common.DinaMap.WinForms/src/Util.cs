/*
 * Shared WinForms helpers in four groups. Message boxes all carry the application's product name
 * as caption, and their text goes through string.Format only when arguments are supplied. File and
 * folder dialogs are disposed after use and return null, or an empty array, when cancelled.
 * Control setters find a property by name through reflection and, when called off the UI thread,
 * queue themselves onto the owning control's thread with BeginInvoke. The remaining helpers
 * translate controls and grid headers, unwrap nullable column types, split key/value strings and
 * format versions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Message boxes, file dialogs and thread-safe control updates shared by the WinForms parts.
    /// </summary>
    public static class Util
    {
        #region Mensajes
        private static string Caption
        {
            // Every message box reads this on each call, so all of them share one caption taken
            // from the running application.
            get { return Application.ProductName; }
        }

        public static void ErrorMsg(string msg, params object[] args)
        {
            MessageBox.Show(Format(msg, args), Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void CriticalError(string msg, params object[] args)
        {
            MessageBox.Show(Format(msg, args), Caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        public static void WarningMsg(string msg, params object[] args)
        {
            MessageBox.Show(Format(msg, args), Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void InfoMsg(string msg, params object[] args)
        {
            MessageBox.Show(Format(msg, args), Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static bool YesNoMsg(string msg)
        {
            // The question boxes below take no format arguments, so braces in msg are shown
            // literally and never reach string.Format.
            return MessageBox.Show(msg, Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static bool OKCancelMsg(string msg)
        {
            // Button1 is OK, so Enter accepts by default.
            return OKCancelMsg(msg, MessageBoxDefaultButton.Button1);
        }

        public static bool OKCancelMsg(string msg, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(msg, Caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, defaultButton) == DialogResult.OK;
        }

        public static DialogResult YesNoCancelMsg(string msg)
        {
            return MessageBox.Show(msg, Caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        private static string Format(string msg, object[] args)
        {
            // With no arguments the text is left alone, so a message holding literal braces cannot
            // throw; for example ErrorMsg("Falta {0}", "x") shows "Falta x".
            return (args == null || args.Length == 0) ? msg : string.Format(msg, args);
        }

        public static ILogger Logger
        {
            // Forwards to ExceptionHandler.Logger on each access, so it follows whatever logger
            // that class holds.
            get { return ExceptionHandler.Logger; }
        }
        #endregion

        #region Diálogos de archivo
        /// <summary>
        /// Returns the chosen file name, or null when the dialog is cancelled. The pattern is a
        /// file mask such as "*.shp".
        /// </summary>
        public static string GetSaveFile(string title, string pattern)
        {
            // The file name is read before the using block disposes the dialog.
            using (var dialog = new SaveFileDialog { Title = title, Filter = GetFilter(pattern) })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }

        public static string GetOpenFile(string title, string pattern)
        {
            bool readOnly;
            // The read-only box is hidden and its state is discarded.
            return GetOpenFile(title, pattern, out readOnly, false);
        }

        /// <param name="showReadOnly">Shows the read-only check box, whose state comes back in readOnly.</param>
        public static string GetOpenFile(string title, string pattern, out bool readOnly, bool showReadOnly)
        {
            using (var dialog = new OpenFileDialog { Title = title, Filter = GetFilter(pattern), ShowReadOnly = showReadOnly })
            {
                bool ok = dialog.ShowDialog() == DialogResult.OK;
                // A cancelled dialog reports readOnly as false even if the box was ticked.
                readOnly = ok && dialog.ReadOnlyChecked;
                return ok ? dialog.FileName : null;
            }
        }

        public static string[] GetOpenFiles(string title, string pattern, string initialDirectory)
        {
            using (var dialog = new OpenFileDialog { Title = title, Filter = GetFilter(pattern), Multiselect = true, InitialDirectory = initialDirectory })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileNames : new string[0];
        }

        public static string GetFolderBrowser(string title)
        {
            using (var dialog = new FolderBrowserDialog { Description = title })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
        }

        private static string GetFilter(string pattern)
        {
            // The mask serves as both description and pattern, producing one filter entry; "*.shp"
            // becomes "*.shp|*.shp".
            return pattern + "|" + pattern;
        }
        #endregion

        #region Controles desde cualquier hilo
        /// <summary>
        /// Sets a property by name, on the control's thread when called from another one.
        /// </summary>
        public static void SetControlProperty(this Control control, string propertyName, object value)
        {
            if (control.InvokeRequired)
            {
                // BeginInvoke queues the same call on the UI thread and returns at once, so the
                // property is not yet set when this method returns; the queued call then finds
                // InvokeRequired false and reaches SetProperty.
                control.BeginInvoke(new Action<Control, string, object>(SetControlProperty), control, propertyName, value);
                return;
            }
            SetProperty(control, propertyName, value);
        }

        /// <summary>
        /// As <see cref="SetControlProperty"/>, on the thread of the strip that holds the item.
        /// </summary>
        public static void SetToolStripItemProperty(ToolStripItem item, string propertyName, object value)
        {
            ToolStrip owner = item.Owner;
            // An item not yet placed on a strip has no owner and is set directly on the calling
            // thread.
            if (owner != null && owner.InvokeRequired)
            {
                owner.BeginInvoke(new Action<ToolStripItem, string, object>(SetToolStripItemProperty), item, propertyName, value);
                return;
            }
            SetProperty(item, propertyName, value);
        }

        private static void SetProperty(object target, string propertyName, object value)
        {
            PropertyInfo property = target.GetType().GetProperty(propertyName);
            // A name with no matching public property is ignored without error.
            if (property != null)
                property.SetValue(target, value, null);
        }

        public static void SetEnabled(Control control, bool enabled)
        {
            SetControlProperty(control, "Enabled", enabled);
        }

        public static void SetEnabled(this ToolStripItem item, bool enabled)
        {
            SetToolStripItemProperty(item, "Enabled", enabled);
        }

        public static void SetVisible(Control control, bool visible)
        {
            SetControlProperty(control, "Visible", visible);
        }

        public static void SetVisible(this ToolStripItem item, bool visible)
        {
            SetToolStripItemProperty(item, "Visible", visible);
        }

        public static void SetText(Control control, string text)
        {
            SetControlProperty(control, "Text", text);
        }

        public static void SetText(this ToolStripItem item, string text)
        {
            SetToolStripItemProperty(item, "Text", text);
        }
        #endregion

        #region Traducción
        /// <summary>
        /// Translates the form or control and everything in it.
        /// </summary>
        public static void Translate(this Control control)
        {
            Helpers.Translate(control);
        }

        /// <summary>
        /// Translates the column headers and tool tips, which the control translation does not reach.
        /// </summary>
        public static void Translate(this DataGridView dataGridView)
        {
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                column.HeaderText = Helpers.Translate(column.HeaderText);
                // Empty tool tips are skipped; header text is always translated.
                if (!string.IsNullOrEmpty(column.ToolTipText))
                    column.ToolTipText = Helpers.Translate(column.ToolTipText);
            }
        }
        #endregion

        #region Varios
        /// <summary>
        /// The column's data type as a DataTable accepts it: Nullable&lt;T&gt; becomes T.
        /// </summary>
        public static Type GetSafeType(DataSourceColumn column)
        {
            Type type = column.GetDataType();
            // For example int? becomes int, while a non-nullable type such as string is returned
            // unchanged.
            return Nullable.GetUnderlyingType(type) ?? type;
        }

        /// <summary>
        /// "a=1;b=2" with ';' and '=' gives { a: 1, b: 2 }. Keys are case-insensitive, a pair without
        /// the value separator gets an empty value, and a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> StringToDic(string text, char pairSeparator, char valueSeparator)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // RemoveEmptyEntries drops empty pairs, so "a=1;;b=2;" still yields two entries.
            foreach (string pair in text.Split(new[] { pairSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first separator splits, so "a=b=c" gives key "a" with value "b=c".
                int index = pair.IndexOf(valueSeparator);
                string key = (index < 0 ? pair : pair.Substring(0, index)).Trim();
                // Keys that are blank after trimming, as in "=5", are skipped.
                if (key.Length > 0)
                    result[key] = index < 0 ? string.Empty : pair.Substring(index + 1).Trim();
            }
            return result;
        }

        /// <summary>
        /// "1.2.3" (major, minor, build), or "1.2.3.4" with the revision when withRevision is set.
        /// </summary>
        public static string GetVersionStr(Version version, bool withRevision)
        {
            // Version.ToString(n) throws ArgumentException when the version defines fewer than n
            // parts, as with new Version(1, 2) asked for three.
            return version.ToString(withRevision ? 4 : 3);
        }
        #endregion
    }
}
