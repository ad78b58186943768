/*
 * Draws a line chart inside a report box, mapping data points from axis units into a pixel
 * rectangle that leaves a margin for labels. Render makes a new LineGraph, copies the design-time
 * settings onto it through PopulateProperties and adds it to the production page; OnPaint then
 * does the drawing. Painting first computes the client rectangle with ClientRF, then builds the
 * axis-to-pixel mapping from it, then draws the data, and only then the frame and axis ticks, so
 * those lie over the data. The private xys list holds the points; the XYs text property fills it
 * and reads it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;

using NineRays.Basics;
using NineRays.Basics.Drawing;
using NineRays.Reporting.DOM;
using NineRays.Reporting.Layout;
using NineRays.Reporting.Encoding;
using System.ComponentModel;
using ZenlaVo.Common.Types.Geometry;
using System.Windows.Forms;
using ZenlaVo.Common.Math;
using System.Drawing.Drawing2D;

namespace ZenlaVo.Common.ReportSharpShooter
{
    [ToolboxBitmap(typeof(LineGraph))]
    public class LineGraph : Box
    {
        #region Constructors

        /// <summary>
        /// A new chart gets axes from 0 to 100 with step 10, a dark red data line, a black frame
        /// and axis line and 6 pt Verdana labels. Neither fill is set here, so a new chart draws no
        /// background and no area fill.
        /// </summary>
        public override void InitNew()
        {

            AxisX                   = new Axis(0, 100, 10);
            AxisY                   = new Axis(0, 100, 10);
            LinePoints              = new Line(1f, Color.DarkRed);
            LineCoordinates         = new Line(1f, Color.Black);
            Font                    = new Font("Verdana", 6f);
        }

        #endregion
        
        #region IShooter.Context

        [Category("GIS"), DefaultValue(""), Browsable(true), ReportBindable(false), Stored(StoredModes.AutomaticStored)]                
        public Axis AxisX { get; set; }

        [Category("GIS"), DefaultValue(""), Browsable(true), ReportBindable(false), Stored(StoredModes.AutomaticStored)]                
        public Axis AxisY { get; set; }

        [Category("GIS"), ReportBindable(false), Stored(StoredModes.AutomaticStored)]                
        public Line LineCoordinates { get; set; }

        [Category("GIS"), ReportBindable(false), Stored(StoredModes.AutomaticStored)]                
        public Font Font { get; set; }

        [Category("GIS"), Stored(StoredModes.AutomaticStored)]
        public Line LinePoints { get; set; }

        [Category("GIS"), Stored(StoredModes.OverrideStored)]
        public FillPattern FillPolygon { get; set; }

        [Category("GIS"), Stored(StoredModes.OverrideStored)]
        public FillPattern FillBackground { get; set; }

        /// <summary>
        /// Text form of xys, in the form "x;y|x;y". The getter rebuilds the text from the list each
        /// time, with four-decimal rounding, so text read back can differ from text written. The
        /// setter replaces the list with a newly parsed one.
        /// </summary>
        [Category("GIS"), DefaultValue(""), Browsable(true), ReportBindable(false), Stored(StoredModes.AutomaticStored)]
        [Editor(typeof(PointListEditor), typeof(UITypeEditor))]
        public string XYs
        {
            get
            {
                return PointListEditor.DoublePointList2String(xys);
            }
            set
            {
                xys = PointListEditor.String2DoublePointList(value);
            }
        }

        #endregion

        #region IShooter

        /// <summary>
        /// The production control is a fresh instance that receives the settings, its location and
        /// the page it is added to in that order.
        /// </summary>
        public override void Render()
        {
            base.Render();

            //create the control, that will be used in production process
            LineGraph e = new LineGraph();

            //populate properties to the produced control
            PopulateProperties(e);
            RenderLocation(e);
            //add it to the production page
            Engine.ProductionPage.Controls.Add(e);

        }
        #endregion

        /// <summary>
        /// AxisX, AxisY and Font are passed by reference, so both controls share those objects. The
        /// points go through XYs as text, so the production control gets a freshly parsed list
        /// rounded to four decimals.
        /// </summary>
        protected override void PopulateProperties(ReportControl production)
        {
            base.PopulateProperties(production);

            (production as LineGraph).FillPolygon       = FillPolygon;
            (production as LineGraph).FillBackground    = FillBackground;
            (production as LineGraph).AxisX             = AxisX;
            (production as LineGraph).AxisY             = AxisY;
            (production as LineGraph).XYs               = XYs;
            (production as LineGraph).Font              = Font;
            (production as LineGraph).LineCoordinates   = LineCoordinates;
            (production as LineGraph).LinePoints        = LinePoints;
        }

        /// <summary>
        /// Data points in axis units. The field starts as an empty list and the XYs setter always
        /// assigns a new list, so it is never null.
        /// </summary>
        private List<DoublePoint> xys = new List<DoublePoint>();
        protected override void OnPaint(PaintArguments args)
        {
            base.OnPaint(args);

            // An empty box has nothing to draw into.
            if (Size.Width == 0 || Size.Height == 0)
            {
                return;
            }
            // A zero-width axis range gives no span to map between, so no mapping is built and
            // nothing is painted.
            if (AxisX.Min == AxisX.Max || AxisY.Min == AxisY.Max)
            {
                return;
            }

            Graphics g = args.Graphics;
            RectangleF clientRF = ClientRF(g);
            // The mapping depends on the rectangle, so ClientRF must run first.
            Interpolator2D trf = CalcuateInterpolation(clientRF);
            // Points outside the axis ranges map outside clientRF. The clip bound comes from
            // DisplayRectangle, not clientRF.
            g.Clip = new Region(DisplayRectangle);
            DrawGraph(g, trf, clientRF);
            // The frame, ticks and all axis label text use this one pen, and the text is drawn
            // with pen.Brush. Without LineCoordinates, or when it yields no pen, no axes or labels
            // are drawn.
            if (LineCoordinates != null)
            {

                using (Pen pen = LineCoordinates.CreatePen())
                {
                    if (pen != null)
                    {
                        g.DrawRectangle(pen, Rectangle.Round(clientRF));
                        DrawAxisX(g, pen, trf, clientRF);
                        DrawAxisY(g, pen, trf, clientRF);
                    }
                }
            }
        }

        #region Drawing

        /// <summary>
        /// Converts every point to pixels, fills the background, then draws the polyline and the
        /// area fill. Both of those need at least two points.
        /// </summary>
        private void DrawGraph(Graphics g, Interpolator2D trf, RectangleF clientRF)
        {
            IList<PointF> gPts = new List<PointF>();
            foreach (var pt in xys)
            {
                var p = trf.Trf(new DoublePoint(pt.X, pt.Y));
                gPts.Add(new PointF((float)p.X, (float)p.Y));
            }
            // Only the plot rectangle is filled, not the label margin around it.
            if(FillBackground != null)
            {
                using(Brush brush = FillBackground.CreateBrush(clientRF))
                {
                    g.FillRectangle(brush, clientRF);
                }
            }

            // With zero or one point, only the background is drawn.
            if (gPts.Count > 1)
            {
                if (LinePoints != null)
                {
                    PointF[] dps = new PointF[gPts.Count];
                    gPts.CopyTo(dps, 0);
                    using (Pen pen2 = LinePoints.CreatePen())
                    {
                        if (pen2 != null)
                        {
                            g.DrawLines(pen2, dps);
                        }
                    }
                }
                if (FillPolygon != null)
                {
                    // Two extra vertices drop the curve to the bottom edge. Example: mapped points
                    // A, B, C give the array [(A.X, Bottom), A, B, C, (C.X, Bottom)], five
                    // entries, which the polygon closes back to the first. The fill is drawn after
                    // the polyline, so it paints over it.
                    PointF[] dps = new PointF[gPts.Count + 2];
                    gPts.CopyTo(dps, 1);
                    dps[0] = new PointF(dps[1].X, clientRF.Bottom);
                    dps[gPts.Count + 1] = new PointF(dps[(gPts.Count)].X, clientRF.Bottom);

                    using (Brush brush = FillPolygon.CreateBrush(clientRF))
                    {
                        g.FillPolygon(brush, dps);
                    }
                }

            }
        }

        /// <summary>
        /// The margin width is the wider of the Y min and max labels, kept on both left and right.
        /// The margin height comes from the measured label heights, kept on both top and bottom.
        /// Example: a 20-wide, 10-high margin in a 200 by 100 box gives (20, 10, 160, 80). With no
        /// Font, the rectangle is the full box size at the origin.
        /// </summary>
        private RectangleF ClientRF(Graphics g)
        {
            SizeF txS = new SizeF(0, 0);
            if (Font != null)
            {
                var stMinY = g.MeasureString(AxisY.Min.ToString(), Font);
                var stMaxY = g.MeasureString(AxisY.Max.ToString(), Font);
                var stMinX = g.MeasureString(AxisX.Min.ToString(), Font);
                var stMaxX = g.MeasureString(AxisY.Max.ToString(), Font);
                txS = new SizeF(System.Math.Max(stMinY.Width, stMaxY.Width), System.Math.Max(stMinX.Height, stMaxX.Height));
            }

            return new RectangleF(txS.Width, txS.Height, Bounds.Width - 2 * txS.Width, Bounds.Height - 2 * txS.Height);
        }

        /// <summary>
        /// Pairs each corner of the axis ranges with a corner of clientRF. AxisY.Min goes to Bottom
        /// and AxisY.Max to Top because screen y grows downward.
        /// </summary>
        private Interpolator2D CalcuateInterpolation(RectangleF clientRF)
        {
            DoublePoint[,] srcPts = new DoublePoint[2, 2];
            DoublePoint[,] dstPts = new DoublePoint[2, 2];
            srcPts[0, 0] = new DoublePoint(AxisX.Min, AxisY.Min);
            dstPts[0, 0] = new DoublePoint(clientRF.Left, clientRF.Bottom);

            srcPts[0, 1] = new DoublePoint(AxisX.Min, AxisY.Max);
            dstPts[0, 1] = new DoublePoint(clientRF.Left, clientRF.Top);

            srcPts[1, 0] = new DoublePoint(AxisX.Max, AxisY.Min);
            dstPts[1, 0] = new DoublePoint(clientRF.Right, clientRF.Bottom);

            srcPts[1, 1] = new DoublePoint(AxisX.Max, AxisY.Max);
            dstPts[1, 1] = new DoublePoint(clientRF.Right, clientRF.Top);

            return Interpolator2D.Create(srcPts, dstPts);
        }

        /// <summary>
        /// The min and max labels are centred under the bottom corners. Then minTxWidthY, the right
        /// edge of the last drawn label, and maxTxWidthY, the left edge of the max label, bound the
        /// free span. A tick gets a label only if its centred text fits between them.
        /// </summary>
        private void DrawAxisX(Graphics g, Pen pen, Interpolator2D trf, RectangleF clientRF)
        {
            float maxTxWidthY = 0, minTxWidthY = 0;
            if (Font != null)
            {
                var stMax = g.MeasureString(AxisX.Max.ToString(), Font);
                g.DrawString(AxisX.Max.ToString(), Font, pen.Brush, clientRF.Right - stMax.Width / 2, clientRF.Bottom);
                maxTxWidthY = clientRF.Right - stMax.Width / 2;

                var stMin = g.MeasureString(AxisX.Min.ToString(), Font);
                g.DrawString(AxisX.Min.ToString(), Font, pen.Brush, clientRF.Left - stMin.Width / 2, clientRF.Bottom);
                minTxWidthY = clientRF.Left + stMin.Width / 2;
            }

            // Starts at the first multiple of Step not below Min. Example: Min 3, Step 10 gives
            // 10, 20 and so on. A Step of zero or below draws no ticks.
            for (double x = AxisX.Step * System.Math.Ceiling(AxisX.Min / AxisX.Step); AxisX.Step > 0 && x <= AxisX.Max; x += AxisX.Step)
            {

                // The end values are skipped because their labels are already drawn and the frame
                // covers those positions.
                if (x != AxisX.Min && x != AxisX.Max)
                {
                    var srcPt = trf.Trf(new DoublePoint(x, AxisY.Min));
                    // Every tick gets a 10-pixel mark up from the bottom edge. Ticks that also get
                    // a label get a longer 25-pixel mark.
                    g.DrawLine(pen, (float)srcPt.X, (float)srcPt.Y, (float)srcPt.X, (float)srcPt.Y - 10);

                    if (Font != null)
                    {
                        var stMax = g.MeasureString(x.ToString(), Font);
                        // Example: the min label ends at 30 and the max label starts at 170. A
                        // 20-wide label at x = 100 spans 90 to 110 and fits, so the bound moves to
                        // 110. A next tick at 110 would span 100 to 120 and gets no label.
                        if (minTxWidthY < srcPt.X - stMax.Width / 2 && maxTxWidthY > srcPt.X + stMax.Width / 2)
                        {
                            g.DrawString(x.ToString(), Font, pen.Brush, (float)srcPt.X - stMax.Width / 2, (float)srcPt.Y);
                            g.DrawLine(pen, (float)srcPt.X, (float)srcPt.Y, (float)srcPt.X, (float)srcPt.Y - 25);
                            minTxWidthY = (float)srcPt.X + stMax.Width / 2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The labels sit left of the plot. The end labels are right-aligned 5 pixels before
        /// clientRF.Left and vertically centred on Top and Bottom. Ticks are walked upward, so
        /// minTxHeightY, the top edge of the last drawn label, keeps shrinking toward maxTxHeightY,
        /// the lower edge of the max label.
        /// </summary>
        private void DrawAxisY(Graphics g, Pen pen, Interpolator2D trf, RectangleF clientRF)
        {
            float maxTxHeightY = 0, minTxHeightY = 0;
            if (Font != null)
            {
                var stMax = g.MeasureString(AxisY.Max.ToString(), Font);
                g.DrawString(AxisY.Max.ToString(), Font, pen.Brush, clientRF.Left - stMax.Width - 5, clientRF.Top - stMax.Height / 2);
                maxTxHeightY = clientRF.Top + stMax.Height / 2; ;

                var stMin = g.MeasureString(AxisY.Min.ToString(), Font);
                g.DrawString(AxisY.Min.ToString(), Font, pen.Brush, clientRF.Left - stMin.Width - 5, clientRF.Bottom - stMin.Height / 2);
                minTxHeightY = clientRF.Bottom - stMin.Height / 2;
            }

            // With Step zero the start value is NaN or infinite, but the Step > 0 test ends the
            // loop before that value is used.
            for (double y = AxisY.Step * System.Math.Ceiling(AxisY.Min / AxisY.Step); AxisY.Step > 0 && y <= AxisY.Max; y += AxisY.Step)
            {
                if (y != AxisY.Min && y != AxisY.Max)
                {
                    var srcPt = trf.Trf(new DoublePoint(AxisX.Min, y));
                    g.DrawLine(pen, (float)srcPt.X, (float)srcPt.Y, (float)srcPt.X + 10, (float)srcPt.Y);

                    if (Font != null)
                    {
                        var stMax = g.MeasureString(y.ToString(), Font);
                        // A label must also keep a 10-pixel gap from both neighbours. Example: the
                        // last label's top edge is 200, the label height is 10 and the tick y is
                        // 180. Then 200 > 180 + 5 + 10 holds, as long as the max label still lies
                        // above 180 - 15.
                        if (minTxHeightY > srcPt.Y + stMax.Height / 2 + 10 && maxTxHeightY < srcPt.Y - stMax.Height / 2 - 10)
                        {
                            // Unlike the end labels, these are right-aligned right at the axis
                            // line, with no 5-pixel gap.
                            g.DrawString(y.ToString(), Font, pen.Brush, (float)srcPt.X - stMax.Width, (float)srcPt.Y - stMax.Height / 2);
                            g.DrawLine(pen, (float)srcPt.X, (float)srcPt.Y, (float)srcPt.X + 25, (float)srcPt.Y);
                            minTxHeightY = (float)srcPt.Y - stMax.Height / 2;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
