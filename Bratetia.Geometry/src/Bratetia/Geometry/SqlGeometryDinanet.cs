/*
 * Wraps a SqlGeometry together with its DinaNet identifiers (Oid, PK, Dn_version, Row, LyrId) and
 * a cached bounding XBox. The constructor is private, so every instance comes from a static
 * factory that requires a positive SRID and sets the box; FromDinanetDataRow and FromDinanetGArea
 * both go through FillSqlGeometryDinanetFromGArea, which repairs invalid geometries. Surface and
 * Perimeter are computed together on first use and cached. Intersection, Union and
 * GetSimpleGeometries build their results through FromSqlGeometry, so each result carries this
 * instance's identifiers.
 */
namespace Bratetia.Geometry {
	using System.Data;
	using System.Data.SqlTypes;
	using System.Collections.Generic;
	using Microsoft.SqlServer.Types;
	using System;
	public partial class SqlGeometryDinanet : IIndexable {
		#region Members
		private SqlGeometry SqlGeom;
		private long m_Oid;
		private long m_PK;
		private int m_Dn_version;
		private DataRow m_Row;
		private XBox m_Box;
		/// <summary>
		/// -1 marks a value not yet computed; Surface and Perimeter fill both fields at once
		/// through GetSurfaceAndPerimeter.
		/// </summary>
		private double m_Surface = -1;
		private double m_Perimeter = -1;
		private long m_LyrId;
		#endregion

		#region Constructor
		private SqlGeometryDinanet() {
		}
		#endregion

		#region Properties
		public SqlGeometry Geom {
			get {
				return this.SqlGeom;
			}
		}
		public double X1 {
			get {
				return this.Box.X1;
			}
		}
		public double Y1 {
			get {
				return this.Box.Y1;
			}
		}
		public double X2 {
			get {
				return this.Box.X2;
			}
		}
		public double Y2 {
			get {
				return this.Box.Y2;
			}
		}
		public long Oid {
			get {
				return this.m_Oid;
			}
			set {
				this.m_Oid = value;
			}
		}
		public long PK {
			get {
				return this.m_PK;
			}
			set {
				this.m_PK = value;
			}
		}
		public int Dn_version {
			get {
				return this.m_Dn_version;
			}
			set {
				this.m_Dn_version = value;
			}
		}
		public DataRow Row {
			get {
				return this.m_Row;
			}
			set {
				this.m_Row = value;
			}
		}
		private GType GeometryType {
			get {
				return GType.Area;
			}
		}
		public XBox Box {
			get {
				return this.m_Box;
			}
			set {
				this.m_Box = value;
			}
		}
		public long LyrId {
			get {
				return this.m_LyrId;
			}
			set {
				this.m_LyrId = value;
			}
		}
		public XPoint Centroid {
			get {
				SqlGeometry centroidGeom = this.SqlGeom.STCentroid();
				GeometryCollection collection = PolyBoolOp.SqlGeometryToGeometryCollection(centroidGeom, false);
				return (XPoint)collection[0];
			}
		}
		public double Surface {
			get {
				// SqlGeom is assigned only inside the factories, so a cached value stays in step
				// with the geometry.
				if (this.m_Surface != -1) {
					return this.m_Surface;
				}
				this.GetSurfaceAndPerimeter();
				return this.m_Surface;
			}
		}
		public double Perimeter {
			get {
				if (this.m_Perimeter != -1) {
					return this.m_Perimeter;
				}
				this.GetSurfaceAndPerimeter();
				return this.m_Perimeter;
			}
		}
		private void GetSurfaceAndPerimeter() {
			GAreaCollection areaCollection;
			// Ids that are not projected (geographic and DinaNet) use the plain area sums;
			// projected ids use the NoUtmTransform sums. An id outside SupportedSRIDS makes
			// IsProjectedSRID throw ArgumentException.
			if (!SRID.IsProjectedSRID(this.SqlGeom.STSrid.Value)) {
				areaCollection = PolyBoolOp.SqlGeometryToGAreaCollection(this.SqlGeom, false);
				this.m_Surface = areaCollection.GetSumSurfaceAreas();
				this.m_Perimeter = areaCollection.GetSumPerimeterAreas();
				return;
			}
			GAreaCollection projectedAreas = PolyBoolOp.SqlGeometryToGAreaCollection(this.SqlGeom, false);
			this.m_Surface = projectedAreas.GetSumSurfaceGeometryNoUtmTransform();
			this.m_Perimeter = projectedAreas.GetSumPerimeterAreasNoUtmTransform();
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Rejects a non-positive SRID before reading the row; the row must hold the geometry
		/// column named by geomFieldName() plus dn_oid, dn_pk and dn_version.
		/// </summary>
		public static SqlGeometryDinanet FromDinanetDataRow(DataRow dr, int srid, long LyrId, bool storeDataRowInfo) {
			if (srid <= 0) {
				throw new ArgumentOutOfRangeException("srid", "El SRID del objeto DataRow no puede ser 0, a está propiedad hay que asignarle el SRID que sera consultado");
			}
			SqlGeometryDinanet sqlGeomDinanet = new SqlGeometryDinanet();
			FillSqlGeometryDinanetFromDataRow(sqlGeomDinanet, dr, srid, storeDataRowInfo);
			sqlGeomDinanet.LyrId = LyrId;
			return sqlGeomDinanet;
		}
		public static SqlGeometryDinanet FromDinanetGArea(GArea a, int sridGArea) {
			if (sridGArea <= 0) {
				throw new ArgumentOutOfRangeException("srid", "El SRID del objeto GArea no puede ser 0, a está propiedad hay que asignarle el SRID que sera consultado");
			}
			SqlGeometryDinanet geomDinanet = new SqlGeometryDinanet();
			FillSqlGeometryDinanetFromGArea(geomDinanet, a, sridGArea);
			geomDinanet.Oid = a.Oid;
			geomDinanet.PK = a.PK;
			// Dn_version is always 0 for wrappers built from a GArea.
			geomDinanet.Dn_version = 0;
			geomDinanet.Row = a.Row;
			return geomDinanet;
		}
		/// <summary>
		/// Requires a positive SRID and a non-empty geometry. The instance keeps the passed
		/// SqlGeometry itself, and the box comes from its envelope, which must convert to a single
		/// area.
		/// </summary>
		public static SqlGeometryDinanet FromSqlGeometry(SqlGeometry sqlGeometry, long dn_oid, long dn_pk, int dn_version, DataRow dr, long LyrId) {
			int geometrySrid = sqlGeometry.STSrid.Value;
			if (geometrySrid <= 0) {
				throw new ArgumentOutOfRangeException("sqlGeometry.STSrid", "El SRID del geometry no puede ser 0, a está propiedad hay que asignarle un SRID disponible");
			}
			if (sqlGeometry.STIsEmpty()) {
				throw new System.Exception("The geometry couldn´t be empty");
			}
			SqlGeometryDinanet sqlGeomDinanet = new SqlGeometryDinanet();
			sqlGeomDinanet.SqlGeom = sqlGeometry;
			SqlGeometry stEnvelope = sqlGeometry.STEnvelope();
			var areaCollection = PolyBoolOp.SqlGeometryToGAreaCollection(stEnvelope, false);
			if (areaCollection.Count > 1) {
				throw new System.Exception("The Envelope of the sqlgeometry is supossed to be a polygon");
			}
			sqlGeomDinanet.Box = areaCollection[0].Box;
			sqlGeomDinanet.Oid = dn_oid;
			sqlGeomDinanet.PK = dn_pk;
			sqlGeomDinanet.Dn_version = dn_version;
			sqlGeomDinanet.Row = dr;

			return sqlGeomDinanet;
		}
		public List<SqlGeometryDinanet> GetSimpleGeometries() {
			List<SqlGeometryDinanet> sqlGeomDinanetList = new List<SqlGeometryDinanet>();
			// STGeometryN is 1-based, hence the loop from 1 to STNumGeometries inclusive.
			for (int i = 1; (SqlInt32)i < SqlGeom.STNumGeometries() + 1; i++) {
				SqlGeometry geometryN = SqlGeom.STGeometryN(i);
				double surface = PolyBoolOp.SqlGeometrySurfaceNoUtmTransform(geometryN);
				SqlBoolean isEmptyOrFlat = geometryN.STIsEmpty();
				// A part is dropped when it is empty or its surface is exactly 0; the surface only
				// counts when the part is not empty.
				if (!isEmptyOrFlat.IsTrue) {
					isEmptyOrFlat = isEmptyOrFlat | (SqlBoolean)(surface == 0D);
				}
				if (!isEmptyOrFlat.IsTrue) {
					SqlString geometryType = geometryN.STGeometryType();
					// Only parts whose type string equals strGeomPolygon() are kept; the SRID is
					// copied from the parent so FromSqlGeometry's positive-SRID check sees the
					// parent's id.
					if (geometryType.ToString().Equals(strGeomPolygon())) {
						geometryN.STSrid = SqlGeom.STSrid;
						sqlGeomDinanetList.Add(FromSqlGeometry(geometryN, this.Oid, this.PK, this.Dn_version, this.Row, this.LyrId));
					}
				}
			}
			return sqlGeomDinanetList;
		}
		public List<SqlGeometryDinanet> Intersection(SqlGeometryDinanet sqlGeom) {
			if (this.SqlGeom.STSrid != sqlGeom.SqlGeom.STSrid) {
				string error = "Las geometrias deben de existir en el mismo Sistema de Referencia para calcular la intersección";
				throw new Exception(error);
			}
			List<SqlGeometryDinanet> sqlGeomDinanetList = new List<SqlGeometryDinanet>();
			SqlGeometry inSqlGeom = this.SqlGeom.STIntersection(sqlGeom.SqlGeom);
			// Only POLYGON parts of the intersection are kept (compared case-insensitively), so
			// touching boundaries that yield points or lines add nothing and no overlap gives an
			// empty list. Every part keeps this instance's identifiers, not the argument's.
			for (int i = 1; i < inSqlGeom.STNumGeometries() + 1; i++) {
				SqlGeometry geometryN = inSqlGeom.STGeometryN(i);
				SqlString geometryType = geometryN.STGeometryType();
				if (geometryType.ToString().Equals("POLYGON", StringComparison.OrdinalIgnoreCase)) {
					geometryN.STSrid = this.SqlGeom.STSrid;
					sqlGeomDinanetList.Add(FromSqlGeometry(geometryN, this.Oid, this.PK, this.Dn_version, this.Row, this.LyrId));
				}
			}
			return sqlGeomDinanetList;
		}
		public SqlGeometryDinanet Union(SqlGeometry sqlGeom) {
			if (this.SqlGeom.STSrid != sqlGeom.STSrid) {
				string error = "Las geometrias deben de existir en el mismo Sistema de Referencia para calcular la unión";
				throw new Exception(error);
			}
			// The union comes back as one wrapper, possibly multi-part, with this instance's
			// identifiers and a box from its envelope; FromSqlGeometry throws if the union is
			// empty.
			SqlGeometry unionGeom = this.SqlGeom.STUnion(sqlGeom);
			unionGeom.STSrid = this.SqlGeom.STSrid;
			return FromSqlGeometry(unionGeom, this.Oid, this.PK, this.Dn_version, this.Row, this.LyrId);
		}
		#endregion

		#region Private Methods
		private static void FillSqlGeometryDinanetFromDataRow(SqlGeometryDinanet sggClass, DataRow dr, int dinanetSrid, bool storeDataRowInfo) {
			GArea tempArea = GArea.UnPack(((byte[])dr[geomFieldName()]));
			double surface = tempArea.Surface;
			if (tempArea.Count > 0) {
				if (tempArea[0].Count > 0) {
					// The row's stored SRID is read from the first vertex of the first ring; when
					// it differs from the requested id the whole area is converted with
					// Transformations.ChangeSRID. An area with no rings or an empty first ring is
					// used as stored.
					int currentSRID = SRID.GetDinanetSridFromDinanetCoordinate(tempArea[0][0]);
					if (dinanetSrid != currentSRID) {
						tempArea = Bratetia.Geometry.Transformations.Transformations.ChangeSRID(tempArea, currentSRID, dinanetSrid);
					}
				}
			}
			FillSqlGeometryDinanetFromGArea(sggClass, tempArea, dinanetSrid);
			sggClass.Oid = Convert.ToInt64(dr["dn_oid"]);
			sggClass.PK = Convert.ToInt64(dr["dn_pk"]);
			sggClass.Dn_version = Convert.ToInt32(dr["dn_version"]);
			// The DataRow reference is kept only on request; otherwise Row stays null.
			if (storeDataRowInfo==true) {
				sggClass.Row = dr;
			}
		}
		private static void FillSqlGeometryDinanetFromGArea(SqlGeometryDinanet sggClass, GArea tempArea, int dinanetSrid) {
			// The requested SRID is stamped on the converted geometry; the box then comes either
			// from the repaired geometry or from the GArea.
			sggClass.SqlGeom = PolyBoolOp.GAreaToSqlGeometry(tempArea, false);
			sggClass.SqlGeom.STSrid = dinanetSrid;
			if (!sggClass.SqlGeom.STIsValid()) {
				sggClass.SqlGeom = sggClass.SqlGeom.MakeValid();
				var areaCollection = PolyBoolOp.SqlGeometryToGAreaCollection(sggClass.SqlGeom, false);
				//if the geometry is invalid it can´t use GArea.Box property to get the Box
				sggClass.Box = areaCollection.Box;
				return;
			}
			sggClass.Box = tempArea.Box;
		}
		public static XBox GetXBox(List<SqlGeometryDinanet> lstGeom) {
			// Null or empty input yields null rather than an empty box; otherwise the result
			// covers every element's box.
			if (lstGeom == null || lstGeom.Count == 0) {
				return null;
			}
			// A copy of the first element's box is the accumulator, so Union leaves
			// lstGeom[0].Box as it was.
			XBox geoBox = new XBox(lstGeom[0].Box);
			for (int i = 1; i < lstGeom.Count; i++) {
				geoBox.Union(lstGeom[i].Box);
			}
			return geoBox;
		}
		#endregion
	}
}
