namespace Bratetia
{
	using System.Drawing;
	using Bratetia.Globalization;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;

	/// <summary>
	/// Herramienta para el dibujo de líneas (y contornos) de un mapa.
	/// </summary>
	public class LineTool : GlobalizedObject
	{
		private Color color = Color.Black;
		private float width = 1;
		private DashStyle style = DashStyle.Solid;
		/// <summary>
		/// GDI+ measures DashPattern in multiples of the line width, so {1, 1} gives a dash and a
		/// gap each one width long.
		/// </summary>
		private float[] dashPattern = new float[] { 1, 1 };
		private PenAlignment alignment = PenAlignment.Center;
		private LineJoin lineJoin = LineJoin.Miter;
		private float miterLimit = 10;
		/// <summary>
		/// Lines are hidden by default and are drawn only once Visible is set.
		/// </summary>
		private bool visible = false;

		[Category("Apariencia"), DisplayName("Color")
		, Description("Color de la línea")]
		public Color Color{
			set{ this.color = value; }
			get{ return this.color; }
		}

		[Category("Apariencia"), DisplayName("Grosor")
		, Description("Grosor de la línea en pixeles")]
		public float Width{
			set{ this.width = value; }
			get{ return this.width; }
		}

		[Category("Apariencia"), DisplayName("Estilo")
		, Description("Estilo de la línea (continua, discontinua,...); Custom usa el Patrón")]
		public DashStyle Style{
			set{ this.style = value; }
			get{ return this.style; }
		}

		[Category("Apariencia"), DisplayName("Patrón")
		, Description("Longitudes de trazos y espacios, si Estilo = Custom")]
		public float[] DashPattern{
			set{ this.dashPattern = value; }
			get{ return this.dashPattern; }
		}

		[Category("Apariencia"), DisplayName("Alineación")
		, Description("Posición de la línea respecto al contorno")]
		public PenAlignment Alignment{
			set{ this.alignment = value; }
			get{ return this.alignment; }
		}

		[Category("Apariencia"), DisplayName("Unión")
		, Description("Forma de unión de los segmentos")]
		public LineJoin LineJoin{
			set{ this.lineJoin = value; }
			get{ return this.lineJoin; }
		}

		[Category("Apariencia"), DisplayName("Límite de inglete")
		, Description("Límite del grosor de las uniones en inglete")]
		public float MiterLimit{
			set{ this.miterLimit = value; }
			get{ return this.miterLimit; }
		}

		[Category("Apariencia"), DisplayName("Visible")
		, Description("(true) => Se dibujará la línea")]
		public bool Visible{
			set{ this.visible = value; }
			get{ return this.visible; }
		}
	}
}
