/*
 * Converts between Oracle spatial geometry codes (SdoGType) and the library's GeometryType in both
 * directions, covering point, line, polygon and their multi forms. The two static methods share no
 * state, and on those six kinds each undoes the other.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Data.Sql.Oracle.Sdo
{
	public static class SdoHelper
	{
		/// <summary>
		/// Codes other than the six simple and multi kinds, such as Collection, Reserved or 0, map
		/// to None.
		/// </summary>
		public static GeometryType GetGeometryType(SdoGType sdoGType)
		{
			var gType = GeometryType.None;

			switch (sdoGType)
			{
				case SdoGType.Point:
					gType = GeometryType.Point;
					break;

				case SdoGType.Line:
					gType = GeometryType.Line;
					break;

				case SdoGType.Polygon:
					gType = GeometryType.Polygon;
					break;

				case SdoGType.MultiPoint:
					gType = GeometryType.MultiPoint;
					break;

				case SdoGType.MultiLine:
					gType = GeometryType.MultiLine;
					break;

				case SdoGType.MultiPolygon:
					gType = GeometryType.MultiPolygon;
					break;
				// A round trip is lossy for unmatched codes: Collection becomes None here, and
				// GetSdoGType then turns None into UnknownGeometry, not Collection.
				default:
					gType = GeometryType.None;
					break;
			}

			return gType;
		}

		/// <summary>
		/// Kinds without a matching code map to UnknownGeometry (0).
		/// </summary>
		public static SdoGType GetSdoGType(GeometryType gType)
		{
			var sdoGType = SdoGType.UnknownGeometry;

			switch (gType)
			{
				case GeometryType.Point:
					sdoGType = SdoGType.Point;
					break;

				case GeometryType.Line:
					sdoGType = SdoGType.Line;
					break;

				case GeometryType.Polygon:
					sdoGType = SdoGType.Polygon;
					break;

				case GeometryType.MultiPoint:
					sdoGType = SdoGType.MultiPoint;
					break;

				case GeometryType.MultiLine:
					sdoGType = SdoGType.MultiLine;
					break;

				case GeometryType.MultiPolygon:
					sdoGType = SdoGType.MultiPolygon;
					break;
				// GeometryType.None also lands here, so None pairs with UnknownGeometry.
				default:
					sdoGType = SdoGType.UnknownGeometry;
					break;
			}

			return sdoGType;
		}
	}
}
