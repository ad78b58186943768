namespace ZenlaVo.Common.DinaMap.Preferences
{
    /// <summary>
    /// Covariant in T, so a manager of a derived preferences type can be used as one of its base
    /// type.
    /// </summary>
    public interface IBasePreferencesManager<out T> where T : IPreferences
    {
        T Preferences { get; }
        /// <summary>
        /// Returns a copy, so edits to it change nothing until passed to SetPreferences.
        /// </summary>
        T ClonePreferences();

        bool EqualPreferences(IPreferences preferences);

        string GetPreferencesDirectory();

        /// <summary>
        /// A null file means the default location is used.
        /// </summary>
        void LoadPreferences(string file=null);

        void SavePreferences();

        void SavePreferences(string file);

        void SetPreferences(IPreferences newPreferences);

        /// <summary>
        /// Raised after the active preferences are replaced.
        /// </summary>
        event System.EventHandler PreferencesChanged;
    }

    public interface IPreferencesManager : IBasePreferencesManager<ApplicationPreferences>
    {
        /// <summary>
        /// Preference for allowing or restricting usage of application functionalities
        /// </summary>
        bool FunctionalLimitation { get; set; }
    }
}
