/*
 * Gives Oracle its own settings type, built on the generic provider settings with
 * DbProviderInnerSettings as the inner settings.
 */
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.Oracle
{
    public class OracleProviderSettings : ProviderSettings<DbProviderInnerSettings>
    {
        public const string OracleProviderSettings_ServiceType = "OracleProviderSettings";
        /// <summary>
        /// Adds no logic of its own; construction is left to the base class.
        /// </summary>
        public OracleProviderSettings()
        {
        }
    }
}
