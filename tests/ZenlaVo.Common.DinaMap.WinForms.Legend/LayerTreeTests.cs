/*
 * Drives the docked layer legend of a live viewer through its TreeViewAdv, reaching the tree's
 * protected mouse handlers by reflection as a user's clicks would. The first test draws two square
 * layers, shows the legend and clicks along one layer's row until that layer is hidden. It then
 * checks the layer, its node state and the pixels of the redrawn view. The second test adds a
 * dated link under a temporal layer, selects its node and runs the change-date handler with a
 * dialog stub that returns null. The link must keep its date. ShowLegend is called only after the
 * view is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Aga.Controls.Tree;
using Tests.DinaMap;
using Tests.DinaMapWinForms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.Legend;
using ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda;
using ZenlaVo.Common.Types.Geometry;
using Xunit;

namespace Tests.Legend
{
    public class LayerTreeTests
    {
        /// <summary>
        /// An element editor that reports itself never visible and ignores every call, handed to
        /// the legend in place of a real one.
        /// </summary>
        private class Editor : IVisualElementEditor
        {
            public bool Visible { get { return false; } }
            public void ShowEditor() { }
            public void HideEditor() { }
            public void Edit(VisualElement element) { }
            public void UnloadElement() { }
        }

        /// <summary>The date dialog, closed with Cancel.</summary>
        private class CancelledDate : ISelectDate
        {
            /// <summary>
            /// Null is what the stub returns in place of a chosen date, as when the dialog is
            /// closed with Cancel.
            /// </summary>
            public DateTime? SelectDate(DateTime? date) { return null; }
        }

        /// <summary>
        /// Only the document, the editor, GeometryEdit, the date dialog and the framework are
        /// passed to the form; every other collaborator is null. Show and DoEvents let the form
        /// create and lay out its controls before a test reads them.
        /// </summary>
        private static FormDockedLayerConfigurator ShowLegend(ViewerFixture f, ISelectDate selectDate = null)
        {
            var legend = new FormDockedLayerConfigurator(f.Map.Document, null, null, null, null, null, null,
                new Editor(), null, null, null, null, null, f.Map.Resolve<GeometryEdit>(), selectDate, f.Framework);
            legend.Show();
            Application.DoEvents();
            return legend;
        }

        /// <summary>
        /// Pre-order walk: each child comes before its own descendants. The parent itself is never
        /// included, so a node without children yields an empty sequence.
        /// </summary>
        private static IEnumerable<TreeNodeAdv> Nodes(TreeNodeAdv parent)
        {
            return parent.Children.SelectMany(n => new[] { n }.Concat(Nodes(n)));
        }

        /// <summary>
        /// OnMouseDown and OnMouseUp are protected on Control, so reflection calls them on the tree
        /// with a single left-button click at (x, y) in tree coordinates. The tree's own overrides
        /// handle it.
        /// </summary>
        private static void Mouse(TreeViewAdv tree, string method, int x, int y)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>
        /// Clicks along the element's row, as the user looking for its check box, until it is
        /// hidden.
        /// </summary>
        private static void Untick(TreeViewAdv tree, VisualElement element)
        {
            // Presses near the right edge of each pixel row from the top until one selects the
            // element's node. First throws if no row does. The y found is the top of that row, so
            // row + 2 lies inside it.
            int row = Enumerable.Range(0, tree.Height).First(y => { Mouse(tree, "OnMouseDown", tree.Width - 5, y); return tree.SelectedNode != null && ((LayerTreeNode)tree.SelectedNode.Tag).Element == element; });
            // Steps 3 pixels at a time across the row and stops once the element is hidden, so the
            // check box is hit without knowing where it is drawn.
            for (int x = 0; x < tree.Width && element.Visible; x += 3)
            {
                Mouse(tree, "OnMouseDown", x, row + 2);
                Mouse(tree, "OnMouseUp", x, row + 2);
            }
        }

        [Fact]
        public void TheTreeListsTheLayersAndUntickingOneHidesItFromTheView()
        {
            using (var f = new ViewerFixture())
            {
                // Squares of side 10 at (0,0)-(10,10) and (100,100)-(110,110); the view box
                // (-10,-10)-(20,20) shows only the first.
                f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                f.Map.CreateSquaresLayer("Recintos", new DoublePoint(100, 100));
                var viewer = f.ShowView(new DoubleBox(-10, -10, 20, 20));
                var parcelas = viewer.Visualization.VectorLayers.VisibleVisualVectorLayers.First(l => l.Name == "Parcelas");
                // A red outline 5 wide makes a pixel on the square's edge stand out from the white
                // background.
                parcelas.Settings.LineSettings.Color = "Red";
                parcelas.Settings.LineSettings.Width = 5;
                viewer.Refresh(true);
                // (0,5) is halfway up the left edge of the first square, turned into viewer
                // pixels.
                var side = viewer.Visualization.Trf.VectorToViewer(new DoublePoint(0, 5), MapFixture.Srid);
                var leftSide = new Point(side.X, side.Y);
                Assert.True(f.WaitForColor(leftSide, Color.Red));

                using (var legend = ShowLegend(f))
                {
                    var tree = legend.Controls.OfType<ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda.ControlLayerConfigurator>().Single().TreeView;
                    // Every node under the root; the visualization itself is listed as a node
                    // along with its layers.
                    var names = Nodes(tree.Root).Select(n => ((LayerTreeNode)n.Tag).Element.Name).ToList();
                    Assert.Contains(viewer.Visualization.Name, names);
                    Assert.Contains("Parcelas", names);
                    Assert.Contains("Recintos", names);

                    Untick(tree, parcelas);

                    Assert.False(parcelas.Visible);
                    // The node is found again through the layer's Tag, so its state is read from
                    // the tree after the clicks.
                    Assert.Equal(CheckState.Unchecked, ((LayerTreeNode)tree.FindNodeByTag(parcelas.Tag).Tag).VisibleState);
                    // Once the view redraws without the layer, the same pixel turns white.
                    Assert.True(f.WaitForColor(leftSide, Color.White));
                }
            }
        }

        [Fact]
        public void CancellingTheDateDialogOfALinkKeepsItsDate()
        {
            using (var f = new ViewerFixture())
            {
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                layer.Metadata.SupportsTemporality = true;
                f.ShowView(new DoubleBox(-10, -10, 20, 20));
                using (var legend = ShowLegend(f, new CancelledDate()))
                {
                    // The link is added after the legend is shown; DoEvents lets the form handle
                    // the change before the tree is searched.
                    var link = f.Map.Document.AddLinkToLayer(layer, new DateTime(2020, 5, 1));
                    Application.DoEvents();
                    var control = legend.Controls.OfType<ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda.ControlLayerConfigurator>().Single();
                    // The link's node is the one whose element is a vector layer over the link
                    // itself; a non-vector element gives null and is skipped.
                    control.TreeView.SelectedNode = Nodes(control.TreeView.Root).First(n => (((LayerTreeNode)n.Tag).Element as VisualVectorLayer)?.Layer == link);

                    // As the menu item "change the date" of the link does.
                    typeof(ZenlaVo.Common.DinaMap.WinForms.Legend.LeyendaSimple.ControlLayerConfigurator)
                        .GetMethod("OnChangeDateVectorLayer", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(control, new object[] { null, EventArgs.Empty });

                    // The handler ran with the dialog returning null, so the date set at creation
                    // is unchanged.
                    Assert.Equal(new DateTime(2020, 5, 1), link.Date);
                }
            }
        }
    }
}
