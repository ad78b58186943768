/*
 * Typed CollectionBase list of InnerObject drawing cases. Thematic keeps one of these and tests
 * its entries in index order, so position decides which case wins when several match. Each member
 * casts to or from InnerObject or forwards to the inner List, and the copy constructors share
 * entries with their source rather than cloning them.
 */
namespace Bratetia
{
	using System;

	/// <summary>
	/// Summary description for InnerObjectCollection.
	/// </summary>
	[Serializable]	
	public class InnerObjectCollection : System.Collections.CollectionBase
	{

		public InnerObjectCollection()
		{
		}

		public InnerObjectCollection(InnerObjectCollection value)
		{
			this.AddRange(value);
		}

		public InnerObjectCollection(InnerObject[] value)
		{
			this.AddRange(value);
		}

		public InnerObject this[int index]
		{
			get { return (InnerObject)List[index]; }
			set { List[index] = value; }
		}

		public int Add(InnerObject value)
		{
			return List.Add(value);
		}

		public void AddRange(InnerObject[] value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(InnerObjectCollection value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(InnerObject value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(InnerObject[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(InnerObject value) 
		{
			return List.IndexOf(value);
		}

		/// <summary>
		/// Inserting at a lower index gives that case priority in Thematic's first-match search.
		/// </summary>
		public void Insert(int index, InnerObject value) 
		{
			List.Insert(index, value);
		}

		public void Remove(InnerObject value) 
		{
			List.Remove(value);
		}
    }
}
