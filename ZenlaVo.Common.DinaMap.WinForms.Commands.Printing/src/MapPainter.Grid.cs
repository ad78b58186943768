/*
 * Computes where UTM grid lines fall on a rendered map view. CalculateGrid picks a round spacing
 * for each axis with CalculateStep, then walks the multiples of that spacing across the box,
 * turning each one into a label holding its formatted coordinate and its pixel offset. Utm2Geo
 * separately projects a list of UTM points into the matching geographic system.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Printing
{
    /// <summary>
    /// Proporcionar las coordenadas para la grid en el mapa.
    /// </summary>
    public partial class MapPainter
    {
        /// <summary>
        /// Calcula los valores de la grid UTM en pixels y valores.
        /// </summary>
        public void CalculateGrid(BoxEntity utmBox, IntBox view, int maxDivX, int maxDivY, out IList<PdfLabel> utmXs, out IList<PdfLabel> utmYs)
        {
            // Create a visualization
            var visualization = new Visualization(_document, _geoTrfFactory, _xmlSerializationFactory, _resolver);
            // The transformation is built on a fresh visualization over a viewer box at the origin
            // with the view's size, so the shared print visualization is left untouched.
            IntBox b = new IntBox(0, 0, view.Width, view.Height);
            var trf = new ViewerTransformation(visualization, b);
            trf.SRID = utmBox.SRID;
            trf.VectorBox = utmBox;

            // This gives map units per pixel from the horizontal extent, and the same value also
            // converts Y offsets below.
            var scale = trf.VectorBox.Width / trf.ViewerBox.Width;

            var stepX = CalculateStep(utmBox.XMin, utmBox.XMax, maxDivX);
            var stepY = CalculateStep(utmBox.YMin, utmBox.YMax, maxDivY);
            utmXs = new List<PdfLabel>();
            utmYs = new List<PdfLabel>();
            if (stepX != 0)
            {
                // This is the first multiple of the step above XMin: XMin 432100 with step 5000
                // gives (86 + 1) × 5000 = 435000. An XMin that is already a multiple, such as
                // 430000, is itself skipped.
                var x = ((long)(utmBox.XMin / stepX) + 1) * stepX;
                while (x <= utmBox.XMax)
                {
                    var left = (x - utmBox.XMin) / scale;
                    PdfLabel label = new PdfLabel(x.ToString("#,#.####"), new IntPoint((int)left, 0));
                    utmXs.Add(label);
                    x = x + stepX;
                }
            }
            if (stepY != 0)
            {
                var y = ((long)(utmBox.YMin / stepY) + 1) * stepY;
                while (y <= utmBox.YMax)
                {
                    // Pixel Y grows downward, so the offset from YMin is subtracted from the view
                    // height.
                    var top = view.Height - (y - utmBox.YMin) / scale;
                    PdfLabel label = new PdfLabel(y.ToString("#,#.####"), new IntPoint(0, (int)top));
                    utmYs.Add(label);
                    y = y + stepY;
                }
            }
        }

        double CalculateStep(double x1, double x2, int maxNum)
        {
            if (maxNum <= 0)
                return 0;
            // Get the base step (lower than what desired)
            var step = (x2 - x1) / maxNum;
            // The base step is truncated to a power of ten, and the first of 2.5, 5 or 10 times
            // that power that is strictly greater than the step is returned. A range of 0 to 10000
            // with maxNum 4 gives base 2500 and power 1000; 2500 is not greater than 2500, so the
            // result is 5000. A result of 0 means no lines are made for that axis.
            var numDigits = (int)(Math.Log10(step));
            var power10 = Math.Pow(10, numDigits);
            if (2.5 * power10 > step)
                return 2.5 * power10;
            if (5 * power10 > step)
                return 5 * power10;
            if (10 * power10 > step)
                return 10 * power10;
            return 0;
        }

        public IList<DoublePoint> Utm2Geo(int utmSrid, IList<DoublePoint> points)
        {
            // Geodesicas destino
            var geoSrid = new SridInfo(utmSrid).GeoSrid;
            IGeoTrf trfUtm2Geo = _geoTrfFactory.CreateProjector(utmSrid, geoSrid, Mallas.MGN);
            IList<DoublePoint> res = new List<DoublePoint>();
            foreach (DoublePoint utmPoint in points)
            {
                res.Add(trfUtm2Geo.Trf(utmPoint));
            }
            return res;
        }
    }
}
