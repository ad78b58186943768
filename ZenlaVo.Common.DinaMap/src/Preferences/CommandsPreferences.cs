/*
 * Groups the per-command settings for buffer, intersection and segregate multigeometries under one
 * Commands element, each shown with a localized name and description.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System;
	using System.Xml.Serialization;
	using Types;

	[XmlType("Commands")]
	public class CommandsPreferences
	{
		public CommandsPreferences()
		{
			// Each group is created up front, so a fresh instance, or XML that omits a group,
			// still carries default settings for it.
			Buffer = new CommandBufferPreferences();
			Intersection = new CommandIntersectionPreferences();
			SegregateMultigeometries = new CommandSegregateMultigeometriesPreferences();
		}

		[LocalizedDisplayName("Buffer")]
		[LocalizedDescription("Configuración de las propiedades del comando Buffer")]
		public CommandBufferPreferences Buffer { get; set; }

		[LocalizedDisplayName("Intersectar")]
		[LocalizedDescription("Configuración de las propiedades del comando Intersectar")]
		public CommandIntersectionPreferences Intersection { get; set; }

		[LocalizedDisplayName("Segregar multigeometrías")]
		[LocalizedDescription("Configuración de las propiedades del comando segregar muligeometrías")]
		public CommandSegregateMultigeometriesPreferences SegregateMultigeometries { get; set; }
	}
}
