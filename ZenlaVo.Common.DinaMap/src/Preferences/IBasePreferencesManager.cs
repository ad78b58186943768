/*
 * Contract for loading, saving, comparing and replacing a preferences object of type T, with an
 * event raised whenever the current preferences change.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	using System;

	public partial interface IBasePreferencesManager<out T> where T : class, IPreferences
	{
		event EventHandler PreferencesChanged;

		T Preferences { get; }

		T ClonePreferences();

		bool EqualPreferences(IPreferences otherPreferences);

		void LoadPreferences(string file = null);

		void SavePreferences();

		void SavePreferences(string file);

		void SetPreferences(IPreferences newPreferences);

		string GetPreferencesDirectory();
	}
}
