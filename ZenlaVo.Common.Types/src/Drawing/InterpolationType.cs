namespace ZenlaVo.Common.Types.Drawing
{
    /// <summary>
    /// NearestNeighbor copies one source pixel, while Bilinear blends the four nearest pixels.
    /// </summary>
    public enum InterpolationType
    {
        NearestNeighbor,
        Bilinear,
        /// <summary>
        /// Other names of the two: the better-quality blend, and no interpolation.
        /// </summary>
        Quality = Bilinear,
        NoInterpolacion = NearestNeighbor,
        Nearest = NearestNeighbor,
        BiLinear = Bilinear
    }
}
