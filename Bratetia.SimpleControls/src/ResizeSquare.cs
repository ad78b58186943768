/*
 * An 8-pixel white handle with a black frame that turns mouse drags into resize requests. Its
 * MarkResize type picks both the cursor and the edges it moves: corner handles raise two edge
 * events, side handles one. While the mouse is captured after a press, each move becomes signed
 * distances on the ResizeN, ResizeS, ResizeE and ResizeW events. A positive value always means
 * outward.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
    internal class ResizeSquare : Control
    {
        /// <summary>
        /// Side length in pixels; Position shifts the location by half of it.
        /// </summary>
        public const int L = 8;
        internal MarkResize type;
        /// <summary>
        /// Press point inside the square; drag offsets are measured from it.
        /// </summary>
        private Point origin;

        public event ResizeEvHandler ResizeN = delegate { };
        public event ResizeEvHandler ResizeS = delegate { };
        public event ResizeEvHandler ResizeE = delegate { };
        public event ResizeEvHandler ResizeW = delegate { };

        public ResizeSquare(MarkResize type)
        {
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            this.type = type;

            this.Size = new Size(L, L);

            this.MouseDown += new MouseEventHandler(OnMouseDown);
            this.MouseMove += new MouseEventHandler(OnMouseMove);

            this.SetCursor();
        }

        /// <summary>
        /// Position is the square's centre, so Location (10,10) corresponds to Position (14,14).
        /// </summary>
        public Point Position
        {
            get { return this.Location + new Size(4, 4); }
            set { this.Location = value - new Size(4, 4); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(Brushes.White, ClientRectangle);
            e.Graphics.DrawRectangle(new Pen(Color.Black, 2), ClientRectangle);
        }

        private void SetCursor()
        {
            switch (type)
            {
                // The diagonal cursors pair opposite corners: top-left with bottom-right, and
                // top-right with bottom-left.
                case MarkResize.LT:
                case MarkResize.RB:
                    this.Cursor = Cursors.SizeNWSE;
                    break;

                case MarkResize.T:
                case MarkResize.B:
                    this.Cursor = Cursors.SizeNS;
                    break;

                case MarkResize.RT:
                case MarkResize.LB:
                    this.Cursor = Cursors.SizeNESW;
                    break;

                case MarkResize.R:
                case MarkResize.L:
                    this.Cursor = Cursors.SizeWE;
                    break;
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            this.origin = new Point(e.X, e.Y);
            // BringToFront keeps the handle above its siblings while it is dragged.
            this.BringToFront();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Capture)
            {
                // The offset is taken from the press point in the square's own coordinates. When
                // the owner repositions the square after a resize, later offsets are measured from
                // its new place.
                Point p = new Point(e.X - origin.X, e.Y - origin.Y);

                switch (type)
                {
                    case MarkResize.LT:
                        // Left and top edges grow when the mouse moves left or up, which gives
                        // negative offsets, so those are negated. Dragging this handle 5 pixels
                        // left and 3 up raises W with 5 and N with 3.
                        RaiseResize(-1 * p.X, ResizeType.W);
                        RaiseResize(-1 * p.Y, ResizeType.N);
                        break;

                    case MarkResize.RT:
                        RaiseResize(-1 * p.Y, ResizeType.N);
                        // The right edge grows with a rightward move, so p.X is passed as it is.
                        RaiseResize(p.X, ResizeType.E);
                        break;

                    case MarkResize.LB:
                        RaiseResize(-1 * p.X, ResizeType.W);
                        RaiseResize(p.Y, ResizeType.S);
                        break;

                    case MarkResize.RB:
                        RaiseResize(p.X, ResizeType.E);
                        RaiseResize(p.Y, ResizeType.S);
                        break;

                    case MarkResize.T:
                        RaiseResize(-1 * p.Y, ResizeType.N);
                        break;

                    case MarkResize.R:
                        RaiseResize(p.X, ResizeType.E);
                        break;

                    case MarkResize.B:
                        RaiseResize(p.Y, ResizeType.S);
                        break;

                    case MarkResize.L:
                        RaiseResize(-1 * p.X, ResizeType.W);
                        break;
                }
            }
        }

        private void RaiseResize(int d, ResizeType rType)
        {
            // One args object is built, and the switch raises only the event that matches rType.
            ResizeEvArgs e = new ResizeEvArgs(d);

            switch (rType)
            {
                case ResizeType.N: ResizeN(this, e); break;
                case ResizeType.S: ResizeS(this, e); break;
                case ResizeType.E: ResizeE(this, e); break;
                case ResizeType.W: ResizeW(this, e); break;
            }
        }
    }
}
