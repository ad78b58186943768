namespace ZenlaVo.Common.DinaMap.WinForms.Viewer
{
    /// <summary>
    /// Enumerado que define el tipo de columna.
    /// </summary>
    public enum ColumnType
    {
        /// <summary>
        /// Columna no definida
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// ImageGeom
        /// </summary>
        ImageGeom = 1,

        /// <summary>
        /// RowNumber
        /// </summary>
        RowNumber = 2,

        /// <summary>
        /// Bounded
        /// </summary>
        Bounded = 3,

        /// <summary>
        /// Columna no definida (the data viewer's name for Undefined)
        /// </summary>
        None = Undefined
    }
}
