/*
 * Brief form of a query column: its name plus four flags. Query.briefColumns builds these from
 * QueryColumn objects, and Query.expandColumns turns them back into full columns.
 */
namespace Bratetia
{
	using System;

	/// <summary>
	/// Summary description for FieldQuery.
	/// </summary>
	public class FieldQuery
	{
		private string name = "";
		private bool editable;
		private bool buscable = true;
		private bool etiqueta;
		private bool visible;

		public FieldQuery()
		{
		}

		public FieldQuery(QueryColumn qc)
		{
			this.name = qc.Name;
			this.editable = qc.Editable;
			this.visible = qc.Visible;
			this.buscable = qc.Buscable;
			this.etiqueta = qc.Etiqueta;
		}

		public string Name { get { return name; } set { name = value; } }
		/// <summary>
		/// For names starting with DN_ these setters ignore the new value; Buscable still accepts
		/// it when the name contains DN_OID or DN_PK. The QueryColumn constructor writes the fields
		/// directly, so it bypasses these guards.
		/// </summary>
		public bool Editable { get { return editable; } set { if (name.StartsWith("DN_")) return; editable = value; } }
		public bool Buscable { get { return buscable; } set { if (name.StartsWith("DN_") && !name.Contains("DN_OID") && !name.Contains("DN_PK")) return; buscable = value; } }
		public bool Etiqueta { get { return etiqueta; } set { etiqueta = value; } }
		public bool Visible { get { return visible; } set { visible = value; } }

	}
}
