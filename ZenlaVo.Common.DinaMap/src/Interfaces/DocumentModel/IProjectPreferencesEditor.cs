/*
 * Editor contract with a read-only Visible flag, show and hide calls, and Edit taking a
 * ProjectPreferences object.
 */
using ZenlaVo.Common.DinaMap.Preferences;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface IProjectPreferencesEditor
    {
        bool Visible { get; }
        void ShowEditor();
        void HideEditor();
        void Edit(ProjectPreferences projectPreferences);
    }
}
