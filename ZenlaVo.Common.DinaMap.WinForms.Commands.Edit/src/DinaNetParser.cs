/*
 * Reads clipboard text that starts with the DINANET header and turns it into serializable geometry
 * entities. The constructor checks the header and picks the old or new format. It then splits the
 * text into lines, checks the first line after the header, and drops the header; GetEntities later
 * parses the remaining lines in the chosen format. In the old format each line is "header|data":
 * the header holds a geometry type code and a zone that yields the SRID, and the data holds
 * ';'-separated integer coordinates scaled by 10000. In the new format the first remaining line is
 * an SRID, and each later line containing '(' is a WKT point, line or polygon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit {
	public class DinaNetParser {
		#region Constants

		private const char SECTION_SEPARATOR = '|';

		// Indices of the array located between the separators "|"
		private const int HEADER_SECTION = 0;
		private const int DATA_SECTION = 1;

		private const char PART_SEPARATOR = ';';

		// Indices of the array located between the separators ";" in the header section
		private const int GTYPE_PART = 0;
		private const int ZONE_PART = 1;

		/// <summary>
		/// Old-format coordinates are integers divided by this, so "4512345" becomes 451.2345.
		/// </summary>
		private const int COORDINATE_FACTOR = 10000;

		private static readonly string LineSeparator = Environment.NewLine;

		/// <summary>
		/// Minimum point counts checked by ValidDataSection; a type missing from this map makes the
		/// indexer throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<GeometryType, int> MinPointsNeeded = new Dictionary<GeometryType, int> {
			{ GeometryType.Point, 1 },
			{ GeometryType.Line, 2 },
			{ GeometryType.Polygon, 3 }
		};

		private const char LEFT_PARENTHESES_SEPARATOR = '(';

		private const string ClipboardDinaNetHeader = "DINANET";

		/// <summary>
		/// Numeric codes used in the old-format header; Polygon, Line and Point share their names
		/// with GeometryType, and GetGeometryTypeFromOldFormat converts between the two through
		/// those names.
		/// </summary>
		public enum TextGType : byte {
			Polygon = 1,
			Line = 2,
			Point = 3,
			None = 4
		}

		public enum GType : byte { None, Point, Line, Area }

		#endregion

		#region Fields

		private readonly bool IsOldFormat;
		/// <summary>
		/// Input lines with the DINANET header line already removed; in the new format the first
		/// entry is the SRID line.
		/// </summary>
		private readonly List<string> Lines;

		#endregion

		#region Messages

		private static string MSG_HeaderNotPresent = "No existe la cabecera DINANET.";
		private static string MSG_FormatNotRecognized = "No se reconoce este formato DinaNet.";
		private static string MSG_TextGTypeNotRecognized = "No se reconoce este tipo de geometría DinaNet.";

		#endregion

		#region Public static fields

		public static readonly string ClipboardDinaNetName = DataFormats.Text;

		#endregion

		#region Constructors

		static DinaNetParser() {
			Helpers.TranslateMessages<DinaNetParser>();
		}

		public DinaNetParser(string data) {
			if (!HasDinaNetData(data))
				throw new ArgumentException(MSG_HeaderNotPresent);

			// Any ';' anywhere in the text selects the old format, so new-format text must contain
			// none.
			IsOldFormat = GetIsOldFormat(data);
			Lines = IsOldFormat ? GetLinesFromOldFormat(data) : GetLines(data);
		}

		#endregion

		#region Public methods

		public List<SerializableGeometryEntity> GetEntities() {
			if (!IsOldFormat)
				return GetEntities(Lines);

			return GetEntitiesFromOldFormat(Lines);
		}

		public static bool HasDinaNetData(string data) {
			return !string.IsNullOrEmpty(data) && data.StartsWith(ClipboardDinaNetHeader);
		}

		#endregion

		#region Private static methods

		private static bool GetIsOldFormat(string data) {
			return data.Contains(PART_SEPARATOR.ToString());
		}

		#region Old format

		private static List<string> GetLinesFromOldFormat(string data) {
			// Splitting on each character of NewLine with RemoveEmptyEntries also drops the empty
			// pieces between '\r' and '\n' and any blank lines.
			var lines = data.Split(LineSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			// Only the first line after the header is checked here; later lines fail only when
			// GetEntities parses them.
			CheckLineFromOldFormat(lines[1]);
			var list = new List<string>(lines);
			list.RemoveAt(0);

			return list;
		}

		private static void CheckLineFromOldFormat(string line) {
			// A valid line needs at least two '|' sections, and both its header and data sections
			// need at least two ';' parts.
			string[] sections = line.Split(SECTION_SEPARATOR);
			if (sections.Length < 2)
				throw new ArgumentException(MSG_FormatNotRecognized);

			if (sections[HEADER_SECTION].Split(PART_SEPARATOR).Length < 2)
				throw new ArgumentException(MSG_FormatNotRecognized);
			if (sections[DATA_SECTION].Split(PART_SEPARATOR).Length < 2)
				throw new ArgumentException(MSG_FormatNotRecognized);
		}

		private static List<SerializableGeometryEntity> GetEntitiesFromOldFormat(List<string> lines) {
			return lines.ConvertAll(line => GetEntityFromOldFormat(line));
		}

		private static SerializableGeometryEntity GetEntityFromOldFormat(string line) {
			var sections = line.Split(SECTION_SEPARATOR);
			string headerSection = sections[HEADER_SECTION];
			string dataSection = sections[DATA_SECTION];

			// The header section gives both the geometry type and the SRID; the data section gives
			// the coordinates.
			LayerMetadata metadata = GetLayerMetadata(headerSection);
			int srid = GetSrid(headerSection);

			var entity = GetEntity(metadata.EntityType, srid, dataSection);
			return new SerializableGeometryEntity(entity, metadata, null);
		}

		private static LayerMetadata GetLayerMetadata(string headerSection) {
			GeometryType geometryType = GetGeometryTypeFromOldFormat(headerSection);
			return new LayerMetadata { EntityType = geometryType };
		}

		private static GeometryType GetGeometryTypeFromOldFormat(string headerSection) {
			var headerParts = headerSection.Split(PART_SEPARATOR);
			// Enum.Parse accepts the numeric code, so "2" gives Line; an unlisted number such as
			// "7" still parses but is rejected by IsDefined.
			var textGeometryType = (TextGType)Enum.Parse(typeof(TextGType), headerParts[GTYPE_PART]);
			if (!Enum.IsDefined(typeof(TextGType), textGeometryType))
				throw new ArgumentException(MSG_TextGTypeNotRecognized);

			// Converts through the member name, e.g. TextGType.Polygon -> "Polygon" ->
			// GeometryType.Polygon.
			return (GeometryType)Enum.Parse(typeof(GeometryType), textGeometryType.ToString());
		}

		private static int GetSrid(string headerSection) {
			var headerParts = headerSection.Split(PART_SEPARATOR);
			int zone = Convert.ToInt32(headerParts[ZONE_PART]);

			// Zones below 29 are added to the WGS84 UTM base and all others to the ED50 base.
			return (zone < 29 ? SridInfo.WGS84_BaseUtm : SridInfo.ED50_BaseUtm) + zone;
		}

		#region "Get Entity" Methods

		private static IGeometryEntity GetEntity(GeometryType geometryType, int srid, string dataSection) {
			var dataParts = new List<string>(dataSection.Split(PART_SEPARATOR));
			// The last ';' part is dropped before counting, so the data section is expected to end
			// with a separator.
			dataParts.RemoveAt(dataParts.Count - 1);
			if (!ValidDataSection(geometryType, dataParts.Count))
				throw new ArgumentException(MSG_FormatNotRecognized);

			IGeometryShape shape;
			switch (geometryType) {
				case GeometryType.Point: {
						// A point carries no leading count; the first two parts are X and Y.
						shape = GetPoint(dataParts[0], dataParts[1]);
						break;
					}
				case GeometryType.Line: {
						shape = GetLine(dataParts);
						break;
					}
				case GeometryType.Polygon: {
						shape = GetPolygon(dataParts);
						break;
					}
				default: {
						throw new ArgumentException(MSG_FormatNotRecognized);
					}
			}

			shape.SRID = srid;
			return new GeometryEntity(shape);
		}

		private static DoublePoint GetPoint(string a, string b) {
			decimal x = Convert.ToDecimal(a) / COORDINATE_FACTOR;
			decimal y = Convert.ToDecimal(b) / COORDINATE_FACTOR;
			return new DoublePoint((double)x, (double)y);
		}

		private static DoubleLine GetLine(IList<string> dataParts) {
			var points = GetPoints(dataParts);

			return new DoubleLine(0, points);
		}

		/// <summary>
		/// Expects a count n followed by exactly 2n coordinate parts, e.g. "3;x1;y1;x2;y2;x3;y3".
		/// It removes the count from the caller's list.
		/// </summary>
		private static IEnumerable<DoublePoint> GetPoints(IList<string> dataParts) {
			int numPoints = Convert.ToInt32(dataParts[0]);
			dataParts.RemoveAt(0);
			if (dataParts.Count != numPoints * 2)
				throw new ArgumentException(MSG_FormatNotRecognized);
			var points = new List<DoublePoint>(numPoints);
			for (int i = 0; i < numPoints; i++) {
				var doublePoint = GetPoint(dataParts[i * 2], dataParts[i * 2 + 1]);
				points.Add(doublePoint);
			}

			return points;
		}

		private static IGeometryShape GetPolygon(List<string> dataParts) {
			var lines = GetLines(dataParts);

			return new DoublePolygon(0, lines);
		}

		/// <summary>
		/// Polygon data is a ring count followed by each ring as a point count and its pairs. For
		/// example, a 4-point ring takes 4*2+1 = 9 parts. GetRange passes a copy, so the RemoveAt
		/// inside GetPoints leaves dataParts alone, and RemoveRange then moves on to the next ring.
		/// </summary>
		private static IEnumerable<DoubleLine> GetLines(List<string> dataParts) {
			int numLines = Convert.ToInt32(dataParts[0]);
			dataParts.RemoveAt(0);

			var lines = new List<DoubleLine>(numLines);
			for (int i = 0; i < numLines; i++) {
				int numParts = Convert.ToInt32(dataParts[0]) * 2 + 1;
				DoubleLine line = GetLine(dataParts.GetRange(0, numParts));
				lines.Add(line);

				dataParts.RemoveRange(0, numParts);
			}

			return lines;
		}

		#endregion

		private static bool ValidDataSection(GeometryType geometryType, int dataLength) {
			// Lines and polygons carry a leading count, so that one part is taken off; a line
			// with 5 parts gives 2 points.
			int numPoints = geometryType == GeometryType.Point ? dataLength / 2 : (dataLength - 1) / 2;

			return MinPointsNeeded[geometryType] <= numPoints;
		}

		#endregion

		#region New format

		private static List<string> GetLines(string data) {
			var lines = data.Split(LineSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			// The line after the header must be an integer SRID, which is also passed to the
			// SridInfo constructor.
			CheckLine(lines[1]);
			var list = new List<string>(lines);
			list.RemoveAt(0);

			return list;
		}

		private static void CheckLine(string line) {
			int srid;
			if (!int.TryParse(line, out srid))
				throw new ArgumentException(MSG_FormatNotRecognized);

			new SridInfo(srid);
		}

		private static List<SerializableGeometryEntity> GetEntities(List<string> lines) {
			// After the header is removed, lines[0] is the SRID shared by every geometry.
			int srid = int.Parse(lines[0]);

			// Lines without '(' are skipped, including the SRID line itself.
			return lines.FindAll(line => line.Contains(LEFT_PARENTHESES_SEPARATOR.ToString()))
				.ConvertAll(geometryLine => GetEntity(geometryLine, srid));
		}

		private static SerializableGeometryEntity GetEntity(string geometryLine, int srid) {
			IGeometryEntity entity = new GeometryEntity(GetShape(geometryLine, srid));
			// The layer metadata takes its type from the parsed shape rather than from any header.
			var metadata = new LayerMetadata { EntityType = entity.Type };

			return new SerializableGeometryEntity(entity, metadata, null);
		}

		private static IGeometryShape GetShape(string geometryLine, int srid) {
			GeometryType geometryType = GetGeometryType(geometryLine);

			IGeometryShape shape;
			switch (geometryType) {
				case GeometryType.Point: {
						shape = DoublePoint.FromWKT(geometryLine);
						break;
					}
				case GeometryType.Line: {
						shape = DoubleLine.FromWKT(geometryLine);
						break;
					}
				case GeometryType.Polygon: {
						shape = DoublePolygon.FromWKT(geometryLine);
						break;
					}
				default: {
						throw new ArgumentException(MSG_TextGTypeNotRecognized);
					}
			}

			shape.SRID = srid;
			return shape;
		}

		private static GeometryType GetGeometryType(string geometryLine) {
			string[] parts = geometryLine.Split(LEFT_PARENTHESES_SEPARATOR);
			if (parts.Length < 2)
				throw new ArgumentException(MSG_FormatNotRecognized);

			string typeName = parts[0].Trim();
			// "LINESTRING (1 2, 3 4)" yields "LINESTRING", then "LINE", which parses
			// case-insensitively to GeometryType.Line. A name such as MULTIPOLYGON passes here but
			// is rejected by the default branch in GetShape.
			typeName = typeName.ToUpperInvariant().Replace("STRING", string.Empty);
			try {
				return (GeometryType)Enum.Parse(typeof(GeometryType), typeName, true);
			}
			catch {
				throw new ArgumentException(MSG_TextGTypeNotRecognized);
			}
		}

		#endregion

		#endregion
	}
}
