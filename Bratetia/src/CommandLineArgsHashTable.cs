/*
 * Thin wrapper over a non-generic Hashtable that holds string keys and string values for
 * command-line arguments. Most members delegate directly to the table; Add and the indexer are
 * typed as string.
 */
using System;
using System.Collections;

namespace Bratetia
{
	public class CommandLineArgsHashTable
	{
		readonly Hashtable ht = new Hashtable();

        public void Add(string key, string value)
		{
			// Hashtable.Add throws ArgumentException when the key already exists and
			// ArgumentNullException for a null key; use the indexer setter to overwrite.
			ht.Add(key, value);
		}

		public bool Contains(string key)
		{
			return ht.Contains(key);
		}

		#region IDictionary Membres

		public bool ContainsKey(string key)
		{
			return ht.ContainsKey(key);
		}

		public bool ContainsValue(string value)
		{
			return ht.ContainsValue(value);
		}

		public void Clear()
		{
			ht.Clear();
		}

		public void CopyTo(Array array, int arrayIndex)
		{
			ht.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return ht.Count;
			}
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			return ht.GetEnumerator();
		}

		public bool IsFixedSize
		{
			get
			{
				return ht.IsFixedSize;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return ht.IsReadOnly;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return ht.IsSynchronized;
			}
		}

		public ICollection Keys
		{
			get
			{
				return ht.Keys;
			}
		}

		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			ht.GetObjectData (info, context);
		}

		public void Remove(string key)
		{
			ht.Remove(key);
		}

		public object SyncRoot
		{
			get
			{
				return ht.SyncRoot;
			}
		}

		public string this[string key]
		{
			get
			{
				// Returns null when the key is absent, since Hashtable yields null for missing
				// keys.
				return (string)ht[key];
			}
			set
			{
				// Adds the key if missing or replaces its value, without throwing on duplicates.
				ht[key] = value;
			}
		}

		public ICollection Values
		{
			get
			{
				return ht.Values;
			}
		}

		#endregion
	}
}
