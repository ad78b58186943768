/*
 * Base contract for data sources: a settable URI, the list of layer names, opening a connection,
 * and the geometry type of each layer.
 */
using System;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Types.Sources
{
    public interface ISource
    {
        Uri SourceUri { get; set; }
        String[] Layers { get; }
        bool OpenConnection();
        GeometryType GetGeometryType(string layerName);
    }
}
