namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public enum LayerPaintReason
    {
        /// <summary>
        /// Names what triggered a layer paint.
        /// </summary>
        Redraw,
        SetVector,
        SetRaster,
        // Other names: a plain redraw (None); a vector or raster bitmap just set (...DataAvailable).
        None = Redraw,
        VectorLayerDataAvailable = SetVector,
        RasterLayerDataAvailable = SetRaster
    }
}
