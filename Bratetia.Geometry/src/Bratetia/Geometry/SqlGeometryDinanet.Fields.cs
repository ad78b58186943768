namespace Bratetia.Geometry {
	public partial class SqlGeometryDinanet {
		/// <summary>
		/// STGeometryType of the parts kept by GetSimpleGeometries.
		/// </summary>
		private static string strGeomPolygon() {
			return "Polygon";
		}
		/// <summary>
		/// Column of the DinaNet row holding the packed GArea.
		/// </summary>
		private static string geomFieldName() {
			return "dn_geom";
		}
	}
}
