/*
 * Tests zooming on MapFixture views, whose viewer is 800 x 600 pixels. The extensions used are the
 * same size, so one pixel is one map unit. Zoom.linearZoom at the centre pixel (400, 300) with -1
 * halves the extension around it, and with 1 doubles it. A local CommandManager with a redraw that
 * does nothing lets the zoom undo and redo commands run without a painter. Other cases cover a
 * view moved into a new group, a refused tiny extension, and FastTransformation against the exact
 * projector.
 */
using ZenlaVo.Common.DinaMap.Commands.View;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using Xunit;

namespace Tests.DinaMap
{
    public class ZoomTests
    {
        private class CommandManager : CommandManagerBase
        {
            /// <summary>
            /// Uses the library's DefaultDataSourceManager and a status sink that drops messages.
            /// </summary>
            public CommandManager(Document document) : base(document, new DefaultDataSourceManager(), new Status()) { }
            public override void RedrawCurrentBitmap() { }
        }

        private class Status : IStatusMessage
        {
            public void SendMessage(string msg) { }
        }

        [Fact]
        public void ZoomInOutThenUndoAndRedoWalkTheExtensionHistory()
        {
            using (var map = new MapFixture())
            {
                map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var view = map.CreateView(new DoubleBox(0, 0, 800, 600));
                var manager = new CommandManager(map.Document);
                var undo = new CommandZoomUndo(manager);
                var redo = new CommandZoomRedo(manager);

                // Zoom in at the viewer's centre halves the extension, zoom out doubles it.
                Zoom.linearZoom(view, null, 400, 300, -1);
                // Halving 800 x 600 to 400 x 300 around (400, 300) gives x 200..600 and y
                // 150..450.
                Assert.Equal(new DoubleBox(200, 150, 600, 450), (DoubleBox)view.CurrentExtension);
                Zoom.linearZoom(view, null, 400, 300, 1);
                Assert.Equal(new DoubleBox(0, 0, 800, 600), (DoubleBox)view.CurrentExtension);

                // Two zooms were recorded: undo is possible, and there is nothing to redo yet.
                Assert.True(undo.Enabled);
                Assert.False(redo.Enabled);
                manager.ExecuteCommand(undo);
                // Reads Trf.VectorBox, which the fixture's handler copies from each extension
                // change of this view.
                Assert.Equal(new DoubleBox(200, 150, 600, 450), (DoubleBox)view.Trf.VectorBox);
                manager.ExecuteCommand(undo);
                Assert.Equal(new DoubleBox(0, 0, 800, 600), (DoubleBox)view.Trf.VectorBox);
                // Back at the first extension, the history has nothing left to undo.
                Assert.False(undo.Enabled);
                manager.ExecuteCommand(redo);
                Assert.Equal(new DoubleBox(200, 150, 600, 450), (DoubleBox)view.CurrentExtension);
                // One redo has been used; the zoom out can still be redone.
                Assert.True(redo.Enabled);
            }
        }

        [Fact]
        public void AViewMovedIntoANewGroupKeepsItsExtensionAndZooms()
        {
            using (var map = new MapFixture())
            {
                // A first view is made so the tested view is not the document's only one.
                map.CreateView(new DoubleBox(0, 0, 800, 600));
                var view = map.CreateView(new DoubleBox(0, 0, 800, 600));

                // A group name no other view has.
                view.GroupName = "G3";
                Zoom.linearZoom(view, null, 400, 300, -1);

                Assert.Equal(new DoubleBox(200, 150, 600, 450), (DoubleBox)view.CurrentExtension);
            }
        }

        [Fact]
        public void AnExtensionBelowTheMinimumAreaIsRefused()
        {
            using (var map = new MapFixture())
            {
                map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var view = map.CreateView(new DoubleBox(0, 0, 800, 600));

                // A 0.001 x 0.001 box is refused: the old extension stays, no previous extension
                // is recorded, and the logger receives the message checked below.
                view.CurrentExtension = new BoxEntity(MapFixture.Srid, 0, 0, 0.001, 0.001);

                Assert.Equal(new DoubleBox(0, 0, 800, 600), (DoubleBox)view.CurrentExtension);
                Assert.Null(view.PreviousExtension);
                Assert.Contains("Extensión muy pequeña", map.Logger.Messages);
            }
        }

        [Fact]
        public void FastTransformationFollowsTheExactProjectionOverTheView()
        {
            var factory = new ZenlaVo.Common.Geography.GeoTrfFactory();
            // The box is in UTM zone 30 metres; the three geographic points below project into it,
            // and each fast result must land within 1 metre of the exact projector's.
            var fast = new FastTransformation(factory, 4326, MapFixture.Srid, new DoubleBox(400000, 4400000, 500000, 4500000));
            var exact = factory.CreateProjector(4326, MapFixture.Srid);
            foreach (var p in new[] { new DoublePoint(4326, -3.7, 40.0), new DoublePoint(4326, -3.2, 40.5), new DoublePoint(4326, -4.0, 39.9) })
                Assert.True(DoublePoint.Distance(fast.Trf(p), exact.Trf(p)) < 1.0);
        }
    }
}
