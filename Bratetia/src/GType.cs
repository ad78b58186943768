namespace Bratetia
{
	public enum GType
	{
		/// <summary>
		/// None comes first, so a default GType value means no geometry.
		/// </summary>
		None,
		Point,
		Line,
		Area,
		/// <summary>
		/// The name the drawing tools and thematic maps give an area.
		/// </summary>
		Polygon = Area,
		/// <summary>
		/// Points drawn with a symbol.
		/// </summary>
		Symbol,
		/// <summary>
		/// The names the geometry library (Bratetia.Geometry) gives an area and a line.
		/// </summary>
		AREA = Area,
		Liner = Line,
		/// <summary>
		/// The name the DinaMap projects (Bratetia.DinaMap) give a polyline.
		/// </summary>
		Pline = Line,
		/// <summary>
		/// A layer of labels, which has no graphics of its own (ProjectCfg leaves it out of the
		/// graphic layers).
		/// </summary>
		GT_LABELS = Symbol + 1,
		/// <summary>
		/// The names the data model, the data dispatcher and the DinaNet cache give a layer without
		/// geometry (an alphanumeric table), and the data model's name for a point.
		/// </summary>
		_null = None,
		Alphanumeric = None,
		eUnknown = None,
		point = Point,
	}
}
