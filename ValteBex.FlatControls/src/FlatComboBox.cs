using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ValteBex.FlatControls
{
	/// <summary>
	/// A Combobox that has no default border drawing turned on and that has a drop down button that is always colored.
	/// </summary>
	public class FlatComboBox : ComboBox
	{
		private const int WM_PAINT = 0x000F;
		private const int WM_NC_PAINT = 0x85;
		private static Color defaultBorderColor = SystemColors.ControlDark;
        private Color borderColor = defaultBorderColor;
        private static Color defaultButtonColor = Color.Lavender;
        private Color buttonColor = defaultButtonColor;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageList;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Designer-generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FlatComboBox));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // FlatComboBox
            // 
            this.IntegralHeight = false;
        }
        #endregion

		/// <summary>
		/// Returns or sets the border color of the control.
		/// </summary>
		[Category("XXX")]
		[Description("YYY")]
		public Color BorderColor
		{
			get
			{
				return borderColor;
			}
			set
			{
				borderColor = value;
				// Invalidate forces a repaint so the new border shows at once.
				Invalidate();
			}
		}

		/// <summary>
		/// Indicates whether the BorderColor property should be persisted.
		/// </summary>
		public bool ShouldSerializeBorderColor()
		{
			// The designer persists BorderColor only when it differs from the static default.
			return borderColor != defaultBorderColor;
		}

		/// <summary>
		/// Resets the BorderColor property to its default value.
		/// </summary>
		public void ResetBorderColor()
		{
			borderColor = defaultBorderColor;
		}


		/// <summary>
		/// Returns or sets the button color of the control.
		/// </summary>
		[Category("")]
		[Description("YYY")]
		public Color ButtonColor
		{
			get
			{
				return buttonColor;
			}
			set
			{
				buttonColor = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Indicates whether the ButtonColor property should be persisted.
		/// </summary>
		public bool ShouldSerializeButtonColor()
		{
			return buttonColor != defaultButtonColor;
		}

		/// <summary>
		/// Resets the ButtonColor property to its default value.
		/// </summary>
		public void ResetButtonColor()
		{
			buttonColor = defaultButtonColor;
		}


        /// <summary>
        /// Constructor.
        /// </summary>
        public FlatComboBox()
        {
            InitializeComponent();
            // ResizeRedraw repaints the whole control on resize, so the button keeps its place at
            // the right edge.
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// Repaints the face at once so it shows the new choice: under Mono the skipped WM_NC_PAINT
        /// leaves no WM_PAINT queued after an Invalidate.
        /// </summary>
        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            Refresh();
        }

		/// <summary>
		/// Overrides the base WndProc so that we can catch the WM_PAINT and WM_NC_PAINT messages.  We ignore the WM_NC_PAINT
		/// message, and fill in the client area when we receive a WM_PAINT message. This eliminates drawing done by the base class.
		/// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_PAINT:
                    // The base paint runs first so the window's update region is validated, and
                    // the drawing below then covers whatever the base drew.
                    base.WndProc(ref m);
                    
                    // Capture the graphics context in a bitmap so it can be blitted out all at once,
                    // which eliminates flicker.
                    Rectangle bounds = ClientRectangle;
                    // The bitmap matches the client area, so the whole face is composed off-screen
                    // and copied in a single DrawImage call below.
                    using (Bitmap bmp = new Bitmap(bounds.Width, ClientRectangle.Height))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            // Draw the background and border.
                            Rectangle rect = new Rectangle(0, 0, ClientRectangle.Width - 1, ClientRectangle.Height - 1);
                            g.FillRectangle(new SolidBrush(Color.White), rect);
                            g.DrawRectangle(new Pen(borderColor), rect);

                            //
                            // Draw the text.
                            //
                            using (StringFormat format = new StringFormat())
                            {
                                format.Alignment = StringAlignment.Near;
                                format.LineAlignment = StringAlignment.Center;
                                format.Trimming = StringTrimming.EllipsisCharacter;
                                format.FormatFlags = StringFormatFlags.NoWrap;
                                g.DrawString(Text, Font, new SolidBrush(ForeColor), rect, format);
                            }

                            // Only draw the drop-down bit if the user has not set the style to Simple.
                            // A ComboBox with style Simple has no drop-down bit.
                            if (DropDownStyle != ComboBoxStyle.Simple)
                            {
                                // Insetting by 2 on each side keeps the button inside the outer
                                // border; with a 100x21 client area this gives rect (2,2,96,17).
                                rect = Rectangle.Inflate(ClientRectangle, -2, -2);
                                // The portion to draw.
                                Rectangle dropDown = Rectangle.Intersect(rect, new System.Drawing.Rectangle(rect.Width - 14, 0, 22, Height));
                                g.FillRectangle(new SolidBrush(buttonColor), dropDown);
                                g.DrawRectangle(new Pen(borderColor), dropDown.Left, dropDown.Top, dropDown.Width - 1, dropDown.Height - 1);

                                //
                                // Draw the drop-down button image
                                //
                                Image image = imageList.Images[0];
                                // The glyph is centred in the button, with y nudged down one
                                // pixel; with a 14x17 button and a 16x16 image the x offset is
                                // (14-16)/2 = -1.
                                int x = dropDown.Left + (dropDown.Width - image.Width) / 2;
                                int y = dropDown.Top + 1 + (dropDown.Height - image.Height) / 2;
                                g.DrawImage(image, x, y);
                            }
                        }

                        // Draw the whole thing to prevent flicker.
                        using (Graphics dest = CreateGraphics())
                        {
                            dest.DrawImage(bmp, 0, 0);
                        }
                    }
                    break;

                // Skipping the non-client paint stops the system border and button from being
                // drawn over the flat look.
                case WM_NC_PAINT:
                    // Ignore the non-client request so that the screen does not flicker.
                    break;

                default:
                    // Process all other messages.
                    base.WndProc(ref m);
                    break;
            }
        }
    }
}
