/*
 * Bundles the line, fill, text and symbol settings used to draw one map layer, together with a
 * visibility flag and a viewport area range, and turns the line settings into a GDI+ Pen. The
 * typed constructor marks the container visible and switches on the sub-tool that matches the
 * geometry type. Pack and UnPack round-trip the whole object through Utils.WriteObject and
 * Utils.ReadObject on an in-memory stream. DrawingToolsCollection is a typed list of these
 * objects, with an enumerator that yields them without casts.
 */
namespace Bratetia
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Collections;
	using Bratetia.Globalization;
	using System.Drawing.Drawing2D;
	using System.ComponentModel;

	/// <summary>
	/// Contenedor para las herramientas tipo Line, Brush, Text y Symbol
	/// requeridas para dibujar (o rotular un mapa)
	/// </summary>
	public class DrawingTools : GlobalizedObject , IDisposable
	{
		private LineTool lineTool;
		private BrushTool brushTool;
		private TextTool textTool;
		private SymbolTool symbolTool;
		private double minArea = 0.0;
		/// <summary>
		/// Has no initializer, so like minArea it starts at 0.0.
		/// </summary>
		private double maxArea;
		private bool visible = false;
		/// <summary>
		/// Being internal, this field can be set by code in the same assembly without going through
		/// the GType property.
		/// </summary>
		internal GType gType;
		private bool disposed = false;
   
		/// <summary>
		/// Constructor
		/// </summary>
		public DrawingTools()
		{
			this.lineTool = new LineTool();
			this.brushTool = new BrushTool();
			this.textTool = new TextTool();
			this.symbolTool = new SymbolTool();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DrawingTools(GType gType):this()
		{
			// The chained parameterless constructor has already created all four tools before
			// their Visible flags are set here. Line and Polygon both switch on only the line
			// tool. Any type other than Symbol, Line or Polygon switches on no sub-tool, although
			// the container itself becomes visible.
			this.gType = gType;
			this.Visible = true;
			if(gType == GType.Symbol){
				this.SymbolTool.Visible = true;
			}
			else if(gType == GType.Line){
				this.LineTool.Visible = true;
			}
			else if(gType == GType.Polygon){
				this.LineTool.Visible = true;
			}
		}

		/// <summary>
		/// Retorna una pluma (Pen) con las propiedades definidas
		/// por la propiedad 'LineTool'.
		/// </summary>
		/// <param name="g"></param>
		/// <returns>Pluma (System.Drawing.Pen)</returns>
		public Pen GetPen(Graphics g)
		{
			// A new pen is made on each call, and the caller disposes it. DashPattern is copied
			// only for the Custom style, and the DashStyle assignment that follows leaves the
			// pen's style equal to LineTool.Style in every case.
			float width = this.LineTool.Width;
			Pen pen = new Pen(this.LineTool.Color, width);
			DashStyle ds = this.LineTool.Style;
            if (ds == DashStyle.Custom)
			{
				pen.DashPattern = this.LineTool.DashPattern;
			}
			pen.DashStyle = this.LineTool.Style;
			pen.Alignment = this.LineTool.Alignment;
			pen.LineJoin = this.LineTool.LineJoin;
			pen.MiterLimit = this.LineTool.MiterLimit;
			return pen;
		}

		[Browsable(false)]
		public GType GType
		{
			set{ this.gType = value; }
			get{ return this.gType; }
		}
		
		[Browsable(false)]
		public LineTool LineTool
		{
			set{ this.lineTool = value; }
			get{ return this.lineTool; }
		}

		[Browsable(false)]
		public BrushTool BrushTool
		{
			set{ this.brushTool = value; }
			get{ return this.brushTool; }
		}

		[Browsable(false)]
		public Brush Brush
		{
			// Reads through BrushTool, so the style selection and the rule that the caller
			// disposes a texture brush both apply here.
			get{ return this.BrushTool.Brush; }
		}

		[Browsable(false)]
		public TextTool TextTool
		{
			set{ this.textTool = value; }
			get{ return this.textTool; }
		}

		[Browsable(false)]
		public SymbolTool SymbolTool
		{
			set{ this.symbolTool = value; }
			get{ return this.symbolTool; }
		}

		[Browsable(false)]
		public bool Visible
		{
			set{ this.visible = value; }
			get{ return this.visible; }
		}


		/// <summary>
		/// Indica la superficie minima del viewport para que esta capa
		/// no se dibuje
		/// </summary>
		[Category("Apariencia"), DisplayName("Área Mínima (ha)")
		, Description("Si la superficie visualizada es inferior, esta capa no se dibujará")]
		public double MinArea{
			set{ this.minArea = value; }
			get{ return this.minArea; }
		}
		
		/// <summary>
		/// Indica la superficie máxima del viewport para que esta capa
		/// no se dibuje
		/// </summary>
		[Category("Apariencia"), DisplayName("Área Máxima (ha)")
		, Description("Si la superficie visualizada es superior, esta capa no se dibujará")]
		public double MaxArea{ 
			set{ this.maxArea = value; } 
			get{ return this.maxArea; } 
		}

		/// <summary>
		/// Serializa el objeto en un array bytes.
		/// </summary>
		/// <returns>array bytes</returns>
		public byte[] Pack(){
			// ToArray still returns the stream's contents after Close, so closing first loses
			// nothing.
			MemoryStream ms = new MemoryStream();
			Utils.WriteObject(this, ms);
			ms.Close();
			return ms.ToArray();
		}

		/// <summary>
		/// A partir de un array bytes, construye un objeto := DrawingTools
		/// </summary>
		/// <param name="buf"></param>
		/// <returns></returns>
		public static DrawingTools UnPack(byte[] buf){
			// Copies the bytes into a fresh stream and rewinds it to position 0 so that ReadObject
			// starts at the first byte. A null buf throws before any reading, and data holding
			// another type fails the cast.
			MemoryStream ms = new MemoryStream();
			ms.Write(buf, 0, buf.Length);
			ms.Flush();
			ms.Position = 0;
			return (DrawingTools) Utils.ReadObject(ms);
		}

		public void Dispose(){
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			if(!this.disposed) {
				if(disposing) {
					// Releases the brush tool, and through it the texture bitmap, and also the
					// symbol tool's image. The line and text tools are not disposed in this
					// method.
					this.brushTool.Dispose();
					this.SymbolTool.Dispose();
				}
			}
			this.disposed = true;
		}
	}

	/// <summary>
	/// Colección tipada de DrawingTools
	/// </summary>
	public class DrawingToolsCollection : CollectionBase
	{
		public DrawingToolsCollection()
		{
		}

		public DrawingToolsCollection(DrawingToolsCollection value)
		{
			// Copies references, not objects, so both collections share the same DrawingTools
			// instances.
			this.AddRange(value);
		}
		
		public DrawingToolsCollection(DrawingTools[] value)
		{
			this.AddRange(value);
		}
		
		public DrawingTools this[int index] {
			get { return((DrawingTools) (List[index])); }
			set { List[index] = value; }
		}

		public int Add(DrawingTools value) {
			return(List.Add(value));
		}

		public void AddRange(DrawingTools[] value) {
			// Adds the items one at a time through Add, in array order; a null array throws.
			for (int i = 0; i < value.Length; i++) {
				this.Add(value[i]);
			}
		}

		public void AddRange(DrawingToolsCollection value) {
			for (int i = 0; i < value.Count; i++) {
				this.Add(value[i]);
			}
		}

		public void Insert(int index, DrawingTools value) {
			List.Insert(index, value);
		}

		public void Remove(DrawingTools value) {
			List.Remove(value);
		}

		public bool Contains(DrawingTools value) {
			return(List.Contains(value));
		}

		public void CopyTo(DrawingTools[] array, int index) {
			List.CopyTo(array, index);
		}
		public int IndexOf(DrawingTools value) {
			return(List.IndexOf(value));
		}

		/// <summary>
		/// foreach picks this typed overload, so the loop variable comes out as DrawingTools
		/// without a cast.
		/// </summary>
		public DrawingToolsEnumerator GetEnumerator() {
			return new DrawingToolsEnumerator(this);
		}

		public class DrawingToolsEnumerator : IEnumerator
		{
			/// <summary>
			/// Wraps the CollectionBase enumerator and follows its rules, such as throwing if the
			/// collection is changed during enumeration.
			/// </summary>
			private IEnumerator baseEnumerator;
			private IEnumerable temp;
			public DrawingToolsEnumerator(DrawingToolsCollection mappings) {
				this.temp = mappings;
				this.baseEnumerator = temp.GetEnumerator();
			}
			public DrawingTools Current {
				get { return (DrawingTools) (this.baseEnumerator.Current); }
			}
		
			object IEnumerator.Current {
				get { return(baseEnumerator.Current); }
			}

			public bool MoveNext() {
				return(baseEnumerator.MoveNext());
			}

			bool IEnumerator.MoveNext() {
				return(baseEnumerator.MoveNext());
			}

			public void Reset() {
				baseEnumerator.Reset();
			}

			void IEnumerator.Reset() {
				baseEnumerator.Reset();
			}
		}
	}
}
