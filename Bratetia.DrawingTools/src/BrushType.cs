namespace Bratetia
{
	/// <summary>
	/// Estilo de relleno: SOLID = Sólido; HATCH = Rallado; TEXTURED = Con Textura
	/// </summary>
	public enum BrushType
	{
		SOLID,
		HATCH,
		TEXTURED
	}
}
