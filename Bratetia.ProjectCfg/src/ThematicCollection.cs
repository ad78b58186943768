/*
 * Typed CollectionBase list of Thematic definitions with lookup by name. Members cast to or from
 * Thematic and forward to the inner List. Add does not check names, so two thematics may share
 * one, and the name lookups then find only the first.
 */
namespace Bratetia
{
	using System;

	/// <summary>
	/// Summary description for ThematicCollection.
	/// </summary>
	[Serializable]	
	public class ThematicCollection : System.Collections.CollectionBase
	{

		public ThematicCollection()
		{
		}

		public ThematicCollection(ThematicCollection value)
		{
			this.AddRange(value);
		}

		public ThematicCollection(Thematic[] value)
		{
			this.AddRange(value);
		}

		public Thematic this[int index]
		{
			get { return (Thematic)List[index]; }
			set { List[index] = value; }
		}

		public int Add(Thematic value)
		{
			return List.Add(value);
		}

		public void AddRange(Thematic[] value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		public void AddRange(ThematicCollection value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				this.Add(value[i]);
			}
		}

		public bool Contains(Thematic value) 
		{
			return List.Contains(value);
		}

		/// <summary>
		/// Overload taking a name: an exact, case-sensitive match on Name, while the overload
		/// taking a Thematic tests for that object itself.
		/// </summary>
		public bool Contains(string value) 
		{
			foreach (Thematic theme in this)
			{
				if (theme.Name == value) return true;
			}

			return false;
		}

		public void CopyTo(Thematic[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(Thematic value) 
		{
			return List.IndexOf(value);
		}

		public void Insert(int index, Thematic value) 
		{
			List.Insert(index, value);
		}

		public void Remove(Thematic value) 
		{
			List.Remove(value);
		}

		/// <summary>
		/// Returns the first thematic with this exact name, or null when none matches.
		/// </summary>
		public Thematic GetByName(string name)
		{
			foreach (Thematic theme in this)
			{
				if (theme.Name == name) 
				{
					return theme;
				}
			}
			return null;
		}

    }
}
