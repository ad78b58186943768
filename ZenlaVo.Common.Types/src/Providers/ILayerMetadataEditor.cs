/*
 * Takes existing LayerMetadata and returns an edited LayerMetadata value.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Providers
{
    public interface ILayerMetadataEditor
    {
        LayerMetadata Edit(LayerMetadata originalMetadata);
    }
}
