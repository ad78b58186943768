/*
 * Typed CollectionBase list of FieldQuery entries, used as a query's brief column list. Members
 * cast to or from FieldQuery and forward to the inner List. Unlike QueryColumnCollection, Add
 * accepts repeated names, which Query.deleteDuplicates removes later. The copy constructors share
 * the entry objects with their source.
 */
namespace Bratetia
{
	using System;

	/// <summary>
	/// Summary description for FieldQueryCollection.
	/// </summary>
	[Serializable]	
	public class FieldQueryCollection : System.Collections.CollectionBase
	{
		public FieldQueryCollection()
		{
		}

		public FieldQueryCollection(FieldQueryCollection value)
		{
			this.AddRange(value);
		}

		public FieldQueryCollection(FieldQuery[] value)
		{
			this.AddRange(value);
		}

		public FieldQuery this[int index]
		{
			get { return (FieldQuery)List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Returns the new index; nothing here checks for null or repeated names.
		/// </summary>
		public int Add(FieldQuery value)
		{
			return List.Add(value);
		}

		public void AddRange(FieldQuery[] value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(FieldQueryCollection value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(FieldQuery value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(FieldQuery[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(FieldQuery value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, FieldQuery value) 
		{
			List.Insert(index, value);
		}

		public void Remove(FieldQuery value) 
		{
			List.Remove(value);
		}
    }
}
