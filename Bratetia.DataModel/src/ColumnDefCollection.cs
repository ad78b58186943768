/*
 * A typed list of ColumnDef built on CollectionBase that casts to and from the untyped inner List
 * and adds linear lookups by id and by name. Both constructors that take a source, and both
 * AddRange overloads, go through Add, so items are appended one at a time in source order.
 */
using System;
using System.Collections;

namespace Bratetia.DataModel
{
    [Serializable]
    public class ColumnDefCollection : CollectionBase
    {
        /// <summary>
        /// Walks the list in order and returns the first ColumnDef with that ColumnId, so with
        /// duplicate ids the later ones are never found; returns null when nothing matches.
        /// </summary>
        public ColumnDef GetById(long id)
        {
            foreach (ColumnDef objDef in this)
            {
                if (objDef.ColumnId == id)
                    return objDef;
            }
            return null;
        }

        /// <summary>
        /// Same first-match scan as GetById but on ColumnName; returns null on no match or an empty
        /// list.
        /// </summary>
        public ColumnDef GetByName(string name)
        {
            foreach (ColumnDef objDef in this)
            {
                if (objDef.ColumnName == name)
                    return objDef;
            }
            return null;
        }
        
		public ColumnDefCollection()
		{
		}

		public ColumnDefCollection(ColumnDefCollection value)
		{
			this.AddRange(value);
		}

        public ColumnDefCollection(ColumnDef[] value)
		{
			this.AddRange(value);
		}

		/// <summary>
		/// The getter casts the stored object back to ColumnDef, and an out-of-range index throws
		/// from the inner list.
		/// </summary>
		public ColumnDef this[int index]
		{
			get
			{
				return ((ColumnDef)(List[index]));
			}
			set
			{
				List[index] = value;
			}
		}
		
		public int Add(ColumnDef value)
		{
			return List.Add(value);
		}
		
        public void AddRange(ColumnDef[] value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(ColumnDefCollection value)
		{
			for (int i = 0; i < value.Count; i++)
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(ColumnDef value)
		{
			return List.Contains(value);
		}
		
        public void CopyTo(ColumnDef[] array, int index)
		{
			List.CopyTo(array, index);
		}
		
		public int IndexOf(ColumnDef value)
		{
			return List.IndexOf(value);
		}
		
		public void Insert(int index, ColumnDef value)
		{
			List.Insert(index, value);
		}
		
		public void Remove(ColumnDef value)
		{
			List.Remove(value);
		}
	}
}
