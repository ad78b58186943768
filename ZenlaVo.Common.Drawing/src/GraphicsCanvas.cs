/*
 * Draws world-coordinate lines, polygons and boxes onto a GDI+ Graphics of fixed pixel size.
 * SetTransformation stores the world box and the per-axis scales that TrfX and TrfY use. The
 * DrawingTool setter builds the pen the line-drawing calls use, so both must be set before
 * drawing. ImageCanvas builds the Graphics from an image, and Dispose releases that Graphics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ZenlaVo.Common.Types.Drawing;
using ZenlaVo.Common.Types.Drawing.Interfaces;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Drawing
{
    public class GraphicsCanvas : ICanvas
    {
        protected readonly Graphics graphics;
        private readonly int height;
        private readonly int width;
        private DrawingTool drawingTool;
        private double kx;
        private double ky;
        private Pen pen;
        private DoubleBox worldBox;

        public GraphicsCanvas(Graphics graphics, int width, int height)
        {
            if (graphics != null)
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
            }
            this.graphics = graphics;
            this.width = width;
            this.height = height;
        }

        #region ICanvas Members

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public DrawingTool DrawingTool
        {
            get { return drawingTool; }
            set
            {
                // Each assignment replaces the pen with one built from the tool's colour and
                // width. Round joins and caps keep thick polylines from showing sharp corners.
                drawingTool = value;
                var c = GetColor(DrawingTool.LineColor);
                pen = new Pen(c)
                          {
                              Alignment = PenAlignment.Center,
                              LineJoin = LineJoin.Round,
                              EndCap = LineCap.Round,
                              StartCap = LineCap.Round,
                              Width = (float)DrawingTool.LineWidth
                          };
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            graphics.Dispose();
        }

        #endregion

        #region ICanvas Members

        public void SetTransformation(DoubleBox dataBox)
        {
            // The two axes scale independently, so a world box whose proportions differ from the
            // pixel area is stretched. E.g. a width of 800 over a box 200 wide gives kx = 4.
            kx = width / dataBox.Width;
            ky = height / dataBox.Height;
            worldBox = dataBox;
        }

        public float TrfX(double x)
        {
            // Continuing that example, x = XMin + 10 maps to pixel 40; results are rounded to
            // whole pixels.
            return (float)Math.Round((x - worldBox.XMin) * kx);
        }

        public float TrfY(double y)
        {
            // Measured down from YMax, so a larger world y lands higher on screen; YMax maps to
            // row 0.
            return (float)Math.Round((worldBox.YMax - y) * ky);
        }

        public void DrawLine(DoubleLine line)
        {
            var p = TrfLine(line);
            // DrawLines connects consecutive points without closing the figure, so a ring closes
            // only if its last point repeats the first.
            graphics.DrawLines(pen, p);
        }

        public void DrawPolygon(DoublePolygon polygon)
        {
            foreach (var line in polygon)
                DrawLine(line);
        }

        public void SetBackColor(DrawingColor color)
        {
            var b = new SolidBrush(GetColor(color));
            // Covers the whole canvas, erasing anything drawn before.
            graphics.FillRectangle(b, 0, 0, width, height);
        }

        public void DrawBox(DoubleBox box)
        {
            DrawPolygon(new DoublePolygon(box));
        }

        #endregion

        private GraphicsPath GeneratePath(IEnumerable<DoublePoint> line)
        {
            if (line == null)
                throw new ArgumentNullException("line");
            var path = new GraphicsPath();
            path.AddLines(TrfLine(line));
            return path;
        }

        public GraphicsPath GeneratePath(IEnumerable<DoubleLine> polygon)
        {
            if (polygon == null)
                throw new ArgumentNullException("polygon");
            var path = new GraphicsPath();
            // Lines with fewer than three points are skipped, and each remaining line becomes its
            // own closed figure within the one path.
            foreach (var line in polygon.Where(line => line.Count >= 3))
            {
                path.StartFigure();
                path.AddLines(TrfLine(line));
                path.CloseFigure();
            }
            return path;
        }

        private static Color GetColor(DrawingColor c)
        {
            return Color.FromArgb(c.Alfa, c.Red, c.Green, c.Blue);
        }

        private PointF[] TrfLine(IEnumerable<DoublePoint> line)
        {
            var result = new List<PointF>();
            foreach (var p in line)
                result.Add(new PointF(TrfX(p.X), TrfY(p.Y)));
            return result.ToArray();
        }
    }

    public class ImageCanvas : GraphicsCanvas
    {
        /// <summary>
        /// The canvas owns the Graphics created here and disposes it, while the image stays with
        /// the caller.
        /// </summary>
        public ImageCanvas(Image bitmap) : base(Graphics.FromImage(bitmap), bitmap.Width, bitmap.Height) { }
    }
}
