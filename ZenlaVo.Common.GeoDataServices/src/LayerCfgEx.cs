namespace ZenlaVo.Common.GeoDataServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Geometry;
    using static ZenlaVo.Common.Types.IoC;
    using ZenlaVo.Common.Types.Interfaces;

    /// <summary>
    /// Clase especializada de la capa configurada.  Los campos que aparecen aqui o son tan
    /// especificos que no pueden ser incluidas en la clase LayerCfg
    /// </summary>
    public class LayerCfgEx : LayerCfg
    {
        /// <summary>
        /// Caches the layer extension reprojected to each requested SRID, so the projection runs
        /// once per SRID. Not thread-safe.
        /// </summary>
        private readonly Dictionary<int, DoubleBox> sridExtension = new Dictionary<int, DoubleBox>();

		public LayerCfgEx(LayerCfg layerCfg)
			: base(layerCfg)
		{
			// Copied here because the base copy constructor leaves it out.
			LayerType = layerCfg.LayerType;
		}
        /// <summary>
        /// Es devuelta en el campo 'layer_type' del IIM
        /// </summary>
        public override sealed string LayerType
        {
            get;
            set;
        }

        public object DataSource { get; set; }

        /// <summary>
        /// Cadena de conexión en caso de no usar system.data.sql
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Proveedor de OLEDB
        /// </summary>
        public string ProviderClass { get; set; }
		
		/// <summary>
		/// Indica si el box está dentro de la extensión de la capa
		/// </summary>
		/// <param name="boxEntity"></param>
		/// <returns></returns>
		public bool IsInRange(BoxEntity boxEntity)
        {
            // A box in an SRID the layer does not tile is always out of range.
            if (!TilesSrid.Contains(boxEntity.SRID))
            {
                return false;
            }
			try {
				DoubleBox extension;
				if (!sridExtension.TryGetValue(boxEntity.SRID, out extension)) {
					var trf = Resolver.Resolve<IGeoTrf>();
					trf.CreateProjector(Extension.SRID, boxEntity.SRID, Mallas.Siac2009);
					extension = trf.Trf(Extension);
					sridExtension[boxEntity.SRID] = extension;
				}
				// Extension is assumed fixed after the first call, because later changes do not
				// clear the cache.
				return extension.Overlaps(boxEntity);
			}catch(Exception) {
				// A projection failure counts as in range, so the tile is served rather than
				// dropped.
				return true;
			}
        }
    }
}
