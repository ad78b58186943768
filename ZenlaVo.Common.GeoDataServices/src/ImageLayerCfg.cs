using ZenlaVo.Common.Types.Drawing;

namespace ZenlaVo.Common.GeoDataServices
{

    /// <summary>
    /// Settings for an image layer; the interpolation defaults to none (nearest neighbour).
    /// </summary>
    public class ImageLayerCfg
    {
        public ImageLayerCfg()
        {
            InterpolationType = InterpolationType.NoInterpolacion;
        }

        /// <summary>
        /// Formato de la imagen.  Soportado por Google earth:
        ///     - image/jpeg
        ///     - image/gif
        ///     - image/png
        /// </summary>
        public string DataFormat { get; set; }

        /// <summary>
        /// To be used by our system.
        /// </summary>
        public InterpolationType InterpolationType { get; set; }

        /// <summary>
        /// Nombre de la capa
        /// </summary>
        public string LayerName { get; set; }
    }
}
