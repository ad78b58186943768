/*
 * Tests the editing columns of the WinForms data grid: a proxied text box column and a date picker
 * column. Each test binds a two-row table to a grid on a shown form through the `InGrid` helper.
 * Each then moves the current cell to show that merely visiting a row writes nothing, while an
 * edit is stored when the cell is left. It also shows that a read-only grid disables the picker.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Bratetia.SimpleControls;
using Xunit;

namespace Tests.SimpleControlsTests
{
    public class DataGridColumnTests
    {
        /// <summary>
        /// Writes straight into the bound row view and returns values unchanged, so the tests see
        /// only what the column itself stores.
        /// </summary>
        class Proxy : IDataGridProxy
        {
            public void SetValue(string columna, object valor, DataGridColumnStyle cs, CurrencyManager cm, int rownum)
            { ((DataRowView)cm.List[rownum])[columna] = valor; }
            public object GetValue(string columna, int rownum, object valor, DataGrid dg, DataGridTextBoxProxyColumn textBox)
            { return valor; }
        }

        /// <summary>
        /// The table name is set to "T" so that the table style's mapping name matches it, and the
        /// column maps to the table's first column.
        /// </summary>
        static void InGrid(DataTable table, DataGridColumnStyle column, Action<DataGrid> act)
        {
            table.TableName = "T";
            // All rows start Unchanged, so any write made by just visiting a cell shows up in
            // RowState.
            table.AcceptChanges();
            using (Form form = new Form())
            {
                DataGrid grid = new DataGrid { Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                form.Show();
                grid.DataSource = table;
                DataGridTableStyle style = new DataGridTableStyle { MappingName = "T" };
                column.MappingName = table.Columns[0].ColumnName;
                style.GridColumnStyles.Add(column);
                grid.TableStyles.Add(style);
                act(grid);
            }
        }

        [Fact]
        public void TypedTextIsStoredAndAVisitStoresNothing()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Nombre", typeof(string));
            table.Rows.Add("a"); table.Rows.Add("b");
            InGrid(table, new DataGridTextBoxProxyColumn(new Proxy(), null, "Nombre") { ReadOnly = false }, grid =>
            {
                // Entering row 0 and leaving it without typing must leave that row untouched.
                grid.CurrentCell = new DataGridCell(0, 0);
                grid.CurrentCell = new DataGridCell(1, 0);
                Assert.Equal(DataRowState.Unchanged, table.Rows[0].RowState);
                // The editing text box is taken as the grid's last child control, the one shown
                // for the current cell of row 1.
                grid.Controls[grid.Controls.Count - 1].Text = "Parcela";
                // Leaving the cell commits the typed text into row 1.
                grid.CurrentCell = new DataGridCell(0, 0);
                Assert.Equal("Parcela", table.Rows[1][0]);
            });
        }

        [Fact]
        public void ChangedDateIsStoredAndAReadOnlyGridLocksThePicker()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Fecha", typeof(DateTime));
            table.Rows.Add(new DateTime(2020, 1, 2)); table.Rows.Add(new DateTime(2020, 5, 6));
            DataGridDateTimePickerColumn column = new DataGridDateTimePickerColumn(DateTimePickerFormat.Short, null, false);
            InGrid(table, column, grid =>
            {
                grid.CurrentCell = new DataGridCell(0, 0);
                grid.CurrentCell = new DataGridCell(1, 0);
                Assert.Equal(DataRowState.Unchanged, table.Rows[0].RowState);
                // The value is changed through the picker itself, as a user would, and is
                // committed when the cell is left.
                column.GetDateTimePicker.Value = new DateTime(2021, 3, 4);
                grid.CurrentCell = new DataGridCell(0, 0);
                Assert.Equal(new DateTime(2021, 3, 4), table.Rows[1][0]);

                // With the whole grid read-only, entering a cell must leave the picker disabled.
                grid.ReadOnly = true;
                grid.CurrentCell = new DataGridCell(1, 0);
                Assert.False(column.GetDateTimePicker.Enabled);
            });
        }
    }
}
