namespace Bratetia
{
	using System.Drawing;
	using System.ComponentModel;

	/// <summary>
	/// Relleno sólido de un color.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class BrushToolSolid
	{
		private Color color = Color.Black;

		[Category("Apariencia"), DisplayName("Color")
		, Description("Color de relleno")]
		public Color Color{
			set{ this.color = value; }
			get{ return this.color; }
		}

		/// <summary>
		/// A new SolidBrush per call; the caller owns and disposes it.
		/// </summary>
		public Brush GetBrush(){
			return new SolidBrush(this.color);
		}
	}
}
