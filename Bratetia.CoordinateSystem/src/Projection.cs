using System;

namespace Bratetia.CoordinateSystem
{
    /// <summary>
    /// Provides methods to perform projections between geographic and projected coordinate reference systems, 
    /// for example between Geographic WGS84 and UTM WGS84.
    /// </summary>
    /// <remarks>
    /// This class model the projection defined in EPSG publication 373-7-11.
    /// </remarks>
	public static class Projection
	{
        /// <summary>
        /// 1 radian utilizado en la calculadora UTM
        /// </summary>
        internal static readonly double F_RADIANES = 0.017453292519943295;

        /// <summary>
        /// 1 grado utilizado en la calculadora UTM
        /// </summary>
        internal static readonly double F_GRADOS = 57.29577951308232;

        /// <summary>
        /// Ratio between the scale on the central meridian and the scale at the poles.
        /// </summary>
        internal static readonly double ScaleFactor = 0.9996;

        /// <summary>
        /// Stores the origin of latitude; that is, north offset in meters
        /// </summary>
        internal static readonly double FalseNorth = 0.0;

        /// <summary>
        /// Stores the origin of longitude; that is, east offset in meters
        /// </summary>
        internal static readonly double FalseEast = 500000.0;

        #region methods
        /// <summary>
        /// Convert coordinate from UTM to GeoGraphic
        /// </summary>
        /// <param name="utm">UTM coordinate to convert</param>
        /// <returns>CoordinateGeographic coordinate</returns>
        public static CoordinateGeographic UtmToGeo(CoordinateUTM utm)
        {
            double lat;
            double lon;
            // The coordinate's own zone and datum are used, so the result stays on the same
            // ellipsoid.
            Projection.UtmToGeo(utm.Datum, utm.X, utm.Y, utm.Huso, out lat, out lon);            

            return new CoordinateGeographic(lat, lon, utm.Datum); 
        }
        /// <summary>
        /// Dont use.
        /// </summary>
        [Obsolete("Zone parameter is already included in the coordinate")]
        public static CoordinateGeographic UtmToGeo(CoordinateUTM utm, short zone)
        {
            // The only accepted zone is the coordinate's own zone. Any other value throws.
            if (zone != utm.Huso)
            {
                throw new ArgumentException("zone must be coordinate's huso");
            }

            double lat;
            double lon;
            Projection.UtmToGeo(utm.Datum, utm.X, utm.Y, zone, out lat, out lon);              

            return new CoordinateGeographic(lat, lon, utm.Datum);     
        }

        /// <summary>
        /// Calculation of Geographic Coordinates (φ & λ) from a given point in projected coordinates (x&y)
        /// </summary>
        /// <param name="dat">Geodesic datum in which the coordinate is encoded (i.e. coord sistem) </param>
        /// <param name="x">Easting in meters</param>
        /// <param name="y">Northing in meters</param>
        /// <param name="zone">The UTM zone the calculation is to be performed in </param>
        /// <param name="lat">Latitude in grades</param>
        /// <param name="lon">Longitude in grades. </param>
        public static void UtmToGeo(Datum dat, double x, double y, short zone, out double lat, out double lon)
        {
            double φ1, C1, T1, N1, R1, D;
            // The series below use the footprint latitude phi1, and N1, R1 and T1 evaluated there.
            Projection.ParametersUtm2Geo(dat, x, y, out φ1, out C1, out T1, out N1, out R1, out D);

            double _Q1 = N1 * Math.Tan(φ1) / R1;

            // The datum's Se9 stands in for the 9e'^2 term of the latitude series.
            double C11 = 5 + 3 * T1 + 10 * C1 - 4 * Math.Pow(C1, 2) - dat.Se9;

            double C12 = 61 + 90 * T1 + 298 * C1 + 90 * T1 - dat.Se252 - 6 * C1;


            double D2 = Math.Pow(D, 2);

            double _Q2 = (D2) / 2 - C11 * Math.Pow(D, 4) / 24 + C12 * Math.Pow(D, 6) / 720;

            // The correction is subtracted from the footprint latitude. The result is then
            // converted to degrees.
            lat = (φ1 - _Q1 * _Q2) * Projection.F_GRADOS;
           

            double L = (D - (1 + 2 * T1 + C1) * Math.Pow(D, 3) / 6 + (5 - 2 * C1 + 28 * T1 - 3 * Math.Pow(C1, 2) + dat.Se8 + 24 * Math.Pow(T1, 2)) * Math.Pow(D, 5) / 120) / Math.Cos(φ1);            
            // L is the offset from the central meridian, so the zone's meridian is added back.
            lon = LonCentralMeridian(zone, L);
            lon = lon * Projection.F_GRADOS; //converts from radians to grades
        }


        /// <summary>
        /// Convert coordinate from Geographic to UTM
        /// </summary>
        /// <param name="geo">Geographic coordinate to convert</param>
        /// <returns>CoordinateUTM</returns>
        public static CoordinateUTM GeoToUtm(CoordinateGeographic geo)
        {
            double x;
            double y;
            // The zone is taken from the geographic position, so the result can fall in a
            // different zone from the one the caller started with.
            short zone = geo.GetUtmZone();
            Projection.GeoToUtm(geo.Datum, geo.Latitude, geo.Longitude, zone, out x, out y);

            return new CoordinateUTM(x, y, zone, geo.Datum);
        }

        /// <summary>
        /// Convert coordinate from Geographic to UTM
        /// </summary>
        /// <param name="geo">Geographic coordinate to convert</param>
        /// <param name="zone">UTM zone for the resulting coordinate</param>
        /// <returns>CoordinateUTM in the indicated zone</returns>
        public static CoordinateUTM GeoToUtm(CoordinateGeographic geo, short zone)
        {
            double x;
            double y;
            // A forced zone lets a point be expressed in a neighbouring zone. Accuracy falls as
            // the distance from that zone's meridian grows.
            Projection.GeoToUtm(geo.Datum, geo.Latitude, geo.Longitude, zone, out x, out y);

            return new CoordinateUTM(x, y, zone, geo.Datum);
        }

        /// <summary>
        /// Calculation of Projected Coordinates (X,Y) from a Geographic point (φ,λ)
        /// </summary>
        /// <param name="dat">Geodesic datum in which the coordinate is encoded (i.e. coord sistem) .</param>
        /// <param name="lat">Latitude in grades</param>
        /// <param name="lon">Longitude in grades</param>
        /// <param name="zone">The UTM zone the calculation is to be performed in. </param>
        /// <param name="x">Easting in meters.</param>
        /// <param name="y">Northing in meters.</param>
        public static void GeoToUtm(Datum dat, double lat, double lon, short zone, out double x, out double y)
        {
            double fi, c1, t1, n1, m;
            double fi_RAD = lat * Projection.F_RADIANES;
            double L_RAD = lon * Projection.F_RADIANES;

           
            // fi receives the C parameter and c1 the 'aa' output (cos(lat)*dLon), as the formulas
            // below use them.
            Projection.ParametersGeoUtm(fi_RAD, L_RAD, dat, zone, out fi, out c1, out t1, out n1, out m);

            double T = 1 - t1 + fi;
            double Q = 5 - 18 * t1 + Math.Pow(t1, 2) + 72 * fi - 58 * dat.SecondEccentricitySqr;
            double Q1 = c1 + T * Math.Pow(c1, 3) / 6 + Q * Math.Pow(c1, 5) / 120;
            x = Projection.FalseEast + Projection.ScaleFactor * n1 * Q1;

            //Term T2 is neglected

            double T3 = 5 - t1 + 9 * fi + 4 * Math.Pow(fi,2);
            double T4 = 61 - 58 * t1 + Math.Pow(t1, 2) + 600 * fi - 330 * dat.SecondEccentricitySqr;
            double Q2 = (Math.Pow(c1, 2)) / 2 + T3 * Math.Pow(c1, 4) / 24 + T4 * Math.Pow(c1, 6) / 720;
            // m is the meridian arc from the equator, and the n1*tan term adds the curvature of
            // the parallel.
            double T5 = m - FalseNorth + n1 * Math.Tan(fi_RAD) * Q2;
            y = FalseNorth + Projection.ScaleFactor * T5;
        }
        #endregion
        #region cálculos intermedios
        /// <summary>
        /// Calculates: Meridian Radius, Normal Section Radius; intermediate variables 
        /// </summary>
        /// <remarks>
        /// For present purposes, the only difference between variables Fi1 and FiP is the use of Fi1 for 
        /// computation of N1 and R1, which are values at Lat 1 (Fi1) rather than at the latitude to be 
        /// computed (FiP).  Since Fi1 and FiP are within seconds of each other with a normal 
        /// projection, it does not matter.
        /// </remarks>
        private static void ParametersUtm2Geo(Datum dat, double x, double y, out double Fi1, out double C1, out double T1, out double N1, out double R1, out double D)
        {
            // The footprint latitude is derived from the northing alone. Easting enters only
            // through D.
            Fi1 = dat.Fi1Param(y, Projection.FalseNorth, Projection.ScaleFactor);
            C1 = dat.ParamCi(Fi1);
            T1 = Math.Pow(Math.Tan(Fi1), 2);
            N1 = dat.ParamNi(Fi1);
            R1 = dat.R1Param(Fi1);
            D = (x - Projection.FalseEast) / (N1 * Projection.ScaleFactor);
        }

        /// <summary>
        /// Intermediary Parameters for conversion to universal transverse mercator
        /// </summary>
        /// <param name="lat">latitude in radians</param>
        /// <param name="lon">longitude in radians</param>
        /// <param name="dat">Datum or ellipsoid</param>       
        /// <param name="zone">zone to use as central meridian </param>
        /// <param name="cc">C parameter of the datum at the latitude</param>
        /// <param name="aa">Coseno de FI * LAMBDA</param>
        private static void ParametersGeoUtm(double lat, double lon, Datum dat, short zone, out double cc, out double aa, out double t, out double n, out double m)
        {
            // Negating both sides yields lon minus the central meridian. For example, lon -3.7
            // degrees in zone 30 gives about -0.7 degrees, in radians.
            double l = -LonCentralMeridian(zone, -lon);// Central Meridian
            cc = dat.ParamCi(lat);
            aa = Math.Cos(lat) * l;
            t = Math.Pow(Math.Tan(lat), 2);

            n = dat.ParamNi(lat);
            // Meridian arc by the standard sine series in 2φ, 4φ and 6φ, scaled by the semimajor
            // axis.
            m = dat.Semimajoraxis * (dat.ParamM0 * lat - dat.ParamM1 * Math.Sin(2 * lat) + dat.ParamM2 * Math.Sin(4 * lat) - dat.ParamM3 * Math.Sin(6 * lat));
        }

        /// <summary>
        /// Longitude of the central meridian. Same as 'L' variable.
        /// </summary>
        /// <param name="zone">Zone (Huso)</param>
        /// <param name="dL">(LonLat - LonCM) * Projection.F_RADIANES where LonLat is the longitude of the central meridian</param>
        /// <returns>CM in radians</returns>
        private static double LonCentralMeridian(short zone, double dL)
        {
            // For example, zone 30 gives -3 and zone 31 gives 3.
            double CMin0 = (zone - 30) * 6 - 3; //in grades
            return dL + CMin0 * Projection.F_RADIANES; ;
        }
        #endregion   
	}
}
