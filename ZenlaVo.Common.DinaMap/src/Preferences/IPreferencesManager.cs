/*
 * Preferences manager for ApplicationPreferences that also carries a FunctionalLimitation flag.
 */
namespace ZenlaVo.Common.DinaMap.Preferences
{
	public partial interface IPreferencesManager : IBasePreferencesManager<ApplicationPreferences>
	{
		bool FunctionalLimitation { get; set; }
	}
}
