/*
 * Named integer SRIDs, EPSG codes for geographic systems, web mercator and UTM north zones 26 to
 * 37, passed to projectors and to GeoTileSystem.
 */
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Geography
{
    public class GeoHelper
    {
        public const int ED50 = 4230;
        public const int WGS84 = 4326;
        public const int ETRS89 = 4258;
        public const int GOOGLE_MAPS = 3857;
        public const int MERCATOR = 41001;
        public const int REGCAN95 = 4081;

        /// <summary>
        /// WGS84 UTM codes are 32600 plus the zone number, e.g. zone 30 gives 32630; GeoTileSystem
        /// treats 32600–32699 as metre grids.
        /// </summary>
        public const int WGS84_UTM_26N = 32626;
        public const int WGS84_UTM_27N = 32627;
        public const int WGS84_UTM_28N = 32628;
        public const int WGS84_UTM_29N = 32629;
        public const int WGS84_UTM_30N = 32630;
        public const int WGS84_UTM_31N = 32631;
        public const int WGS84_UTM_32N = 32632;
        public const int WGS84_UTM_33N = 32633;
        public const int WGS84_UTM_34N = 32634;
        public const int WGS84_UTM_35N = 32635;
        public const int WGS84_UTM_36N = 32636;
        public const int WGS84_UTM_37N = 32637;

        /// <summary>
        /// ETRS89 UTM codes use the same pattern from 25800, matched by GeoTileSystem's 25800–25899
        /// range.
        /// </summary>
        public const int ETRS89_UTM_26N = 25826;
        public const int ETRS89_UTM_27N = 25827;
        public const int ETRS89_UTM_28N = 25828;
        public const int ETRS89_UTM_29N = 25829;
        public const int ETRS89_UTM_30N = 25830;
        public const int ETRS89_UTM_31N = 25831;
        public const int ETRS89_UTM_32N = 25832;
        public const int ETRS89_UTM_33N = 25833;
        public const int ETRS89_UTM_34N = 25834;
        public const int ETRS89_UTM_35N = 25835;
        public const int ETRS89_UTM_36N = 25836;
        public const int ETRS89_UTM_37N = 25837;

        /// <summary>
        /// ED50 UTM codes start at 23000, the range GeoTileSystem matches as 23000–23099.
        /// </summary>
        public const int ED50_UTM_26N = 23026;
        public const int ED50_UTM_27N = 23027;
        public const int ED50_UTM_28N = 23028;
        public const int ED50_UTM_29N = 23029;
        public const int ED50_UTM_30N = 23030;
        public const int ED50_UTM_31N = 23031;
        public const int ED50_UTM_32N = 23032;
        public const int ED50_UTM_33N = 23033;
        public const int ED50_UTM_34N = 23034;
        public const int ED50_UTM_35N = 23035;
        public const int ED50_UTM_36N = 23036;
        public const int ED50_UTM_37N = 23037;
        
      
        /// <summary>
        /// These two codes break the zone-suffix pattern and fall in none of GeoTileSystem's
        /// ranges, so its constructor rejects them, as it does REGCAN95 itself.
        /// </summary>
        public const int REGCAN95_UTM_27N = 4082;
        public const int REGCAN95_UTM_28N = 4083;
    }
}
