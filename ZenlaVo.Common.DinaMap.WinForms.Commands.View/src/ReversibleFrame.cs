/*
 * Tracks a mouse drag as a rectangle between a fixed start point P0 and the latest accepted point
 * P1, and hands each new rectangle to a TransparentFrame drawn over the given control.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.WinControls;

    // Wrapper of TransparentFrame.
    public class ReversibleFrame : IDisposable
    {
        private readonly TransparentFrame frame;

        public IntPoint P0 { get; private set; }

        public IntPoint P1 { get; private set; }

        public Rectangle Rectangle
        {
            get { return this.frame.Rectangle; }
        }

        public ReversibleFrame(Control ctl, Point p)
        {
            this.P0 = this.P1 = new IntPoint(p.X, p.Y);
            // The frame starts with an empty rectangle, so Rectangle reads as empty until AddPoint
            // accepts a point.
            this.frame = new TransparentFrame(ctl, Rectangle.Empty);
        }

        public void AddPoint(Point p)
        {
            // Repeated points, and points less than 2 pixels from P0 on either axis, leave P1 and
            // the frame unchanged.
            if (this.P1.X == p.X && this.P1.Y == p.Y) return;
            if (Math.Abs(p.X - this.P0.X) < 2 || Math.Abs(p.Y - this.P0.Y) < 2) return; // Initial point.

            this.P1 = new IntPoint(p.X, p.Y);

            // This is necessary since user might draw leftwards or upwards.
            int left = this.P0.X;
            int top = this.P0.Y;
            // Example: P0 (100,50) and p (40,80) give width -60, flipped to 60 with left 40, and
            // height 30 with top 50, so the rectangle is (40,50,60,30).
            int width = this.P1.X - this.P0.X;
            if (width < 0)
            {
                width = -width;
                left -= width;
            }

            int height = this.P1.Y - this.P0.Y;
            if (height < 0)
            {
                height = -height;
                top -= height;
            }

            var rect = new Rectangle(left, top, width, height);
            this.frame.AddFrame(rect);
        }

        public void Dispose()
        {
            if (this.frame != null)
            {
                this.frame.Dispose();
            }
        }
    }
}
