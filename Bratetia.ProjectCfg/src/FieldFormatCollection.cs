/*
 * Typed list of FieldFormat records built on CollectionBase; each member casts to or from
 * FieldFormat and forwards to the inner List. Add keeps duplicates, and the copy constructors add
 * the same record objects rather than clones, so a change through one collection shows in the
 * other. FieldFormatLayer answers whether any stored record belongs to a given layer.
 */
namespace Bratetia
{
	using System;

	/// <summary>
	/// Summary description for FieldFormatCollection.
	/// </summary>
	[Serializable]	
	public class FieldFormatCollection : System.Collections.CollectionBase
	{

		public FieldFormatCollection()
		{
		}

		public FieldFormatCollection(FieldFormatCollection value)
		{
			this.AddRange(value);
		}

		public FieldFormatCollection(FieldFormat[] value)
		{
			this.AddRange(value);
		}

		public FieldFormat this[int index]
		{
			get { return (FieldFormat)List[index]; }
			set { List[index] = value; }
		}

		public int Add(FieldFormat value)
		{
			return List.Add(value);
		}

		public void AddRange(FieldFormat[] value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(FieldFormatCollection value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(FieldFormat value) 
		{
			return List.Contains(value);
		}

		public void CopyTo(FieldFormat[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(FieldFormat value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, FieldFormat value) 
		{
			List.Insert(index, value);
		}

		public void Remove(FieldFormat value) 
		{
			List.Remove(value);
		}
        
		/// <summary>
		/// Linear scan that returns true at the first record whose Layer equals the argument; an
		/// empty collection gives false.
		/// </summary>
		public bool FieldFormatLayer(long layer)
		{
			foreach (FieldFormat ff in this)
			{
				if (ff.Layer == layer) return true;
			}
			return false;
		}
	}
}
