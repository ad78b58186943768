#region Using directives.

using ZenlaVo.Common.Types.Geometry;

#endregion

namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Define el comportamiento basico que deben tener las clases IDigitizer.
    /// </summary>
    public interface IDigitizer
    {
        /// <summary>
        /// Añadir un nuevo punto.
        /// </summary>
        /// <param name="point">Punto a añadir.</param>
        void AddPoint(DoublePoint point);
    }
}
