/*
 * Holds XML-serializable label values: visibility, label, a minimum and maximum range, font, color
 * and size.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.DocumentModel.Settings
{
    public class TextSettings
    {
        /// <summary>
        /// Every value keeps its type default: hidden, both ranges 0, and the strings null.
        /// </summary>
        public TextSettings()
        {
        }

        /// <summary>
        /// settings must not be null. The seven values are copied one by one, and none of them is
        /// mutable.
        /// </summary>
        public TextSettings(TextSettings settings)
        {
            Visible     = settings.Visible;
            Label       = settings.Label;
            MinRange    = settings.MinRange;
            MaxRange    = settings.MaxRange;
            Font        = settings.Font;
            Color       = settings.Color;
            Size        = settings.Size;
        }

        [XmlAttribute, TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool Visible { get; set; }

        [XmlAttribute]
        public string Label { get; set; }

        /// <summary>
        /// The ranges are stored as doubles, while Size is kept as a string.
        /// </summary>
        [XmlAttribute]
        public double MinRange { get; set; }

        [XmlAttribute]
        public double MaxRange { get; set; }

        [XmlAttribute]
        public string Font { get; set; }

        [XmlAttribute]
        public string Color { get; set; }

        [XmlAttribute]
        public string Size { get; set; }
    }
}
