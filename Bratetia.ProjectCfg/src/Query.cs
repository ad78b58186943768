/*
 * A named query on a layer and table, holding a full QueryColumnCollection and a brief
 * FieldQueryCollection that can be rebuilt from each other. briefColumns copies names and flags
 * into the brief list. expandColumns goes back the other way, rebuilding full columns and applying
 * alias, factor and format from FieldFormat records whose layer equals this query's Table. Layer
 * and Table keep an id and an alias in step through DataAliasManager, and deleteDuplicates strips
 * repeated names from both lists.
 */
namespace Bratetia
{
	using System;
	using Bratetia.AliasManager;

	/// <summary>
	/// Summary description for Query.
	/// </summary>
	public class Query
	{
		private QueryType type;
		private string name = "";
		private string layerAlias;
		private long layer;
		private string tableAlias;
		private long table;
		private QueryColumnCollection columns = new QueryColumnCollection();
		private FieldQueryCollection columnsBrief = new FieldQueryCollection();

		public Query()
		{
		}
        
		public Query(string name)
		{
			this.name = name;
		}

		public Query(string name, QueryType type)
		{
			this.name = name;
			this.type = type;
		}

		public void briefColumns()
		{
			// Clearing first keeps repeated calls from piling up entries; the flags come from the
			// column fields through FieldQuery's constructor, which skips the DN_ setter guards.
			columnsBrief.Clear();
			foreach (QueryColumn qc in columns)
			{
				ColumnsBrief.Add(new FieldQuery(qc));
			}
		}

		public override string ToString()
		{
            return name;
		}    

		public void deleteDuplicates()
		{
			// Each pass finds the first pair with equal names, removes the earlier entry and
			// starts over. Names A, B, A therefore end as B, A. The loop ends after a pass that
			// finds no match.
			bool flagB2Proceed = true;
			if (ColumnsBrief != null)
			{
				while (flagB2Proceed)
				{
					flagB2Proceed = false;
					for (int i = 0; !flagB2Proceed && i < (ColumnsBrief.Count - 1); i++)
					{
						for (int j = i + 1; !flagB2Proceed && j <= (ColumnsBrief.Count - 1); j++)
						{
							if (ColumnsBrief[i].Name == ColumnsBrief[j].Name)
							{
								// Remove takes the first entry equal to ColumnsBrief[i], which is
								// that same object. The flag then stops both loops, because the
								// indices have shifted.
								ColumnsBrief.Remove(ColumnsBrief[i]);
								flagB2Proceed = true;
							}
						}
					}
				}
			}

			flagB2Proceed = true;
			if (columns != null)
			{
				while (flagB2Proceed)
				{
					flagB2Proceed = false;
					for (int i = 0; !flagB2Proceed && i < (columns.Count - 1); i++)
					{
						for (int j = i + 1; !flagB2Proceed && j <= (columns.Count - 1); j++)
						{
							if (columns[i].Name == columns[j].Name)
							{
								columns.Remove(columns[i]);
								flagB2Proceed = true;
							}
						}
					}
				}
			}
		}

		public void expandColumns(FieldFormatCollection ffc)
		{
			// Columns is cleared before rebuilding, so any column absent from ColumnsBrief is
			// dropped along with its earlier settings.
			Columns.Clear();
            foreach(FieldQuery fQ in  ColumnsBrief)
			{
				// Skips repeated names so each name yields one column; the first brief entry with
				// that name wins.
				if (!(Columns.ContainsColumnName(fQ.Name)))
				{
					Columns.Add(new QueryColumn(fQ.Name));
					// The name was just checked absent, so Add appended it and the new column is
					// the last entry.
					QueryColumn qc = Columns[Columns.Count-1];

					qc.Visible = true;
					// These setters keep their DN_ guards, so a DN_ column keeps the constructor's
					// false for Editable, and also for Buscable unless the name contains DN_OID or
					// DN_PK.
					qc.Editable = fQ.Editable;
					qc.Visible = fQ.Visible;
					qc.Buscable = fQ.Buscable;
					qc.Etiqueta = fQ.Etiqueta;

					// Every matching record is applied in turn, so when several match, the last
					// one in ffc wins. Each of these setters also calls ProjectCfg.SyncColumns.
					foreach (FieldFormat ff in ffc)
					{
						if (ff.Layer == Table && ff.NameField == fQ.Name)
						{
							qc.Alias = ff.Alias;
							qc.Factor = ff.Factor;
							qc.Format = ff.Format;
						}
					}
				}
			}
		}

		public QueryType Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public string LayerAlias
		{
			get { return this.layerAlias; }
			set { this.layerAlias = value; }
		}

        
		public long Layer
		{
			get 
			{
				// When an alias is set and GetAlias returns an empty string for the stored id, the
				// id is looked up again from the alias; only a positive result replaces it.
				// Reading this property can therefore change the stored field.
				if (this.layerAlias != null && this.layerAlias != "" && DataAliasManager.GetAlias(this.layer) == "")
				{
					long newLayer = DataAliasManager.GetIdPrefix(this.layerAlias);
					if (newLayer > 0) this.layer = newLayer;
				}
				return this.layer; 
			}
			set 
			{ 
				// The id is always stored; the alias changes only when DataAliasManager returns a
				// non-empty one, so an id without an alias keeps the previous alias.
				this.layer = value;
				string alias = DataAliasManager.GetAlias(value);
				if (alias != null && alias != "") this.layerAlias = alias;
			}
		}

		public string TableAlias
		{
			get { return this.tableAlias; }
			set { this.tableAlias = value; }
		}

		public long Table
		{
			get 
			{ 
				// Same alias-to-id recovery as Layer, applied to the table pair.
				if (this.tableAlias != null && this.tableAlias != "" && DataAliasManager.GetAlias(this.table) == "")
				{
					long newTable = DataAliasManager.GetIdPrefix(this.tableAlias);
					if (newTable > 0) this.table = newTable;
				}
				return this.table; 
			}
			set 
			{ 
				this.table = value;
				string alias = DataAliasManager.GetAlias(value);
				if (alias != null && alias != "") this.tableAlias = alias;
			}
		}

		public QueryColumnCollection Columns
		{ 
			get { return this.columns; } 
			set { this.columns = value; } 
		}

		public FieldQueryCollection ColumnsBrief
		{ 
			get { return columnsBrief; } 
			set { columnsBrief = value; } 
		}

	}
}
