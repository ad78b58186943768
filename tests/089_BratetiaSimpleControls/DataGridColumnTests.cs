using System;
using System.Data;
using System.Windows.Forms;
using Bratetia.SimpleControls;
using Xunit;

namespace Tests.SimpleControlsTests
{
    public class DataGridColumnTests
    {
        static void InGrid(DataTable table, DataGridColumnStyle column, Action<DataGrid> act)
        {
            table.TableName = "T";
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
                column.GetDateTimePicker.Value = new DateTime(2021, 3, 4);
                grid.CurrentCell = new DataGridCell(0, 0);
                Assert.Equal(new DateTime(2021, 3, 4), table.Rows[1][0]);

                grid.ReadOnly = true;
                grid.CurrentCell = new DataGridCell(1, 0);
                Assert.False(column.GetDateTimePicker.Enabled);
            });
        }
    }
}
