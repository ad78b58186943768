namespace ZenlaVo.Common.Data.Sql.Oracle.Sdo
{
	// The values in SdoGType represent the topological dimensionality (the leftmost digit of
	// the SDO_GTYPE value) and the linear referencing subelement[s] (the rightmost two digits
	//     0 Unknown geometry
	//     1 Point
	//     2 Curve
	//     3 Polygon
	//     4 Geometry collection
	//     5 Multipoint
	//     6 Multicurve
	//     7 Multipolygon
	//     8 Reserved
	// REFERENCE: http://download.oracle.com/docs/cd/B28359_01/appdev.111/b28400/sdo_objrelschema.htm
	//
	public enum SdoGType
	{
		UnknownGeometry = 0,
		Point = 1,
		/// <summary>
		/// Line and Curve share 2, and MultiLine and MultiCurve share 6, so switching on either
		/// name matches the same value.
		/// </summary>
		Line = 2,
		Curve = 2,
		Polygon = 3,
		Collection = 4,
		MultiPoint = 5,
		MultiLine = 6,
		MultiCurve = 6,
		MultiPolygon = 7,

		Reserved = 8,
		/// <summary>
		/// Min and Max bound the two-digit type range 0 to 99.
		/// </summary>
		Min = UnknownGeometry,
		Max = 99
	}
}
