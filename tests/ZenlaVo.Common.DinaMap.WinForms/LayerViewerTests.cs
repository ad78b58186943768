/*
 * Checks the layer viewer by sampling canvas pixels and recording threads. A 10 by 10 square layer
 * is painted with its line colour, a colour set through the settings UI shows up in the repaint, a
 * refresh started on another thread updates the extent on the test's thread, and disposing the
 * viewer ends its painter thread. LeftSide maps a point on the square's edge to canvas pixels, and
 * WaitForColor waits until that pixel turns the expected colour.
 */
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Tests.DinaMap;
using ZenlaVo.Common.DinaMap.LayerReaders;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Viewer;
using Xunit;

namespace Tests.DinaMapWinForms
{
    public class LayerViewerTests
    {
        /// <summary>
        /// Where the left side of the square at (0, 0) lands on the canvas.
        /// </summary>
        private static Point LeftSide(ViewerFixture fixture)
        {
            // 0, 5 is the midpoint of the left edge of the square that spans 0 to 10.
            var p = fixture.Viewer.Visualization.Trf.VectorToViewer(new DoublePoint(0, 5), MapFixture.Srid);
            return new Point(p.X, p.Y);
        }

        [Fact]
        public void TheViewerPaintsAVectorLayerWithItsLineColour()
        {
            using (var fixture = new ViewerFixture())
            {
                fixture.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var viewer = fixture.ShowView(new DoubleBox(-10, -10, 20, 20));
                var line = viewer.Visualization.VectorLayers.VisibleVisualVectorLayers[0].Settings.LineSettings;
                line.Color = "Red";
                // A 5-pixel line covers the sampled pixel even when the projection rounds it by
                // one pixel.
                line.Width = 5;

                viewer.Refresh(true);

                Assert.True(fixture.WaitForColor(LeftSide(fixture), Color.Red));
                // Pixel 2, 2 is near the canvas corner, outside the square, so it must stay the
                // white background.
                Assert.True(fixture.WaitForColor(new Point(2, 2), Color.White));
            }
        }

        [Fact]
        public void TheLayerSettingsUIChangesTheLineColourTheViewRepaintsWith()
        {
            using (var fixture = new ViewerFixture())
            {
                fixture.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var viewer = fixture.ShowView(new DoubleBox(-10, -10, 20, 20));
                var visualLayer = viewer.Visualization.VectorLayers.VisibleVisualVectorLayers[0];
                visualLayer.Settings.LineSettings.Width = 5;
                viewer.Refresh(true);

                using (var settingsUI = new VisualVectorLayerSettingsUI(visualLayer))
                    settingsUI.LineColor = Color.Blue;
                viewer.RefreshVectorLayers();

                Assert.Equal("Blue", visualLayer.Settings.LineSettings.Color);
                Assert.True(fixture.WaitForColor(LeftSide(fixture), Color.Blue));
            }
        }

        [Fact]
        public void AViewerRefreshedFromAProvidersThreadTakesItsExtensionOnTheCanvasThread()
        {
            using (var fixture = new ViewerFixture())
            {
                fixture.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var view = fixture.Map.Document.CreateVisualization();
                // The viewer is built directly, without ShowView, so its extent is still unset
                // when the refresh arrives from another thread.
                fixture.Viewer = new LayerViewer(fixture.Commands, fixture.Framework, fixture.Canvas, view, fixture.Map.Resolve<ILayerReaderManager>());
                var viewers = new ViewerCollection();
                viewers.AddViewer(fixture.Viewer);
                Thread extensionThread = null;
                fixture.Map.Document.VisualizationExtensionChanged += delegate { extensionThread = Thread.CurrentThread; };

                // As the WMS provider does once its capabilities are read on its own thread.
                var provider = new Thread(() => viewers.Refresh(true));
                provider.Start();
                provider.Join();
                var watch = Stopwatch.StartNew();
                // The extent change is carried to the canvas thread, so messages are pumped until
                // the handler has run or 10 seconds pass.
                while (extensionThread == null && watch.ElapsedMilliseconds < 10000)
                    Application.DoEvents();

                Assert.Same(Thread.CurrentThread, extensionThread);
                // The refresh must also leave the view with an extent.
                Assert.NotNull(view.CurrentExtension);
            }
        }

        [Fact]
        public void DisposingTheViewerEndsItsPainterThread()
        {
            using (var fixture = new ViewerFixture())
            {
                fixture.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var viewer = fixture.ShowView(new DoubleBox(-10, -10, 20, 20));
                Thread painterThread = null;
                // The painter thread is recorded when painting starts; the white pixel below
                // confirms that a paint has run and the thread was set.
                viewer.Painter.BeginPaint += delegate { painterThread = Thread.CurrentThread; };
                viewer.Refresh(true);
                Assert.True(fixture.WaitForColor(new Point(2, 2), Color.White));

                viewer.Dispose();
                fixture.Viewer = null;

                // The thread must already be finished when Dispose returns, so Dispose has to wait
                // for it to end.
                Assert.False(painterThread.IsAlive);
            }
        }
    }
}
