namespace ZenlaVo.Common.DinaMap.Preferences
{
    /// <summary>
    /// Covariant in T, so a manager of a derived preferences type can be used as one of its base
    /// type. The members are declared in IBasePreferencesManager.cs.
    /// </summary>
    public partial interface IBasePreferencesManager<out T> where T : class, IPreferences
    {
    }

    /// <summary>
    /// Preference for allowing or restricting usage of application functionalities: declared in
    /// IPreferencesManager.cs.
    /// </summary>
    public partial interface IPreferencesManager : IBasePreferencesManager<ApplicationPreferences>
    {
    }
}
