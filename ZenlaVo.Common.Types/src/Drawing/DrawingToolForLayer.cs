namespace ZenlaVo.Common.Types.Drawing
{
    /// <summary>
    /// Herramienta de Dibujo para una capa
    /// </summary>
    public class DrawingToolForLayer
    {
        /// <summary>
        /// Nombre de capa
        /// </summary>
        public string LayerName { get; set; }

        /// <summary>
        /// Instancia de la Herramienta de Dibujo
        /// </summary>
        public DrawingTool DrawingTool { get; set; }
    }
}
