/*
 * Tests the view commands through CommandFixture: zooming in, out, to the selection and to the
 * full extent; the length measure and its cursor tip; panning with the middle button on an
 * unfocused canvas; and the WMS feature info tool after a right click. Each test resolves its
 * commands from the container, starts them with Run and drives them with map clicks or with mouse
 * events raised on the canvas by reflection. MeasureLength subclasses the length tool only to
 * expose its protected cursor tip.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tests.DinaMap;
using Tests.RasterSources;
using ZenlaVo.Common.AsyncHelper;
using ZenlaVo.Common.DinaMap.WinForms.Commands.View;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Image.StdRemoteWmsSource;
using ZenlaVo.Common.Net;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using Xunit;

namespace Tests.Commands
{
    public class ViewCommandTests
    {
        /// <summary>The length tool with the tip it draws beside the cursor made readable.</summary>
        public class MeasureLength : CommandMeasureLength
        {
            public MeasureLength(ZenlaVo.Common.DinaMap.Interfaces.IFramework framework) : base(framework) { }
            /// <summary>
            /// CursorTip is protected, so this property lets the test read it.
            /// </summary>
            public string Tip { get { return CursorTip; } }
        }

        [Fact]
        public void ZoomInOutToTheSelectionAndToTheFullExtent()
        {
            using (var f = new CommandFixture())
            {
                var zoomIn = f.Command<CommandZoomIn>();
                var zoomOut = f.Command<CommandZoomOut>();
                var toSelection = f.Command<CommandZoomToSelection>();
                var fullExtent = f.Command<CommandZoomToFullExtension>();
                // The asserts below expect one square whose box is 200,100,210,110 and the layer's
                // full box to be 0,0,210,110.
                var layer = f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0), new DoublePoint(200, 100));
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                f.Map.Document.SelectedVectorLayer = layer;
                var trf = f.Map.Document.SelectedVisualization.Trf;
                // Read before any zoom, as the reference for the factors checked below.
                double width = trf.VectorBox.Width;

                f.Run(zoomIn);
                f.Click(40, 20);
                // One zoom-in click halves the width (to 6 decimals) and keeps the clicked point
                // in view.
                Assert.Equal(width / 2, trf.VectorBox.Width, 6);
                Assert.True(trf.VectorBox.Contains(new DoublePoint(40, 20)));

                f.Run(zoomOut);
                f.Click(40, 20);
                Assert.Equal(width, trf.VectorBox.Width, 6);

                // Selects only the squares whose box starts at x 200.
                layer.Selection.AddRange(layer.GetAllGeometries(MapFixture.Srid).Where(e => e.Shape.Box.XMin == 200).ToList(), true);
                f.Run(toSelection);
                Assert.True(trf.VectorBox.Contains(new DoubleBox(200, 100, 210, 110)));
                Assert.False(trf.VectorBox.Contains(new DoublePoint(5, 5)));

                f.Run(fullExtent);
                Assert.True(trf.VectorBox.Contains(new DoubleBox(0, 0, 210, 110)));
                // The full extent fits the layer without zooming out to twice its width.
                Assert.True(trf.VectorBox.Width < 2 * 210);
            }
        }

        [Fact]
        public void TheLengthToolMeasuresTheDigitizedLine()
        {
            using (var f = new CommandFixture())
            {
                // The subclass is registered and resolved like any other command, so it gets the
                // framework from the container.
                var measure = f.Command<MeasureLength>();
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                var trf = f.Map.Document.SelectedVisualization.Trf;

                f.Run(measure);
                f.Click(0, 0);
                f.Click(30, 40);
                // The second click on (30, 40) repeats the last point.
                f.Click(30, 40);

                // The clicked pixels' map points, measured by the geometry library.
                var line = new DoubleLine(MapFixture.Srid, new[] { new DoublePoint(0, 0), new DoublePoint(30, 40) }
                    .Select(p => trf.ViewerToVector(trf.VectorToViewer(p, MapFixture.Srid))));
                double length = f.Map.Resolve<IGeometryLibrary>().Perimeter(line);
                Assert.InRange(length, 49, 51);
                // N2 follows the current culture on both sides, so the tip and the expected text
                // format the number the same way.
                Assert.Equal(length.ToString("N2") + " m", measure.Tip);
            }
        }

        [Fact]
        public void AMiddleButtonPressOnTheUnfocusedCanvasStartsPanning()
        {
            using (var f = new CommandFixture())
            {
                // Resolving the command registers it with the command manager. The test runs
                // nothing else.
                f.Command<CommandZoomByWheel>();
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                // The canvas must not have focus, as the test name requires.
                Assert.False(f.Viewer.Canvas.Focused);

                // The canvas is a panel on the form, as the viewer's canvas is in the program.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(f.Viewer.Canvas, new object[] { new MouseEventArgs(MouseButtons.Middle, 1, 100, 100, 0) });
                // The pan cursor shows that the press started panning without focusing the canvas
                // first.
                Assert.Equal(Cursors.NoMove2D, f.Viewer.Canvas.Cursor);
            }
        }

        [Fact]
        public void ARightClickLeavesTheWmsInfoToolReadyForTheQueryableLayer()
        {
            // One queryable layer, orto, under a root layer in the same CRS as the views.
            const string capabilities =
                "<WMS_Capabilities version=\"1.3.0\" xmlns=\"http://www.opengis.net/wms\"><Service><Name>WMS</Name></Service>" +
                "<Capability><Request><GetMap><Format>image/png</Format></GetMap></Request><Layer><Title>Raiz</Title><CRS>EPSG:25830</CRS>" +
                "<Layer queryable=\"1\"><Name>orto</Name><Title>Ortofoto</Title></Layer></Layer></Capability></WMS_Capabilities>";
            // The server sends the same capabilities for every request.
            using (var server = new LocalHttpServer(uri => LocalHttpServer.Text("text/xml", capabilities)))
            using (var f = new CommandFixture())
            {
                var info = new CommandWmsGetFeatureInfo(f.Viewer.Framework, new AsyncCaller<IWmsFeatureInfo, WmsGetFeatureInfoArgs>());
                var provider = new WmsProvider(null, new StdHttpWebRequestFactory(null), new GeoTrfFactory(), f.Map.Logger, f.Map.Container);
                provider.Url = new Uri(server.BaseUrl + "wms");
                // Opening reads the capabilities from the local server.
                Assert.True(provider.Open());
                var raster = f.Map.Document.CreateRasterLayer(provider, "Ortofoto", "");
                f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50));
                var view = f.Map.Document.SelectedVisualization;
                // The tool is enabled only while a raster layer is the selected element.
                view.SelectedVisualElement = view.SearchRasterLayer(raster);
                Assert.True(info.Enabled);

                f.Run(info);
                var rightClick = new MouseEventArgs(MouseButtons.Right, 1, 100, 100, 0);
                // Down then up with the right button, as one right click.
                foreach (string method in new[] { "OnMouseDown", "OnMouseUp" })
                    typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f.Viewer.Canvas, new object[] { rightClick });

                // The layer chosen again in the legend: the tool still asks the server on a left click.
                view.SelectedVisualElement = null;
                view.SelectedVisualElement = view.SearchRasterLayer(raster);
                Assert.True(info.Enabled);
            }
        }
    }
}
