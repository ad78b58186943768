/*
 * Converts an Axis to and from one line of text, and builds one from its Min, Max and Step
 * property values. ConvertTo and ConvertFrom handle strings themselves and hand every other type
 * to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ZenlaVo.Common.ReportSharpShooter
{
    /// <summary>
    /// Text form of an Axis is "min;max;step", such as "0;100;10", numbers in the given culture.
    /// </summary>
    public class AxisConverter : NineRays.Basics.Utils.UniTypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            // Each of Min, Max and Step must be present as a boxed double for the unboxing casts
            // to succeed.
            return new Axis((double)propertyValues["Min"], (double)propertyValues["Max"], (double)propertyValues["Step"]);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            Axis axis = value as Axis;
            if (axis != null && destinationType == typeof(string))
            {
                // The semicolon separator keeps decimal commas unambiguous: under a comma-decimal
                // culture an axis 0, 2.5, 0.5 becomes "0;2,5;0,5".
                return axis.Min.ToString(culture) + ";" + axis.Max.ToString(culture) + ";" + axis.Step.ToString(culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Three numbers are needed; fewer or a non-number throws FormatException.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                string[] parts = text.Split(';');
                // Split keeps empty parts, so "0;100;10;" has four parts and is rejected, as is
                // "0;100".
                if (parts.Length != 3)
                {
                    throw new FormatException("Axis must be min;max;step: " + text);
                }
                // A null culture falls back to the current one, as ConvertTo's ToString does, so
                // text written there with no culture parses back.
                culture = culture ?? CultureInfo.CurrentCulture;
                return new Axis(double.Parse(parts[0], culture), double.Parse(parts[1], culture), double.Parse(parts[2], culture));
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
