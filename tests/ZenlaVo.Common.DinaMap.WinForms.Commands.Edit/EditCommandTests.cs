/*
 * Drives the map-editing commands through a command fixture and checks what they leave in the
 * selected vector layer: fusion with undo and redo, a vetoed aggregation, an in-place buffer, a
 * split by a digitized line, the drawing painted while digitizing, and save. Each test builds one
 * or more 10 by 10 squares, opens a view over them, makes their layer the selected one, and then
 * runs the command with simulated clicks and keys. Most results are compared through Boxes, which
 * reduces every geometry to its bounding box.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Tests.DinaMap;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Edit;
using ZenlaVo.Common.Types.Geometry;
using Xunit;

namespace Tests.Commands
{
    public class EditCommandTests
    {
        /// <summary>
        /// The boxes of the selected layer's geometries, as "xmin ymin, xmax ymax" to the centimetre,
        /// in x order.
        /// </summary>
        private static string[] Boxes(CommandFixture f)
        {
            // Rounding to two decimals keeps the comparison exact after geometric operations, so a
            // split edge computed as 2.4999999 still prints as 2.5.
            return f.Map.Document.SelectedVectorLayer.GetAllGeometries(MapFixture.Srid)
                .Select(e => e.Shape.Box)
                .Select(b => new DoubleBox(Math.Round(b.XMin, 2), Math.Round(b.YMin, 2), Math.Round(b.XMax, 2), Math.Round(b.YMax, 2)).ToString())
                .OrderBy(b => b).ToArray();
        }

        [Fact]
        public void TwoSelectedPolygonsFuseAndTheFusionIsUndoneAndRedone()
        {
            using (var f = new CommandFixture())
            {
                var fusion = f.Command<CommandFussionGeometry>();
                var undo = f.Command<CommandUndo>();
                var redo = f.Command<CommandRedo>();
                // The two squares share the edge at x 10, so their fusion is one polygon whose box
                // is 0 0, 20 10.
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0), new DoublePoint(10, 0));
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                f.Map.Document.SelectedVectorLayer = layer;
                layer.Selection.AddRange(layer.GetAllGeometries(MapFixture.Srid), true);

                f.Run(fusion);
                Assert.Equal(new[] { "0 0, 20 10" }, Boxes(f));
                // Undo must bring back both original squares, and redo must remove them again in
                // favour of the fused one.
                f.Run(undo);
                Assert.Equal(new[] { "0 0, 10 10", "10 0, 20 10" }, Boxes(f));
                f.Run(redo);
                Assert.Equal(new[] { "0 0, 20 10" }, Boxes(f));
            }
        }

        [Fact]
        public void AVetoedAggregationLeavesBothEntitiesAsTheyWere()
        {
            using (var f = new CommandFixture())
            {
                var aggregate = f.Command<CommandAgregateMultiGeometry>();
                // Here the squares are 10 apart and do not touch: one spans 0 to 10 and the other
                // 20 to 30.
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0), new DoublePoint(20, 0));
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                f.Map.Document.SelectedVectorLayer = layer;
                var entities = layer.GetAllGeometries(MapFixture.Srid).OrderBy(e => e.Shape.Box.XMin).ToList();
                layer.Selection.Add(entities[0], true);
                // The second square takes part only through its first shape, index 0, selected as
                // a sub-geometry, while the first square is selected whole.
                var part = new SubGeometryEntity { Parent = entities[1], Shape = entities[1].Shape.GetShapes()[0], NumShape = 0 };
                layer.SelectionSubGeometries.AddSubGeometries(part);
                // Cancelling every UpdatingGeometries event vetoes the aggregation, so both boxes
                // must keep their original extent.
                f.Map.Document.UpdatingGeometries += (s, e) => e.Cancel = true;

                f.Run(aggregate);

                Assert.Equal("0 0, 10 10", layer.Selection[0].Shape.Box.ToString());
                Assert.Equal("20 0, 30 10", part.Parent.Shape.Box.ToString());
            }
        }

        [Fact]
        public void TheBufferOfTheSelectedPolygonReplacesIt()
        {
            using (var f = new CommandFixture())
            {
                var buffer = f.Command<CommandBuffer>();
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                f.Map.Document.SelectedVectorLayer = layer;
                layer.Selection.AddRange(layer.GetAllGeometries(MapFixture.Srid), true);
                var prefs = f.Map.Resolve<IPreferencesManager>().Preferences.Commands.Buffer;
                // With distance 1 and the original geometry modified in place, the square 0 0, 10
                // 10 becomes one polygon with box -1 -1, 11 11.
                prefs.Distance = 1;
                prefs.GeometryDestination = BufferGeometryDestination.ModifyOriginalGeometry;

                f.Run(buffer);
                // Run has already returned, so the configuration form must be shown without
                // blocking; the test finds it among the open forms and presses its button.
                var form = Application.OpenForms.OfType<FormBufferConfig>().Single();
                form.Controls.OfType<Button>().Single(b => b.Text == "Generar").PerformClick();
                form.Hide();

                Assert.Equal(new[] { "-1 -1, 11 11" }, Boxes(f));
            }
        }

        [Fact]
        public void ALineDigitizedAcrossTheSelectedPolygonSplitsIt()
        {
            using (var f = new CommandFixture())
            {
                var split = f.Command<CommandSplitGeometry>();
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                f.Map.Document.SelectedVectorLayer = layer;
                layer.Selection.AddRange(layer.GetAllGeometries(MapFixture.Srid), true);

                f.Run(split);
                // Both clicks lie outside the square, below and above it, so the digitized line
                // crosses it completely at x 2.5.
                f.Click(2.5, -5);
                f.Click(2.5, 15);
                // Return ends the line, which splits the square into the parts 0 to 2.5 and 2.5 to
                // 10.
                f.Key(Keys.Return);

                Assert.Equal(new[] { "0 0, 2.5 10", "2.5 0, 10 10" }, Boxes(f));
            }
        }

        [Fact]
        public void ADrawingIsPaintedWhileItIsDigitizedAndGoneOnceItIsCancelled()
        {
            using (var f = new CommandFixture())
            {
                var newGeometry = f.Command<CommandNewGeometry>();
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                f.Map.Document.SelectedVectorLayer = layer;
                // p is the viewer pixel of map point 50, 20, which is the middle of the first
                // digitized segment from 40, 20 to 60, 20 and lies outside the square.
                IntPoint p = f.Map.Document.SelectedVisualization.Trf.VectorToViewer(new DoublePoint(MapFixture.Srid, 50, 20), MapFixture.Srid);

                f.Run(newGeometry);
                f.Click(40, 20);
                f.Click(60, 20);
                f.Click(60, 40);
                // While digitizing is in progress the segment is drawn red; Escape cancels it, and
                // the same pixel must go back to the white background.
                Assert.True(f.Viewer.WaitForColor(new Point(p.X, p.Y), Color.Red));
                f.Key(Keys.Escape);
                Assert.True(f.Viewer.WaitForColor(new Point(p.X, p.Y), Color.White));
            }
        }

        [Fact]
        public void SaveStoresTheLayersAndClearsTheUndoHistory()
        {
            using (var f = new CommandFixture())
            {
                var save = f.Command<CommandSave>();
                var undo = f.Command<CommandUndo>();
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                // Creating the layer already counts as an edit, so before saving the layer is
                // modified and undo is available.
                Assert.True(layer.IsModified());
                Assert.True(undo.Enabled);

                f.Run(save);

                // After saving, the layer is no longer modified and the undo history has been
                // cleared.
                Assert.False(layer.IsModified());
                Assert.False(undo.Enabled);
            }
        }
    }
}
