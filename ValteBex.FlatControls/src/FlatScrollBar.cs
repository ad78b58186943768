/*
 * An abstract scroll bar control built from docked panels: two arrow buttons at the ends, a track
 * panel, and a thumb button whose position and size OnPaint computes from Value, Minimun, Maximum
 * and LargeChange. Pressing an arrow or the track sets mousePressed under lock(this) and passes a
 * signed step to ThreadClass.DoWork on a new background thread. Dragging the thumb captures the
 * mouse and turns pixel offsets into values. Clamping and the ValueChanged event both happen only
 * in SetValue. The property setters store the value and call Invalidate, so layout and colors are
 * reapplied on the next paint.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using ValteBex.BaseControls;

#endregion

namespace ValteBex.FlatControls
{
	/// <summary>
	/// FlatControls ScrollBar
	/// </summary>
	[DefaultEvent("ValueChanged")]
	public abstract class FlatScrollBar : System.Windows.Forms.UserControl
	{
		#region Variables

		/// <summary>
		/// Defaults shared by the field initializers further down and by the ShouldSerialize and
		/// Reset methods, which compare against or restore these values.
		/// </summary>
		private static int defaultLargeChange = 10;
		private static int defaultSmallChange = 1;
		private static int defaultMinimun	= 0;
		private static int defaultMaximum	= 100;
		private static int defaultValue		= 0;
		private static Orientation defaultOrientation	= Orientation.Horizontal;
		private static Color defaultBaseColor = System.Drawing.Color.Lavender;
		private static Color defaultBackColor = Color.White;

		/// <summary>
		/// Holds the arrow and thumb images: indices 0-2 are used for horizontal orientation and
		/// 3-5 for vertical.
		/// </summary>
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		/// <summary>
		/// The track, nested inside panel3. Its width or height is the pixel length that all thumb
		/// position and size calculations scale against.
		/// </summary>
		private System.Windows.Forms.Panel panelRange;
		private ValteBex.BaseControls.Button button1;
		private ValteBex.BaseControls.Button button2;
		private ValteBex.BaseControls.Button button3;
		private System.Windows.Forms.Panel panel3;
		private System.ComponentModel.IContainer components;

		#endregion

		/// <summary>
		/// True between a left press on an arrow or the track and the matching mouse-up. Every
		/// write happens under lock(this).
		/// </summary>
		internal bool mousePressed = false;

		/// <summary>
		/// The point where the thumb was grabbed, in thumb coordinates. Point.Empty means no drag
		/// is in progress.
		/// </summary>
		private System.Drawing.Point b3MousePos = System.Drawing.Point.Empty;

		#region Designer Methonds

		internal ValteBex.BaseControls.Button Button3
		{
			get{return button3;}
			set{button3=value;}
		}

		/// <summary>
		/// The components container owns imageList, so disposing it also releases the images.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
				if (components != null) 
				{
					components.Dispose();
				}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FlatScrollBar));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.button1 = new ValteBex.BaseControls.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.button2 = new ValteBex.BaseControls.Button();
			this.panelRange = new System.Windows.Forms.Panel();
			this.button3 = new ValteBex.BaseControls.Button();
			this.panel3 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panelRange.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.button1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.DockPadding.All = 1;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(132, 120);
			this.panel1.TabIndex = 0;
			// 
			// button1
			// 
			this.button1.BackColor = System.Drawing.Color.Lavender;
			this.button1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.button1.ForeColor = System.Drawing.Color.Blue;
			this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
			this.button1.Location = new System.Drawing.Point(1, 1);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(130, 118);
			this.button1.TabIndex = 0;
			this.button1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button1_MouseUp);
			this.button1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button1_MouseDown);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.button2);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.DockPadding.All = 1;
			this.panel2.Location = new System.Drawing.Point(0, 296);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(132, 100);
			this.panel2.TabIndex = 0;
			// 
			// button2
			// 
			this.button2.BackColor = System.Drawing.Color.Lavender;
			this.button2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.button2.DockPadding.All = 2;
			this.button2.ForeColor = System.Drawing.Color.Blue;
			this.button2.Image = ((System.Drawing.Image)(resources.GetObject("button2.Image")));
			this.button2.Location = new System.Drawing.Point(1, 1);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(130, 98);
			this.button2.TabIndex = 1;
			this.button2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button2_MouseUp);
			this.button2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button2_MouseDown);
			// 
			// panelRange
			// 
			this.panelRange.Controls.Add(this.button3);
			this.panelRange.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelRange.Location = new System.Drawing.Point(1, 1);
			this.panelRange.Name = "panelRange";
			this.panelRange.Size = new System.Drawing.Size(130, 174);
			this.panelRange.TabIndex = 0;
			this.panelRange.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseUp);
			this.panelRange.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel3_MouseDown);
			// 
			// button3
			// 
			this.button3.BackColor = System.Drawing.Color.Lavender;
			this.button3.ForeColor = System.Drawing.Color.Blue;
			this.button3.Image = ((System.Drawing.Image)(resources.GetObject("button3.Image")));
			this.button3.Location = new System.Drawing.Point(8, 12);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(56, 36);
			this.button3.TabIndex = 1;
			this.button3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button3_MouseUp);
			this.button3.MouseMove += new System.Windows.Forms.MouseEventHandler(this.button3_MouseMove);
			this.button3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button3_MouseDown);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.panelRange);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.DockPadding.All = 1;
			this.panel3.Location = new System.Drawing.Point(0, 120);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(132, 176);
			this.panel3.TabIndex = 1;
			// 
			// FlatScrollBar
			// 
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.Name = "FlatScrollBar";
			this.Size = new System.Drawing.Size(132, 396);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panelRange.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}



		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public FlatScrollBar()
		{
			// Must run first because the image assignments below read from imageList, which it
			// creates.
			this.InitializeComponent();

			// Not selectable, so clicking the bar does not take focus from other controls.
			this.SetStyle(ControlStyles.Selectable,false);
			// A resize repaints, which in turn recomputes the thumb layout in OnPaint.
			this.SetStyle(ControlStyles.ResizeRedraw, true);

			this.button1.Image = this.imageList.Images[0];
			this.button2.Image = this.imageList.Images[1];
			this.button3.Image = this.imageList.Images[2];
		}
		#endregion

		#region Events
		/// <summary>
		/// Starting with an empty delegate means the event is never null when raised.
		/// </summary>
		public event System.EventHandler ValueChanged = delegate { };
		internal virtual void OnValueChanged(System.EventArgs e)
		{
			if(this.ValueChanged!=null)
			{
				this.ValueChanged(this,e);
			}
		}
		#endregion
		
		#region Properties

		/// <summary>
		/// A large step (in increments, not pixels) that the ScrollBar will scroll. 
		/// </summary>
		[Category("Behavior")]
		[Description("")]
		public int LargeChange 
		{
			get{return this.largeChange;}
			set
			{
				// max is the number of values in the range, counting both ends: 0..100 gives 101.
				// The clamp uses the bounds in force at the moment of setting; changing Maximum or
				// Minimun later does not re-clamp this value.
				int max = Math.Abs(this.maximum-this.minimun)+1;
				value=Math.Abs(value);
				if(value>max){value=max;}

				this.largeChange = value;
				this.Invalidate();
			}
		}

		public bool ShouldSerializeLargeChange()
		{
			return (this.largeChange != defaultLargeChange);
		}

		public void ResetLargeChange()
		{
			this.largeChange = defaultLargeChange;
		}

		/// <summary>
		/// A small step (in increments, not pixels) that the ScrollBar will scroll. 
		/// </summary>
		[Category("Behavior")]
		[Description("")]
		public int SmallChange 
		{
			get{return this.smallChange;}
			set
			{
				int max = Math.Abs(this.maximum-this.minimun)+1;
				value=Math.Abs(value);
				if(value>max){value=max;}
				// Unlike LargeChange, zero is raised to 1, so an arrow press always moves by at
				// least one.
				if(value==0){value=1;}

				this.smallChange = value;
				this.Invalidate();
			}
		}

		public bool ShouldSerializeSmallChange()
		{
			return (this.smallChange != defaultSmallChange);
		}

		public void ResetSmallChange()
		{
			this.smallChange = defaultSmallChange;
		}

		/// <summary>
		/// The lower limit of values of the scrollable range. 
		/// </summary>
		[Category("Behavior")]
		[Description("")]
		public int Minimun 
		{
			get{return this.minimun;}
			set
			{
				// Stored as given: Value, LargeChange and SmallChange are not re-checked against
				// the new bound.
				this.minimun = value;
				this.Invalidate();
			}
		}

		public bool ShouldSerializeMinimun()
		{
			return (this.minimun != defaultMinimun);
		}

		public void ResetMinimun()
		{
			this.minimun = defaultMinimun;
		}

		/// <summary>
		/// The upper limit of values of the scrollable range. 
		/// </summary>
		[Description("")]
		[Category("Behavior")]
		public int Maximum
		{
			get{return this.maximum;}
			set
			{
				this.maximum = value;
				this.Invalidate();
			}
		}

		public bool ShouldSerializeMaximum()
		{
			return (this.maximum != defaultMaximum);
		}

		public void ResetMaximum()
		{
			this.maximum = defaultMaximum;
		}

		/// <summary>
		/// A numeric value that represents the current position of the scroll box on the scroll bar control.
		/// </summary>
		[Category("Behavior")]
		[Description("")]
		public int Value
		{
			get{return this.value;}
			set
			{
				// Assigns without clamping and without raising ValueChanged. Only SetValue clamps
				// the value and notifies listeners.
				this.value = value;
				this.Invalidate();
			}
		}

		public bool ShouldSerializeValue()
		{
			return (this.value != defaultValue);
		}

		public void ResetValue()
		{
			this.value = defaultValue;
		}

		/// <summary>
		/// The horizontal or vertical orientation of the scroll bar.
		/// </summary>
		[Category("Behavior")]
		[Description("")]
		protected internal Orientation Orientation
		{
			get{return this.orientation;}
			set
			{
				this.orientation = value;

				// The image set is chosen from the new orientation. ResetOrientation assigns only
				// the field, so it neither swaps images nor invalidates.
				if(this.Orientation==Orientation.Horizontal)
				{
					this.button1.Image = this.imageList.Images[0];
					this.button2.Image = this.imageList.Images[1];
					this.button3.Image = this.imageList.Images[2];
				}
				else
				{
					this.button1.Image = this.imageList.Images[3];
					this.button2.Image = this.imageList.Images[4];
					this.button3.Image = this.imageList.Images[5];
				}
				this.Invalidate();
			}
		}

		public bool ShouldSerializeOrientation()
		{
			return (this.orientation != defaultOrientation);
		}

		public void ResetOrientation()
		{
			this.orientation = defaultOrientation;
		}

		/// <summary>
		/// The BaseColor of the control.
		/// </summary>
		[Description("")]
		[Category("Appearance")]
		public Color BaseColor
		{
			get{return this.baseColor;}
			set
			{
				this.baseColor = value;
				this.Invalidate();
			}
		}

		public bool ShouldSerializeBaseColor()
		{
			return (this.BaseColor != defaultBaseColor);
		}

		public void ResetBaseColor()
		{
			// Goes through the property, so unlike the other Reset methods it also invalidates.
			this.BaseColor = defaultBaseColor;
		}
		
		/// <summary>
		/// The background color.
		/// </summary>
		[Description("")]
		[Category("Appearance")]
		public override Color BackColor
		{
			set
			{
				// Kept in its own field rather than the base control's. OnPaint copies it onto the
				// three outer panels.
				this.backColor = value;
				this.Invalidate();
			}
			get
			{
				return this.backColor;
			}
		}

		public bool ShouldSerializeBackColor()
		{
			return (this.backColor != defaultBackColor);
		}

		public override void ResetBackColor()
		{
			this.backColor = defaultBackColor;
		}
		#endregion

		#region Variables

		private Color baseColor = defaultBaseColor;
		private Color backColor = defaultBackColor;
		private int largeChange = defaultLargeChange;
		private int smallChange = defaultSmallChange;
		private int minimun = defaultMinimun;
		private int maximum = defaultMaximum;
		private int value = defaultValue;
		private Orientation orientation = defaultOrientation;

		#endregion

		#region Methods

		/// <summary>
		/// Lightens a color for the specified perc
		/// </summary>
		internal static Color Lighten(Color c, int tpc)
		{
			// Blends each channel toward white by tpc percent. With tpc 75 and R 230: (75*255 +
			// 25*230)/100 = 248. A tpc from 0 to 100 keeps each channel within 0..255.
			int red = (tpc*255 + (100-tpc)*c.R)/100;
			int green = (tpc*255 + (100-tpc)*c.G)/100;
			int blue = (tpc*255 + (100-tpc)*c.B)/100;
			return Color.FromArgb(red,green,blue);
		}

		/// <summary>
		/// Increments the value
		/// </summary>
		internal void IncrementValue(int dx)
		{
			// dx is a signed step, and the result is clamped and announced through SetValue.
			int x=this.Value+dx;
			this.SetValue(x);
		}

		private void SetValue(int x)
		{
			// The upper bound keeps the thumb's far edge inside the range. With Maximum 100 and
			// LargeChange 10, the highest value is 91. The lower bound is Minimun. ValueChanged fires
			// only when the value really changes, and Update() repaints before handlers run.
			if(x>this.Maximum-this.LargeChange+1){x=(this.Maximum-this.LargeChange+1);}
			if(x<this.Minimun){x=this.Minimun;}

			if(this.Value!=x)
			{
				this.Value = x;
				this.Update();
				this.OnValueChanged(new EventArgs());
			}
		}

		private void UpdateScrollValue(int dx)
		{
			// Each call starts a separate thread. IsBackground means these threads do not keep the
			// process alive after the main thread ends.
			ThreadClass tc = new ThreadClass();
			tc.ValueChange = dx;
			tc.FlatScrollBar = this;
			Thread t = new Thread(new ThreadStart(tc.DoWork));
			t.IsBackground = true;
			t.Start();
		}
		#endregion

		#region Paint
		/// <summary>
		/// Paints the control
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Colors
			this.panel1.BackColor = BackColor;
			// Colors are reapplied on every paint. The track uses the base color lightened by 75
			// percent.
			this.panel2.BackColor = BackColor;
			this.panel3.BackColor = BackColor;
			this.panelRange.BackColor = Lighten(this.baseColor,75);
			this.button1.BackColor = this.baseColor;
			this.button2.BackColor = this.baseColor;
			this.button3.BackColor = this.baseColor;

			// The same inclusive value count used by the LargeChange and SmallChange setters.
			int max = Math.Abs(this.maximum-this.minimun)+1;

			// Dock
			if(this.Orientation==Orientation.Horizontal)
			{
				// Arrows dock to the left and right ends at 16 px. BringToFront puts the track
				// last in docking order, so it fills the space left between them.
				this.panel1.Dock = DockStyle.Left;
				this.panel2.Dock = DockStyle.Right;
				this.panelRange.BringToFront();
				
				this.panel1.Width = 16;
				this.panel2.Width = 16;

				// Left edge is the track width times (value - minimum) / count. For a 202 px
				// track, range 0..100 and Value 50: 202*50/101 = 100.
				this.button3.Left = ((int)(((double)this.panelRange.Width*(double)(this.value-this.minimun))/(double)max));
				this.button3.Top = 0;
				this.button3.Height = this.panelRange.Height+1;
				if(this.largeChange>=max)
				{
					this.button3.Width = this.panelRange.Width;
				}
				else
				{
					// Thumb width is proportional to LargeChange: 202*10/101 = 20. At the highest
					// value SetValue allows, 91, the left edge is 182, so the thumb ends exactly
					// at 202.
					this.button3.Width = this.panelRange.Width*this.largeChange/max;
				}
			}
			else
			{
				// Vertical layout mirrors the horizontal one, using heights and top/bottom
				// docking.
				this.panel1.Dock = DockStyle.Top;
				this.panel2.Dock = DockStyle.Bottom;
				this.panelRange.BringToFront();

				this.panel1.Height = 16;
				this.panel2.Height = 16;

				this.button3.Top = ((int)(((double)this.panelRange.Height*(double)(this.value-this.minimun))/(double)max));
				this.button3.Left = -1;
				this.button3.Width = this.panelRange.Width+1;
				if(this.largeChange>=max)
				{
					this.button3.Height = this.panelRange.Height;
				}
				else
				{
					this.button3.Height = this.panelRange.Height*this.largeChange/max;
				}
			}
			// The base call raises Paint only after the child layout above has been updated.
			base.OnPaint(e);
		}
		#endregion

		#region Control events

		private void button1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only the left button scrolls. Other buttons leave mousePressed unchanged.
			if(e.Button==MouseButtons.Left)
			{
				lock (this)
				{
					this.mousePressed = true;

					// A negative step moves toward Minimun.
					this.UpdateScrollValue(-this.smallChange);
				}
			}
		}

		private void button1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lock(this)
			{
				this.mousePressed = false;
			}
		}

		private void button2_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button==MouseButtons.Left)
			{
				lock(this)
				{
					this.mousePressed = true;

					this.UpdateScrollValue(this.smallChange);
				}
			}
		}

		private void button2_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lock(this)
			{
				this.mousePressed = false;
			}
		}

		private void panel3_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button==MouseButtons.Left)
			{
				lock (this)
				{
					this.mousePressed = true;

					if(this.Orientation==Orientation.Horizontal)
					{
						// The click is compared with the thumb's leading edge: before it pages
						// back by LargeChange, at or after it pages forward. This handler is wired
						// to panelRange in InitializeComponent.
						if(e.X<this.button3.Left)
						{
							this.UpdateScrollValue(-this.largeChange);
						}
						else
						{
							this.UpdateScrollValue(this.largeChange);
						}
					}
					else
					{
						if(e.Y<this.button3.Top)
						{
							this.UpdateScrollValue(-this.largeChange);
						}
						else
						{
							this.UpdateScrollValue(this.largeChange);
						}
					}
				}
			}
		}

		private void panel3_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lock(this)
			{
				this.mousePressed = false;
			}
		}

		private void button3_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Capturing the mouse keeps MouseMove events arriving even when the pointer leaves the
			// thumb during a drag.
			this.b3MousePos = new Point(e.X,e.Y);
			this.button3.Capture = true;
		}

		private void button3_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Acts only during a drag, that is, between the thumb's MouseDown and MouseUp.
			if(this.button3.Capture && this.b3MousePos!=Point.Empty)
			{
				if(this.Orientation==Orientation.Horizontal)
				{
					// The new thumb edge is the pointer position plus the current edge minus the
					// grab offset. It is scaled by the range over the track length, from Minimun. Edge
					// 60 on a 200 px track with range 0..100 gives 30.
					int left = e.X + this.button3.Left-this.b3MousePos.X;
					this.SetValue(this.minimun+left*(this.maximum-this.minimun)/this.panelRange.Width);
				}
				else
				{
					// Same mapping as the horizontal case, using the top edge and the track
					// height.
					int top = e.Y + this.button3.Top-this.b3MousePos.Y;
					this.SetValue(this.minimun+top*(this.maximum-this.minimun)/this.panelRange.Height);
				}
			}
		}

		private void button3_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Clearing the grab point and releasing capture ends the drag, so later moves are
			// ignored.
			this.b3MousePos = Point.Empty;
			this.button3.Capture = false;
		}
		#endregion
	}
}
