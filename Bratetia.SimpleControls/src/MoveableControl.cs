using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
    /// <summary>
    /// Control panel que puede ser movido arrastrándolo con el botón izquierdo del ratón
    /// </summary>
    public class MoveableControl : System.Windows.Forms.Panel
    {
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// mouseOver turns on the faint blue hover fill in DrawBorder. mouseCapture is true from a
        /// press until the next release, and it is what makes OnMouseMove drag.
        /// </summary>
        protected bool mouseOver = false;
        protected bool mouseCapture = false;
        /// <summary>
        /// Grab point in client coordinates at the moment of the press.
        /// </summary>
        private int x0, y0;
        private bool selected = false;
        private Color colorSelected = Color.Yellow;
        private Color colorUnselected = Color.LimeGreen;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
        }

        //Evento que se lanza cuando se cambia el color del control seleccionado
        public event EventHandler ColorSelectedChanged = delegate { };
        //Evento que se lanza cuando se cambia el color del control no seleccionado
        public event EventHandler ColorUnselectedChanged = delegate { };

        /// <summary>
        /// Indica si el control está seleccionado
        /// </summary>
        public bool Selected
        {
            // Setting this neither repaints nor deselects siblings. OnMouseDown does both.
            get { return selected; }
            set 
            {
                selected = value;
            }
        }
        /// <summary>
        /// Color de fondo del control cuando está seleccionado
        /// </summary>
        [System.ComponentModel.Bindable(true), 
        System.ComponentModel.Category("Appearance"), 
        System.ComponentModel.Description("Background color when this Control is selected.")]
        public Color ColorSelected
        {
            get { return colorSelected; }
            set
            {
                colorSelected = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Color de fondo del control cuando no está seleccionado
        /// </summary>
        [System.ComponentModel.Bindable(true),
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Description("Background color when this Control is NOT selected.")]
        public Color ColorUnselected
        {
            get { return colorUnselected; }
            set
            {
                colorUnselected = value;
                Invalidate();
            }
        }

        //COnstructor de la clase
        public MoveableControl()
        {
            InitializeComponent();
            ColorSelectedChanged += new EventHandler(MoveableControl_ColorSelectedChanged);
            ColorUnselectedChanged += new EventHandler(MoveableControl_ColorUnselectedChanged);

            // UserPaint and SupportsTransparentBackColor allow the fully transparent BackColor
            // below, so the parent shows through the translucent fills. Double buffering with
            // AllPaintingInWmPaint limits flicker while dragging.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Opaque, false);
            BackColor = Color.FromArgb(0, 0, 0, 0);

            // A double-click raises no DoubleClick event. Each press goes through OnMouseDown.
            SetStyle(ControlStyles.StandardDoubleClick, false);

            Cursor = Cursors.SizeAll;
        }

        /// <summary>
        /// Método que lanza un evento onMouseDwon para el control
        /// </summary>
        /// <param name="e"></param>
        public void RaiseMouseDown(MouseEventArgs e)
        {
            // Lets other code start selection and dragging as if the user had pressed here. The
            // coordinates in e become the grab point.
            OnMouseDown(e);
        }
        /*******************************************************
        /*** MANEJADORES DE EVENTOS
        /******************************************************/
        /// <summary>
        /// Primero se bloquea el cursor para el movimiento del control y se trae al frente.
        /// Después se quita la selección del resto de controles hermanos y se selecciona este control.
        /// Por último se invalida para redibujar.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A second press during a drag is ignored, so the grab point is not reset.
            if (!mouseCapture)
            {
                mouseCapture = true;
                mouseOver = true;
                x0 = e.X;
                y0 = e.Y;
                this.BringToFront();

                // Only MoveableControl siblings under the same parent are deselected. Without a
                // parent, the group is this control alone.
                MoveableControl[] Controles = MoveableControlsGroup();
                foreach (MoveableControl control in Controles)
                {
                    if (control == this) control.selected = true;
                    else if (control.selected)
                    {
                        control.selected = false;
                        control.Invalidate();
                    }
                }
                selected = true;
                Invalidate();
            }
        }
        /// <summary>
        /// Cambio de la posición del control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if(mouseCapture)
            {
                 Point l = Location;
                 // Grabbed at (10,5), a move to (14,5) shifts the control 4 px right. The control
                 // then sits under the cursor again, so the offsets do not add up.
                 Location = new Point(l.X + e.X - x0, Location.Y + e.Y - y0);
                 Invalidate();
                 // Repaints the uncovered parent area at once. Dragging needs a non-null Parent.
                 Parent.Update();
            }
        }
        /// <summary>
        /// Desbloqueo del cursor
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any button release ends the drag. The selection stays.
            mouseCapture = false;
            Invalidate();
        }
        /// <summary>
        /// Guarda el hecho de que el ratón está sobre el control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            mouseOver = true;
            Invalidate();
        }
        /// <summary>
        /// Guarda el hecho de que el ratón ya no está sobre el control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseOver = false;
            Invalidate();
        }
        /// <summary>
        /// invalida cuando hay un cambio de tamaño
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }
        /// <summary>
        /// Redibujado del control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawBorder(e.Graphics);
        }


        /***************************************/
        /*** METODOS ***************************/
        /***************************************/
        private void DrawBorder(Graphics g)
        {
            Rectangle rect = ClientRectangle;
            // Shrinks by one so that DrawRectangle's right and bottom edges stay inside. A 100x50
            // control gets a border from 0 to 99 and 0 to 49.
            --rect.Width; --rect.Height;
            // The hover fill (alpha 10) lies under the selected (alpha 125) or unselected (alpha
            // 50) fill.
            if (mouseOver && Enabled)
                g.FillRectangle(new SolidBrush(Color.FromArgb(10, Color.Blue)), rect);

            if (selected)
                g.FillRectangle(new SolidBrush(Color.FromArgb(125, colorSelected)), rect);
            else
                g.FillRectangle(new SolidBrush(Color.FromArgb(50, ColorUnselected)), rect);

            g.DrawRectangle(new Pen(Color.Blue), rect);
        }

        //Crea una lista con todos los controles del mismo padre
        private MoveableControl[] MoveableControlsGroup()
        {
            ArrayList al = new ArrayList();
            if (Parent != null)
            {
                foreach (Control c in Parent.Controls)
                    if (c is MoveableControl)
                        al.Add(c);
            }
            else
                al.Add(this);

            MoveableControl[] retval = new MoveableControl[al.Count];
            al.CopyTo(retval);

            return retval;
        }

        /// <summary>
        /// Invalidar un control si cambia el color de selección
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveableControl_ColorSelectedChanged(object sender, EventArgs e)
        {
            Invalidate();
        }
        /// <summary>
        /// Invalidar un control si cambia el color de no selección
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveableControl_ColorUnselectedChanged(object sender, EventArgs e)
        {
            Invalidate();
        }
    }
}
