namespace Bratetia.Geometry
{
	/// <summary>
	/// Columns of the DinaNet data rows a GArea keeps its identifiers in (the Oid in dn_oid and
	/// the primary key in dn_pk, as SqlGeometryDinanet reads them back).
	/// </summary>
	internal static class ElementRepository
	{
		internal const string ROW_COLUMN_NAME_TYPE = "dn_oid";
		internal const string ROW_COLUMN_NAME_LINKED_FK = "dn_pk";
	}
}
