/*
 * Stores one chart axis as a lower bound, an upper bound and a tick step, set once in a
 * constructor and read-only afterwards; the string constructor gets its values by running the text
 * through AxisConverter with the invariant culture.
 */
using System.ComponentModel;
using System.Globalization;

namespace ZenlaVo.Common.ReportSharpShooter
{
    [TypeConverter(typeof(AxisConverter))]
    public class Axis
    {
        public double Min
        {
            get; private set;
        }

        public double Max
        {
            get; private set;
        }

        public double Step
        {
            get; private set;
        }

        public Axis(string value)
        {
            // A constructor cannot replace itself with the converted object, so its three values
            // are copied over.
            Axis a = (Axis)new AxisConverter().ConvertFrom(null, CultureInfo.InvariantCulture, value);
            Min = a.Min;
            Max = a.Max;
            Step = a.Step;
        }

        public Axis(double min, double max, double step)
        {
            Min = min;
            Max = max;
            Step = step;
        }
    }
}
