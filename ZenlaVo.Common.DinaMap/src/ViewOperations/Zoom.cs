/*
 * Changes a Visualization's visible extent by zooming around a screen point, panning, or fitting
 * all layers into view. Zooming recentres the vector box on the world point under pixel (x, y) and
 * resizes it. It rejects sizes that VisualizationGroup.IsAreaValid refuses, then uses MoveBox to
 * bring that world point back under the pixel. Each public method ends by assigning
 * CurrentExtension, except ZoomAtPointBox, which only returns the box.
 */
using System;
using System.Linq;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.ViewOperations
{
    public static class Zoom
    {
        public static void linearZoom(Visualization visualization, BoxEntity boxEntity, int x, int y, double multi)
        {
            // A positive multi zooms out, while zero or a negative value zooms in; its magnitude
            // is the number of steps.
            var typeOut = multi > 0;
            var newBoxEntity = ZoomAtPointBox(visualization, boxEntity, x, y, System.Math.Abs(multi), typeOut);
            visualization.CurrentExtension = newBoxEntity;
        }

        public static BoxEntity ZoomAtPointBox(Visualization visualization, BoxEntity boxEntity, int x, int y, double numIter, bool typeOut)
        {
            IViewerTransformation trf = visualization.Trf;

            BoxEntity visualizationBox = boxEntity ?? trf.VectorBox;
            var dp = trf.ViewerToVector(x, y);
            visualizationBox.CenterAt(dp);
            // This is the divisor of the size change. Zooming in uses a quarter of width and
            // height per step, so a width of 100 passes -25 to Inflate. Zooming out uses a
            // negative divisor, so Inflate receives +50 and the box grows.
            var numClicks = typeOut ? -2 : 4;
            var newBoxEntity = visualizationBox;
            // numIter is a double, so a fractional value rounds up: 1.5 runs two steps.
            for (int iter = 0; iter < numIter; iter++)
            {
                var oldVisualizationBox = new BoxEntity(visualizationBox);

                double multix = visualizationBox.Width / numClicks;
                double multiy = visualizationBox.Height / numClicks;

                visualizationBox.Inflate(-multix, -multiy);
                newBoxEntity = MoveBox(visualization, visualizationBox, x, y, trf.ViewerBox);

                // On the first invalid step the previous box is restored and the loop stops, so
                // the result is the last valid size.
                if (!VisualizationGroup.IsAreaValid(visualization.Document, visualizationBox) || !VisualizationGroup.IsAreaValid(visualization.Document, newBoxEntity))
                {
                    visualizationBox = oldVisualizationBox;
                    newBoxEntity = MoveBox(visualization, visualizationBox, x, y, trf.ViewerBox);
                    break;
                }
            }
            return newBoxEntity;
        }

        private static BoxEntity MoveBox(Visualization visualization, BoxEntity box, int x, int y, IntBox viewerBox)
        {
            // A temporary transformation for the candidate box shows which world point pixel (x,
            // y) would display.
            var trfx = new ViewerTransformation(visualization, viewerBox) { VectorBox = box };
            DoublePoint p0 = trfx.ViewerToVector(x, y);
            DoublePoint p1 = trfx.VectorBox.Center;
            double deltax = p1.X - p0.X;
            double deltay = p1.Y - p0.Y;

            var newBoxEntity = new BoxEntity(box);
            // Shifting by the centre minus that point brings the world point that was centred back
            // under pixel (x, y).
            newBoxEntity.Move(deltax, deltay);
            return newBoxEntity;
        }

        public static void ZoomAtPoint(Visualization visualization, int x, int y, double divisor)
        {
            IViewerTransformation trf = visualization.Trf;

            BoxEntity visualizationBox = trf.VectorBox;
            var dp = trf.ViewerToVector(x, y);
            visualizationBox.CenterAt(dp);

            // divisor sets the step size: 4 on a box 100 wide passes -25 to Inflate.
            double multix = visualizationBox.Width / divisor;
            double multiy = visualizationBox.Height / divisor;
            var oldVisualizationBox = new BoxEntity(visualizationBox);
            visualizationBox.Inflate(-multix, -multiy);

            // An invalid size falls back to the previous one, but the box is still shifted by
            // MoveBox.
            if (!VisualizationGroup.IsAreaValid(visualization.Document, visualizationBox))
            {
                visualizationBox = oldVisualizationBox;
            }

            visualizationBox = MoveBox(visualization, visualizationBox, x, y, trf.ViewerBox);

            visualization.CurrentExtension = visualizationBox;
        }

        public static void MoveTo(Visualization visualization, DoublePoint p0, DoublePoint p1)
        {
            BoxEntity visualizationBox = visualization.Trf.VectorBox;
            // The box moves by p0 minus p1, which is opposite to the vector from p0 to p1.
            var deltax = p0.X - p1.X;
            var deltay = p0.Y - p1.Y;

            visualizationBox.Move(deltax, deltay);

            visualization.CurrentExtension = visualizationBox;
        }

        public static void ZoomToFullExtension(Visualization visualization)
        {
            var boxEntity = GetTotalExtension(visualization);
            if (boxEntity == null)
                return;

            // Adds a margin of 4% of the width and height; for example, an extent 1000 wide passes
            // 40 to Inflate.
            boxEntity.Inflate(boxEntity.Width * 0.04, boxEntity.Height * 0.04);
            visualization.CurrentExtension = boxEntity;
        }

        private static BoxEntity GetTotalExtension(Visualization visualization)
        {
            var layers = visualization.VectorLayers.VisibleVectorLayers;
            // When no layers are visible, the enabled layers are used instead.
            if (layers.Length == 0)
                layers = visualization.VectorLayers.EnabledVectorLayers;

            var totalBox = DoubleBox.Union(
                                layers.Select(layer => layer.Provider).Distinct().ToArray().Select(provider => provider.GetTotalExtension(visualization.Document.SRID)).ToArray()
                          );
            // A null union makes ZoomToFullExtension leave the view unchanged.
            if (totalBox != null)
                return new BoxEntity(visualization.Document.SRID, totalBox);

            return null;
        }
    }
}
