/*
 * Converts between latitude-longitude degrees and Universal Transverse Mercator metres on a given
 * datum, using series expansions around a zone's central meridian. Both public methods read the
 * datum's semi-major axis and eccentricities, derive the central meridian with GetCentralMeridian,
 * and wrap longitudes with AdjustLongitude. GeoToUtm also uses the datum's MeridianLength, and
 * UtmToGeo uses its Phi1 to get the latitude its series starts from. The instance holds no state,
 * so calls can run in any order.
 */
using System;

namespace Bratetia.Argos.Sinks.Projectors.UTM
{
    public class UTMProjector
    {
        /// <summary>
        /// These fix the projection: 0.9996 scale on the central meridian, 500000 m added to
        /// eastings, and no false northing, so y gets no southern-hemisphere offset.
        /// </summary>
        private const double ScaleFactor = 0.9996; //// K0
        private const double FalseNorthing = 0.0; //// M0
        private const double FalseEasting = 500000.0; //// X0
        private const double LatitudeOfOrigin = 0.0; //// Fi0

        /// <summary>
        /// Both are 1, so the unit conversions in the public methods leave values in metres.
        /// </summary>
        private const double UnitsPerMeter = 1;
        private const double MetersPerUnit = 1;

        private const double RadianPerDegrees = (Math.PI / 180d);

        private const double PI = 3.141592653589793;

        private const double HalfPI = 1.5707963267948966;

        // Math.PI * 2  (6.283185307179586)
        private const double TwoPI = 6.283185307179586;

        /// <summary>
        /// Upper bound on AdjustLongitude's passes, so its loop ends even if an input never comes
        /// within ±π.
        /// </summary>
        private const double MaxIterationCount = 20000000d;
        private const double MaxInt32 = 2147483647.0; //Int32.MaxValue
        private const double HalfMaxInt64 = 4.61168601e+18;

        /// <summary>
        /// Convierte las coordenadas geográficas de un punto en coordenadas UTM.
        /// </summary>
        /// <param name="datum">El datum a aplicar.</param>
        /// <param name="lat">La latitud del punto a convertir.</param>
        /// <param name="lon">La longitud del punto a convertir.</param>
        /// <param name="zone">La zona del punto a convertir.</param>
        /// <param name="x">Devuelve la coordenada horizontal expresada en metros del punto.</param>
        /// <param name="y">Devuelve la coordenada vertical expresada en metros del punto.</param>
        public void GeoToUtm(Datum datum, double lat, double lon, short zone, out double x, out double y)
        {
            double centralMeridian = this.GetCentralMeridian(zone);
            double a = datum.Semimajoraxis;
            double E2 = datum.EccentricitySqr;
            double EP2 = datum.SecondEccentricitySqr;
            double L = lon * RadianPerDegrees;
            double FI = lat * RadianPerDegrees;

            // Longitude offset from the central meridian in radians, wrapped to ±π; for example,
            // 2° E in zone 31 (meridian 3°) gives −1°, about −0.01745.
            double dL2 = this.AdjustLongitude(L - centralMeridian);

            double sinFI, cosFI;
            this.SinCos(FI, out sinFI, out  cosFI);

            // arg is cos(lat)·Δlon, the quantity both series expand in; on the central meridian it
            // is 0, so x comes out as exactly 500000.
            double arg = cosFI * dL2 * 1;

            double argPow2 = Math.Pow(arg, 2);
            double ep2CosFIPow2 = EP2 * Math.Pow(cosFI, 2);
            double tanFI = Math.Tan(FI);
            double tanFIPow2 = Math.Pow(tanFI, 2);
            double V1 = 1 - E2 * Math.Pow(sinFI, 2);
            // N is the prime-vertical radius of curvature, a/√(1−e²·sin²φ).
            double N = a / Math.Sqrt(V1);
            double MArg = a * datum.MeridianLength(FI);

            x = ScaleFactor * N * arg * (1 + argPow2 / 6 * (1 - tanFIPow2 + ep2CosFIPow2 + argPow2 / 20 * (5 - 18 * tanFIPow2 + Math.Pow(tanFIPow2, 2) + 72 * ep2CosFIPow2 - 58 * EP2)))
                + FalseEasting;
            // The northing is the scaled meridian term plus a series in arg², so on the central
            // meridian it reduces to 0.9996·MArg.
            y = ScaleFactor * (MArg - FalseNorthing + N * tanFI * (argPow2 * (0.5 + argPow2 / 24 * (5 - tanFIPow2 + 9 * ep2CosFIPow2 + 4 * Math.Pow(ep2CosFIPow2, 2)
                + argPow2 / 30 * (61 - 58 * tanFIPow2 + Math.Pow(tanFIPow2, 2) + 600 * ep2CosFIPow2 - 330 * EP2))))) + FalseNorthing;

            x = x / UnitsPerMeter;
            y = y / UnitsPerMeter;
        }

        /// <summary>
        /// Convierte las coordenadas UTM de un punto en coordenadas geográficas.
        /// </summary>
        /// <param name="datum">El datum a aplicar.</param>
        /// <param name="x">La coordenada horizontal, expresada en metros, del punto a convertir.</param>
        /// <param name="y">La coordenada vertical, expresada en metros, del punto a convertir.</param>
        /// <param name="zone">La zona del punto a convertir.</param>
        /// <param name="lat">Devuelve la latitud del punto.</param>
        /// <param name="lon">Devuelve la longitud del punto.</param>
        public void UtmToGeo(Datum datum, double x, double y, short zone, out double lat, out double lon)
        {
            double centralMeridian = this.GetCentralMeridian(zone);
            double ep2 = datum.SecondEccentricitySqr;
            double e2 = datum.EccentricitySqr;
            double a = datum.Semimajoraxis;
            // Removing the false easting makes arg the signed distance from the central meridian
            // in metres.
            double arg = x * UnitsPerMeter - FalseEasting;
            double mArg = y * UnitsPerMeter - FalseNorthing;

            // Undoes the scale factor and divides by a, giving the value Phi1 turns into the start
            // latitude fi1.
            double M = (LatitudeOfOrigin + mArg / ScaleFactor) / a;
            double fi1 = datum.Phi1(M);

            double FIArg, LArg;
            // At or beyond ±π/2 the tangent and 1/cos in the series blow up, so that case is
            // answered directly.
            if (Math.Abs(fi1) < HalfPI)
            {
                double sinFI1, cosFI1;
                this.SinCos(fi1, out sinFI1, out cosFI1);

                double tanFI1 = Math.Tan(fi1);
                double C1 = ep2 * Math.Pow(cosFI1, 2);
                double C1Pow2 = Math.Pow(C1, 2);
                double tanFI1Pow2 = Math.Pow(tanFI1, 2);
                double tanFI1Power4 = Math.Pow(tanFI1Pow2, 2);

                double V1 = 1 - e2 * Math.Pow(sinFI1, 2);

                double N1 = a / Math.Sqrt(V1);
                double R1 = N1 * (1 - e2) / V1;

                // D is the easting offset over N1 times the scale factor; the latitude and
                // longitude series are powers of it.
                double D = arg / (N1 * ScaleFactor);
                double DPow2 = Math.Pow(D, 2);

                FIArg = fi1 - N1 * tanFI1 * DPow2 / R1 * (0.5 - DPow2 / 24 * (5 + 3 * tanFI1Pow2 + 10 * C1 - 4 * C1Pow2
                    - 9 * ep2 - DPow2 / 30 * (61 + 90 * tanFI1Pow2 + 298 * C1 + 45 * tanFI1Power4 - 252 * ep2
                    - 3 * C1Pow2)));
                LArg = this.AdjustLongitude(centralMeridian + D * (1 - DPow2 / 6 * (1 + 2 * tanFI1Pow2 + C1 - DPow2 / 20 * (5 - 2 * C1
                    + 28 * tanFI1Pow2 - 3 * C1Pow2 + 8 * ep2 + 24 * tanFI1Power4))) / cosFI1);
            }
            else
            {
                // At a pole the result is ±90° on the central meridian; Sign counts an mArg of 0
                // as north.
                FIArg = HalfPI * this.Sign(mArg);
                LArg = centralMeridian;
            }

            lon = LArg / RadianPerDegrees;
            lat = FIArg / RadianPerDegrees;
        }

        private double GetCentralMeridian(short zone)
        {
            // Zone n's central meridian is 6n−183°, returned in radians: zone 30 gives −3°, zone
            // 31 gives 3°, zone 1 gives −177°.
            return ((Convert.ToDouble(zone) - 30) * 6 - 3) * RadianPerDegrees;
        }

        private double AdjustLongitude(double x)
        {
            long n = 0;
            // Removes whole turns until |x| ≤ π, rechecking after each pass. Below 2π one turn is
            // subtracted, so 4 becomes 4−2π ≈ −2.283. Larger values lose a truncated multiple of
            // 2π, so 20 becomes 20−3·2π ≈ 1.150. Still larger magnitudes first lose multiples of
            // the bigger constants.
            while (n <= MaxIterationCount && Math.Abs(x) > PI)
            {
                if ((Int64)(Math.Abs(x / PI)) < 2)
                {
                    x -= (this.Sign(x) * TwoPI);
                }
                else if ((Int64)(Math.Abs(x / TwoPI)) < MaxInt32)
                {
                    x -= ((Int64)(x / TwoPI)) * TwoPI;
                }
                else if ((Int64)(Math.Abs(x / 1.3493037698238832e+10)) < MaxInt32)
                {
                    x -= ((Int64)(x / 1.3493037698238832e+10)) * 1.3493037698238832e+10;
                }
                else if ((Int64)(Math.Abs(x / 2.897607777935765e+19)) < MaxInt32)
                {
                    x -= ((Int64)(x / 2.897607777935765e+19)) * 2.897607777935765e+19;
                }
                else
                {
                    x -= (this.Sign(x) * TwoPI);
                }
                n++;
            }
            return x;
        }

        private double Sign(double x)
        {
            // Zero counts as positive.
            return (x < 0.0) ? -1 : 1;
        }

        private void SinCos(double radians, out double sinValue, out double cosValue)
        {
            sinValue = Math.Sin(radians);
            cosValue = Math.Cos(radians);
        }
    }
}
