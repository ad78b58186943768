/*
 * Typed CollectionBase list of QueryColumn entries in which Add refuses repeated names. The
 * StringCollection constructor places plain names before DN_ names. SynchQueryColumnsCollection
 * asks each column to copy its alias, factor and format from other queries on the same table.
 */
namespace Bratetia
{
	using System;

	/// <summary>
	/// Summary description for QueryColumnCollection.
	/// </summary>
	public class QueryColumnCollection : System.Collections.CollectionBase
	{
		public QueryColumnCollection()
		{
		}

		public QueryColumnCollection(QueryColumnCollection value)
		{
			this.AddRange(value);
		}

		public QueryColumnCollection(QueryColumn[] value)
		{
			this.AddRange(value);
		}

		public QueryColumnCollection(System.Collections.Specialized.StringCollection columns)
		{
			// Plain names are inserted at a running index and DN_ names are appended, so input X,
			// DN_A, Y becomes X, Y, DN_A, and each group keeps its own order. Insert does not
			// check for duplicates the way Add does.
			int i = 0;
			foreach (string s in columns)
			{
				if (s.StartsWith("DN_"))
				{
					Add(new QueryColumn(s));
				}
				else
				{
					Insert(i, new QueryColumn(s));
					i++;
				}
			}

		}

		public QueryColumn this[int index]
		{
			get { return (QueryColumn)List[index]; }
			set { List[index] = value; }
		}

		public int Add(QueryColumn value)
		{
			// For a repeated name nothing is added, and the result is IndexOf of the object passed
			// in, which is -1 unless that same object is already stored.
			if (ContainsColumnName(value.Name)) return this.IndexOf(value);
			return List.Add(value);
		}

		public void AddRange(QueryColumn[] value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(QueryColumnCollection value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(QueryColumn value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(QueryColumn[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(QueryColumn value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, QueryColumn value) 
		{
			List.Insert(index, value);
		}

		public void Remove(QueryColumn value) 
		{
			List.Remove(value);
		}
        
		public bool ContainsColumnName(string value)
		{
			foreach (QueryColumn mc in this)
			{
				if (mc.Name == value) return true;
			}
			return false;
		}

		public void SynchQueryColumnsCollection(long idTable)
		{
			foreach (QueryColumn qc in this)
			{
				qc.SynchQueryColumn(idTable,this);
			}
		}

	}
}
