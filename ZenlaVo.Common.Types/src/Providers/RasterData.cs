/*
 * Immutable result of a raster request: an image payload plus caller user data, identified either
 * by URL and bounding box or by layer name.
 */
#region Using Directives

using ZenlaVo.Common.Types.Geometry;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    /// <summary>
    /// Imagen obtenida desde un proveedor.
    /// </summary>
    public class RasterData
    {
        #region Constructors

        /// <summary>
        /// URL form: LayerName stays null.
        /// </summary>
        public RasterData(
            string url,
            object userData,
            object imageData,
            DoubleBox imageBox)
        {
            Url = url;
            UserData = userData;
            ImageData = imageData;
            ImageBox = imageBox;
        }

        /// <summary>
        /// Imagen de la capa <paramref name="layerName"/>, sin url ni caja.
        /// </summary>
        public RasterData(
            string layerName,
            object userData,
            object imageData)
        {
            // Layer form: Url stays null and ImageBox keeps its default value.
            LayerName = layerName;
            UserData = userData;
            ImageData = imageData;
        }

        #endregion

        #region Properties

        public string Url { get; private set; }

        public object UserData { get; private set; }

        /// <summary>
        /// Typed as object, so the provider that fills it and the code that reads it must agree on
        /// the concrete image type.
        /// </summary>
        public object ImageData { get; private set; }

        public DoubleBox ImageBox { get; private set; }

        public string LayerName { get; private set; }
        #endregion
    }
}
