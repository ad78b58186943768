/*
 * Tests the layer reader manager against a recording painter. Each test builds a map with
 * MapFixture, makes a view over 0..100 x 0..75 and calls Read, then inspects what reached the
 * painter. Vector data may arrive after Read returns, so the first test blocks with a timeout on a
 * ManualResetEvent that DrawVectorData signals. The second checks that when no layer is visible
 * the painter is cleared once and no drawing is started.
 */
using System;
using System.Linq;
using System.Threading;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.LayerReaders;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using Xunit;

namespace Tests.DinaMap
{
    public class LayerReaderTests
    {
        /// <summary>
        /// Records what the reader hands to the painter, in place of the program's canvas painter.
        /// </summary>
        private class Painter : ILayerPainter
        {
            /// <summary>
            /// Signalled by DrawVectorData; the test waits on it with a 10 second limit.
            /// </summary>
            public readonly ManualResetEvent Drawn = new ManualResetEvent(false);
            /// <summary>
            /// Stays -1 until a vector draw arrives, so a missing call cannot match a real drawing
            /// ID.
            /// </summary>
            public int DrawnID = -1;
            public VisualVectorLayerGeometries[] Vectors;

            public event EventHandler<LayerPainterEventArgs> BeginPaint = delegate { }, EndPaint = delegate { };
            public bool DrawSelectionOnRedraw { get; set; }
            public int CurrentDrawingID { get; private set; }
            public int Cleared;
            public void Clear() { Cleared++; }
            public void RedrawCurrentBitmap() { }
            public void MoveCurrentBitmap(int x, int y) { }
            public void DrawCurrentBitmap(int x, int y, int width, int height) { }
            /// <summary>
            /// IDs start at 1 and grow by one per StartDrawing, so CurrentDrawingID 0 proves
            /// StartDrawing was never called.
            /// </summary>
            public int StartDrawing(VisualRasterLayer[] layers) { return ++CurrentDrawingID; }
            public int ContinueDrawing(VisualRasterLayer[] layers) { return CurrentDrawingID; }
            public void DrawRasterData(int drawID, RasterData[] data) { }
            public void Dispose() { }

            public void DrawVectorData(int drawID, VisualVectorLayerGeometries[] layerGeometries)
            {
                DrawnID = drawID;
                Vectors = layerGeometries;
                Drawn.Set();
            }
        }

        [Fact]
        public void ReadQueuesTheVisibleLayerAndHandsItsFeaturesInViewToThePainter()
        {
            using (var map = new MapFixture())
            {
                // Squares at x 0..10, 20..30 and 500..510; the 0..100 x 0..75 view holds only the
                // first two, hence the expected XMin values 0 and 20.
                var layer = map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0), new DoublePoint(20, 0), new DoublePoint(500, 500));
                var view = map.CreateView(new DoubleBox(0, 0, 100, 75));
                var painter = new Painter();

                map.Resolve<ILayerReaderManager>().Read(view, painter);

                Assert.True(painter.Drawn.WaitOne(10000));
                // The delivered data must belong to the latest drawing started, not an earlier
                // one.
                Assert.Equal(painter.CurrentDrawingID, painter.DrawnID);
                var read = painter.Vectors.Single();
                Assert.Same(layer, read.VisualLayer.Layer);
                Assert.Equal(new[] { 0.0, 20.0 }, read.Geometries.Select(g => g.Shape.Box.XMin).OrderBy(x => x));
            }
        }

        [Fact]
        public void ReadWithNothingVisibleClearsThePainter()
        {
            using (var map = new MapFixture())
            {
                map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var view = map.CreateView(new DoubleBox(0, 0, 100, 75));
                // Hides the only layer, leaving the view nothing to read.
                view.VectorLayers[0].Visible = false;
                var painter = new Painter();

                map.Resolve<ILayerReaderManager>().Read(view, painter);

                Assert.Equal(1, painter.Cleared);
                Assert.Equal(0, painter.CurrentDrawingID);
            }
        }
    }
}
