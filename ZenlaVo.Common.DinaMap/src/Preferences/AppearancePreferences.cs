/*
 * Groups the visual preferences serialized under the Appearance type: highlighting of selected
 * geometries and subgeometries, the guide layer and printing. The constructor fills every section,
 * so none is null on a new instance.
 */
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    [XmlType("Appearance")]
    public class AppearancePreferences
    {
        public AppearancePreferences()
        {
            this.Selection = new SelectionPreferences();
            this.GuideLayer = new GuideLayerPreferences();
            Printer = new PrinterPreferences();
            // Uses the SelectionPreferences overload, whose defaults (blue line, hatched fill,
            // hidden symbols) set subgeometry selection apart from whole-geometry selection.
            this.SelectionSubGeometries = new SelectionPreferences(true);
        }

        [LocalizedDisplayName("Selección")]
        [LocalizedDescription("Configuración de las propiedades visuales de las geometrías seleccionadas")]
        public SelectionPreferences Selection { get; set; }

        [LocalizedDisplayName("Selección de subgeometrías")]
        [LocalizedDescription("Configuración de las propiedades visuales de las subgeometrías seleccionadas")]
        public SelectionPreferences SelectionSubGeometries { get; set; }

        [LocalizedDisplayName("Capa guía")]
        [LocalizedDescription("Configuración de la apariencia de la capa guía")]
        public GuideLayerPreferences GuideLayer { get; set; }

        [LocalizedDisplayName("Impresión")]
        [LocalizedDescription("Configuración de la apariencia de las capas en la impresión")]
        public PrinterPreferences Printer { get; set; }
    }
}
