/*
 * SelectProvider takes no arguments and returns an IVectorProvider.
 */
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface ISelectVectorProvider
    {
        IVectorProvider SelectProvider();
    }
}
