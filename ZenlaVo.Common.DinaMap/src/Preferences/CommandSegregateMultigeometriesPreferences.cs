/*
 * Single setting for the segregate-multigeometries command. It decides whether the parts split off
 * are joined into one entity or each go to their own entity; the default is false, meaning
 * separate entities.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System.ComponentModel;
	using System.Xml.Serialization;
	using Types;

	[TypeConverter(typeof(PropertySorter))]
	[XmlType("CommandSegregateMultigeometries")]
	public class CommandSegregateMultigeometriesPreferences
	{
		[PropertyOrder(1)]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		[LocalizedDisplayName("Unir segregados")]
		[LocalizedDescription("Cuando se segregan varias subentidades geométricas determina si los elementos segregados se unen en una sola entidad o cada parte va a una entidad diferente.")]
		public bool JoinSegregated { get; set; }

		public CommandSegregateMultigeometriesPreferences()
		{
			JoinSegregated = false;
		}
	}
}
