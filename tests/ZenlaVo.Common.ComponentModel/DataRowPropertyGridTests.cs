/*
 * Checks that `DataRowPropertyGrid` shows a row's columns, under the labels and categories given
 * by `ColumnInfo`. A column's division factor scales the shown value down and scales edits back
 * up. A column not made writable keeps its value when set.
 */
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenlaVo.Common.ComponentModel;

namespace Tests.ComponentModel
{
    public class DataRowPropertyGridTests
    {
        [Fact]
        public void GridReadsAndWritesTheRowThroughThePropertyBag()
        {
            DataTable table = new DataTable();
            table.Columns.Add("AREA", typeof(double));
            table.Columns.Add("NOMBRE", typeof(string));
            DataRow row = table.Rows.Add(1500.0, "Parcela");
            // Each ColumnInfo names the row column, the label shown and the category it is grouped
            // under.
            ArrayList columns = new ArrayList
            {
                new ColumnInfo("AREA", "Superficie", "Datos") { Format = "0.00", DivisionFactor = 1000, ReadOnly = false },
                new ColumnInfo("NOMBRE", "Nombre", "Datos"),
            };
            using (Form form = new Form())
            {
                DataRowPropertyGrid grid = new DataRowPropertyGrid { Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                form.Show();
                grid.SetSource(row, columns);

                // Climbs from the selected item to the root so every item can be searched.
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null) root = root.Parent;
                // The root's children are the categories; their children are the properties, so
                // two levels are flattened.
                GridItem[] items = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).ToArray();
                GridItem area = items.Single(i => i.Label == "Superficie");
                GridItem name = items.Single(i => i.Label == "Nombre");
                // 1500 divided by the factor 1000 gives 1.5.
                Assert.Equal(1.5, area.Value);
                Assert.Equal("Parcela", name.Value);

                // Edits are scaled back by the division factor; a read-only column keeps its value.
                area.PropertyDescriptor.SetValue(grid.SelectedObject, 2.5);
                name.PropertyDescriptor.SetValue(grid.SelectedObject, "Otra");
                // 2.5 times 1000 is written back as 2500.
                Assert.Equal(2500.0, row["AREA"]);
                Assert.Equal("Parcela", row["NOMBRE"]);
                // Read back, the stored 2500 is shown divided again as 2.5.
                Assert.Equal(2.5, area.PropertyDescriptor.GetValue(grid.SelectedObject));
            }
        }
    }
}
