using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using System.ComponentModel;
namespace ZenlaVo.Common.DinaMap.WinForms.Options {
    /// <summary>
    /// Clase que permite mostrar las opciones de dibujo.
    /// <remarks>
    /// Se envian a las rutinas de ordenaci&oacuten los defaultvalues y el tipo de valor asociado.
    /// </remarks>
    /// </summary>
    [TypeConverter(typeof(PropertySorter))] 
    public class DrawingToolSettingsUI : DrawingTool {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="drawingToolPreferences">Estilos de los elementos insertados.</param>
        public DrawingToolSettingsUI(DrawingToolPreferences drawingToolPreferences)
            : base(drawingToolPreferences.LineSettings, drawingToolPreferences.FillSettings, drawingToolPreferences.SymbolSettings) {
        }
    }
}
