// Stand-in for the NineRays report engine's borders and fills (the engine is not served).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace NineRays.Basics.Drawing
{
    public enum LineStyle
    {
        None,
        Solid,
        Dash,
        Dot,
        DashDot
    }

    /// <summary>One line of a border: style, colour and width in report pixels.</summary>
    public class BorderLine
    {
        public BorderLine(LineStyle style, Color color, float width)
        {
            Style = style;
            Color = color;
            Width = width;
        }

        public LineStyle Style { get; set; }

        public Color Color { get; set; }

        public float Width { get; set; }

        /// <summary>Null when the line draws nothing.</summary>
        public Pen CreatePen()
        {
            if (Style == LineStyle.None || Width <= 0 || Color.A == 0)
                return null;
            var pen = new Pen(Color, Width);
            switch (Style)
            {
                case LineStyle.Dash: pen.DashStyle = DashStyle.Dash; break;
                case LineStyle.Dot: pen.DashStyle = DashStyle.Dot; break;
                case LineStyle.DashDot: pen.DashStyle = DashStyle.DashDot; break;
            }
            return pen;
        }
    }

    /// <summary>A border drawn with the same line on its four sides, inside the bounds.</summary>
    [TypeConverter(typeof(BorderConverter))]
    public class Border
    {
        public Border(BorderLine line)
        {
            Line = line;
        }

        public BorderLine Line { get; set; }

        public void Draw(Graphics g, RectangleF bounds)
        {
            if (Line == null) return;
            using (Pen pen = Line.CreatePen())
            {
                if (pen == null) return;
                float h = pen.Width / 2;
                g.DrawRectangle(pen, bounds.X + h, bounds.Y + h, bounds.Width - pen.Width, bounds.Height - pen.Width);
            }
        }
    }

    /// <summary>Text form "style;width;color", e.g. "Solid;2;Black".</summary>
    public class BorderConverter : TypeConverter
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
                string[] p = s.Split(';');
                var color = p.Length > 2 ? (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromInvariantString(p[2]) : Color.Black;
                float width = p.Length > 1 ? float.Parse(p[1], CultureInfo.InvariantCulture) : 1;
                return new Border(new BorderLine((LineStyle)Enum.Parse(typeof(LineStyle), p[0], true), color, width));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Border b)
            {
                BorderLine l = b.Line ?? new BorderLine(LineStyle.None, Color.Black, 0);
                return l.Style + ";" + l.Width.ToString(CultureInfo.InvariantCulture) + ";" +
                       TypeDescriptor.GetConverter(typeof(Color)).ConvertToInvariantString(l.Color);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>A solid fill colour.</summary>
    [TypeConverter(typeof(FillPatternConverter))]
    public class FillPattern
    {
        public FillPattern(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public virtual Brush CreateBrush(RectangleF bounds)
        {
            return new SolidBrush(Color);
        }
    }

    public class FillPatternConverter : TypeConverter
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
                return s.Trim().Length == 0 ? null : new FillPattern((Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromInvariantString(s));
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is FillPattern f)
                return TypeDescriptor.GetConverter(typeof(Color)).ConvertToInvariantString(f.Color);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
