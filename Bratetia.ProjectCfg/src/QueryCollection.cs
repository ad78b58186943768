/*
 * Typed CollectionBase list of Query objects with lookups by layer, type and name. The
 * single-result lookups return the first match in list order, or null. The filtering lookups
 * return a new QueryCollection holding the same Query objects, empty when nothing matches.
 * Query.Layer and Query.Table may re-resolve ids from aliases when read, so any lookup that
 * compares them can update the queries it visits.
 */
namespace Bratetia
{
	using System;

	/// <summary>
	/// Summary description for QueryCollection.
	/// </summary>
	[Serializable]	
	public class QueryCollection : System.Collections.CollectionBase
	{
		public QueryCollection()
		{
		}

		public QueryCollection(QueryCollection value)
		{
			this.AddRange(value);
		}

		public QueryCollection(Query[] value)
		{
			this.AddRange(value);
		}

		public Query this[int index]
		{
			get { return (Query)List[index]; }
			set { List[index] = value; }
		}

		public int Add(Query value)
		{
			return List.Add(value);
		}

		public void AddRange(Query[] value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(QueryCollection value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(Query value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(Query[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(Query value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, Query value) 
		{
			List.Insert(index, value);
		}

		public void Remove(Query value) 
		{
			List.Remove(value);
		}
        
        
		/// <summary>
		/// Returns only the first Labels query for the layer, while AttributesQueries collects
		/// every Attributes query.
		/// </summary>
		public Query LabelsQuery(long layer)
		{
			foreach (Query query in this)
			{
				if (query.Type == QueryType.Labels && query.Layer == layer) 
				{
					return query;
				}
			}
			return null;
		}


		public Query ReferencesQuery(long layer)
		{
			foreach (Query query in this)
			{
				if (query.Type == QueryType.References && query.Layer == layer) 
				{
					return query;
				}
			}
			return null;
		}

		public QueryCollection AttributesQueries(long layer)
		{
			QueryCollection atts = new QueryCollection();
			foreach (Query query in this)
			{
				if (query.Type == QueryType.Attributes && query.Layer == layer) 
				{
					atts.Add(query);
				}
			}
			return atts;
		}

		public QueryCollection GetByLayer(long layer)
		{
			QueryCollection q = new QueryCollection();
			foreach (Query query in this)
			{
				if (query.Layer == layer) 
				{
					q.Add(query);
				}
			}
			return q;
		}
        
		public QueryCollection GetByType(QueryType type)
		{
			QueryCollection q = new QueryCollection();
			foreach (Query query in this)
			{
				if (query.Type == type) 
				{
					q.Add(query);
				}
			}
			return q;
		}

		/// <summary>
		/// Name comparison is exact and case-sensitive.
		/// </summary>
		public Query GetByName(string name)
		{
			foreach (Query query in this)
			{
				if (query.Name == name)
				{
					return query;
				}
			}
			return null;
		}

		public bool ContainsQueryName(string qryName)
		{
			foreach (Query q in this)
			{
				if (q.Name == qryName) return true;
			}
			return false;
		}

		public Query FindQueryWColumn(QueryColumn qcA)
		{
			foreach (Query q in this)
			{
				if (q.Columns != null)
				{
					foreach (QueryColumn qc in q.Columns)
					{
						// Matches by object identity, so a column with the same name in a
						// different Query object is not found.
						if (qcA == qc) return q;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// One id per query in list order, with duplicates kept; an empty collection gives an empty
		/// array.
		/// </summary>
		public long[] Tables()
		{
			long[] tables = new long[this.Count];
			for (int i=0; i<this.Count; i++) tables[i] = this[i].Table;
			return tables;
		}

	}
}
