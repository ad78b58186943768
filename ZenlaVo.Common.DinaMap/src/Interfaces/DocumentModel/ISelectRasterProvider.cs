/*
 * SelectProvider takes no arguments and returns an IRasterProvider.
 */
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface ISelectRasterProvider
    {
        IRasterProvider SelectProvider();
    }
}
