using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;


namespace Bratetia.SimpleControls
{



	/// <summary>
	/// Descripción breve de EditableObjectControl.
	/// </summary>
	public class EditableObjectControl : System.Windows.Forms.Control
	{
		private System.ComponentModel.IContainer components;

		protected bool mouseOver;
		protected bool mouseCapture;
		protected MouseButtons mouseButton;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ImageList imageList;
		private string DisplayText = "";
		private bool drawString = true;

		private UITypeEditor editor;
		private object editableObject;

		/// <summary>
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null ) 
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Diseñador de componentes
        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditableObjectControl));
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 100;
            this.toolTip.ReshowDelay = 100;
            this.toolTip.ShowAlways = true;

            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
        }
        #endregion

		/// <summary>
		/// Initializes a new instance of <see cref="EditableObjectControl"></see>
		/// </summary>
		public EditableObjectControl()
		{
			InitializeComponent();
			mouseOver = false;
			mouseCapture = false;
			mouseButton = MouseButtons.None;

			// Double buffering with all painting in WM_PAINT avoids flicker on the frequent
			// Invalidate calls.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.StandardDoubleClick, false);
			// Not selectable, so clicks do not move focus here. The Focused branch in DrawBorder
			// applies only if focus is set in code.
			SetStyle(ControlStyles.Selectable, false);
			ForeColor = Color.Blue;			
		}
		/// <summary>
		/// Get or set a value indicating whether the display text will
		/// be shown.
		/// </summary>
		public bool DrawString
		{
			get
			{
				return drawString;
			}
			set
			{
				drawString = value;
			}
		}
		/// <summary>
		/// Gets or sets the editor that was associated with the <see cref="EditableObject"></see>.
		/// </summary>
		/// <remarks>This allows to specify an object editor for a control that previously don't
		/// support such features (System.Windows.Forms.TextBox, for example)</remarks>
		[Browsable(false)]
		public UITypeEditor Editor
		{
			get
			{
				return editor;
			}
			set
			{
				editor = value;
			}
		}
		/// <summary>
		/// Gets or sets the object to edit for this control
		/// </summary>
		[Browsable(false)]
		public object EditableObject
		{
			get
			{
				return editableObject;
			}
			set
			{
				editableObject = value;
			}
		}
		/// <summary>
		/// Handles the Paint event to draw the control contents and borders.
		/// </summary>
		/// <param name="pe">Graphics informatino for this event.</param>
		protected override void OnPaint(PaintEventArgs pe)
		{
			Rectangle r = Bounds;			

			// Create descriptive text for this control.
			if (editableObject == null)
			{
				DisplayText = "---";
			}
			else
			{
				// A null object shows "---"; otherwise the trimmed ToString() is shown.
				DisplayText = editableObject.ToString().Trim();
			}

			// Draw.
			DrawContent(pe.Graphics);
			DrawBorder(pe.Graphics);
			// The faint outline is only drawn in the designer, so the control stays visible there
			// even when empty.
			if( this.DesignMode )	{
				ControlPaint.DrawBorder(pe.Graphics, ClientRectangle, 
					Color.FromArgb(50, Color.Blue), ButtonBorderStyle.Solid);
			}
		}

		/// <summary>
		/// Handles the MouseDown event by setting the button state to down and
		/// setting the reference to the button that has been pressed.
		/// </summary>
		/// <param name="e">Information about this event.</param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			// Only the first pressed button is recorded. Other buttons are ignored until that same
			// button is released.
			if (!mouseCapture)
			{
				mouseOver = true;
				mouseCapture = true;
				mouseButton = e.Button;
				Invalidate();
			}
		}

		/// <summary>
		/// Handles the MouseUp event by releasing the button state and
		/// clearing the reference to the button.
		/// </summary>
		/// <param name="e">Information about this event.</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			// Only release when the appropriate button is released.
			if (e.Button == mouseButton)
			{
				mouseCapture = false;
				Invalidate();
			}
		}

		/// <summary>
		/// Handles the MouseEnter event by flagging the control as
		/// having the mouse over it.
		/// </summary>
		/// <param name="e">Information about this event.</param>
		protected override void OnMouseEnter(System.EventArgs e)
		{
			base.OnMouseEnter (e);
			mouseOver = true;
			Invalidate();
		}

		/// <summary>
		/// Handles the OnMouseLeave event by clearing the internal state
		/// so that no part of the control appears depressed or hovered.
		/// </summary>
		/// <param name="e">Information about this event.</param>
		protected override void OnMouseLeave(System.EventArgs e)
		{
			base.OnMouseLeave (e);
			mouseOver = false;
			Invalidate();
		}

		/// <summary>
		/// Handles the Resize event forcing the control to redraw itself.
		/// </summary>
		/// <param name="e">Information about this event.</param>
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize (e);
			Invalidate();
		}

		/// <summary>
		/// Handles the Click event 
		/// </summary>
		/// <param name="e">Information about this event.</param>
		protected override void OnClick(System.EventArgs e)
		{
			base.OnClick (e);

			EditorServiceProvider provider = null;
			UITypeEditor _editor = null;

			_editor = GetEditor();			

			if (_editor!= null)
			{							
				provider = new EditorServiceProvider(this);
				// EditValue gets a null context, and its return value replaces the edited object.
				// The new value appears on the next paint, because OnPaint rebuilds DisplayText
				// from editableObject each time.
				editableObject = _editor.EditValue(null, provider, editableObject);
			}			
		}

		/// <summary>
		/// Handles the mouse hover event to show the tip message when the
		/// text has been trunked
		/// </summary>
		/// <param name="e">Eventual arguments</param>
		protected override void OnMouseHover(System.EventArgs e)
		{
			base.OnMouseHover (e);

			// Medimos el espacio que ocupa el texto
			using(Graphics g = this.CreateGraphics())
			{
				SizeF size = g.MeasureString(DisplayText, this.Font);
				// DisplayText comes from the last paint. The tooltip is set only when that text
				// does not fit, and cleared otherwise.
				if (size.Width > this.Width || size.Height > this.Height)
				{
					toolTip.SetToolTip(this, DisplayText);	
				}
				else
				{
					toolTip.SetToolTip(this, "");	
				}
			}			

		}

		/// <summary>
		/// Gets the editor for the editable object.
		/// </summary>
		/// <returns>An <see cref="UITypeEditor"></see> object or null if no 
		/// associated editor for the object has been found</returns>
		private UITypeEditor GetEditor()
		{
			AttributeCollection atts;
			EditorAttribute attEditor;
			Type type;
			System.Reflection.Assembly assembly;
			
				
			// Check if there is a editor associated with the control
			if (Editor != null)
			{
				return Editor;
			}
			// Check if the object has a UITypeEditor reference
			if (editableObject != null)
			{
				atts = TypeDescriptor.GetAttributes(editableObject);
				
				attEditor = (EditorAttribute)atts[typeof(System.ComponentModel.EditorAttribute)];
				if (attEditor !=  null)
				{
					type = Type.GetType(attEditor.EditorTypeName);
					assembly = System.Reflection.Assembly.GetAssembly(type);
					// This clears the field behind Editor, so an editor found from the attribute
					// is never cached. DrawContent only paints a value preview when an editor was
					// set explicitly.
					this.editor = null;
					if (assembly != null)
					{
						// EditorTypeName is assembly-qualified, e.g. "A.B.MyEditor, MyAsm" becomes
						// "A.B.MyEditor". The instance is created from the assembly of the
						// resolved type, and anything that is not a UITypeEditor yields null.
						return assembly.CreateInstance(attEditor.EditorTypeName.Split(',')[0]) as UITypeEditor;																		
					}
				}        			
			}
			return null;
		}

		/// <summary>
		/// Draws the emphasized content area of the <see cref="EditableObjectControl"></see>.
		/// </summary>
		/// <param name="g">Graphics in which to draw the <see cref="EditableObjectControl"></see>.</param>
		private void DrawContent (Graphics g)
		{			
			Rectangle buttonRect;				
			Rectangle contentRect;
			int offsetLeft = 0;

			contentRect = ClientRectangle;

			// Draw the "..." button first.
			buttonRect = new Rectangle(contentRect.Width-18, 0, 18, contentRect.Height);			

			// Content rectangle.
			Image img = imageList.Images[1];
			
			g.DrawImage(img , buttonRect.Left + (buttonRect.Width - img.Width) / 2, buttonRect.Top + (buttonRect.Height - img.Height) / 2);
			contentRect.Width -= 18;

			// Adjust left margin when control has mouse over it.
			offsetLeft = 0;
			// While hovered but not pressed, the preview and text shift 1 px right.
			if (mouseOver && !mouseCapture) {offsetLeft = 1;}
			if(editor != null && editor.GetPaintValueSupported())
			{
				
				// The value preview is a square whose side equals the control height, drawn at the
				// left of the content area.
				Rectangle remainingRect = new Rectangle(contentRect.Left + offsetLeft, contentRect.Top, contentRect.Height, contentRect.Height);
                PaintValueEventArgs e = new PaintValueEventArgs(null, this.editableObject, g, remainingRect);

				g.DrawRectangle(new Pen(Color.FromKnownColor(KnownColor.ControlDark)), remainingRect);
				editor.PaintValue(e);
				// The text starts after the preview square, and its width shrinks by the same
				// amount.
				contentRect.Offset(remainingRect.Width,0);
				contentRect.Width -= remainingRect.Width; 
			}			
			if (drawString)
			{
				StringFormat format = new StringFormat();
				
				format.Trimming = StringTrimming.EllipsisWord;				
				format.LineAlignment = StringAlignment.Center;				
				format.Alignment = StringAlignment.Near;	
				format.FormatFlags = StringFormatFlags.NoWrap;	
				
				// 2 px left padding. With NoWrap and EllipsisWord, text that is too long ends in
				// "..." instead of wrapping.
				RectangleF rectF = new RectangleF(contentRect.Left + 2 + offsetLeft, contentRect.Top, contentRect.Width - 2, contentRect.Height);
				g.DrawString(DisplayText, Font, new SolidBrush(ForeColor), rectF, format);	
			}
			
			
			


		}
	
		/// <summary>
		/// Draws the <see cref="EditableObjectControl"></see> borders.
		/// </summary>
		/// <param name="g">Graphics in which to draw the <see cref="EditableObjectControl"></see>.</param>
		private void DrawBorder(Graphics g)
		{
			Rectangle r;
			r = ClientRectangle;			

			// A disabled control draws no border or highlight, only its content.
			if (Enabled)
			{
				if (mouseCapture)
				{
					g.FillRectangle(new SolidBrush(Color.FromArgb(20, Color.Blue)), r);			
					ControlPaint.DrawBorder(g, r, Color.FromKnownColor(KnownColor.ControlDark), 
						ButtonBorderStyle.Inset);
				}
				else if (mouseOver || Focused)	
				{
					g.FillRectangle(new SolidBrush(Color.FromArgb(20, Color.Blue)), r);			
					ControlPaint.DrawBorder(g, r, Color.FromKnownColor(KnownColor.ControlDark), 
						ButtonBorderStyle.Outset);
				}
				else
				{	
					ControlPaint.DrawBorder(g, r, Color.FromKnownColor(KnownColor.ControlDark), 
						ButtonBorderStyle.Solid);
				}
			}
		}
	}
}
