using System;
using Bratetia.Geometry;
using Bratetia.Geometry.Transformations;
using Bratetia.Spatial;

namespace Bratetia.DataServer.Shape
{
    /// <summary>
    /// Helpers of the shape file reader and writer: the byte order of the big-endian fields, the
    /// spatial index code of the rows and the changes of coordinate system.
    /// </summary>
    internal static class Utils
    {
        /// <summary>The bytes in the other order.</summary>
        internal static byte[] BigToLittle(this byte[] data)
        {
            byte[] swapped = (byte[])data.Clone();
            Array.Reverse(swapped);
            return swapped;
        }

        internal static byte[] LittleToBig(this byte[] data)
        {
            return BigToLittle(data);
        }

        internal static double IndiceEspacial(XBox box)
        {
            return Index.GetInstance().ZCode(box);
        }

        internal static double IndiceEspacial(double x, double y)
        {
            return Index.GetInstance().ZCode(new GPoint(x, y));
        }

        internal static void ChangeSRID(double x, double y, ref double xOut, ref double yOut, int sridFrom, int sridTo)
        {
            XPoint p = Transformations.ChangeSRID(new XPoint(x, y), sridFrom, sridTo);
            xOut = p.X;
            yOut = p.Y;
        }

        /// <summary>Geographic coordinates to UTM coordinates of the zone.</summary>
        internal static void GeoToUtm(double x, double y, ref double xUtm, ref double yUtm, short zone)
        {
            XPoint p = UtmProjector.GetInstance().GeoToUtm(new XPoint(x, y), zone);
            xUtm = p.X;
            yUtm = p.Y;
        }

        /// <summary>The line's points, in place, from geographic to UTM coordinates of the zone.</summary>
        internal static void GeoToUtm(GLine line, short zone)
        {
            line.SetShape(new GLine(UtmProjector.GetInstance().GeoToUtm(line, zone)));
        }

        internal static void GeoToUtm(GArea area, short zone)
        {
            area.SetShape(UtmProjector.GetInstance().GeoToUtm(area, zone));
        }
    }
}
