/*
 * Pairs open and save file-name getters with loading a LayerMetadata and saving one, where saving
 * returns a bool.
 */
using System;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface ILayerMetadataIO
    {
        String GetOpenFileName();
        String GetSaveFileName();
        LayerMetadata LoadMetadata();
        bool SaveMetadata(LayerMetadata metadata);
    }
}
