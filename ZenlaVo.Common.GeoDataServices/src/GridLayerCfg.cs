/*
 * Layer configuration that adds a connection string to LayerCfgEx.
 */
namespace ZenlaVo.Common.GeoDataServices {
    public class GridLayerCfg : LayerCfgEx {
        public GridLayerCfg(LayerCfg layerCfg) : base(layerCfg) {

        }

        public string ConnectionString { get; set; }
    }
}
