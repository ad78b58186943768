namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
    /// <summary>
    /// Enumerado que define el tipo de medida.
    /// </summary>
    public enum UnitMode
    {
        /// <summary>
        /// Puntos
        /// </summary>
        Puntos = 0,

        /// <summary>
        /// Terreno
        /// </summary>
        Terreno
    }
}
