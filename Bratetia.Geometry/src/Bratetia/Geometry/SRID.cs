/*
 * Keeps the catalogue of spatial reference ids this library accepts and maps points to the three
 * datum-specific DinaNet ids. The SupportedSRIDS getter builds the id list lazily and, in the same
 * step, fills _PrjDescriptions, so anything reading that dictionary must touch SupportedSRIDS
 * first, as CreatePrjFile does. Datum lookups go through UtmProjector.GetDatum and end in
 * GetDinanetSrid(Datum). SRIDpeninsula holds one process-wide id that, once non-zero, can only be
 * cleared by ReiniciarSRIDpeninsula.
 */
namespace Bratetia.Geometry {
	using System;
	using System.Collections.Generic;
	using CoordinateSystem;
	using System.IO;

	public partial class SRID {
		private static List<int> _supportedSrids;
		public SRID() {
		}
		private static Dictionary<int, string> _PrjDescriptions = new Dictionary<int, string>();
		private static int PeninsulaSrid = 0;
		/// <summary>
		/// Represents the geographical coordinate systems supported by the levantamiento tool.
		/// </summary>
		/// <remarks>UTM_ED50 and UTM_ETRS89 are huso dependant. You need to change the system id according the huso you need</remarks>
		public enum Srid {
			/// <summary>
			/// <para>The Geographic Information Technology Network (IDEE) states the definition of the ED50 datum.</para>
			/// <para>It is used in Spain, and has the European Petroleum Survey Group (EPSG) ID 4230.</para>
			/// <para>In order to use a new coordinate system format (in which with the SRID in case you use UTM coordinate system, also which huso they are using), the predefined SRID is changed for the following ones:</para> 
			/// ED50_DinaNet = 994230, 
			/// WGS84_DinaNet = 994326, 
			/// ETRS89_DinaNet = 994258,
			/// </summary>
			ED50_DinaNet = 994230,
			WGS84_DinaNet = 994326,
			ETRS89_DinaNet = 994258,
			ED50 = 4230,
			WGS84 = 4326,
			ETRS89 = 4258,
			/// <summary>
			/// UTM ids end in the huso as two digits, e.g. 25830 ends in 30; GetHusoFromSrid,
			/// GetPrjDescription and the srid % 100 in GetDinanetSrid all read it that way.
			/// </summary>
			WGS84_UTM_27N = 32627,
			WGS84_UTM_28N = 32628,
			WGS84_UTM_29N = 32629,
			WGS84_UTM_30N = 32630,
			WGS84_UTM_31N = 32631,
			WGS84_UTM_32N = 32632,
			WGS84_UTM_33N = 32633,
			WGS84_UTM_34N = 32634,
			WGS84_UTM_35N = 32635,
			WGS84_UTM_36N = 32636,
			ETRS89_UTM_28N = 25828,
			ETRS89_UTM_29N = 25829,
			ETRS89_UTM_30N = 25830,
			ETRS89_UTM_31N = 25831,
			ETRS89_UTM_32N = 25832,
			ETRS89_UTM_33N = 25833,
			ED50_UTM_28N = 23028,
			ED50_UTM_29N = 23029,
			ED50_UTM_30N = 23030,
			ED50_UTM_31N = 23031,
			ED50_UTM_32N = 23032,
		}
		#region Properties
		public static List<int> SupportedSRIDS {
			get {
				if (_supportedSrids == null) {
					InitSupportedSRID();
				}
				return _supportedSrids;
			}
		}
		#endregion Properties

		/// <summary>
		/// Builds 88 ids: the three geographic ones, the three DinaNet ones, 32601 to 32660 for
		/// huso 1 to 60, and 23028 to 23038 plus 25828 to 25838 for huso 28 to 38; e.g. i = 30 adds
		/// 32630, 23030 and 25830. The list is wider than the Srid enum, so an id like 32601 is
		/// supported but has no prj description.
		/// </summary>
		private static void InitSupportedSRID() {
			_supportedSrids = new List<int>();
			_supportedSrids.Add(((int)Srid.WGS84));
			_supportedSrids.Add(((int)Srid.ED50));
			_supportedSrids.Add(((int)Srid.ETRS89));
			_supportedSrids.Add(994326);
			_supportedSrids.Add(994230);
			_supportedSrids.Add(994258);
			for (int i = 1; i <= 60; i++) {
				_supportedSrids.Add(32600 + i);
				if (i >= 28 && i <= 38) {
					_supportedSrids.Add(23000 + i);
					_supportedSrids.Add(25800 + i);
				}
			}
			CreateSRIDPRJHash();
		}

		private void CreateSRIDPRJFilesDescriptions() {
		}

		public static int SRIDpeninsula {
			get {
				return PeninsulaSrid;
			}
			// While unset, any assigned value is stored; assigning the same value again does
			// nothing; a different value throws.
			set {
				if (PeninsulaSrid == 0) {
					PeninsulaSrid = value;
				} else if (PeninsulaSrid != value) {
					throw new Exception("El sistema de referencia de la proyección del mapa no se puede cambiar");
				}
			}
		}
		public static void ReiniciarSRIDpeninsula() {
			PeninsulaSrid = 0;
		}
		/// <summary>
		/// Looks up the datum for the given coordinates and huso and returns its DinaNet id, or 0
		/// for any datum other than the three known ones.
		/// </summary>
		internal static int GetProjectedSrid(double lat, double lon, short huso) {
			Datum datum = UtmProjector.GetDatum(lat, lon, huso);
			return SRID.GetDinanetSrid(datum);
		}
		public static int GetDinanetSrid(double lat, double lon) {
			Datum datum = UtmProjector.GetDatum(lat, lon);
			int i_srid=SRID.GetDinanetSrid(datum);
			return i_srid;
		}

		/// <summary>
		/// Geographic ids read latitude from Y and longitude from X, DinaNet ids go through
		/// GetDinanetSridFromDinanetCoordinate, and every other supported id takes the projected
		/// branch, because IsProjectedSRID is false only for the six ids handled above. An
		/// unsupported id throws ArgumentException before any lookup.
		/// </summary>
		public static int GetDinanetSrid(XPoint p, int inputPointSrid) {
			if (!SupportedSRIDS.Contains(inputPointSrid)) {
				throw new ArgumentException(string.Format("Sistema de Referencia incorrecto: {0}", inputPointSrid), "srid");
			}
			int dinanetSrid = 0;
			switch (inputPointSrid) {
				case ((int)Srid.WGS84):
				case ((int)Srid.ED50):
				case ((int)Srid.ETRS89):
					dinanetSrid = GetDinanetSrid(p.Y, p.X);
					break;
				case ((int)Srid.WGS84_DinaNet):
				case ((int)Srid.ED50_DinaNet):
				case ((int)Srid.ETRS89_DinaNet):
					dinanetSrid = GetDinanetSridFromDinanetCoordinate(p);
					break;
				default:
					if (IsProjectedSRID(inputPointSrid)) {
						short huso;
						// The huso is the last two digits, e.g. 23030 % 100 = 30.
						huso=((short)(inputPointSrid % 100));
						dinanetSrid = GetProjectedSrid(p.X, p.Y, huso);
					}
					break;
			}
			return dinanetSrid;
		}
		/// <summary>
		/// Throws for ids outside SupportedSRIDS; otherwise only the three geographic and three
		/// DinaNet ids count as not projected.
		/// </summary>
		public static bool IsProjectedSRID(int srid) {
			if (!SupportedSRIDS.Contains(srid)) {
				throw new ArgumentException(string.Format("Sistema de Referencia incorrecto: {0}", srid), "srid");
			}
			switch (srid) {
				case ((int)Srid.WGS84):
				case ((int)Srid.ED50):
				case ((int)Srid.ETRS89):
				case ((int)Srid.WGS84_DinaNet):
				case ((int)Srid.ED50_DinaNet):
				case ((int)Srid.ETRS89_DinaNet):
					return false;
				default:
					return true;
			}
		}

		public static int GetDinanetSridFromDinanetCoordinate(XPoint p) {
			// Both stored coordinates are divided by Params.FacGeo before Y is used as latitude
			// and X as longitude.
			Datum datum = UtmProjector.GetDatum(p.Y / Params.FacGeo, p.X / Params.FacGeo);
			return SRID.GetDinanetSrid(datum);
		}

		/// <summary>
		/// Checks run in ED50, ETRS89, WGS84 order and a later match overwrites an earlier one; a
		/// null or other datum yields 0.
		/// </summary>
		public static int GetDinanetSrid(Datum datum) {
			int i_srid=0;
			if (datum is DatumED50) {
				i_srid = ((int)Srid.ED50_DinaNet);
			}
			if (datum is DatumETRS89) {
				i_srid=((int)Srid.ETRS89_DinaNet);
			}
			if (datum is DatumWGS84) {
				i_srid=((int)Srid.WGS84_DinaNet);
			}
			return i_srid;
		}
		/// <summary>
		/// Only five-digit ids yield a huso, taken from the fourth and fifth digits (25830 gives
		/// 30); 4326 or 994258 give 0.
		/// </summary>
		public static short GetHusoFromSrid(int srid) {
			short i_Huso = 0;
			string aux = srid.ToString();
			if (aux.Length == 5) {
				i_Huso = Convert.ToInt16(aux.Substring(3, 2));
			}
			return i_Huso;
		}
		/// <summary>
		/// Create a ArcGIS prj projection file compatible
		/// </summary>
		/// <param name="fileName">Path and name of the file to be created</param>
		/// <param name="SRId">SRID - Coordinate Reference System</param>
		public static void CreatePrjFile(string fileName, int SRId) {
			// Every failure, including an id with no prj description, is rethrown as a plain
			// Exception carrying only the original message.
			try {
				// Reading SupportedSRIDS runs the lazy initialization that fills _PrjDescriptions,
				// which GetPrjDescription needs.
				if (SupportedSRIDS == null) {
					InitSupportedSRID();
				}
				string str_ProjectionDescription = GetPrjDescription(SRId);
				StreamWriter m_Sw = new StreamWriter(fileName);
				m_Sw.WriteLine(str_ProjectionDescription);
				m_Sw.Close();
			} catch (Exception e) {
				throw new Exception("Exception: Couldn't create prj file. Error: " + e.Message);
			}
		}

		private static string GetPrjDescription(int SRId) {
			// Ids not in the dictionary throw KeyNotFoundException; keys come only from the Srid
			// enum values.
			string str_ProjectionDescription = _PrjDescriptions[SRId];
			if (SRId.ToString().Length == 5) {
				short huso = Convert.ToInt16(SRId.ToString().Substring(SRId.ToString().Length - 2, 2));
				// For huso 30: (30 - 1) * 6 - 180 + 3 = -3. The result is a whole number, so
				// ToString writes no decimal separator.
				double centralMeridian = (huso - 1) * 6 - 180 + 3;
				// Placeholders [Huso] and [central_meridian] are replaced where present;
				// descriptions of ids that are not five digits long are returned as stored.
				str_ProjectionDescription = str_ProjectionDescription.Replace("[Huso]", huso.ToString());
				str_ProjectionDescription = str_ProjectionDescription.Replace("[central_meridian]", centralMeridian.ToString());
			}
			return str_ProjectionDescription;
		}

		/// <summary>
		/// Builds one description per Srid enum value. UTM ids, recognized by the ranges
		/// 23028–23032, 25828–25833 and 32627–32636, get their datum prefix followed by
		/// PrjDescriptionProjected; the three geographic ids get their datum prefix followed by
		/// PrjDescriptionGeographic. The ranges don't overlap, so a projected id receives one
		/// prefix, and enum values are distinct, so Add never meets a duplicate key.
		/// </summary>
		private static void CreateSRIDPRJHash() {
			string as_ProjectionDescription = String.Empty;
			_PrjDescriptions = new Dictionary<int, string>();
			foreach (System.Int32 srid in SRID.Srid.GetValues(typeof(SRID.Srid))) {
				//compruebo si el srid se corresponde con un sistema de coordenadas proyectado
				if ((srid >= ((int)SRID.Srid.ED50_UTM_28N) && srid <= ((int)SRID.Srid.ED50_UTM_32N))
					|| (srid >= ((int)SRID.Srid.ETRS89_UTM_28N) && srid <= ((int)SRID.Srid.ETRS89_UTM_33N))
					|| (srid >= ((int)SRID.Srid.WGS84_UTM_27N) && srid <= ((int)SRID.Srid.WGS84_UTM_36N))) {
					as_ProjectionDescription = PrjDescriptionProjected;
				}
				if (srid >= ((int)SRID.Srid.ED50_UTM_28N) && srid <= ((int)SRID.Srid.ED50_UTM_32N)) {
					as_ProjectionDescription = PrjDatumED50_Projected + as_ProjectionDescription;
				}
				if (srid >= ((int)SRID.Srid.ETRS89_UTM_28N) && srid <= ((int)SRID.Srid.ETRS89_UTM_33N)) {
					as_ProjectionDescription = PrjDatumETRS89_Projected + as_ProjectionDescription;
				}
				if (srid >= ((int)SRID.Srid.WGS84_UTM_27N) && srid <= ((int)SRID.Srid.WGS84_UTM_36N)) {
					as_ProjectionDescription = PrjDatumWGS84_Projected + as_ProjectionDescription;
				}
				if (srid == ((int)SRID.Srid.ED50)
					|| srid == ((int)SRID.Srid.WGS84)
					|| srid == ((int)SRID.Srid.ETRS89)) {
					as_ProjectionDescription = PrjDescriptionGeographic;
				}
				if (srid == ((int)SRID.Srid.ED50)) {
					as_ProjectionDescription = PrjDescriptionED50_Geographic + as_ProjectionDescription;
				}
				if (srid == ((int)SRID.Srid.WGS84)) {
					as_ProjectionDescription = PrjDescriptionWGS84_Geographic + as_ProjectionDescription;
				}
				if (srid == ((int)SRID.Srid.ETRS89)) {
					as_ProjectionDescription = PrjDescriptionETRS89_Geographic + as_ProjectionDescription;
				}
				_PrjDescriptions.Add(srid, as_ProjectionDescription);
			}
		}
	}
}
