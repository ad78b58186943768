/*
 * Default highlight styles for selections. DrawingToolPreferences' constructor runs first and
 * creates the settings objects these constructors modify.
 */
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    [XmlType("Selection")]
    public class SelectionPreferences : DrawingToolPreferences
    {
        /// <summary>
        /// Whole-geometry selection: magenta line of width 2, solid yellow fill at opacity 45,
        /// symbol UnitMode Terreno.
        /// </summary>
        public SelectionPreferences()
        {
            this.LineSettings.Visible = true;
            this.LineSettings.Color = "Magenta";
            this.LineSettings.Width = 2;
            this.FillSettings.Visible = true;
            this.FillSettings.Style = BrushStyle.Sólido;
            this.FillSettings.SolidColor = "Yellow";
            this.FillSettings.SolidOpacity = 45;
            this.SymbolSettings.UnitMode = "Terreno";
        }

        /// <summary>
        /// Subgeometry selection: blue line of width 2, DiagonalBrick hatch in DarkGray, symbols
        /// hidden, symbol UnitMode Terreno.
        /// </summary>
        public SelectionPreferences(bool subGeometries)
        {
            this.LineSettings.Visible = true;
            this.LineSettings.Color = "Blue";
            this.LineSettings.Width = 2;
            this.FillSettings.Visible = true;
            this.FillSettings.Style = BrushStyle.Tramado;
            this.FillSettings.SolidColor = "Red";
            this.FillSettings.HatchStyle = "DiagonalBrick";
            this.FillSettings.HatchForeColor = "DarkGray";
            this.FillSettings.SolidOpacity = 45;
            this.SymbolSettings.Visible = false;
            this.SymbolSettings.UnitMode = "Terreno";
        }
    }
}
