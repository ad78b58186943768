/*
 * Carries one FunctionalLimitation flag, false until a caller sets it.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
    public class SignablePreferences
    {
        public bool FunctionalLimitation { get; set; }
    }
}
