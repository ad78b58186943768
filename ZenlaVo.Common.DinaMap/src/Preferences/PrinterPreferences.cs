/*
 * Highlight styles used when printing, serialized under the Printer type: a hatched DarkMagenta
 * fill for the guide layer and a red width-4 line for the selected layer.
 */
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    [XmlType("Printer")]
    public class PrinterPreferences
    {
        public PrinterPreferences()
        {
            // As in GuideLayerPreferences, the nested initializers change the settings objects
            // created by the DrawingToolPreferences constructor, so only the listed members differ
            // from their defaults. The guide highlight here is hatched rather than the solid fill
            // used on screen.
            this.GuideLayerHighlight = new DrawingToolPreferences()
            {
                FillSettings =
                    {
                        Visible = true,
                        Style = BrushStyle.Tramado,
                        HatchForeColor = "DarkMagenta"
                    }
            };
            this.LayerHighlight = new DrawingToolPreferences()
            {
                LineSettings =
                    {
                        Visible = true,
                        Color = "Red",
                        Width = 4
                    }
            };
        }

        [LocalizedDisplayName("Resalte de la capa seleccionada")]
        [LocalizedDescription("Configuración del resalte de capa en la impresión")]
        public DrawingToolPreferences LayerHighlight { get; set; }

        [LocalizedDisplayName("Resalte de la capa guía")]
        [LocalizedDescription("Configuración del resalte de la capa guía en la impresión")]
        public DrawingToolPreferences GuideLayerHighlight { get; set; }
    }
}
