/*
 * Keeps a bitmap for textured fills, builds a TextureBrush from it on request, and releases the
 * bitmap on disposal. The Editor attribute lets a property grid edit this object through
 * BrushToolTextureEditor, and ToString supplies the grid's fixed display text.
 */
namespace Bratetia
{
	using System;
	using System.Drawing;
	using System.Drawing.Design;
	using System.ComponentModel;

	[Editor(typeof(BrushToolTextureEditor), typeof(UITypeEditor))]
	public class BrushToolTexture : IDisposable
	{
		public override string ToString(){
			return "...";
		}
				
		private Bitmap bitmap = new Bitmap(16, 16);

		public BrushToolTexture(){ }
		
		/// <summary>
		/// Each call makes a new brush over the current bitmap, and the caller is responsible for
		/// disposing it.
		/// </summary>
		public Brush GetBrush(){
			return new TextureBrush(this.bitmap);
		}
		
		[Category("Apariencia")]
		[Description("Símbolo de relleno (bmp, jpg, ico, etc.)")]
		[DisplayName("Imagen para Textura")]
		public System.Drawing.Bitmap Bitmap{
			get{ return this.bitmap; }
			set{ this.bitmap = value; }
		}

		bool disposed = false;
		
		public void Dispose(){
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the bitmap held at the moment of disposal is released.
		/// </summary>
		private void Dispose(bool disposing) {
			if(!this.disposed) {
				if(disposing) {
					this.bitmap.Dispose();
				}
			}			
			this.disposed = true;
		}
	}
}
