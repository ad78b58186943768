/*
 * Pairs a tile's request URL with the bounding box that the tile covers.
 */
#region Using Directives

using ZenlaVo.Common.Types.Geometry;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    public class TileData
    {
        #region Properties

        public string Url { get; set; }

        public DoubleBox Box { get; set; }

        #endregion
    }
}
