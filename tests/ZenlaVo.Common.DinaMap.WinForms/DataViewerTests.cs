/*
 * Drives ControlDataViewer's grid context menu with a writable DataSourceTable shown over a
 * squares layer. Each test raises the grid's protected OnCellContextMenuStripNeeded by reflection
 * on the last column of row 0, as a right-click does. The first test checks that a read-only layer
 * makes the grid read-only and gets no menu. The second sets a cell, selects it and clicks the
 * menu item containing NULL. The cell must keep its value, since its column is no attribute of the
 * layer.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tests.DinaMap;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types.Geometry;
using Xunit;

namespace Tests.DinaMapWinForms
{
    public class DataViewerTests
    {
        [Fact]
        public void AReadOnlyLayerGetsNoBulkEditMenuFromAWritableQuery()
        {
            using (var f = new ViewerFixture())
            {
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                // The layer is read-only while the query says writable, so the grid's state must
                // come from the layer.
                layer.Metadata.ReadOnly = true;
                var query = new DataSourceTable { ReadOnly = false };
                query.AddColumn("NOMBRE");
                var viewer = new ControlDataViewer { Document = f.Map.Document, Framework = f.Framework };
                f.Form.Controls.Add(viewer);
                viewer.ConfigureLayer(query, layer);

                // As the grid asks for a cell's menu when the user right-clicks it.
                var grid = viewer.Controls.OfType<DataGridView>().Single();
                // The event args start with no menu, so a null after the call means the viewer
                // supplied none.
                var e = new DataGridViewCellContextMenuStripNeededEventArgs(grid.Columns.Count - 1, 0);
                typeof(DataGridView).GetMethod("OnCellContextMenuStripNeeded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { e });

                Assert.True(grid.ReadOnly);
                Assert.Null(e.ContextMenuStrip);
            }
        }

        [Fact]
        public void BulkAssignLeavesACellWhoseColumnIsNoAttributeOfTheLayer()
        {
            using (var f = new ViewerFixture())
            {
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var query = new DataSourceTable { ReadOnly = false };
                // NOTA is added only to the query; the layer is created without setting any
                // attributes.
                query.AddColumn("NOTA");
                var viewer = new ControlDataViewer { Document = f.Map.Document, Framework = f.Framework };
                f.Form.Controls.Add(viewer);
                viewer.ConfigureLayer(query, layer);
                // The row is bound to the layer's one square; Single throws if the layer holds any
                // other number of geometries.
                var row = new DataSourceRow(query) { Entity = layer.GetAllGeometries(MapFixture.Srid).Single() };
                row[0] = "Vieja";
                viewer.SetData(new[] { row });

                // As the user selects the cell, right-clicks it and asks for NULL in the selected cells.
                var grid = viewer.Controls.OfType<DataGridView>().Single();
                var cell = grid.Rows[0].Cells[grid.Columns.Count - 1];
                cell.Selected = true;
                var e = new DataGridViewCellContextMenuStripNeededEventArgs(grid.Columns.Count - 1, 0);
                typeof(DataGridView).GetMethod("OnCellContextMenuStripNeeded", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { e });
                // Single throws unless exactly one menu item mentions NULL, so the menu must offer
                // it once.
                e.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text.Contains("NULL")).PerformClick();

                Assert.Equal("Vieja", cell.Value);
            }
        }
    }
}
