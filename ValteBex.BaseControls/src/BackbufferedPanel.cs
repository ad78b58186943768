using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace ValteBex.BaseControls
{
	/// <summary>
	/// Represents a panel which provides a back buffer for its paint events
	/// to reduce flicker.
	/// </summary>
	[ToolboxItem(false)]
	public class BackbufferedPanel :
		UserControl
	{
		#region Fields
		private Bitmap	backBuffer;
		private bool	dirty;
		#endregion

		#region Events

		/// <summary>
		/// Raised whenever the back buffer needs to be painted.
		/// </summary>
		public event PaintEventHandler BufferPaint = delegate {};

		#endregion

		/// <summary>
		/// Constructs and initializes a new instance of the
		/// <see cref="BackbufferedPanel"/> class.
		/// </summary>
		public BackbufferedPanel()
		{
			this.SetStyle(ControlStyles.ResizeRedraw, true);
		}

		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.Name			= "BackbufferedPanel";
			this.Size			= new System.Drawing.Size(204, 212);
		}

		/// <summary>
		/// Raises <see cref="BufferPaint"/>.
		/// </summary>
		protected virtual void RaiseBufferPaint( PaintEventArgs e )
		{
			BufferPaint( this, e );
		}

		/// <summary>
		/// Raises <see cref="Control.Resize"/>.
		/// </summary>
		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );
			dirty = true;
		}

		/// <summary>
		/// Raises <see cref="Control.Paint"/>.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			Graphics gr = e.Graphics;

			// The buffer is rebuilt only when the client size is non-zero, so a minimised or
			// collapsed panel keeps its old bitmap instead of creating a zero-sized one.
			if( backBuffer == null || ( backBuffer.Size != ClientRectangle.Size
				&& ClientRectangle.Width != 0 && ClientRectangle.Height != 0 ) )
			{
				backBuffer	= new Bitmap( ClientRectangle.Width, ClientRectangle.Height, gr );
				dirty		= true;
			}
			Rectangle srcRect	= new Rectangle( new Point( 0,0 ), backBuffer.Size );

			// The buffer is repainted only after a resize, an invalidation or a new bitmap;
			// otherwise the last image is copied as is.
			if( dirty )
			{
				using( Graphics buffGr = Graphics.FromImage( backBuffer ) )
				{
					// Only the clip rectangle is cleared, while BufferPaint handlers receive the
					// full buffer rectangle and are expected to repaint all of it.
					buffGr.FillRectangle( new SolidBrush( BackColor ), e.ClipRectangle );
                    using (PaintEventArgs buffArgs = new PaintEventArgs(buffGr, srcRect))
					{
						RaiseBufferPaint( buffArgs );
					}
				}
				dirty = false;
			}

			// When the client area is zero-sized the old buffer is still drawn, scaled to the
			// current client rectangle.
			gr.DrawImage( backBuffer, ClientRectangle, 0, 0, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel );
		}

		/// <summary>
		/// Paints the background of the control.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs e )
		{
			// No need to paint the background, since we're going to paint over it anyway.
		}

		/// <summary>
		/// Raises <see cref="Control.Invalidated"/>.
		/// </summary>
		protected override void OnInvalidated( InvalidateEventArgs e )
		{
			// Marked before the base call so any paint triggered by the invalidation already sees
			// the buffer as dirty.
			dirty = true;
			base.OnInvalidated( e );
		}
	}
}
