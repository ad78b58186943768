/*
 * Contract for starting and cancelling reads of a Visualization's layers, whose results go to an
 * ILayerPainter. LayerReaderManager implements it below.
 */
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;

namespace ZenlaVo.Common.DinaMap.LayerReaders
{
    public partial interface ILayerReaderManager
    {
        void Read(Visualization visualization, ILayerPainter painter);
        void ReadVector(Visualization visualization, ILayerPainter painter);
        void ReadRaster(Visualization visualization, ILayerPainter painter);
        void Cancel(Visualization visualization);
    }
}
