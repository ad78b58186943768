namespace ZenlaVo.Common.DinaMap.Preferences
{
    /// <summary>
    /// Marks a root preferences object that a preferences manager loads, saves, clones and compares.
    /// </summary>
    public interface IPreferences
    {
    }
}
