/*
 * Preferences manager that stores nothing. Every read of Preferences and every ClonePreferences
 * returns a new default ApplicationPreferences, so edits to a returned object are lost.
 * EqualPreferences always reports false, the directory is empty, load, save and set do nothing,
 * and this class never raises PreferencesChanged.
 */
using System;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    public class DefaultPreferencesManager : IPreferencesManager, IBasePreferencesManager<ApplicationPreferences>
    {
        public ApplicationPreferences Preferences
        {
            get { return new ApplicationPreferences(); }
        }

        public ApplicationPreferences ClonePreferences()
        {
            return new ApplicationPreferences();
        }

        public bool EqualPreferences(IPreferences preferences)
        {
            return false;
        }

        public string GetPreferencesDirectory()
        {
            return string.Empty;
        }

        public void LoadPreferences(string file)
        {
        }

        public void SavePreferences()
        {
        }

        public void SavePreferences(string file)
        {
        }

        public void SetPreferences(IPreferences newPreferences)
        {
        }

        public bool FunctionalLimitation { get; set; }

        public event EventHandler PreferencesChanged;
    }
}
