// Stand-in for the NineRays report engine's measure units (the engine is not served).
using System;
using System.ComponentModel;
using System.Globalization;

namespace NineRays.Basics.Drawing
{
    /// <summary>
    /// A document measure unit. Report coordinates are kept in screen pixels (1/96 inch);
    /// K is the number of those pixels in one unit, so a value in pixels divided by K is in the unit.
    /// </summary>
    [TypeConverter(typeof(UnitConverter))]
    public sealed class Unit
    {
        public static readonly Unit Pixel = new Unit("Pixel", 1f);
        public static readonly Unit Point = new Unit("Point", 96f / 72f);
        public static readonly Unit Inch = new Unit("Inch", 96f);
        public static readonly Unit Millimeter = new Unit("Millimeter", 96f / 25.4f);
        public static readonly Unit Centimeter = new Unit("Centimeter", 96f / 2.54f);

        private static readonly Unit[] all = { Pixel, Point, Inch, Millimeter, Centimeter };

        private Unit(string name, float k)
        {
            Name = name;
            K = k;
        }

        public string Name { get; private set; }

        public float K { get; private set; }

        public static Unit FromName(string name)
        {
            foreach (Unit u in all)
                if (string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase))
                    return u;
            throw new ArgumentException("Unknown unit " + name);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class UnitConverter : TypeConverter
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
            if (value is string s) return Unit.FromName(s.Trim());
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Unit u) return u.Name;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>A rectangle in report coordinates: left, top, width, height.</summary>
    public struct VectorRect
    {
        public VectorRect(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X;
        public float Y;
        public float Width;
        public float Height;

        public bool IsEmpty
        {
            get { return Width <= 0 || Height <= 0; }
        }

        public System.Drawing.RectangleF ToRectangleF()
        {
            return new System.Drawing.RectangleF(X, Y, Width, Height);
        }
    }
}
