/*
 * Converts between geographic degrees and UTM metres using the semi-major axis and flattening of a
 * datum. The constructor derives the eccentricities and meridian-arc series coefficients once into
 * readonly fields. GeoUtm and UtmGeo both use these fields, so one instance can serve any zone.
 * GeoUtm expands series in the longitude offset from the zone's central meridian. UtmGeo first
 * recovers the footpoint latitude from the northing, then corrects it with series in the scaled
 * easting offset.
 */
using System;
using Bratetia.CoordinateSystem;

namespace Bratetia.TransverseMercator
{
	/// <summary>
	/// UTM projection (scale 0.9996, false easting 500000 m, false northing 0, northern
	/// hemisphere) on the ellipsoid of a datum. Only the datum's semi-major axis and flattening
	/// are read, so datums built without their derived constants serve as well.
	/// </summary>
	public class TransverseMercator
	{
		private const double K0 = 0.9996;
		private const double FalseEasting = 500000.0;
		private const double Rad = System.Math.PI / 180.0;

		private readonly double a, e2, ep2, e1;
		private readonly double m0, m1, m2, m3;

		public TransverseMercator(Datum datum)
		{
			double f = datum.Flattening;
			a = datum.Semimajoraxis;
			// First eccentricity squared, derived from the flattening; ep2 below is the second
			// eccentricity squared, e2 / (1 - e2).
			e2 = f * (2 - f);
			ep2 = e2 / (1 - e2);
			double e4 = e2 * e2, e6 = e4 * e2;
			// m0 to m3 are the meridian-arc series coefficients used for m in GeoUtm; UtmGeo
			// reuses m0 to invert the leading term of that series.
			m0 = 1 - e2 / 4 - 3 * e4 / 64 - 5 * e6 / 256;
			m1 = 3 * e2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024;
			m2 = 15 * e4 / 256 + 45 * e6 / 1024;
			m3 = 35 * e6 / 3072;
			e1 = (1 - System.Math.Sqrt(1 - e2)) / (1 + System.Math.Sqrt(1 - e2));
		}

		private static double CentralMeridian(short zone)
		{
			// Zones are 6 degrees wide starting at 180 degrees west, so zone 30 gives 30*6-183 =
			// -3 degrees and zone 31 gives 3 degrees, returned in radians.
			return (zone * 6 - 183) * Rad;
		}

		/// <summary>
		/// Geographic degrees (latitude first) to UTM metres in the given zone.
		/// </summary>
		public void GeoUtm(double lat, double lon, short zone, out double x, out double y)
		{
			double phi = lat * Rad;
			double sin = System.Math.Sin(phi), cos = System.Math.Cos(phi), tan = System.Math.Tan(phi);
			double n = a / System.Math.Sqrt(1 - e2 * sin * sin);
			double t = tan * tan;
			double c = ep2 * cos * cos;
			// Longitude offset from the central meridian in radians, scaled by cos phi; the
			// easting and northing series below are powers of it.
			double A = cos * (lon * Rad - CentralMeridian(zone));
			double m = a * (m0 * phi - m1 * System.Math.Sin(2 * phi) + m2 * System.Math.Sin(4 * phi) - m3 * System.Math.Sin(6 * phi));

			x = FalseEasting + K0 * n * (A + (1 - t + c) * System.Math.Pow(A, 3) / 6
				+ (5 - 18 * t + t * t + 72 * c - 58 * ep2) * System.Math.Pow(A, 5) / 120);
			y = K0 * (m + n * tan * (A * A / 2 + (5 - t + 9 * c + 4 * c * c) * System.Math.Pow(A, 4) / 24
				+ (61 - 58 * t + t * t + 600 * c - 330 * ep2) * System.Math.Pow(A, 6) / 720));
		}

		/// <summary>
		/// UTM metres in the given zone to geographic degrees.
		/// </summary>
		public void UtmGeo(double x, double y, short zone, out double lat, out double lon)
		{
			// With a false northing of 0, y / K0 is the meridian arc length, and dividing by a*m0
			// gives the rectifying latitude mu.
			double mu = y / K0 / (a * m0);
			double phi1 = mu + (3 * e1 / 2 - 27 * System.Math.Pow(e1, 3) / 32) * System.Math.Sin(2 * mu)
				+ (21 * e1 * e1 / 16 - 55 * System.Math.Pow(e1, 4) / 32) * System.Math.Sin(4 * mu)
				+ (151 * System.Math.Pow(e1, 3) / 96) * System.Math.Sin(6 * mu)
				+ (1097 * System.Math.Pow(e1, 4) / 512) * System.Math.Sin(8 * mu);
			double sin = System.Math.Sin(phi1), cos = System.Math.Cos(phi1), tan = System.Math.Tan(phi1);
			double c1 = ep2 * cos * cos;
			double t1 = tan * tan;
			double w = 1 - e2 * sin * sin;
			double n1 = a / System.Math.Sqrt(w);
			double r1 = a * (1 - e2) / System.Math.Pow(w, 1.5);
			// Easting offset from the central meridian, divided by the footpoint's prime-vertical
			// radius and by K0.
			double d = (x - FalseEasting) / (n1 * K0);

			lat = phi1 - (n1 * tan / r1) * (d * d / 2
				- (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * ep2) * System.Math.Pow(d, 4) / 24
				+ (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * ep2 - 3 * c1 * c1) * System.Math.Pow(d, 6) / 720);
			lon = CentralMeridian(zone) + (d - (1 + 2 * t1 + c1) * System.Math.Pow(d, 3) / 6
				+ (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * ep2 + 24 * t1 * t1) * System.Math.Pow(d, 5) / 120) / cos;
			// Everything up to here is in radians; only the outputs are converted back to degrees.
			lat /= Rad;
			lon /= Rad;
		}
	}
}
