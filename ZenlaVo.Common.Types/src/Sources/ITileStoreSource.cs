
/*
 * Defines a tile store that reports the SRIDs available for a layer.
 */
namespace ZenlaVo.Common.Types.Sources
{
    public interface ITileStoreSource
    {
        int[] GetSrids(string layerName);
    }
}
