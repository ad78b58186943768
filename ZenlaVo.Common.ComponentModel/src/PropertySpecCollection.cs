/*
 * Typed list of PropertySpec objects built on CollectionBase: every member casts to and from the
 * inner untyped List, and GetByName searches it linearly by name.
 */
#region

using System;
using System.Collections;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
	[Serializable]
	public class PropertySpecCollection : CollectionBase
	{
		public PropertySpecCollection()
		{
		}

		/// <summary>
		/// The source collection must not be null, since AddRange reads its Count.
		/// </summary>
		public PropertySpecCollection(PropertySpecCollection value)
		{
			AddRange(value);
		}

		public PropertySpecCollection(PropertySpec[] value)
		{
			AddRange(value);
		}

		public PropertySpec this[int index]
		{
			get { return (PropertySpec) List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Returns the index at which the new spec was stored.
		/// </summary>
		public int Add(PropertySpec value)
		{
			return (List.Add(value));
		}

		public void AddRange(PropertySpec[] value)
		{
			for (int i = 0; ((i) < (value.Length)); i = ((i) + (1)))
			{
				Add(value[i]);
			}
		}

		public void AddRange(PropertySpecCollection value)
		{
			for (int i = 0; ((i) < (value.Count)); i = ((i) + (1)))
			{
				Add(value[i]);
			}
		}

		public bool Contains(PropertySpec value)
		{
			return (List.Contains(value));
		}

		public void CopyTo(PropertySpec[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(PropertySpec value)
		{
			return (List.IndexOf(value));
		}

		public void Insert(int index, PropertySpec value)
		{
			List.Insert(index, value);
		}

		public void Remove(PropertySpec value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// Returns the first spec whose Name equals name by ordinal comparison, or null when none
		/// matches or the collection is empty.
		/// </summary>
		public PropertySpec GetByName(string name)
		{
			foreach (PropertySpec spec in this)
			{
				if (spec.Name == name) return spec;
			}

			return null;
		}
	}
}
