/*
 * Full settings for one column of a query: display flags, an alias, a factor and a format. Setting
 * Alias, Factor or Format calls ProjectCfg.SyncColumns. SynchQueryColumn works the other way,
 * copying those three values from a same-named column in another query on the same table.
 */
namespace Bratetia
{
	using System;

	/// <summary>
	/// Summary description for QueryColumn.
	/// </summary>
	public class QueryColumn
	{
		private bool visible;
		private bool editable;
		private bool buscable;
		private bool etiqueta;
		private string name = "";
		private string alias = "";
		private double factor = 1.0;
		private string format = "";

		public QueryColumn()
		{
		}

		public QueryColumn(string name)
		{
			this.name = name;
			// Names starting with DN_ keep all four flags false; any other name starts with every
			// flag on.
			if(!(this.name.StartsWith("DN_")))
			{
				this.visible = true;
				this.editable = true;
				this.buscable = true;
				this.etiqueta = true;
			}
		}

		/// <summary>
		/// Builds a select-list fragment: NAME As Alias when there is an alias, the bare name when
		/// there is not, and an empty string when the column is hidden.
		/// </summary>
		public override string ToString()
		{
			string strColumn = "";
			if (this.visible)
			{
				strColumn = strColumn + this.name;
				if (this.alias != "")
				{
					strColumn = strColumn + " As " + this.alias;
				}
			}
			return strColumn;
		}


		/// <summary>
		/// Copies only alias, factor and format, and writes the fields directly, so SyncColumns is
		/// not triggered again.
		/// </summary>
		internal void GetCopy(QueryColumn qc)
		{
			format = qc.format;
			factor = qc.factor;
			alias = qc.alias; 
		}

		public void SynchQueryColumn(long idTable,QueryColumnCollection pat)
		{
			foreach(Query q in ProjectCfg.GetInstance().Queries)
			{
				if (q.Table == idTable)
				{
					if (q.Columns != null)
					{
						// Skips the collection passed as pat, so a column does not copy from its
						// own list; the first same-named column found ends the search.
						if (pat != q.Columns)
						{
							foreach(QueryColumn qc in q.Columns)
							{
								if (this.Name == qc.Name) 
								{
									GetCopy(qc);
									return;
								}
							}
						}
					}
				}
			}
		}

        public bool Visible { get { return visible; } set { visible = value; } }
		public bool Editable { get { return editable; } set { if (name.StartsWith("DN_")) return; editable = value; } }
		public bool Buscable { get { return buscable; } set { if (name.StartsWith("DN_") && !name.Contains("DN_OID") && !name.Contains("DN_PK")) return; buscable = value; } }
		public bool Etiqueta { get { return etiqueta; } set { etiqueta = value; } }
		public string Name { get { return name; } set { name = value; } }
		/// <summary>
		/// The alias is trimmed before it is stored; a null value throws at Trim.
		/// </summary>
		public string Alias { get { return alias; } set { alias = value.Trim(); ProjectCfg.GetInstance().SyncColumns(this); } }
		public double Factor { get { return factor; } set { factor = value; ProjectCfg.GetInstance().SyncColumns(this); } }
		public string Format { get { return format; } set { format = value; ProjectCfg.GetInstance().SyncColumns(this); } }
		public string DisplayName{ get { if (alias == "") return name; return alias; } }
	}
}
