/*
 * A movable, resizable box that sits on a parent control. While the mouse is captured, dragging
 * the body moves an outline (a FloatingRectangle added to the parent). Releasing the button moves
 * the control to where the outline ended. Eight ResizeSquare child handles raise signed
 * edge-resize events that grow or shrink one side at a time. Positions and edges snap to an
 * optional grid, and each move or resize raises Change with the resulting bounds. HasCaption adds
 * a 10-pixel title strip whose colour follows focus, and HasBorder adds an outline.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
    public class ResizableControl : Control
    {
        private string name = "";

        /// <summary>
        /// Mouse position at the last press, in this control's client coordinates; drag offsets are
        /// measured from it.
        /// </summary>
        private Point mouse  = new Point(0, 0);
        /// <summary>
        /// Grid-snapped position, in parent coordinates, that the outline is moved to during a
        /// drag.
        /// </summary>
        private Point LocationNew = new Point(0, 0);

        private IContainer components;
        /// <summary>
        /// A zero or negative grid size on an axis turns snapping off for that axis, and zero is
        /// the default.
        /// </summary>
        private PointF gridOrigin = new PointF(0, 0);
        private SizeF gridSize = new SizeF(0, 0);

        private Pen pen = Pens.Black;
        private bool hasBorder;
        private bool hasCaption;

        private ResizeSquare[] Marks = new ResizeSquare[8];
        internal FloatingRectangle floatingRectangle;

        /// <summary>
        /// Offset at which OnPaint draws the drag outline inside this control while the mouse is
        /// captured; reset to zero on each press.
        /// </summary>
        private int dx;
        private int dy;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event ChangeEventHandler Change = delegate { };
        public event FocusEventHandler OnFocus = delegate { };

        public class ChangeEvArgs : EventArgs
        {
            public readonly Rectangle RectangleChanged;

            public ChangeEvArgs(Rectangle r)
            {
                this.RectangleChanged = r;
            }
        }

        public class FocusEvArgs : EventArgs
        {
            public readonly string name;

            public FocusEvArgs(string s)
            {
                this.name = s;
            }
        }

        public delegate void ChangeEventHandler (object sender, ChangeEvArgs e);

        public delegate void FocusEventHandler(object sender, FocusEvArgs e);

        public ResizableControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.UserMouse, false);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            this.components = new System.ComponentModel.Container();
            this.Cursor = Cursors.SizeAll;

            this.MouseDown += new MouseEventHandler(OnMouseDown);
            this.MouseUp += new MouseEventHandler(OnMouseUp);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
            this.LocationChanged += new EventHandler(OnLocationChanged);
            this.GotFocus += new EventHandler(OnGotFocus);

            // Location is still (0,0) at this point, so the outline offset starts at zero.
            dx = Location.X;
            dy = Location.Y;

            AddMark();
            Invalidate();
        }

        /// <summary>
        /// Parent must already be set, because the outline lives among the parent's controls rather
        /// than this one's. It starts at this control's client size.
        /// </summary>
        public void SetFloatingRectangle()
        {
            this.floatingRectangle = new FloatingRectangle();
            floatingRectangle.Size = ClientRectangle.Size;
            this.Parent.Controls.Add(floatingRectangle);
        }

        public Rectangle RectangleControl
        {
            get { return new Rectangle(Location, Size); }
            set {
                Rectangle r = value;
                // Setting Location raises LocationChanged, which snaps the new position to the
                // grid and raises Change.
                this.Size = r.Size;
                this.Location = r.Location;
                if (floatingRectangle != null)
                    floatingRectangle.Size = this.Size;
            }
        }

        private Rectangle RectangleDraw
        {
            get {
                // Width and height are cut by one because DrawRectangle covers one pixel beyond
                // them. Without the cut, the right and bottom lines would fall outside the
                // control.
                return new Rectangle(ClientRectangle.Location, new Size(Size.Width - 1, Size.Height - 1));
            }
        }

        [Browsable(true)]
        public bool HasBorder
        {
            get { return hasBorder; }
            set { hasBorder = value; }
        }

        [Browsable(true)]
        public bool HasCaption
        {
            get { return hasCaption; }
            set { hasCaption = value; }
        }

        public Pen LineBorder
        {
            get { return pen; }
            set { this.pen = value; }
        }

        [Browsable(true)]
        public string CaptionTxt
        {
            get { return name; }
            set { name = value; }
        }

        public PointF GridOrigin
        {
            get { return gridOrigin; }
            set { gridOrigin = value; }
        }

        public SizeF GridSize
        {
            get { return gridSize; }
            set { gridSize = value; }
        }

        private void DrawControl(Graphics g)
        {
            if (HasCaption)
            {
                // The strip is filled first so the caption frame and text drawn next sit on top of
                // it.
                if (Focused) DrawFocused(g); else DrawUnFocused(g);
                DrawCaption(g);
            }

            if (HasBorder) DrawBorder(g);
        }

        private void DrawBorder(Graphics g)
        {
            g.DrawRectangle(LineBorder, RectangleDraw);
        }

        private void DrawFloatingRectangle()
        {
            floatingRectangle.DrawFloatingRectangle();
        }

        private void DrawCaption(Graphics g)
        {
            // The caption strip is 10 pixels tall, and its text starts 10 pixels in from the left
            // edge.
            g.DrawRectangle(Pens.DarkBlue, RectangleDraw.X, RectangleDraw.Y, RectangleDraw.Width, 10);
            Rectangle r = RectangleDraw;
            r = new Rectangle(r.X+10, RectangleDraw.Y, RectangleDraw.Width, 10);
            g.DrawString(CaptionTxt, new Font("Arial", 7), Brushes.Yellow, r);
        }

        private void DrawFocused(Graphics g)
        {
            g.FillRectangle(Brushes.DarkBlue, RectangleDraw.X, RectangleDraw.Y, RectangleDraw.Width, 10);
            BringToFront();
        }

        private void DrawUnFocused(Graphics g)
        {
            g.FillRectangle(Brushes.DarkGray, RectangleDraw.X, RectangleDraw.Y, RectangleDraw.Width, 10);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The outline is created on the first paint, once Parent is known. OnMouseDown uses it
            // without a check and relies on this having happened.
            if (floatingRectangle == null)
                SetFloatingRectangle();

            // While dragging, only the outline is drawn, at the current offset, in place of
            // caption and border. The handles are still placed by FixMark below.
            if (Capture)
            {
                Cursor = Cursors.Arrow;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.DrawRectangle(floatingRectangle.pen, dx, dy, floatingRectangle.Size.Width, floatingRectangle.Size.Height);

                DrawFloatingRectangle();
            }
            else
                DrawControl(e.Graphics);

            FixMark();
            base.OnPaint(e);
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // SetLocation sees no mouse movement yet, so LocationNew is the snapped current
            // Location and the outline starts on the control.
            mouse = new Point(e.X, e.Y);
            Invalidate(true);
            floatingRectangle.BringToFront();
            this.Focus();

            SetLocation(e);

            this.dx = 0;
            this.dy = 0;
            floatingRectangle.SetPosition(LocationNew);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (floatingRectangle == null)
                SetFloatingRectangle();

            // Moving to the outline's location raises LocationChanged, which reports Change and
            // snaps the position.
            Location = new Point(floatingRectangle.Location.X, floatingRectangle.Location.Y);
            LineBorder = pen;
            // Both the parent and this control are repainted so they show the final position.
            this.Parent.Invalidate();
            Cursor = Cursors.SizeAll;
            Invalidate(true);
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            // Change is first raised with the unsnapped bounds. If snapping then moves the
            // control, this handler runs again and raises Change a second time with the snapped
            // bounds. When the position already lies on the grid, setting it again changes nothing
            // and no further event follows.
            ChangeEvArgs ch = new ChangeEvArgs(this.RectangleControl);
            Change(sender, ch);

            Rectangle r = this.RectangleControl;
            int left = AdjustByGridX(r.Left);
            int top = AdjustByGridY(r.Top);
            this.RectangleControl = new Rectangle(left, top, r.Width, r.Height);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Capture)
            {
                SetLocation(e);
                floatingRectangle.SetPosition(LocationNew);
                // The outline offset is the snapped mouse movement since the press. For example,
                // with grid width 10 and origin 0, a 14-pixel move gives 10.
                dx = AdjustByGridX(e.X - mouse.X);
                dy = AdjustByGridY(e.Y - mouse.Y);
                Invalidate(true);
                Parent.Invalidate();
                floatingRectangle.BringToFront();
            }
        }

        /// <summary>
        /// The new position is Location plus the mouse movement since the press, snapped to the
        /// grid. For example, Location (50,50), a press at (5,5) and a move to (18,9) give (63,54),
        /// which a 10-pixel grid at origin 0 turns into (60,50).
        /// </summary>
        private void SetLocation(MouseEventArgs e)
        {
            Point p = new Point(this.Location.X, this.Location.Y);
            p = new Point(p.X + (e.X - mouse.X), p.Y + (e.Y - mouse.Y));
            this.LocationNew = new Point(AdjustByGridX(p.X), AdjustByGridY(p.Y));
        }

        private int AdjustByGridX(int x)
        {
            // Snaps to the nearest grid line counted from the origin. With origin 0 and width 10,
            // an input of 23 gives round(2.3)=2, so 20. Math.Round sends halves to the even
            // number, so 25 gives 20 and 35 gives 40. The cast truncates the double result toward
            // zero.
            if (this.gridSize.Width <= 0) return x;
            return (int)(this.gridOrigin.X +
                this.gridSize.Width * Math.Round((double)(x - this.gridOrigin.X) / (double)this.gridSize.Width));
        }

        private int AdjustByGridY(int y)
        {
            // Uses the same rounding as AdjustByGridX, on the vertical grid.
            if (this.gridSize.Height <= 0) return y;
            return (int)(this.gridOrigin.Y +
                this.gridSize.Height * Math.Round((double)(y - this.gridOrigin.Y) / (double)this.gridSize.Height));
        }

        /// <summary>
        /// FixMark places each handle by these indexes, so the order here matters. Every handle
        /// reports all four edge events to this control.
        /// </summary>
        private void AddMark()
        {
            Marks[0] = new ResizeSquare(MarkResize.LT);
            Marks[1] = new ResizeSquare(MarkResize.T);
            Marks[2] = new ResizeSquare(MarkResize.RT);
            Marks[3] = new ResizeSquare(MarkResize.L);
            Marks[4] = new ResizeSquare(MarkResize.R);
            Marks[5] = new ResizeSquare(MarkResize.LB);
            Marks[6] = new ResizeSquare(MarkResize.B);
            Marks[7] = new ResizeSquare(MarkResize.RB);

            for (int i = 0; i < 8; i++)
            {
                Marks[i].ResizeN += new ResizeEvHandler(OnResizeN);
                Marks[i].ResizeS += new ResizeEvHandler(OnResizeS);
                Marks[i].ResizeE += new ResizeEvHandler(OnResizeE);
                Marks[i].ResizeW += new ResizeEvHandler(OnResizeW);

                this.Controls.Add(Marks[i]);
            }
        }

        private void OnResizeN(object sender, ResizeEvArgs e)
        {
            Rectangle r = this.RectangleControl;
            // A positive d moves the top up by d, then snaps it, while the bottom stays put. For
            // example, top 40, bottom 100, d 7 and grid 10 give 33, snapped to 30, so the height
            // becomes 70.
            int top = AdjustByGridY(r.Top - e.d);
            int bottom = r.Bottom;
            this.RectangleControl = new Rectangle(r.Left, top, r.Width, bottom - top);
            RefreshChanges(sender);
        }

        private void OnResizeS(object sender, ResizeEvArgs e)
        {
            Rectangle r = this.RectangleControl;
            int top = r.Top;
            // The top stays fixed and the bottom moves to the snapped value of bottom plus d.
            int bottom = AdjustByGridY(r.Bottom + e.d);
            this.RectangleControl = new Rectangle(r.Left, r.Top, r.Width, bottom - top);
            RefreshChanges(sender);
        }

        private void OnResizeE(object sender, ResizeEvArgs e)
        {
            Rectangle r = this.RectangleControl;
            int left = r.Left;
            // The left edge stays fixed and the right moves to the snapped value of right plus d,
            // so only the width changes.
            int right = AdjustByGridX(r.Right + e.d);
            this.RectangleControl = new Rectangle(r.Left, r.Top, right - left, r.Height);
            RefreshChanges(sender);
        }

        private void OnResizeW(object sender, ResizeEvArgs e)
        {
            Rectangle r = this.RectangleControl;
            // The right edge stays fixed while the left moves to the snapped value of left minus
            // d. Because the left edge moves, LocationChanged also fires and raises Change.
            int left = AdjustByGridX(r.Left - e.d);
            int right = r.Right;
            this.RectangleControl = new Rectangle(left, r.Top, right - left, r.Height);
            RefreshChanges(sender);
        }

        /// <summary>
        /// Refresh paints at once, so FixMark puts the handles at the new edges before the next
        /// mouse event reaches them.
        /// </summary>
        private void RefreshChanges(object sender)
        {
            ChangeEvArgs e = new ChangeEvArgs(RectangleControl);
            Change(sender, e);
            Refresh();
        }

        private void OnGotFocus(object sender, EventArgs e)
        {
            FocusEvArgs ch = new FocusEvArgs(name);
            OnFocus(sender, ch);
        }

        private void FixMark()
        {
            // Shrinking by 4 puts handle centres 4 pixels inside the edges, so the 8-pixel handles
            // sit flush with the bounds. For a 100x60 control, r is (4,4,92,52). Handle 0 is
            // centred at (4,4) with Location (0,0), and handle 7 is centred at (96,56), reaching
            // (100,60).
            Rectangle r = ClientRectangle;
            r.Inflate(-4, -4);

            Marks[0].Position = new Point(r.Left, r.Top);
            Marks[1].Position = new Point(r.Left + r.Width / 2, r.Top);
            Marks[2].Position = new Point(r.Left + r.Width, r.Top);
            Marks[3].Position = new Point(r.Left, r.Top + r.Height / 2);
            Marks[4].Position = new Point(r.Left + r.Width, r.Top + r.Height / 2);
            Marks[5].Position = new Point(r.Left, r.Top + r.Height);
            Marks[6].Position = new Point(r.Left + r.Width / 2, r.Top + r.Height);
            Marks[7].Position = new Point(r.Left + r.Width, r.Top + r.Height);
        }
    }

    #region ResizeEvArgs

    /// <summary>
    /// Signed distance for one edge: a positive value moves that edge outward and enlarges the
    /// control, a negative one shrinks it.
    /// </summary>
    public class ResizeEvArgs : EventArgs
    {
        public readonly int d;

        public ResizeEvArgs(int d)
        {
            this.d = d;
        }
    }

    #endregion ResizeEvArgs

}
