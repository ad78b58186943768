/*
 * Edit returns a string plus an out flag named isWktOut.
 */
namespace ZenlaVo.Common.Types.Providers
{
    public interface ICroquisLayerMetadataEditor
    {
        string Edit(out bool isWktOut);
    }
}
