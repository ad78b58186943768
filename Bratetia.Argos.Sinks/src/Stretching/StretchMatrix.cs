using System.Collections.Generic;

namespace Bratetia.Argos.Sinks.Stretching
{
    /// <summary>
    /// Grid of the stretching: the sorted X and Y values (the keys of mX and mY; a coordinate's
    /// position among them is its grid index) and the extent x1..x2, y1..y2 that stretched
    /// coordinates must stay within.
    /// </summary>
    public class StretchMatrix
    {
        public SortedList<double, object> mX = new SortedList<double, object>();
        public SortedList<double, object> mY = new SortedList<double, object>();
        public double x1;
        public double x2;
        public double y1;
        public double y2;
    }
}
