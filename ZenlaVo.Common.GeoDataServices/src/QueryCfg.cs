namespace ZenlaVo.Common.GeoDataServices
{

    using System.Collections.Generic;
    using Types.Geometry;

    /// <summary>
    /// Query layer settings: the attributes and the SQL used to fetch features.
    /// </summary>
    public class QueryCfg : LayerCfgEx
    {
        /// <summary>
        /// Attributes starts empty, not null.
        /// </summary>
        public QueryCfg(LayerCfg layerCfg)
            : base(layerCfg)
        {
            Attributes = new List<AttributeInfo>();
        }

        /// <summary>
        /// Atributos de la capa
        /// </summary>
        public List<AttributeInfo> Attributes { get; set; }

        /// <summary>
        /// Sql con que se obtiene la capa.
        /// In:  '[d] [xmin] [ymin] [xmax] [ymax]'
        /// </summary>
        public string Sql { get; set; }
    }
}
