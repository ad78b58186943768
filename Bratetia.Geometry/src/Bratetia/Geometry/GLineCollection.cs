/*
 * Holds GLine objects in a CollectionBase list, with a typed indexer and typed add, insert,
 * search, remove and copy members that forward to the underlying List. The constructors fill a new
 * collection from another collection, a single line, an array or any IList. GetEnumerator returns
 * a typed enumerator that wraps the list's own enumerator.
 */
using System;
using System.Collections;

namespace Bratetia.Geometry
{
	public class GLineCollection : CollectionBase
	{
		#region Construtors
		public GLineCollection()
		{
		}

		public GLineCollection( GLineCollection value )
		{
			AddRange( value );
		}

		public GLineCollection( GLine value )
		{
			this.Add( value );
		}

		/// <summary>
		/// Each element is cast to GLine, so an IList holding anything else throws
		/// InvalidCastException partway through, and the items before it stay added.
		/// </summary>
		public GLineCollection( IList value )
		{
			for( int i = 0; i < value.Count; i++ )
				this.Add( (GLine)( value[ i ] ) );
		}

		public GLineCollection( GLine[] value )
		{
			AddRange( value );
		}
		#endregion

		public GLine this[ int index ]
		{
			get
			{
				return ( (GLine)( List[ index ] ) );
			}
			set
			{
				List[ index ] = value;
			}
		}

		#region AddRange, Add, IndexOf, Insert, Remove, Contains
		/// <summary>
		/// Returns the index at which the underlying list stored the line.
		/// </summary>
		public int Add( GLine value )
		{
			return ( List.Add( value ) );
		}

		public void AddRange( GLine[] value )
		{
			for( int i = 0; i < value.Length; i++ )
			{
				this.Add( value[ i ] );
			}
		}

		public void AddRange( GLineCollection value )
		{
			for( int i = 0; i < value.Count; i++ )
			{
				this.Add( value[ i ] );
			}
		}

		/// <summary>
		/// Contains, IndexOf and Remove search with each element's Equals, as the underlying list
		/// does.
		/// </summary>
		public bool Contains( GLine value )
		{
			return ( List.Contains( value ) );
		}

		public void CopyTo( GLine[] array, int index )
		{
			List.CopyTo( array, index );
		}

		public int IndexOf( GLine value )
		{
			return ( List.IndexOf( value ) );
		}

		public void Insert( int index, GLine value )
		{
			List.Insert( index, value );
		}

		public GLineEnumerator GetEnumerator()
		{
			return new GLineEnumerator( this );
		}

		public void Remove( GLine value )
		{
			List.Remove( value );
		}
		#endregion

		#region GLineEnumerator as inner class
		/// <summary>
		/// Keeps a reference to the collection and forwards every move, read and reset to the
		/// wrapped enumerator, casting Current to GLine. Changing the collection during enumeration
		/// makes the wrapped enumerator throw on its next move.
		/// </summary>
		public class GLineEnumerator : IEnumerator
		{
			IEnumerator wrapped;
			IEnumerable collection;

			public GLineEnumerator( GLineCollection mappings )
			{
				this.collection = mappings;
				this.wrapped = this.collection.GetEnumerator();
			}

			public GLine Current
			{
				get
				{
					return ( (GLine)( wrapped.Current ) );
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return wrapped.Current;
				}
			}

			public bool MoveNext()
			{
				return wrapped.MoveNext();
			}

			bool IEnumerator.MoveNext()
			{
				return wrapped.MoveNext();
			}

			public void Reset()
			{
				wrapped.Reset();
			}

			void IEnumerator.Reset()
			{
				wrapped.Reset();
			}
		}
		#endregion

	}
}
