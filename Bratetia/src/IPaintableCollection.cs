/*
 * Provides an IPaintable-typed list over CollectionBase. Typed methods forward to the inner List
 * and cast on read, and a nested enumerator wraps the base enumerator so foreach yields IPaintable
 * without casts.
 */
using System.Collections;

namespace Bratetia
{
	/// <summary>
	/// Summary description for IPaintableCllection.
	/// </summary>
	public class IPaintableCollection:System.Collections.CollectionBase
	{
		// Methods
		public IPaintableCollection()
		{
		}
         
		/// <summary>
		/// Copies element references in index order, so both collections share the same IPaintable
		/// objects.
		/// </summary>
		public IPaintableCollection (IPaintableCollection value)
		{
			AddRange (value);
		}
         
		public IPaintableCollection(IPaintable[] value)
		{
			AddRange(value);
		}

		// Item Property
		public IPaintable this[int index]
		{
			// An out-of-range index throws from the inner list, so no default value is returned.
			get	{return (IPaintable)List[index];}
			set	{List[index] = value;}
		}
    
		// Methods
    public int Add(IPaintable value)
    {
      return List.Add(value);
    }

		public void AddRange(IPaintable[] value)
		{
			// Adds in array order, so items keep their relative order after any existing items.
			for (int i = 0; i < value.Length; i++)
			{
				Add(value[i]);
			}
		}
    
		public void AddRange (IPaintableCollection value)
		{
			for (int i=0; i < value. Count; i++)
				Add (value [i]);
		}
    
		public bool Contains(IPaintable value)
		{
			return List.Contains(value);
		}
    
		public void CopyTo(IPaintable[] array, int index)
		{
			List.CopyTo(array, index);
		}
    
		public int IndexOf(IPaintable value)
		{
			return List.IndexOf(value);
		}
    
		public void Insert(int index, IPaintable value)
		{
			List.Insert(index, value);
		}
    
		/// <summary>
		/// Because this public method exists, foreach on the collection uses the typed enumerator
		/// rather than the one from CollectionBase.
		/// </summary>
		public IPaintableEnumerator GetEnumerator()
		{
			return new IPaintableEnumerator(this);
		}
    
		public void Remove(IPaintable value)
		{
			List.Remove(value);
		}

		// Enumerator

		public class IPaintableEnumerator: IEnumerator
		{
			readonly IEnumerator baseEnumerator;
			readonly IEnumerable temp;
      
			/// <summary>
			/// The base enumerator is taken once, here. If the collection changes afterwards, the
			/// next MoveNext throws InvalidOperationException.
			/// </summary>
			public IPaintableEnumerator(IEnumerable mappings)
			{
				this.temp = mappings;
				this.baseEnumerator = temp.GetEnumerator();
			}
      
			public IPaintable Current
			{
				get	{return (IPaintable)(baseEnumerator.Current);}
			}
			
			object IEnumerator.Current
      {
				get	{return baseEnumerator. Current;}
      }

			public bool MoveNext()
			{
				return baseEnumerator.MoveNext();
			}
      
			/// <summary>
			/// The explicit interface members forward to the same base enumerator as the public
			/// ones.
			/// </summary>
			bool IEnumerator.MoveNext()
			{
				return baseEnumerator.MoveNext();
			}
      
			public void Reset()
			{
				baseEnumerator.Reset();
			}
      
			void IEnumerator.Reset()
			{
				baseEnumerator.Reset();
			}
		}
	}
}
