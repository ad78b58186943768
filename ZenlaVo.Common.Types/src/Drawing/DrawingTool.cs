namespace ZenlaVo.Common.Types.Drawing
{
    /// <summary>
    /// Herramienta de Dibujo
    /// </summary>
    public class DrawingTool
    {
        /// <summary>
        /// Constructor de la clase <see cref="DrawingTool"/>
        /// </summary>
        public DrawingTool()
        {
            // Defaults are an opaque black line of width 1 and no fill colour. FillColor may be
            // null, so users must check it.
            LineColor = new DrawingColor(255, 0, 0, 0);
            LineWidth = 1;
            FillColor = null;
        }

        /// <summary>
        /// Obtiene o actualiza la información del color de linea
        /// </summary>
        public DrawingColor LineColor { get; set; }

        /// <summary>
        /// Obtiene o actualiza el grosor de la línea
        /// </summary>
        public int LineWidth { get; set; }

        /// <summary>
        /// Obtiene o actualiza la información del color de relleno
        /// </summary>
        public DrawingColor FillColor { get; set; }
    }
}
