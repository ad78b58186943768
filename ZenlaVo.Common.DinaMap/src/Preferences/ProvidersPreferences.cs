/*
 * Settings for vector data providers. They set the maximum number of geometries returned per
 * database request, whether to draw results cut short by that limit, and whether requests exclude
 * invalid geometries. Defaults are 20000, not drawing and not filtering, held in constants shared
 * with the DefaultValue attributes.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System.ComponentModel;
	using System.Xml.Serialization;
	using Types;

	[TypeConverter(typeof(PropertySorter))]
	[XmlType("Providers Vectoriales")]
	public class ProvidersPreferences
	{
		/// <summary>
		/// The constructor applies this cap; the DefaultValue attribute only keeps the value out of
		/// the XML when it equals the cap.
		/// </summary>
		public const int DEFAULT_MAXGEOMETRIES = 20000;
		public const bool DEFAULT_DRAWGEOMETRIES = false;
		public const bool DEFAULT_FILTERINVALIDGEOMETRIES = false;

		public ProvidersPreferences()
		{
			DrawGeometries = DEFAULT_DRAWGEOMETRIES;
			FilterInvalidGeometries = DEFAULT_FILTERINVALIDGEOMETRIES;
			MaxGeometries = DEFAULT_MAXGEOMETRIES;
		}

		/// <summary>
		/// Copy constructor that takes all three values from another instance.
		/// </summary>
		public ProvidersPreferences(ProvidersPreferences preferences)
		{
			DrawGeometries = preferences.DrawGeometries;
			FilterInvalidGeometries = preferences.FilterInvalidGeometries;
			MaxGeometries = preferences.MaxGeometries;
		}

		[DefaultValue(DEFAULT_MAXGEOMETRIES)]
		[LocalizedDisplayName("Máximo número de elementos visualizables")]
		[LocalizedDescription("Indica el número máximo de geometrías devueltas en una petición de datos a una capa de una base de datos.")]
		[PropertyOrder(1)]
		public int MaxGeometries { get; set; }

		[DefaultValue(DEFAULT_DRAWGEOMETRIES)]
		[LocalizedDisplayName("Dibujar geometrías afectadas por MaxGeometries")]
		[LocalizedDescription("Determina si se deben dibujar las geometrías de una petición de datos incompleta.")]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		[PropertyOrder(2)]
		public bool DrawGeometries { get; set; }

		[DefaultValue(DEFAULT_FILTERINVALIDGEOMETRIES)]
		[LocalizedDisplayName("Filtrar geometrías no válidas")]
		[LocalizedDescription("Determina si las peticiones que se realizan a la base de datos deben excluir las geometrias no válidas.")]
		[PropertyOrder(3)]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool FilterInvalidGeometries { get; set; }
	}
}
