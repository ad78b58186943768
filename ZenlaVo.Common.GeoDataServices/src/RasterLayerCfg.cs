using ZenlaVo.Common.Types.Drawing;

namespace ZenlaVo.Common.GeoDataServices
{

    /// <summary>
    /// Raster layer settings. BackgroundColor fills blank tiles in GetDefaultBitmapBytes.
    /// </summary>
    public class RasterLayerCfg : LayerCfgEx
    {
		/// <summary>
		/// BackgroundColor defaults to Color.Empty, which is transparent black.
		/// </summary>
		public RasterLayerCfg(LayerCfg layerCfg)
			: base(layerCfg) {
		}

        /// <summary>
        /// Determina el color de fondo para las partes de la imagen en que
        /// no existan datos.
        /// Usar este campo debido a que GoogleEarth no funciona bien 
        /// con los canales de transparencia.
        /// </summary>
        public System.Drawing.Color BackgroundColor { get; set; }

        /// <summary>
        /// El máximo número de nivel de resolución que se va a almacenar.
        /// Esta información está relacionda con 'MinTileSizeToStore'
        /// </summary>
        public int MaxLevelToStore { get; set; }

        /// <summary>
        /// Tipo de interpolación con que se extraen datos en lugares en
        /// que se pierde resolución
        /// </summary>
        public InterpolationType InterpolationType { get; set; }

        /// <summary>
        /// Permite crear tiles de la capa por encima de MaxLevelToStore usando
        /// para ello la capa de nivel superior.
        /// </summary>
        public bool ImageServiceEnabled { get; set; }
    }
}
