using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;

namespace ZenlaVo.Common.DinaMap.LayerReaders
{
    public interface ILayerReaderManager
    {
        /// <summary>
        /// Reads both vector and raster data, while ReadVector and ReadRaster read only one kind.
        /// </summary>
        void Read(Visualization visualization, ILayerPainter painter);
        void ReadVector(Visualization visualization, ILayerPainter painter);
        void ReadRaster(Visualization visualization, ILayerPainter painter);
        /// <summary>
        /// Cancels pending reads for the given visualization.
        /// </summary>
        void Cancel(Visualization visualization);
    }

}
