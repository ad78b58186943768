// Short example of the geometry sinks: a geographic geometry (WKT in WGS84 or ED50, given as the arguments
// or a default polygon) is run through Geo2UtmSink into a builder, and the UTM geometry and its extents
// (ExtentsSink) are printed.
using System;
using Bratetia.Argos.Sinks.Projectors;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string wkt = args.Length > 0 ? args[0] : "POLYGON ((-3.71 40.41, -3.69 40.41, -3.69 40.43, -3.71 40.43, -3.71 40.41))";
            int srid = args.Length > 1 ? int.Parse(args[1]) : 4326;
            short zone = args.Length > 2 ? short.Parse(args[2]) : (short)30;

            SqlGeometry geographic;
            try
            {
                geographic = SqlGeometry.STGeomFromText(new System.Data.SqlTypes.SqlChars(wkt), srid);
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.Exit(1);
                return;
            }
            var builder = new SqlGeometryBuilder();
            geographic.Populate(new Geo2UtmSink(zone, builder));
            SqlGeometry utm = builder.ConstructedGeometry;
            Console.WriteLine("SRID {0}: {1}", utm.STSrid.Value, utm);

            var extents = new ExtentsSink();
            utm.Populate(extents);
            Console.WriteLine("X {0:F3} .. {1:F3}, Y {2:F3} .. {3:F3}", extents.West, extents.East, extents.South, extents.North);
        }
    }
}
