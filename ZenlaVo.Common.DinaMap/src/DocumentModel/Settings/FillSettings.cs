/*
 * Holds the fill appearance of a drawn element as XML-serializable values: a visibility flag, a
 * brush style, a solid color and opacity, a hatch pattern and its colors, and a texture image with
 * its own opacity. The copy constructor copies each property one by one.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    public class FillSettings
    {
        /// <summary>
        /// A new fill starts hidden, with the Sólido style, solid opacity 35 and texture opacity
        /// 100; the colors, hatch values and texture stay null.
        /// </summary>
        public FillSettings()
        {
            Visible = false;
            Style = BrushStyle.Sólido;
            SolidOpacity = 35;
            TextureOpacity = 100;
        }

        /// <summary>
        /// settings must not be null.
        /// </summary>
        public FillSettings(FillSettings settings)
        {
            Visible = settings.Visible;
            Style = settings.Style;
            SolidColor = settings.SolidColor;
            SolidOpacity = settings.SolidOpacity;
            HatchStyle = settings.HatchStyle;
            HatchForeColor = settings.HatchForeColor;
            HatchBackColor = settings.HatchBackColor;
            // Only the array reference is copied, so the copy and its source share one texture
            // byte array.
            TextureImage = settings.TextureImage;
            TextureOpacity = settings.TextureOpacity;
        }

        [XmlAttribute, TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool Visible { get; set; }

        [XmlAttribute]
        public BrushStyle Style { get; set; }

        [XmlAttribute]
        public string SolidColor { get; set; }

        [XmlAttribute]
        public int SolidOpacity { get; set; }

        [XmlAttribute]
        public string HatchStyle { get; set; }

        [XmlAttribute]
        public string HatchForeColor { get; set; }

        [XmlAttribute]
        public string HatchBackColor { get; set; }

        /// <summary>
        /// XmlSerializer writes the bytes as base64 text inside the element.
        /// </summary>
        [XmlText]
        public byte[] TextureImage { get; set; }

        [XmlAttribute]
        public int TextureOpacity { get; set; }
    }
}
