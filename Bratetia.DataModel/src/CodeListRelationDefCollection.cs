/*
 * A typed list of CodeListRelationDef built on CollectionBase that casts to and from the untyped
 * inner List and adds a linear lookup by table and column. Both constructors that take a source,
 * and both AddRange overloads, go through Add, so items are appended one at a time in source
 * order.
 */
using System;
using System.Collections;

namespace Bratetia.DataModel
{
    [Serializable]
    public class CodeListRelationDefCollection : CollectionBase
    {
        /// <summary>
        /// Scans in list order and returns the first def whose Table.TableId and Column.ColumnName
        /// both equal the arguments, or null when none matches or the list is empty.
        /// </summary>
        public CodeListRelationDef GetByTableAndColumn(long tableId, string columnName)
        {
            foreach (CodeListRelationDef objDef in this)
            {
                if (objDef.Table.TableId == tableId && objDef.Column.ColumnName == columnName)
                    return objDef;
            }
            return null;
        }
        
		public CodeListRelationDefCollection()
		{
		}

		public CodeListRelationDefCollection(CodeListRelationDefCollection value)
		{
			this.AddRange(value);
		}
		
		public CodeListRelationDefCollection(CodeListRelationDef[] value)
		{
			this.AddRange(value);
		}

		/// <summary>
		/// The getter casts the stored object back to CodeListRelationDef, and an index outside
		/// zero to Count minus one throws from the inner list.
		/// </summary>
		public CodeListRelationDef this[int index]
		{
			get
			{
				return ((CodeListRelationDef)(List[index]));
			}
			set
			{
				List[index] = value;
			}
		}
		
		public int Add(CodeListRelationDef value)
		{
			return List.Add(value);
		}
		
		public void AddRange(CodeListRelationDef[] value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(CodeListRelationDefCollection value)
		{
			for (int i = 0; i < value.Count; i++)
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(CodeListRelationDef value)
		{
			return List.Contains(value);
		}
		
		public void CopyTo(CodeListRelationDef[] array, int index)
		{
			List.CopyTo(array, index);
		}
		
		public int IndexOf(CodeListRelationDef value)
		{
			return List.IndexOf(value);
		}
		
		public void Insert(int index, CodeListRelationDef value)
		{
			List.Insert(index, value);
		}
		
		public void Remove(CodeListRelationDef value)
		{
			List.Remove(value);
		}
	}
}
