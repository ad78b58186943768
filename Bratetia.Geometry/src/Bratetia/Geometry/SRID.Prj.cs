/*
 * ESRI-style WKT fragments for UTM and geographic coordinate systems on the ED50, ETRS89 and WGS84
 * datums, kept as constants to be joined into whole descriptions.
 */
namespace Bratetia.Geometry {
	public partial class SRID {
		// Pieces of the ArcGIS (.prj) descriptions put together by CreateSRIDPRJHash; [Huso] and
		// [central_meridian] are filled in by GetPrjDescription.
		private const string PrjDatumED50_Projected = "PROJCS[\"ED_1950_UTM_Zone_[Huso]N\",GEOGCS[\"GCS_European_1950\",DATUM[\"D_European_1950\",SPHEROID[\"International_1924\",6378388.0,297.0]],";
		/// <summary>
		/// ETRS89 and WGS84 share the 6378137 m semi-major axis and differ only in inverse
		/// flattening; each datum prefix leaves PROJCS and GEOGCS open.
		/// </summary>
		private const string PrjDatumETRS89_Projected = "PROJCS[\"ETRS_1989_UTM_Zone_[Huso]N\",GEOGCS[\"GCS_ETRS_1989\",DATUM[\"D_ETRS_1989\",SPHEROID[\"GRS_1980\",6378137.0,298.257222101]],";
		private const string PrjDatumWGS84_Projected = "PROJCS[\"WGS_1984_UTM_Zone_[Huso]N\",GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],";
		/// <summary>
		/// The UTM tail closes the GEOGCS opened by a datum prefix with Greenwich and the degree
		/// unit (π/180 radians), then gives false easting 500000 m, scale 0.9996 and metres; false
		/// northing 0 matches the northern zones named ending in N.
		/// </summary>
		private const string PrjDescriptionProjected = "PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"False_Easting\",500000.0],PARAMETER[\"False_Northing\",0.0],PARAMETER[\"Central_Meridian\",[central_meridian]],PARAMETER[\"Scale_Factor\",0.9996],PARAMETER[\"Latitude_Of_Origin\",0.0],UNIT[\"Meter\",1.0]]";
		private const string PrjDescriptionED50_Geographic = "GEOGCS[\"GCS_European_1950\",DATUM[\"D_European_1950\",SPHEROID[\"International_1924\",6378388.0,297.0]],";
		private const string PrjDescriptionETRS89_Geographic = "GEOGCS[\"GCS_ETRS_1989\",DATUM[\"D_ETRS_1989\",SPHEROID[\"GRS_1980\",6378137.0,298.257222101]],";
		private const string PrjDescriptionWGS84_Geographic = "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],";
		/// <summary>
		/// Tail for the geographic prefixes: it only closes their GEOGCS and adds no projection.
		/// </summary>
		private const string PrjDescriptionGeographic = "PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]";
	}
}
