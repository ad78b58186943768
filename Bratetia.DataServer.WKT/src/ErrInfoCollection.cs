/*
 * Stores ErrInfo items in a typed list built on CollectionBase, so callers can add, find, insert
 * and remove them without casting object values.
 */
namespace Bratetia.DataServer.WKT 
{
	using System;
	using System.Collections;

	[Serializable()]
	public class ErrInfoCollection : CollectionBase 
	{
		public ErrInfoCollection() 
		{
		}

		public ErrInfoCollection(ErrInfoCollection value) 
		{
			// Copies items one at a time in index order; a null argument throws when its Count is
			// read.
			this.AddRange(value);
		}

		public ErrInfoCollection(ErrInfo[] value) 
		{
			this.AddRange(value);
		}

		public ErrInfo this[int index] 
		{
			get 
			{
				// Items put in through this class's members are all ErrInfo, so the cast back from
				// object holds for them.
				return ((ErrInfo)(List[index]));
			}
			set 
			{
				List[index] = value;
			}
		}

		public int Add(ErrInfo value) 
		{
			// Returns the zero-based index of the appended item, for example 2 when two items were
			// already present.
			return List.Add(value);
		}

		public void AddRange(ErrInfo[] value) 
		{
			for (int i = 0; (i < value.Length); i = (i + 1)) 
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(ErrInfoCollection value) 
		{
			for (int i = 0; (i < value.Count); i = (i + 1)) 
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(ErrInfo value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(ErrInfo[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public System.Int32 IndexOf(ErrInfo value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, ErrInfo value) 
		{
			List.Insert(index, value);
		}

		public void Remove(ErrInfo value) 
		{
			List.Remove(value);
		}
	}
}
