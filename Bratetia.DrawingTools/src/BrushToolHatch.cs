namespace Bratetia
{
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;

	/// <summary>
	/// Relleno rallado: trama de un color sobre un fondo de otro.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class BrushToolHatch
	{
		private HatchStyle style = HatchStyle.BackwardDiagonal;
		private Color foreColor = Color.Black;
		private Color backColor = Color.Transparent;

		[Category("Apariencia"), DisplayName("Trama")
		, Description("Tipo de rallado")]
		public HatchStyle Style{
			set{ this.style = value; }
			get{ return this.style; }
		}

		[Category("Apariencia"), DisplayName("Color de la trama")
		, Description("Color de las líneas del rallado")]
		public Color ForeColor{
			set{ this.foreColor = value; }
			get{ return this.foreColor; }
		}

		[Category("Apariencia"), DisplayName("Color de fondo")
		, Description("Color entre las líneas del rallado")]
		public Color BackColor{
			set{ this.backColor = value; }
			get{ return this.backColor; }
		}

		/// <summary>
		/// A new HatchBrush per call; the caller owns and disposes it.
		/// </summary>
		public Brush GetBrush(){
			return new HatchBrush(this.style, this.foreColor, this.backColor);
		}
	}
}
