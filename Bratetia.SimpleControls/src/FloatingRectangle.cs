/*
 * Draws a dotted hatch outline six pixels wide straight onto the parent's surface at this
 * control's Location, using the size kept in its own field rather than the control's bounds.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;

namespace Bratetia.SimpleControls
{
    internal class FloatingRectangle : System.Windows.Forms.Control
    {
        internal Size size;
        private Brush br = new HatchBrush(HatchStyle.Percent25, Color.Black,
                Color.Transparent);
        internal Pen pen;

        internal FloatingRectangle()
        {
            pen = new Pen(br, 6);
        }
        internal Size Size
        {
            get { return size; }
            set { size = value; }
        }
        internal void SetPosition(Point pos)
        {
            Location = new Point(pos.X, pos.Y);
        }
        internal void DrawFloatingRectangle()
        {
            // Parent must be set, and the drawing happens outside any Paint event, so a repaint of
            // the parent covers it.
            using (Graphics g = Parent.CreateGraphics())
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawRectangle(pen, Location.X, Location.Y, size.Width, size.Height);
            }
        }
    }
}
