/*
 * Settings for the intersection command: the source layer to intersect and the destination layer
 * for the results, shown in a property grid in that order.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System.ComponentModel;
	using System.Xml.Serialization;
	using Types;

	[TypeConverter(typeof(PropertySorter))]
	[XmlType("CommandIntersection")]
	public class CommandIntersectionPreferences
	{
		[PropertyOrder(1)]
		[LocalizedDisplayName("Capa de origen")]
		[LocalizedDescription("Capa origen sobre las que se realiza la intersección.")]
		public string SourceLayer { get; set; }

		[PropertyOrder(2)]
		[LocalizedDisplayName("Capa de destino")]
		[LocalizedDescription("Capa de destino para las geometrías resultantes de la intersección.")]
		public string DestLayer { get; set; }

		public CommandIntersectionPreferences()
		{
			// Both names start as empty strings rather than null.
			SourceLayer = "";
			DestLayer = "";
		}
	}
}
