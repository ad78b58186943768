namespace ZenlaVo.Common.Types.Drawing
{
    /// <summary>
    /// NearestNeighbor copies one source pixel, while Bilinear blends the four nearest pixels.
    /// </summary>
    public enum InterpolationType
    {
        NearestNeighbor,
        Bilinear
    }
}
