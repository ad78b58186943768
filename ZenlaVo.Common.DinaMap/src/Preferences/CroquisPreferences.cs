/*
 * Settings for sketch views. They give the attribute names that mark a declaration line as
 * read-only and that store its action type. They also decide whether to zoom when a declaration
 * opens and when the selection steps to the previous or next line. Defaults come from the
 * constants, which the DefaultValue attributes also use, so the XML serializer leaves default
 * values out of the file.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System.ComponentModel;
	using System.Xml.Serialization;
	using Types;

	[TypeConverter(typeof(PropertySorter))]
	[XmlType("Croquis")]
	public class CroquisPreferences
	{
		/// <summary>
		/// Default attribute names, used unless the preferences name other attributes.
		/// </summary>
		public const string DEFAULT_READONLY_ATTRIBUTE = "ReadOnly";
		public const string DEFAULT_ACTUACION_ATTRIBUTE = "Actuacion";
		/// <summary>
		/// Both zoom behaviors are off by default.
		/// </summary>
		public const bool DEFAULT_ZoomToSelection = false;
		public const bool DEFAULT_InitialZoom = false;

		public CroquisPreferences()
		{
			ReadOnlyAttribute = DEFAULT_READONLY_ATTRIBUTE;
			ActuacionAttribute = DEFAULT_ACTUACION_ATTRIBUTE;
			InitialZoom = DEFAULT_InitialZoom;
			ZoomToSelection = DEFAULT_ZoomToSelection;
		}

		/// <summary>
		/// Copy constructor that takes each of the four values from another instance. It reads the
		/// argument directly, so passing null throws a NullReferenceException.
		/// </summary>
		public CroquisPreferences(CroquisPreferences preferences)
		{
			ReadOnlyAttribute = preferences.ReadOnlyAttribute;
			ActuacionAttribute = preferences.ActuacionAttribute;
			InitialZoom = preferences.InitialZoom;
			ZoomToSelection = preferences.ZoomToSelection;
		}

		[DefaultValue(DEFAULT_READONLY_ATTRIBUTE)]
		[LocalizedDisplayName("Nombre del atributo ReadOnly")]
		[LocalizedDescription("Nombre del atributo que determina si una línea de declaración debe ser considerada como de sólo lectura. El nombre por defecto es 'ReadOnly'.")]
		[PropertyOrder(1)]
		public string ReadOnlyAttribute { get; set; }

		[DefaultValue(DEFAULT_ACTUACION_ATTRIBUTE)]
		[LocalizedDisplayName("Nombre del atributo de actuación")]
		[LocalizedDescription("Nombre del atributo en el que se almacena el tipo de actuación realizada sobre la línea de declaración. El nombre por defecto es 'Actuacion'.")]
		[PropertyOrder(2)]
		public string ActuacionAttribute { get; set; }

		[DefaultValue(DEFAULT_InitialZoom)]
		[LocalizedDisplayName("Zoom inicial")]
		[LocalizedDescription("Indica si al abrir una declaración se debe hacer zoom a su primera línea.")]
		[PropertyOrder(3)]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool InitialZoom { get; set; }

		[DefaultValue(DEFAULT_ZoomToSelection)]
		[LocalizedDisplayName("Zoom a la selección")]
		[LocalizedDescription("Indica si se debe hacer zoom a la línea de declaración al ejecutar los comandos 'Seleccionar línea de declaración anterior' y 'Seleccionar línea de declaración siguiente'.")]
		[PropertyOrder(4)]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool ZoomToSelection { get; set; }
	}
}
