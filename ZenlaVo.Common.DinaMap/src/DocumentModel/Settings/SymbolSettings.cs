/*
 * Holds XML-serializable point-symbol values: visibility, a unit mode, image bytes, width, height
 * and a URL, with a copy constructor that copies each field.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    public class SymbolSettings
    {
        public SymbolSettings()
        {
            // Symbols start hidden; width and height stay 0, and the strings and the image stay
            // null.
            Visible = false;
        }

        /// <summary>
        /// settings must not be null.
        /// </summary>
        public SymbolSettings(SymbolSettings settings)
        {
            Visible   = settings.Visible;
            UnitMode  = settings.UnitMode;
            // Only the array reference is copied, so both settings share the same image bytes.
            Image     = settings.Image;
            Width     = settings.Width;
            Height    = settings.Height;
            Url       = settings.Url;
        }

        [XmlAttribute, TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool Visible { get; set; }

        [XmlAttribute]
        public string UnitMode { get; set; }

        /// <summary>
        /// XmlSerializer writes the bytes as base64 text inside the element.
        /// </summary>
        [XmlText]
        public byte[] Image { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        [XmlAttribute]
        public int Height { get; set; }

        [XmlAttribute]
        public string Url { get; set; }
    }
}
