/*
 * Highlight styles for the guide layer and its parent layer, serialized under the GuideLayer type.
 */
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    [XmlType("GuideLayer")]
    public class GuideLayerPreferences
    {
        public GuideLayerPreferences()
        {
            // The nested FillSettings = { ... } form assigns members of the object the
            // DrawingToolPreferences constructor already built rather than replacing it, so
            // unlisted members keep that object's defaults. Here the guide layer gets a solid
            // DarkMagenta fill at opacity 20, and the parent gets a red line of width 4.
            this.GuideLayerHighlight = new DrawingToolPreferences()
            {
                FillSettings =
                    {
                        Visible = true,
                        Style = BrushStyle.Sólido,
                        SolidColor = "DarkMagenta",
                        SolidOpacity = 20
                    }
            };
            this.ParentLayerHighlight = new DrawingToolPreferences()
            {
                LineSettings =
                    {
                        Visible = true,
                        Color = "Red",
                        Width = 4
                    }
            };
        }

        [LocalizedDisplayName("Resalte de la capa guía")]
        [LocalizedDescription("Configuración del resalte de la capa guía")]
        public DrawingToolPreferences GuideLayerHighlight { get; set; }

        [LocalizedDisplayName("Resalte de la capa padre")]
        [LocalizedDescription("Configuración del resalte de la capa padre")]
        public DrawingToolPreferences ParentLayerHighlight { get; set; }
    }
}
