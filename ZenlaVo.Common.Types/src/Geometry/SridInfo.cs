/*
 * Validates a coordinate system identifier against a fixed set of geographic, web Mercator and UTM
 * codes, and converts between geographic codes, UTM zones and UTM-projected codes. AllowedSRID is
 * the gate: the constructor, GetUtmSRID and GetUtmZone(int, ...) call it first and throw on a code
 * it rejects. UTM codes are recognised by subtracting each family base and keeping results within
 * MIN_UTM_ZONE..MAX_UTM_ZONE. ToString, FindGeoSRID and GetUtmZoneFromSRID repeat the same ordered
 * checks, so all of them must change together.
 */
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    // ReSharper disable once InconsistentNaming
    public class SridInfo
    {
        // ReSharper disable once InconsistentNaming
        public static string MSG_UnsupportedSRID = "SRID no soportado";
        // ReSharper disable once InconsistentNaming
        public static string MSG_CantObtainUtmZoneFromSRID = "Imposible obtener la zona UTM a partir del SRID";
        #region Translations
        /// <summary>
        /// Runs once before the type's first use, so the message fields have been passed to
        /// Helpers.TranslateMessages before any exception text is built from them.
        /// </summary>
        static SridInfo()
        {
            Helpers.TranslateMessages<SridInfo>();
        }
        #endregion
        #region SRIDs DEFINITIONS
        public const int ED50 = 4230;
        public const int ETRS89 = 4258;
        public const int REGCAN95 = 4081;
        public const int WGS84 = 4326;
        public const int GOOGLE = 4055;
        public const int GOOGLE_MERCATOR = 3857;
        public const int ED50_BaseUtm = 23000;
        public const int ETRS89_BaseUtm = 25800;
        public const int WGS84_BaseUtm = 32600;
        /// <summary>
        /// Inclusive bounds for zones accepted in UTM codes and the limits RestrictZone clamps to;
        /// with ED50_BaseUtm, zone 27 is 23027 and zone 37 is 23037.
        /// </summary>
        public const int MIN_UTM_ZONE = 27;
        public const int MAX_UTM_ZONE = 37;
        #endregion

        /// <summary>
        /// Set only in the constructor; utmZone stays -1 for non-UTM codes.
        /// </summary>
        private readonly int srid;
        private readonly int geoSrid;
        private readonly bool sridIsProjected;
        private readonly bool sridIsUtmProjected;
        private readonly int utmZone;

        public SridInfo(int srid)
        {
            this.srid = srid;
            if (!AllowedSRID(srid, out sridIsProjected, out sridIsUtmProjected, out utmZone))
            {
                throw new System.Exception(MSG_UnsupportedSRID + ": " + srid);
            }

            // A UTM code maps to the geographic code of its family, the only other projected code
            // (GOOGLE_MERCATOR) maps to GOOGLE, and a geographic code is its own geographic code.
            if (IsProjected)
            {
                geoSrid = IsUtmProjected ? FindGeoSRID(srid) : GOOGLE;
            }
            else
            {
                geoSrid = srid;
            }
        }
        #region Conversions

        public override string ToString()
        {
            if (srid == ED50)
                return "ED50";
            if (srid == WGS84)
                return "WGS84";
            if (srid == ETRS89)
                return "ETRS89";
            if (srid == GOOGLE_MERCATOR)
                return "Mercator";
            if (srid == REGCAN95)
                return "REGCAN95";
            // The UTM families are tried in the same order as in AllowedSRID and their ranges do
            // not overlap: 25830 fails the ED50 and WGS84 checks and yields ETRS89/30.
            int zone = srid - ED50_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return "ED50/" + zone;
            zone = srid - WGS84_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return "WGS84/" + zone;
            zone = srid - ETRS89_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return "ETRS89/" + zone;
            // REGCAN95 zones are offset from the REGCAN95 code itself: 4082 gives 4082 - 4081 + 26
            // = 27, 4083 gives 28, and only those two are accepted.
            zone = srid - REGCAN95 + 26;
            if (zone == MIN_UTM_ZONE || zone == 28)
                return "REGCAN95/" + zone;
            // Not reached for any code the constructor accepts, since each allowed code matches
            // one branch above.
            return string.Empty;
        }
        public static implicit operator int(SridInfo sridInfo)
        {
            return sridInfo.srid;
        }
        public int Srid
        {
            get { return srid; }
        }
        public int GeoSrid
        {
            get { return geoSrid; }
        }
        public bool IsProjected
        {
            get { return sridIsProjected; }
        }
        public bool IsUtmProjected
        {
            get { return sridIsUtmProjected; }
        }
        public int UtmZone
        {
            get { return utmZone; }
        }
        public int GetSridProjectedToUtm(double longitude)
        {
            return GetSridProjectedToUtm(GetUtmZone(longitude));
        }
        public int GetSridProjectedToUtm(int zone)
        {
            return GetSRIDProjectedToUtm(srid, zone);
        }
        /// <summary>
        /// The longitude is floored and the cast truncates: -3.7 becomes -4, 176/6 + 1 = 30.33,
        /// zone 30; 5.2 becomes 5, 185/6 + 1 = 31.83, zone 31. The result is not clamped.
        /// </summary>
        public static int GetUtmZone(double longitude)
        {
            longitude = System.Math.Floor(longitude);
            return (int)((longitude + 180.0) / 6.0 + 1.0);
        }
        public static int GetRestrictedUtmZone(double longitude)
        {
            return RestrictZone(GetUtmZone(longitude));
        }
        public static bool AllowedSRID(int srid, out bool isProjected, out bool isUTMProjected, out int zoneUTM)
        {
            // Geographic codes return early with zone -1; every later path starts with isProjected
            // set to true.
            switch (srid)
            {
                case ED50:
                case WGS84:
                case ETRS89:
                case REGCAN95:
                    isProjected = false;
                    isUTMProjected = false;
                    zoneUTM = -1;
                    return true;
            }
            isProjected = true;
            if (srid == GOOGLE_MERCATOR)
            {
                isUTMProjected = false;
                zoneUTM = -1;
                return true;
            }
            // zoneUTM is overwritten by each family's candidate in turn, so on success it holds
            // the zone of the first matching family; a rejected code resets all out values.
            isUTMProjected = true;
            zoneUTM = srid - ED50_BaseUtm;
            if (zoneUTM >= MIN_UTM_ZONE && zoneUTM <= MAX_UTM_ZONE)
                return true;
            zoneUTM = srid - WGS84_BaseUtm;
            if (zoneUTM >= MIN_UTM_ZONE && zoneUTM <= MAX_UTM_ZONE)
                return true;
            zoneUTM = srid - ETRS89_BaseUtm;
            if (zoneUTM >= MIN_UTM_ZONE && zoneUTM <= MAX_UTM_ZONE)
                return true;
            zoneUTM = srid - REGCAN95 + 26;
            if (zoneUTM == MIN_UTM_ZONE || zoneUTM == 28)
                return true;
            isProjected = false;
            isUTMProjected = false;
            zoneUTM = -1;
            return false;
        }
        public static int GetSRIDProjectedToUtm(int srid, int zone)
        {
            // The zone is clamped first, so WGS84 with zone 30 gives 32630 and zone 40 gives
            // 32637; REGCAN95 has two projected codes split at zone 28. Projected input codes
            // throw.
            zone = RestrictZone(zone);
            if (srid == ED50)
                return ED50_BaseUtm + zone;
            if (srid == WGS84)
                return WGS84_BaseUtm + zone;
            if (srid == ETRS89)
                return ETRS89_BaseUtm + zone;
            if (srid == REGCAN95)
                return (zone - 28 >= 0) ? 4083 : 4082;
            throw new System.Exception(MSG_UnsupportedSRID + ": " + srid);
        }
        private static int RestrictZone(int zone)
        {
            if (zone < MIN_UTM_ZONE)
                zone = MIN_UTM_ZONE;
            else if (zone > MAX_UTM_ZONE)
                zone = MAX_UTM_ZONE;
            return zone;
        }
        /// <summary>
        /// Returns 0 instead of throwing when no family matches; the constructor calls it only for
        /// codes AllowedSRID marked as UTM, where a family always matches.
        /// </summary>
        public static int FindGeoSRID(int srid)
        {
            int zone = srid - ED50_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return ED50;
            zone = srid - WGS84_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return WGS84;
            zone = srid - ETRS89_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return ETRS89;
            zone = srid - REGCAN95 + 26;
            if (zone == MIN_UTM_ZONE || zone == 28)
                return REGCAN95;
            return 0;
        }
        /// <summary>
        /// Same ordered family checks as FindGeoSRID, but returns the zone and throws when nothing
        /// matches.
        /// </summary>
        public static int GetUtmZoneFromSRID(int srid)
        {
            int zone = srid - ED50_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return zone;
            zone = srid - WGS84_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return zone;
            zone = srid - ETRS89_BaseUtm;
            if (zone >= MIN_UTM_ZONE && zone <= MAX_UTM_ZONE)
                return zone;
            zone = srid - REGCAN95 + 26;
            if (zone == MIN_UTM_ZONE || zone == 28)
                return zone;
            throw new System.Exception(MSG_CantObtainUtmZoneFromSRID + " " + srid);
        }
        /// <summary>
        /// A UTM point is taken back to its own family's geographic code so the result stays in
        /// that family; a web Mercator point goes to WGS84; a geographic point is used as is. Each
        /// path reads point.X as longitude and clamps the zone.
        /// </summary>
        public static int GetUtmSRID(int srid, DoublePoint point, IGeoTrfFactory geoTrfFactory)
        {
            bool isProjected, isUtmProjected;
            int zone;
            if (!AllowedSRID(srid, out isProjected, out isUtmProjected, out zone))
            {
                throw new System.Exception(MSG_UnsupportedSRID + ": " + srid);
            }
            if (isProjected)
            {
                if (isUtmProjected)
                {
                    int geoSrid = FindGeoSRID(srid);
                    point = geoTrfFactory.CreateProjector(srid, geoSrid, Mallas.Malla2009).Trf(point);
                    return GetSRIDProjectedToUtm(geoSrid, GetUtmZone(point.X));
                }
                point = geoTrfFactory.CreateProjector(srid, WGS84, Mallas.Malla2009).Trf(point);
                return WGS84_BaseUtm + GetRestrictedUtmZone(point.X);
            }
            return GetSRIDProjectedToUtm(srid, GetUtmZone(point.X));
        }
        /// <summary>
        /// Unlike GetUtmSRID, a UTM code returns its own zone without reading the point, and the
        /// zone from a longitude is not clamped.
        /// </summary>
        public static int GetUtmZone(int SRID, DoublePoint point, IGeoTrfFactory geoTrfFactory, bool useMalla2005 = false)
        {
            bool isProjected, isUtmProjected;
            int zone;
            if (!AllowedSRID(SRID, out isProjected, out isUtmProjected, out zone))
            {
                throw new System.Exception(MSG_UnsupportedSRID + ": " + SRID);
            }
            if (isProjected)
            {
                if (isUtmProjected)
                    return zone;
                var origMalla = GetMalla(SRID, useMalla2005);
                point = geoTrfFactory.CreateProjector(SRID, WGS84, origMalla).Trf(point);
            }
            return GetUtmZone(point.X);
        }

        /// <summary>
        /// Malla2005 is chosen only when requested and the code is ED50.
        /// </summary>
        public static Mallas GetMalla(int srid, bool useMalla2005 = false)
        {
            return useMalla2005 && srid == SridInfo.ED50 ? Mallas.Malla2005 : Mallas.Malla2009;
        }
        #endregion
    }
}
