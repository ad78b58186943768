/*
 * Shifts geographic coordinates between the ED50 and WGS84 ellipsoids with a Molodensky formula
 * that leaves out height. The two public methods take and return (lon, lat) but reorder them to
 * (lat, lon) for Transformations. That method computes latitude and longitude corrections from the
 * source ellipsoid's radii of curvature and the differences in semi-major axis and flattening,
 * then converts back to degrees. Each ellipsoid carries its axis, flattening, derived e2 and three
 * shift values, and only the source ellipsoid's shifts are applied.
 */
using System;

namespace Bratetia.Geometry.Sinks.IGN
{
	public class TrDatumMolodensky
	{
		private const double CRadianesGrados = 57.29577951308232;
		private const double CGradosRadianes = 0.017453292519943295;

		private Ellipsoid wgs84;
		private Ellipsoid ed50;

		public TrDatumMolodensky()
		{
			this.wgs84 = new Wgs84Ellipsoid();
			this.ed50 = new Ed50Ellipsoid();
		}


		public bool ED50_2_WGS84(double lon, double lat,
					   out double lonf, out double latf)
		{
			Transformations(this.ed50, this.wgs84, lat, lon, out latf, out lonf);
			return true;
		}

		public bool WGS84_2_ED50(double lon, double lat,
			out double lonf, out double latf)
		{
			Transformations(this.wgs84, this.ed50, lat, lon, out latf, out lonf);
			return true;
		}

		private void Transformations(Ellipsoid fromDtm, Ellipsoid toDtm, double dLatitud, double dLongitud, out double latitudResultado, out double longitudResultado)
		{
			// Latitudes beyond ±85 degrees are returned unchanged, which keeps cos_f in the
			// vardelta denominator away from zero near the poles.
			if ((dLatitud < -85 || dLatitud > 85))
			{
				latitudResultado = dLatitud;
				longitudResultado = dLongitud;
				return;
			}
			double dLatitudRad = dLatitud * CGradosRadianes;
			double dLongitudRad = dLongitud * CGradosRadianes;
			double f_Origen = fromDtm.f;
			double a_Origen = fromDtm.a;
			double da = toDtm.a - a_Origen;
			double df = toDtm.f - f_Origen;
			double e2_Origen = fromDtm.e2;
			double dx = fromDtm.dx;
			double dy = fromDtm.dy;
			double dz = fromDtm.dz;
			double seno_f = Math.Sin(dLatitudRad);
			double cos_f = Math.Cos(dLatitudRad);
			double seno_l = Math.Sin(dLongitudRad);
			double cos_l = Math.Cos(dLongitudRad);
			double sin2_f = seno_f * seno_f;
			double factor1 = 1 / (1 - f_Origen);
			double varphi, vardelta;
			// nhh is the prime-vertical radius N and mhh the meridian radius M at the source
			// latitude.
			double nhh = a_Origen / Math.Sqrt(1 - e2_Origen * sin2_f);
			double mhh = a_Origen * (1 - e2_Origen) / (Math.Pow((1 - e2_Origen * sin2_f), 1.5));

			// factor1 equals a/b, so mhh * factor1 + nhh / factor1 is M·a/b + N·b/a, the
			// flattening term of the latitude correction.
			varphi = (((-dx * seno_f * cos_l) - dy * seno_f * seno_l + dz * cos_f + da * ((nhh * e2_Origen * seno_f * cos_f) / (a_Origen)) + df * (mhh * factor1
				+ nhh / factor1) * seno_f * cos_f) / mhh);
			vardelta = ((-dx * seno_l + dy * cos_l) / (nhh * cos_f));
			latitudResultado = (dLatitudRad + varphi) * CRadianesGrados;
			longitudResultado = (dLongitudRad + vardelta) * CRadianesGrados;
			longitudResultado = Check180(longitudResultado);
		}


		private double Check180(double d)
		{
			if (d > 180)
				return 180 - d;
			if (d < -180)
				return -(180 + d);
			return d;
		}
		#region Datuming
		internal abstract class Ellipsoid
		{
			private double miA;
			private double miF;
			private double miE2;
			public Ellipsoid(double dA, double dF)
			{
				miA = dA;
				miF = dF;
				// Eccentricity squared from flattening; for example, ED50 with f = 1/297 gives e2
				// ≈ 0.0067227.
				miE2 = dF * (2 - dF);
			}
			public double f { get { return miF; } }
			public double a { get { return miA; } }
			public double e2 { get { return miE2; } }
			public abstract double dx { get; }
			public abstract double dy { get; }
			public abstract double dz { get; }
		}


		internal class Wgs84Ellipsoid : Ellipsoid
		{
			public Wgs84Ellipsoid()
				: base(6378137.000, 1 / 298.257223563)
			{
			}
			public override double dx { get { return 84; } }
			public override double dy { get { return 107; } }
			public override double dz { get { return 120; } }
		}
		internal class Ed50Ellipsoid : Ellipsoid
		{
			public Ed50Ellipsoid()
				: base(6378388.000, 1 / 297.0)
			{

			}
			/// <summary>
			/// These are the WGS84 shifts negated, so because the shifts come from the source
			/// ellipsoid, ED50→WGS84 and WGS84→ED50 apply opposite offsets.
			/// </summary>
			public override double dx { get { return -84; } }
			public override double dy { get { return -107; } }
			public override double dz { get { return -120; } }
		}


		#endregion
	}

}
