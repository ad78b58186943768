using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;

namespace ZenlaVo.Common.DinaMap.LayerReaders
{
    /// <summary>
    /// Read reads both vector and raster data, while ReadVector and ReadRaster read only one kind.
    /// The members are declared in ILayerReaderManager.cs.
    /// </summary>
    public partial interface ILayerReaderManager
    {
    }

}
