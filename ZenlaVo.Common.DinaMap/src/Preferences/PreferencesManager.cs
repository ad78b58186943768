/*
 * Concrete manager for ApplicationPreferences that reuses the base load and save logic and adds a
 * FunctionalLimitation flag held only in memory.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System;
	using Interfaces;
	using Types.Interfaces;

	public class PreferencesManager : PreferencesManagerBase<ApplicationPreferences>, IPreferencesManager
	{
		public PreferencesManager(IApp application, IXmlSerializationFactory xmlSerializationFactory)
			: base(application, xmlSerializationFactory)
		{
		}

		public Boolean FunctionalLimitation { get; set; }
	}
}
