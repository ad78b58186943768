/*
 * Shows the vertices of one selected geometry in a list, above labels for the entity ID and SRID.
 * The list has a row number, X and Y, plus a Z column when any point has one. Filling takes the
 * first entity, reduces a multi-geometry to its first part and reads its points. The rows can be
 * copied to the clipboard as tab-separated text together with CSV, through the context menu or
 * Ctrl+C. A close by the user only hides the form, so the same instance can be shown again.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    using ZenlaVo.Common.DinaMap.WinForms.Commands.View.Properties;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.WinControls;

    using ListViewItem = System.Windows.Forms.ListViewItem;

    using TypesHelpers = ZenlaVo.Common.Types.Helpers;

    public partial class FormInfoCoordinates : Form
    {
        /// <summary>
        /// Digits after the decimal point in shown coordinates; DecimalFormat becomes "F2" from it.
        /// </summary>
        private const int DecimalPrecision = 2;
        private static readonly string DecimalFormat = "F" + DecimalPrecision;

        public FormInfoCoordinates()
        {
            this.InitializeComponent();

            this.formSettingsWriter.Parent = this;
            // Hooks the background worker so the argument given to RunWorkerAsync reaches the
            // DoWork overload below.
            this.backgroundWorker.DoWork += this.DoWork;

            TypesHelpers.Translate(this);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            // Closes for any other reason, such as application exit or the owner closing, go ahead
            // normally.
            if (e.CloseReason != CloseReason.UserClosing) return;

            // A user close is cancelled and the form only hidden, so the instance keeps its
            // contents.
            e.Cancel = true;
            this.Visible = false;
        }

        public void SetGeometries(IList<IGeometryEntity> entities)
        {
            // Null or empty input clears the ID label and the list and returns early, which also
            // keeps GetGeometry's First() from running on an empty list.
            if (entities == null || entities.Count == 0)
            {
                this.lblId.ResetText();
                this.lvCoordinates.Items.Clear();
                return;
            }

            // Runs on the calling thread, not through the background worker.
            this.DoWork(entities);
        }

        private void RunWorker(IList<IGeometryEntity> entities)
        {
            // Polls every 100 ms until an earlier run finishes, because RunWorkerAsync on a busy
            // worker throws; the calling thread is blocked meanwhile.
            while (this.backgroundWorker.IsBusy)
            {
                Thread.Sleep(100);
            }

            this.backgroundWorker.RunWorkerAsync(entities);
        }

        private void DoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // BackgroundWorker use, by convention, an Argument of doWorkEventArgs object,
            // which is used to pass data to DoWork method.
            var entities = (IList<IGeometryEntity>)doWorkEventArgs.Argument;
            this.DoWork(entities);
        }

        private void DoWork(IEnumerable<IGeometryEntity> entities)
        {
            long id;
            int srid;
            IEnumerable<DoublePoint> points = GetPoints(entities, out id, out srid);

            Util.SetText(this.lblId, id.ToString());
            // Shows the numeric SRID followed by the Srid enum's name for it; a value the enum
            // doesn't define prints as its number twice.
            string text = string.Format("{0} ({1})", srid, (Srid)srid);
            Util.SetText(this.lblSrid, text);

            this.ShowPoints(points);
        }

        private void ShowPoints(IEnumerable<DoublePoint> points)
        {
            // Builds every row before touching the list; this Select overload passes each point's
            // zero-based index to GetItem.
            ListViewItem[] items = points.Select(GetItem).ToArray();

            this.SuspendLayout();
            this.lvCoordinates.Items.Clear();

            // A single point with Z is enough to show the Z column.
            bool hasZ = points.Any(p => p.HasZ);
            this.PrepareView(hasZ);

            this.lvCoordinates.Items.AddRange(items);
            this.ResumeLayout();
        }

        private void PrepareView(bool hasZ)
        {
            ListView.ColumnHeaderCollection columns = this.lvCoordinates.Columns;
            if (hasZ)
            {
                // Columns.Add appends, so Z always lands after X and Y; the Contains check keeps
                // it from being added twice when consecutive geometries both have Z.
                if (!columns.Contains(this.columnHeaderZ))
                {
                    columns.Add(this.columnHeaderZ);
                }
            }
            else
            {
                // Without Z the column is removed, so the copied header row holds only X and Y.
                columns.Remove(this.columnHeaderZ);
            }
        }

        private static ListViewItem GetItem(DoublePoint p, int i)
        {
            // The first cell is the one-based row number, e.g. index 0 becomes "1".
            var item = new ListViewItem((i + 1).ToString());
            // The point's text, rounded to DecimalPrecision, is split on spaces and each piece
            // becomes a following cell, in X, Y, Z column order.
            string[] strings = p.AsText(DecimalPrecision, DecimalFormat).Split(' ');
            item.SubItems.AddRange(strings);
            return item;
        }

        private static IEnumerable<DoublePoint> GetPoints(IEnumerable<IGeometryEntity> entities, out long id, out int srid)
        {
            IGeometryShape geometry = GetGeometry(entities, out id);
            srid = geometry.SRID;
            return geometry.GetPoints();
        }

        private static IGeometryShape GetGeometry(IEnumerable<IGeometryEntity> entities, out long id)
        {
            // Only the first entity is shown, so entities must hold at least one item, which
            // SetGeometries checks.
            IGeometryEntity entity = entities.First();
            id = entity.ID;
            IGeometryShape geometry = entity.Shape;
            // For a multi-geometry only its first part's points are listed, while the ID still
            // comes from the entity.
            if (TypesHelpers.IsMulti(geometry.Type))
            {
                geometry = geometry.GetShapes().First();
            }

            return geometry;
        }

        private void KeyPressed(object sender, KeyPressEventArgs e)
        {
            if(e.Handled) return;

            var modifierKeys = ModifierKeys;
            // Requires Control alone, so Ctrl+Shift+C is ignored; the form's key preview lets this
            // run while the list has focus.
            if (modifierKeys != Keys.Control) return;

            // Ctrl+C arrives as the ETX control character.
            if (e.KeyChar == (char)3)
            {
                this.CopyData();
                e.Handled = true;
            }
        }

        private void CopyData()
        {
            // Header row first, then one row per list item; both clipboard formats come from this
            // same data.
            IEnumerable<List<string>> data = this.GetData();

            string text = GetText(data);
            string csv = GetCsv(data);

            var dataObject = new DataObject();
            // Both formats go into one DataObject, so a pasting application takes whichever it
            // accepts.
            dataObject.SetText(text);
            dataObject.SetData(DataFormats.CommaSeparatedValue, csv);
            Clipboard.SetDataObject(dataObject);
        }

        private IEnumerable<List<string>> GetData()
        {
            // Skips the "#" column so the headers line up with the cells GetData(item) returns,
            // e.g. "X","Y" or "X","Y","Z".
            var headers = this.lvCoordinates.Columns.Cast<ColumnHeader>()
                .Skip(1)
                .Select(c => c.Text)
                .ToList();
            // Capacity is the item count plus one for the header row, which is always first.
            var lines = new List<List<string>>(this.lvCoordinates.Items.Count + 1) { headers };

            IEnumerable<List<string>> items = this.lvCoordinates.Items.Cast<ListViewItem>().Select(GetData);
            lines.AddRange(items);

            return lines;
        }

        private static List<string> GetData(ListViewItem item)
        {
            // Skips the row-number cell, keeping only the coordinate texts.
            return item.SubItems.Cast<ListViewItem.ListViewSubItem>()
                .Skip(1)
                .Select(subItem => subItem.Text)
                .ToList();
        }

        private static string GetText(IEnumerable<List<string>> data)
        {
            return GetText(data, "\t");
        }

        private static string GetCsv(IEnumerable<List<string>> data)
        {
            return GetText(data, ",");
        }

        private static string GetText(IEnumerable<List<string>> data, string separator)
        {
            // Cells are joined with the separator and rows with Environment.NewLine, e.g.
            // [["X","Y"],["1.00","2.00"]] with "," gives "X,Y" then "1.00,2.00" on the next line,
            // with no trailing newline.
            IEnumerable<string> text = data.Select(s => string.Join(separator, s));
            return string.Join(Environment.NewLine, text);
        }

        private void Copy(object sender, EventArgs e)
        {
            // Context-menu handler that runs the same copy as the Ctrl+C key path.
            this.CopyData();
        }
    }
}
