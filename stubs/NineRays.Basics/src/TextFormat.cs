// Stand-in for the NineRays report engine's text format (the engine is not served).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace NineRays.Basics.Text
{
    /// <summary>How a text box draws its text: font, colour, alignment and wrapping.</summary>
    [TypeConverter(typeof(TextFormatConverter))]
    public class TextFormat
    {
        public Font Font { get; set; } = new Font("Arial", 10f);

        public Color TextColor { get; set; } = Color.Black;

        public StringAlignment HorizontalAlignment { get; set; } = StringAlignment.Near;

        public StringAlignment VerticalAlignment { get; set; } = StringAlignment.Near;

        public bool WordWrap { get; set; } = true;

        public StringFormat CreateStringFormat()
        {
            var sf = new StringFormat { Alignment = HorizontalAlignment, LineAlignment = VerticalAlignment };
            if (!WordWrap) sf.FormatFlags |= StringFormatFlags.NoWrap;
            return sf;
        }

        public void CopyTo(TextFormat other)
        {
            other.Font = Font;
            other.TextColor = TextColor;
            other.HorizontalAlignment = HorizontalAlignment;
            other.VerticalAlignment = VerticalAlignment;
            other.WordWrap = WordWrap;
        }
    }

    /// <summary>Text form "font|color|horizontal|vertical|wordwrap", e.g. "Arial, 14pt, style=Bold|Black|Center|Near|True".</summary>
    public class TextFormatConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string s)
            {
                string[] p = s.Split('|');
                var tf = new TextFormat();
                if (p.Length > 0 && p[0].Length > 0) tf.Font = (Font)TypeDescriptor.GetConverter(typeof(Font)).ConvertFromInvariantString(p[0]);
                if (p.Length > 1) tf.TextColor = (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromInvariantString(p[1]);
                if (p.Length > 2) tf.HorizontalAlignment = (StringAlignment)Enum.Parse(typeof(StringAlignment), p[2], true);
                if (p.Length > 3) tf.VerticalAlignment = (StringAlignment)Enum.Parse(typeof(StringAlignment), p[3], true);
                if (p.Length > 4) tf.WordWrap = bool.Parse(p[4]);
                return tf;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is TextFormat tf)
                return TypeDescriptor.GetConverter(typeof(Font)).ConvertToInvariantString(tf.Font) + "|" +
                       TypeDescriptor.GetConverter(typeof(Color)).ConvertToInvariantString(tf.TextColor) + "|" +
                       tf.HorizontalAlignment + "|" + tf.VerticalAlignment + "|" + tf.WordWrap;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
