/*
 * Binds the generic provider settings base to the KmlGridServer inner settings type.
 */
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Image.KmlGridServer
{
  public class KmlGridServerProviderSettings:ProviderSettings<KmlGridServerProviderInnerSettings>
  {
  }
}
