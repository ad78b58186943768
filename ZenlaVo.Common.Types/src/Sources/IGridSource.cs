/*
 * Defines a source of numeric grids: it lists layer names, gives each layer's SRID and no-data
 * value, and samples a box into a width-by-height array.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Sources
{
    public interface IGridSource : ISource
    {
        string SourceType { get; }
        double[,] GetGridData(string layerName, DoubleBox box, int width, int height, out bool overResolution);
        string[] GetLayerNames();
        int Srid(string layerName);
        double NoData(string layerName);
    }
}
