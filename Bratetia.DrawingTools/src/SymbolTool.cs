/*
 * Describes how a map point is drawn: an image, a size, a units mode and a visibility flag. The
 * constructor paints a default 8x8 image, a black filled circle outlined in yellow, so a new tool
 * has something to draw before any image is assigned. Disposal releases whichever image is held at
 * that time.
 */
namespace Bratetia
{
	using System;
	using System.Drawing;
	using Bratetia.Globalization;
	using System.ComponentModel;

	/// <summary>
	/// Herramienta para el dibujo de un Punto.
	/// </summary>
	public class SymbolTool : GlobalizedObject , IDisposable
	{
		#region "Variables de Clase"
		
		private Image image = new Bitmap(8 , 8);
		/// <summary>
		/// Starts equal to the default image's 8x8, but the two values are independent, and
		/// assigning Image leaves Size unchanged.
		/// </summary>
		private Size size = new Size(8 , 8);
		private UnitsMode units;
		private bool visible = false;
		private bool disposed = false;
		#endregion

		#region "Constructor de la clase"

		public SymbolTool()
		{
			// The using block disposes the Graphics once drawing ends, releasing its hold on the
			// bitmap.
			using(Graphics g = Graphics.FromImage(image))
			{
				g.FillEllipse(new SolidBrush(Color.Black), 
					0, 0, image.Width, image.Height);
				g.DrawEllipse(new Pen(Color.Yellow), 
					0, 0, image.Width, image.Height);
			}
		}

		#endregion

		#region "Propiedades de la Clase"
		
		[Category("Apariencia"), DisplayName("Imagen")
		, Description("Imagen (bmp, jpg, ico, etc.) que representa el símolo")]
		public System.Drawing.Image Image{
			set{
				this.image = value;
			}
			get{
				return this.image;
			}
		}

		[Category("Apariencia"), DisplayName("Tipo de unidades")
		, Description("Indica el modo de dibujo del icono (estirado, normal,...)")]
		public UnitsMode Units {
			set{
				// Until set, Units holds the enum's zero value.
				this.units = value;
			}
			get{
				return this.units;
			}
		}

		[Category("Apariencia"), DisplayName("Tamaño")
		, Description("Indica el tamaño en pixeles del símbolo, si 'Modo de dibujo' = Auto")]
		public Size Size{
			set{
				this.size = value;
			}
			get{
				return this.size;
			}
		}

		[Category("Apariencia"), DisplayName("Visible")
		, Description("Indica si el símbolo es visble o no")]
		public bool Visible{
			set{
				this.visible = value;
			}
			get{
				return this.visible;
			}
		}
		#endregion

		public void Dispose(){
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			if(!this.disposed) {
				if(disposing) {
					this.image.Dispose();
				}
			}			
			this.disposed = true;
		}
	}
}
