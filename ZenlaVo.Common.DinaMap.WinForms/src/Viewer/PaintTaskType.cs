namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
    /// <summary>
    /// Enumerado que define el tipo de tarea de pintado.
    /// </summary>
    internal enum PaintTaskType
    {
        /// <summary>
        /// Limpiar area visible.
        /// </summary>
        Clear,

        /// <summary>
        /// Redibujar capa en edición.
        /// </summary>
        RedrawCurrentBitmap,

        /// <summary>
        /// Mover posición del bitmap en edición.
        /// </summary>
        MoveCurrentBitmap,

        /// <summary>
        /// Dibujar capa en edición.
        /// </summary>
        DrawCurrentBitmap,

        /// <summary>
        /// Establecer bitmap vectorial.
        /// </summary>
        SetVectorBitmap,

        /// <summary>
        /// Establecer bitmap raster
        /// </summary>
        SetRasterBitmap
    }
}
