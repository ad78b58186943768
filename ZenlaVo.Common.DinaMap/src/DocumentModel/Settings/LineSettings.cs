/*
 * Holds XML-serializable line appearance values (visibility, color, width, style, alignment and
 * background color), with a default constructor and a copy constructor that copies each field.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    public class LineSettings
    {
        /// <summary>
        /// New lines start visible with width 1; the string properties stay null.
        /// </summary>
        public LineSettings()
        {
            Visible = true;
            Width = 1;
        }

        /// <summary>
        /// settings must not be null. All six values are strings, ints or a bool, so the copy
        /// shares nothing mutable with its source.
        /// </summary>
        public LineSettings(LineSettings settings)
        {
            Visible     = settings.Visible;
            Color       = settings.Color;
            Width       = settings.Width;
            Style       = settings.Style;
            Alignment   = settings.Alignment;
            BackColor   = settings.BackColor;
        }

        [XmlAttribute, TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool Visible { get; set; }

        [XmlAttribute]
        public string Color { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        [XmlAttribute]
        public string Style { get; set; }

        [XmlAttribute]
        public string Alignment { get; set; }

        /// <summary>
        /// XmlSerializer leaves this attribute out when the value equals "Transparent".
        /// </summary>
        [XmlAttribute, DefaultValue("Transparent")]
        public string BackColor { get; set; }
    }
}
