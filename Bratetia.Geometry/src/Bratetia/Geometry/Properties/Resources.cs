namespace Bratetia.Geometry.Properties
{
	/// <summary>
	/// Mensajes de error de los constructores de geometrías (PolygonValidateBuilder).
	/// </summary>
	internal static class Resources
	{
		internal const string NODatosAConstruirSinkPoligono = "No hay datos con los que construir el polígono";
		internal const string NoFigurasExceptoPoligonos = "Solo se admiten polígonos";
	}
}
