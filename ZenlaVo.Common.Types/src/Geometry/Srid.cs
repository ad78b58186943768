/*
 * Names frequently used spatial reference codes, so each member's integer is the code itself and a
 * cast to int gives the value IGeometryShape.SRID and IGeoTrf take. In the ED50, WGS84 and ETRS89
 * rows the suffix repeats the code's last two digits, for example ETRS89_30 = 25830; the REGCAN95
 * rows do not follow this pattern.
 */
namespace ZenlaVo.Common.Types.Geometry
{
    public enum Srid
    {
        /// <summary>
        /// Zero, so default(Srid) and an unset field read as NoDefinido.
        /// </summary>
        NoDefinido = 0,
        //Lista usos comunes
        ED50 = 4230,
        ED50_27 = 23027,
        ED50_28 = 23028,
        ED50_29 = 23029,
        ED50_30 = 23030,
        ED50_31 = 23031,
        ED50_32 = 23032,
        ED50_33 = 23033,
        ED50_34 = 23034,
        ED50_35 = 23035,
        ED50_36 = 23036,
        ED50_37 = 23037,
        WGS84 = 4326,
        WGS84_27 = 32627,
        WGS84_28 = 32628,
        WGS84_29 = 32629,
        WGS84_30 = 32630,
        WGS84_31 = 32631,
        WGS84_32 = 32632,
        WGS84_33 = 32633,
        WGS84_34 = 32634,
        WGS84_35 = 32635,
        WGS84_36 = 32636,
        WGS84_37 = 32637,
        ETRS89 = 4258,
        ETRS89_27 = 25827,
        ETRS89_28 = 25828,
        ETRS89_29 = 25829,
        ETRS89_30 = 25830,
        ETRS89_31 = 25831,
        ETRS89_32 = 25832,
        ETRS89_33 = 25833,
        ETRS89_34 = 25834,
        ETRS89_35 = 25835,
        ETRS89_36 = 25836,
        ETRS89_37 = 25837,
        REGCAN95 = 4081,  //	Canarias (Lat-Lon)
        REGCAN95_27 = 4082,//	Canarias occidental
        REGCAN95_28 = 4083,//	Canarias centro-oriental
        GOOGLE_MERCATOR = 3857
    }
}
