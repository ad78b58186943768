/*
 * Holds the AutoScanTranslation setting, true by default; one shared constant keeps the
 * constructor and the DefaultValue attribute in step.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System.ComponentModel;

	public class AdvancedPreferencesBase
	{
		public const bool DEFAULT_AUTOSCANTRANSLATION = true;

		public AdvancedPreferencesBase()
		{
			AutoScanTranslation = DEFAULT_AUTOSCANTRANSLATION;
		}

		[DefaultValue(DEFAULT_AUTOSCANTRANSLATION)]
		public bool AutoScanTranslation { get; set; }
	}
}
