/*
 * Holds one fill setting for each style (solid, hatch, texture) and a selector, Style, that
 * decides which of them the Brush property builds from. The two unselected settings keep their
 * values. Visible is a flag kept for callers and is not read here. Disposal releases the texture
 * setting's bitmap.
 */
namespace Bratetia
{
	using System;
	using System.Drawing;
	using Bratetia.Globalization;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;
	using System.Drawing.Design;

	/// <summary>
	/// Herramienta para el relleno de elementos de un mapa.
	/// </summary>
	public class BrushTool : GlobalizedObject , IDisposable
	{
		/// <summary>
		/// Until set, this holds the enum's zero value; any value other than HATCH or TEXTURED
		/// falls through to the solid brush in Brush.
		/// </summary>
		private BrushType style;
		private BrushToolSolid brSolid = new BrushToolSolid();
		private BrushToolHatch brHatch = new BrushToolHatch();
		private BrushToolTexture brTexture = new BrushToolTexture();
		private bool visible = false;
		private bool disposed = false;

		[Category("1 - General"), DisplayName("1.1 - Estilo Seleccionado")
		, Description("Estilo de relleno: SOLID = Sólido; HATCH = Rallado; TEXTURED = Con Textura")]
		public BrushType Style
		{
			set{ this.style = value; }
			get{ return this.style; }
		}

		[Category("1 - General"), DisplayName("1.2 - Visible")
		, Description("(true) => Se dibujará Relleno")]
		public bool Visible{
			set{ this.visible = value; }
			get{ return this.visible; }
		}

		[Category("2 - Estilos"), DisplayName("2.1 - Estilo Sólido")
		, Description("Estilo de relleno Sólido")]
		public BrushToolSolid BrushSolid{
			set{ this.brSolid = value; }
			get{ return this.brSolid; }
		}

		[Category("2 - Estilos"), DisplayName("2.2 - Estilo Rallado")
		, Description("Estilo de relleno Rallado")]
		public BrushToolHatch BrushHatch{
			set{ this.brHatch = value; }
			get{ return this.brHatch; }
		}

		[Category("2 - Estilos"), DisplayName("2.3 - Estilo Textura")
		, Description("Estilo de relleno con textura (bitmap)")]
		public BrushToolTexture BrushTexture{
			set{ this.brTexture = value; }
			get{ return this.brTexture; }
		}

		/// <summary>
		/// Hidden from the property grid because it is computed, not edited. With TEXTURED, each
		/// read returns a new TextureBrush that the caller must dispose.
		/// </summary>
		[Browsable(false)]
		public Brush Brush{
			get{
				switch (this.style){
					case BrushType.HATCH:
						return this.brHatch.GetBrush();
					
					case BrushType.TEXTURED:
						return this.brTexture.GetBrush();
						
					default:
						return this.brSolid.GetBrush();
				}
			}
		}

		public void Dispose(){
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The flag is set even when disposing is false, so a second Dispose call does nothing. The
		/// only resource released here is the texture setting's bitmap.
		/// </summary>
		private void Dispose(bool disposing) {
			if(!this.disposed) {
				if(disposing) {
					this.brTexture.Dispose();
				}
			}
			this.disposed = true;
		}
	}
}
