namespace ZenlaVo.Common.Types.Drawing
{
    /// <summary>
    /// Color de dibujo
    /// </summary>
    public class DrawingColor
    {
        /// <summary>
        /// Constructor de la clase <see cref="DrawingColor"/>
        /// </summary>
        public DrawingColor(byte alfa, byte red, byte green, byte blue)
        {
            // The constructor takes bytes, so it only gives 0–255. The int setters accept any
            // value.
            Alfa = alfa;
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// Constructor de la clase <see cref="DrawingColor"/>. Por defecto, generará un color negro.
        /// </summary>
        public DrawingColor()
        {
            // The default is opaque black: full alpha and all colour channels zero.
            Alfa = 255;
            Red = 0;
            Green = 0;
            Blue = 0;
        }

        /// <summary>
        /// Obtiene o actualiza la intensidad del color azul
        /// </summary>
        public int Blue { get; set; }
        /// <summary>
        /// Obtiene o actualiza la intensidad del color verde
        /// </summary>
        public int Green { get; set; }
        /// <summary>
        /// Obtiene o actualiza la intensidad del color rojo
        /// </summary>
        public int Red { get; set; }
        /// <summary>
        /// Obtiene o actualiza el grado de opacidad
        /// </summary>
        public int Alfa { get; set; }
    }
}
