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
            : this(drawingToolPreferences, drawingToolPreferences.LineSettings.Color) {
        }

        // A line without colour is shown with the one the base gives it, but keeps none until the
        // user picks one: the options change only what the user changed.
        private DrawingToolSettingsUI(DrawingToolPreferences drawingToolPreferences, string lineColor)
            : base(drawingToolPreferences.LineSettings, drawingToolPreferences.FillSettings, drawingToolPreferences.SymbolSettings) {
            drawingToolPreferences.LineSettings.Color = lineColor;
        }
    }
}
