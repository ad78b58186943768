/*
 * Binds the generic ProviderSettings base to DDMInnerSettings as its settings payload and adds
 * nothing else.
 */
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Vector.DDM
{
    public class DDMProviderSettings : ProviderSettings<DDMInnerSettings>
    {
    }
}
