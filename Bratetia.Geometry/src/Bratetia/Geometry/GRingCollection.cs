using System;
using System.Collections;

namespace Bratetia.Geometry
{
	/// <summary>
	/// Colección de objetos GRing.
	/// </summary>
	public class GRingCollection:CollectionBase  
	{
		/// <summary>
		/// Constructor por defecto.
		/// </summary>
		public GRingCollection() {}
		/// <summary>
		/// Constructor de una instancia a partir de otra
		/// GRingCollection 
		/// </summary>
		public GRingCollection(GRingCollection value) 
		{
			// Copies the rings one by one; the rings themselves are shared, not cloned.
			AddRange(value);
		}
		/// <summary>
		/// Creación a partir de una lista de GRing.
		/// </summary>
		public GRingCollection(IList value) 
		{
			for (int i = 0; i < value.Count; i++) 
			{
				// Every element must be a GRing; any other type throws InvalidCastException
				// partway, leaving earlier items added.
				this.Add((GRing)value[i]);
			}
		}
		/// <summary>
		/// Creación a partir de array de GRing.
		/// </summary>
		public GRingCollection(GRing[] value) 
		{
			AddRange(value);
		}
		/// <summary>
		/// Recupera o almacena el objeto GRing situada en una posición determinada.
		/// </summary>
		public GRing this[int index] 
		{
			get 
			{
				// Typed access over the inner list; an out-of-range index throws
				// ArgumentOutOfRangeException.
				return (GRing)(List[index]);
			}
			set 
			{
				List[index] = value;
			}
		}
		/// <summary>
		/// Añade un Object GRing al final de la lista.
		/// </summary>
		public int Add(GRing value) 
		{
			return List.Add(value);
		}
		/// <summary>
		/// Añade un array de GRing al final de la lista.
		/// </summary>
		public void AddRange(GRing[] value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		/// <summary>
		/// Añade una colección de GRing al final de la lista.
		/// </summary>
		public void AddRange(GRingCollection value) 
		{
			for (int i = 0; i < value.Count; i ++) 
			{
				this.Add(value[i]);
			}
		}
		/// <summary>
		/// Copia los elementos del lote en un array de GRing, empezando por un índice de array especificado.
		/// </summary>
		public void CopyTo(GRing[] array, int index) 
		{
			List.CopyTo(array, index);
		}
		/// <summary>
		/// Obtiene el índice de la lista de un objeto GRing determinado.
		/// </summary>
		public int IndexOf(GRing value) 
		{
			return List.IndexOf(value);
		}
		/// <summary>
		/// Inserta un objeto GRing en la lista de objetos en un índice especificado.
		/// </summary>
		public void Insert(int index, GRing value) 
		{
			List.Insert(index, value);
		}
		/// <summary>
		/// Obtiene un enumerador de GRingCollection.
		/// </summary>
		public GRingEnumerator GetEnumerator() 
		{
			// Typed enumerator, so foreach over this collection yields GRing without an explicit
			// cast.
			return new GRingEnumerator(this);
		}
		/// <summary>
		/// Quita la primera aparición de un objeto GRing concreto de la lista de objetos.
		/// </summary>
		public void Remove(GRing value) 
		{
			List.Remove(value);
		}

		/// <summary>
		/// Enumerador de GRingCollection
		/// </summary>
		public class GRingEnumerator:IEnumerator, IDisposable 
		{	
			private IEnumerator realEnumerator; //Objeto auxiliar: todo lo hace internamente con un enumerador de ArrayList

			//Constructor: a partir de mapping 
			public GRingEnumerator(GRingCollection mappings) 
			{
				// Casting to IEnumerable calls CollectionBase's enumerator, not this class's
				// GetEnumerator, which would otherwise call itself forever.
				realEnumerator = ((IEnumerable)mappings).GetEnumerator(); //De esta forma no da la recursividad infinita del transparente
			}

			//Posición actual GRing 
			public GRing Current 
			{
				get { return (GRing)(realEnumerator.Current); }
			}
			//Posición actual de Object
			object IEnumerator.Current 
			{
				get { return realEnumerator.Current; }
			}
			//Avanza el enumerador al elemento siguiente de la colección.
			public bool MoveNext() 
			{
				// Both MoveNext forms delegate to the list enumerator, so changing the collection
				// during enumeration throws InvalidOperationException.
				return realEnumerator.MoveNext();
			}
			//Devuelve false  y deja el enumerado detrás del final de la colección
			bool IEnumerator.MoveNext() 
			{
				return realEnumerator.MoveNext();
			}
			//Establece el enumerador a su posición inicial, que es anterior al primer elemento de la colección.
			public void Reset() 
			{
				realEnumerator.Reset();
			}
			//Establece el enumerador a su posición inicial, que es anterior al primer elemento de la colección.
			void IEnumerator.Reset() 
			{
				realEnumerator.Reset();
			}
			//Nada que liberar: permite usar el enumerador en un bloque using.
			public void Dispose()
			{
			}
		}
	}
}
