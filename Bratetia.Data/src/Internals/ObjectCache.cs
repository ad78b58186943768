using System.Collections;

namespace Internals
{
	/// <summary>
	/// Objects kept by key for the whole process (catalogues already downloaded).
	/// </summary>
	internal class ObjectCache
	{
		public ObjectCache()
		{}

		/// <summary>
		/// Shared by every instance because it is static.
		/// </summary>
		private static Hashtable ht = new Hashtable();

		internal static bool Contains(string key)
		{
			lock (ht)
				return ht.ContainsKey(key);
		}

		internal static object Get(string key)
		{
			lock (ht)
				return ht[key];
		}

		internal static void Set(string key, object value)
		{
			lock (ht)
				ht[key] = value;
		}

		internal static void Remove(string key)
		{
			lock (ht)
				ht.Remove(key);
		}
	}
}
