using System;

namespace Bratetia.CoordinateSystem
{
    /// <summary>
    /// Projection calculation from UTM to Geographic, following the 
    /// document "Standards for coordinate sets used in reporting under Regulation (EU) No 643/2014" (JRC Technical reports)
    /// </summary>
    public class ProjectionJRC
    {
        #region "constructors"
        public ProjectionJRC()
        { }
        #endregion
        #region "private methods"
        //Constants that depend on the datum
        private double ep_4, ep_6, ep_8;
        private double c, r, U_0, U_2, U_4, U_6, V_0, V_2, V_4, V_6;
        private Datum currentDatum;
        private void PrepareConstants(Datum d)
        {
            // A datum whose Name matches the cached one reuses the earlier constants without
            // reading its parameters again.
            if (currentDatum == null || currentDatum.Name != d.Name)
            {
                currentDatum = d;
                // The series below take the second eccentricity squared e'^2, not e^2, and its
                // powers up to e'^8.
                double e = d.SecondEccentricitySqr;
                ep_4 = e * e;
                ep_6 = e * e * e;
                ep_8 = e * e * e * e;
                // c is the polar radius of curvature a / sqrt(1 - e^2). U_0..U_6 scale it into the
                // meridian-arc correction terms used by W.
                c = d.Semimajoraxis / Math.Sqrt(1 - d.EccentricitySqr);
                // r is the mean radius factor of the meridian arc, expressed with the second
                // flattening n. W multiplies it by the latitude in radians.
                r = d.Semimajoraxis * (1 + d.SecondFlattening * d.SecondFlattening / 4) / (1 + d.SecondFlattening);
                U_0 = c * (((((-(10828.125 * e) + 11025.0) * e / 64.0 - 175.0) * e / 4 + 45) * e / 16 - 3) * e / 4);
                U_2 = c * ((((-(4331.25 * d.SecondEccentricitySqr) + 3675.0) * d.SecondEccentricitySqr / 256.0 - 14.583333333333334) * d.SecondEccentricitySqr + 15) * ep_4 / 32.0);
                U_4 = c * (-746.5 + 735.0 * d.SecondEccentricitySqr) * ep_6 / 2048.0;
                U_6 = c * ((-(866.25 * e) + 315.0) * ep_8 / 1024.0);
                // V_0..V_6 are dimensionless coefficients of the series that turns the rectifying
                // latitude into the footprint latitude.
                V_0 = ((((16384.0 * e - 11025.0) * e / 64.0 + 175.0) * e / 4 - 45) * e / 16 + 3) * e / 4;
                V_2 = (((-(170539.34166666667 * e) + 19413.0) * e / 8.0 - 1477.0) * e / 32 + 21) * ep_4 / 32;
                V_4 = (((169183.60714285713 * e) - 17121.0) * e / 32 + 151) * ep_6 / 192;
                V_6 = ((-(12207.914285714285 * e) + 1097.0) * ep_8 / 1024);
            }
        }
        #endregion
        #region P1810/11
        /// <summary>
        ///  Calculation of Geographic Coordinates (φ & λ) from a given point in projected coordinates (x&y)
        /// </summary>
        /// <param name="dat">Geodesic datum in which the coordinate is encoded (i.e. coord sistem) </param>
        /// <param name="x">Easting in meters</param>
        /// <param name="y">Northing in meters</param>
        /// <param name="zone">The UTM zone the calculation is to be performed in </param>
        /// <param name="lat">Latitude in grades</param>
        /// <param name="lon">Longitude in grades. </param>
        public void UtmToGeo(Datum dat, double x, double y, short zone, out double lat, out double lon)
        {
            // Constants must be ready before W is called, because W reads r and U_0..U_6.
            PrepareConstants(dat);
            //Scaled meridian arc at the origin
            double φ0 = Projection.ScaleFactor * W(0.0);
            // Preliminary value of the footprint latitude φ'
            double φ1 = (y - Projection.FalseNorth + φ0) / (Projection.ScaleFactor * r);
            // Footprint latitude: the rectifying latitude is corrected by a sin*cos series in even
            // powers of cos, using the V coefficients.
            double φ2 = φ1 + Math.Sin(φ1) * Math.Cos(φ1) * (V_0 + V_2 * Math.Pow(Math.Cos(φ1), 2) + V_4 * Math.Pow(Math.Cos(φ1), 4) + V_6 * Math.Pow(Math.Cos(φ1), 6));

            //Radius of the normal section of the ellipsoide
            double v1 = Projection.ScaleFactor * dat.Semimajoraxis / Math.Sqrt(1 - dat.EccentricitySqr * (Math.Sin(φ2) * Math.Sin(φ2)));
            // D is the easting offset from the central meridian scaled by the normal-section
            // radius at the footprint latitude. The series below assume D stays small, that is,
            // the point lies near its zone.
            double D = (x - Projection.FalseEast) / (v1);
            double ta = Math.Tan(φ2);
            double T1 = ta * ta;
            double T2 = T1 * T1;
            double T3 = T1 * T1 * T1;
            // c2 is e'^2 * cos^2(phi2), the eta^2 term of the transverse Mercator series.
            double c2 = dat.SecondEccentricitySqr * Math.Pow(Math.Cos(φ2), 2);
            double c3 = -0.5 * ta * (1 + c2);
            double c4 = -0.08333333333333333 * (5 + 3 * T1 + c2 * (1 - 9 * T1) - 4 * (c2 * c2));
            double c5 = 0.002777777777777778 * (61 + 90 * T1 + 45 * T2 + c2 * (46 - 252 * T1 - 90 * T2));
            double c6 = -0.16666666666666666 * (1 + 2 * T1 + c2);
            double c7 = 0.008333333333333333 * (5 + 28 * T1 + 24 * T2 + c2 * (6 + 8 * T1));
            double c8 = -0.0001984126984126984 * (61 + 662 * T1 + 1320 * T2 + 720 * T3);
            double Dx2 = Math.Pow(D, 2);
            double Dx3 = Math.Pow(D, 3);
            // The latitude correction is subtracted through c3, which is negative for positive
            // tan. The result is still in radians at this point.
            lat = φ2 + c3 * Dx2 * (1 + Dx2 * (c4 + c5 * Dx2));
            lat = lat * Projection.F_GRADOS;
            double λ = D * (1 + Dx2 * (c6 + Dx2 * (c7 + c8 * Dx3))) / Math.Cos(φ2);
            // λ is the offset from the central meridian, so the zone's meridian is added before
            // converting to degrees.
            lon = CMOrigin(zone) + λ;
            lon = lon * Projection.F_GRADOS;
        }
        #endregion
        #region P1811/12
        /// <summary>
        /// Calculation of Projected Coordinates (X,Y) from a Geographic point (φ,λ)
        /// </summary>
        /// <param name="dat">Geodesic datum in which the coordinate is encoded (i.e. coord sistem) .</param>
        /// <param name="lat">Latitude in grades</param>
        /// <param name="lon">Longitude in grades</param>
        /// <param name="zone">The UTM zone the calculation is to be performed in. </param>
        /// <param name="x">Easting in meters.</param>
        /// <param name="y">Northing in meters.</param>
        public void GeoToUtm(Datum dat, double lat, double lon, short zone, out double x, out double y)
        {
            // Derived constants are cached per instance and keyed only on the datum Name, so they
            // are recomputed only when a datum with a different Name is passed.
            PrepareConstants(dat);

            // Latitude in radians
            double φ = lat * Projection.F_RADIANES;
            // Longitude in radians
            double λ = lon * Projection.F_RADIANES;

            // The inverse of UtmToGeo: x and y are series in E, where E is the longitude offset
            // times cos(lat).
            double tanφ = Math.Tan(φ);
            // These locals hide the fields of the same name and hold tan^2, tan^4 and tan^6 of the
            // latitude, not powers of e'^2.
            double ep_4 = Math.Pow(tanφ, 2);
            double ep_6 = ep_4 * ep_4;
            double ep_8 = ep_4 * ep_4 * ep_4;

            double E, m2;
            double CMin0 = CMOrigin(zone);

            // E is positive east of the zone's central meridian, which puts x above the 500000 m
            // false easting.
            E = (λ - CMin0) * Math.Cos(φ);
            m2 = dat.SecondEccentricitySqr * (Math.Cos(φ) * Math.Cos(φ));

            double Ex2 = E * E;

            double W_fi = Projection.ScaleFactor * W(φ);
            // W(0) is zero, so subtracting it leaves northing measured from the equator plus
            // FalseNorth.
            double W0 = Projection.ScaleFactor * W(0.0);
            double v = Projection.ScaleFactor * dat.Semimajoraxis / Math.Sqrt(1 - dat.EccentricitySqr * (Math.Sin(φ) * Math.Sin(φ)));
            

            double b2 = 0.16666666666666666 * (1 - ep_4 + m2);
            double b3 = 0.008333333333333333 * (5 - 18 * ep_4 + ep_6 + m2 * (14 - 58 * ep_4));
            double b4 = 0.0001984126984126984 * (61 - 479 * ep_4 + 179 * ep_6 - ep_8);
            double b5 = 0.5 * v * tanφ;
            double b6 = 0.08333333333333333 * (5 - ep_4 + m2 * (9 + 4 * m2));
            double b7 = 0.002777777777777778 * (61 - 58 * ep_4 + ep_6 + m2 * (270 - 330 * ep_4));


            x = Projection.FalseEast + v * E * (1 + Ex2 * (b2 + Ex2 * (b3 + b4 * Ex2)));
            y = W_fi - W0 + Projection.FalseNorth + b5 * Ex2 * (1 + Ex2 * (b6 + b7 * Ex2));
        }
        #endregion
        #region "private functions"
        /// <summary>
        /// Longitude of the central meridian. Same as 'L' variable.
        /// </summary>
        /// <param name="zone">Zone (Huso)</param>
        /// <returns>CM in radians</returns>
        private double CMOrigin(short zone)
        {
            // Central meridian in degrees. Zone 30 gives -3, zone 31 gives 3, zone 29 gives -9.
            double CMin0 = (zone - 30) * 6 - 3;
            CMin0 = CMin0 * Projection.F_RADIANES;
            return CMin0;
        }
        /// <summary>
        /// Meridian arc length at the given latitude
        /// </summary>
        /// <param name="fi">Latitude in radians</param>
        /// <returns>Meridian arc length in meters</returns>
        private double W(double fi)
        {
            // β is cos^2(fi). The U terms are a polynomial in β, added to r*fi.
            double β = Math.Cos(fi) * Math.Cos(fi);
            return fi * r + Math.Sin(fi) * Math.Cos(fi) * (U_0 + U_2 * β + U_4 * (β * β) + U_6 * (β * β * β));
        }

        #endregion
    }
}
