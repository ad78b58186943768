/*
 * Describes a raster layer by name, its supported SRID codes, and whether it is tiled.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Types.Providers
{
  public class RasterLayerInfo
  {
    #region Properties

    public string LayerName { get; set; }
    public List<int> Srid { get; set; }
    public bool Tiled { get; set; }

    #endregion
  }
}
