/*
 * Vector layer configuration that adds an attribute list, starting empty, to LayerCfgEx's copy of
 * a LayerCfg.
 */
namespace ZenlaVo.Common.GeoDataServices
{

    using System.Collections.Generic;
    using Types.Geometry;

    public class VectorLayerCfg : LayerCfgEx
    {
		public VectorLayerCfg(LayerCfg layerCfg)
			: base(layerCfg) {
			Attributes = new List<AttributeInfo>();
		}

        /// <summary>
        /// Atributos de la capa
        /// </summary>
        public List<AttributeInfo> Attributes { get; set; }
    }
}
