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
        // A plain redraw, with no other reason.
        None = Redraw
    }
}
