namespace Bratetia
{
	using Bratetia.Globalization;

	/// <summary>
	/// Herramienta para el rotulado de elementos de un mapa.
	/// </summary>
	public class TextTool : GlobalizedObject
	{
	}
}
