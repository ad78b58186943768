/*
 * Settings for the buffer command, shown in a property grid in PropertyOrder order with localized
 * names. Defaults are a distance of 4, allowing the buffer to invade neighbouring geometries,
 * modifying the original geometry, and an empty destination layer.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;
	using Types;

	[TypeConverter(typeof(PropertySorter))]
	[XmlType("CommandBuffer")]
	public class CommandBufferPreferences
	{
		[PropertyOrder(1)]
		[LocalizedDisplayName("Distancia")]
		[LocalizedDescription("Distancia por defecto a la que se generará el buffer. Puede ser un valor negativo para bufferes interiores.")]
		public Double Distance { get; set; }

		[PropertyOrder(2)]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		[LocalizedDisplayName("Invadir hermanos")]
		[LocalizedDescription("Determina si el buffer puede situarse encima de geometrías vecinas cuando la capa de destino no admite solapes.")]
		public bool InvadeBrothers { get; set; }

		[PropertyOrder(3)]
		[LocalizedDisplayName("Destino")]
		[LocalizedDescription("Tipo de destino para el buffer generado.")]
		public BufferGeometryDestination GeometryDestination { get; set; }
		
		[PropertyOrder(4)]
		[LocalizedDisplayName("Capa de destino")]
		[LocalizedDescription("Capa de destino del buffer.")]
		public string DestLayer { get; set; }

		public CommandBufferPreferences()
		{
			// Distance has no DefaultValue attribute, so the XML serializer writes it even at 4.
			Distance = 4;
			InvadeBrothers = true;
			GeometryDestination = BufferGeometryDestination.ModifyOriginalGeometry;
			DestLayer = "";
		}
	}
}
