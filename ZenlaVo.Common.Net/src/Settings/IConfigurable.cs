/*
 * SetSettings applies a preferences object; one GetSettings overload returns a new object and the
 * other fills the object passed in.
 */
using ZenlaVo.Common.Types.Net;

namespace ZenlaVo.Common.Net.Settings
{
    public interface IConfigurable<T> where T : PreferencesBase
    {
        void SetSettings(T settings);
        T GetSettings();
        void GetSettings(T settings);
    }
}
