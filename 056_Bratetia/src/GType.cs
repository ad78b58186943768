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
	}
}
