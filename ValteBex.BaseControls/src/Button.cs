/*
 * Draws a flat button that shows an image beside its text, centred in the control, with a faint
 * blue outline and tint while the mouse is over it or it has focus. The mouse handlers record
 * hover, capture and which mouse button began a press, and each change calls Invalidate so that
 * OnPaint redraws from those fields. OnPaint clears to the parent's back colour, DrawBorder then
 * fills with the control's own back colour and adds the outline, and DrawContent lays out the
 * image and text last.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace ValteBex.BaseControls
{
	/// <summary>
	/// Represents a flat button showing an image and text.
	/// </summary>
	[DefaultEvent( "Click" )]
	[DefaultProperty( "Text" )]
	public class Button : Panel
	{
		#region Public Properties
		[Description( "" )]
		[Category( "Appearance" )]
		public Image Image
		{
			get { return image; }
			set
			{
				image = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Compares by reference with the shared defImage bitmap, so any other image, including
		/// null, is treated as changed and serialized.
		/// </summary>
		public bool ShouldSerializeImage()	{ return image != defImage; }
		public void ResetImage()			{ image = defImage; }

		[Description( "" )]
		[Category( "Appearance" )]
		public bool Pressed
		{
			get { return pressed; }
			set
			{
				pressed = value;
				Invalidate();
			}
		}
		public bool ShouldSerializePressed()	{ return pressed != defPressed; }
		public void ResetPressed()				{ pressed = defPressed; }
		#endregion

		#region Private variables
		private bool    mouseOver;
		private bool	mouseCapture;
		/// <summary>
		/// Used in place of a null Image so that DrawContent can still read a width and height when
		/// laying out.
		/// </summary>
		private Image	dummyImage = new Bitmap( 1, 1 );
		private Image	image = defImage;
		private bool	pressed = defPressed;
		private MouseButtons mouseButton;
		#endregion

		public Button()
		{
			mouseOver	= false;
			mouseCapture= false;
			mouseButton = MouseButtons.None;

			SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );
			SetStyle( ControlStyles.StandardDoubleClick, false );
			SetStyle( ControlStyles.Selectable, false );
			ForeColor = Color.Blue;
		}

		#region Handling mouse events
		protected override void OnMouseDown( MouseEventArgs e )
		{
			base.OnMouseDown( e );
			// A new press starts only when none is in progress, and the button that began it is
			// stored so that only its release ends the press.
			if( !mouseCapture )
			{
				mouseOver		= true;
				mouseCapture	= true;
				mouseButton		= e.Button;
				Invalidate();
			}
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp( e );
			if( e.Button == mouseButton )
			{
				mouseCapture = false;
				Invalidate();
			}
			else
			{
				// Releasing a different mouse button keeps capture on this control until the
				// original button is released.
				Capture = true;
			}
		}

		protected override void OnMouseEnter( EventArgs e )
		{
			base.OnMouseEnter( e );
			mouseOver = true;
			Invalidate();
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			base.OnMouseLeave( e );
			mouseOver = false;
			Invalidate();
		}
		#endregion

		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );
			Invalidate();
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );

			e.Graphics.FillRectangle( new SolidBrush( Parent.BackColor ), ClientRectangle );
			DrawBorder( e.Graphics );
			DrawContent( e.Graphics );
			if (DesignMode)
			{
				ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.FromArgb(50, Color.Blue), ButtonBorderStyle.Solid);
			}
		}

		private void DrawContent( Graphics g )
		{
			// For example, a 16x16 image with text measuring 40x13 gives w = 61 and h = 16; in a
			// 100x30 control the image is drawn at (19, 7) and the text at (40, 8).
			int pad = 5;
			Image img = Image;
			if( img == null ) img = dummyImage;

			Text = Text.Trim();

			SizeF textSize = new SizeF( 0,0 );
			if( Text.Length > 0 )
			{
				textSize = g.MeasureString( Text, Font );
			}
			else
			{
				pad = 0;
			}
			int w = (int)(img.Width + pad + textSize.Width);
			int h = (int)Math.Max( img.Height, textSize.Height );

			Point imgLoc = new Point( (ClientRectangle.Width - w)/2,
				(ClientRectangle.Height - h)/2 );
			Point textLoc = new Point( (ClientRectangle.Width - w) / 2 + img.Width + pad,
				(ClientRectangle.Height - (int)textSize.Height)/2 );

			if( Enabled )
			{
				int offs = 0;
				g.DrawImage( img, imgLoc.X+offs, imgLoc.Y+offs );
				g.DrawString( Text, Font, new SolidBrush( ForeColor ),
					textLoc.X+offs, textLoc.Y+offs );
			}
			else
			{
				ControlPaint.DrawImageDisabled( g, img, imgLoc.X, imgLoc.Y, BackColor );
				g.DrawString( Text, Font, new SolidBrush( SystemColors.ControlDark ),
					textLoc.X, textLoc.Y );
			}
		}

		private void DrawBorder( Graphics g )
		{
			g.FillRectangle( new SolidBrush( BackColor ), ClientRectangle );
			if( mouseOver || Focused )
			{
				if( Enabled )
				{
					ButtonBorderStyle borderStyle = ButtonBorderStyle.Solid;
					// Offsetting by -1 and widening by one pushes the top and left edges outside
					// the client area, so hovering shows only the right and bottom lines. While
					// pressed, the offset is 0, so the top and left lines show and the right and
					// bottom ones fall outside.
					int inflateSize = -1;
					if( mouseCapture ) inflateSize = 0;
					Rectangle rect = ClientRectangle;
					rect.Offset( inflateSize, inflateSize );
					rect.Width += 1;
					rect.Height += 1;

					ControlPaint.DrawBorder( g, rect, Color.FromArgb(50, Color.Blue), borderStyle );
					g.FillRectangle( new SolidBrush( Color.FromArgb(10, Color.Blue) ), rect );
				}
			}
		}

		#region Private variables
		private static Image	defImage	= new Bitmap( 1, 1 );
		private static bool		defPressed	= false;
		#endregion
	}
}
