using System.Collections;

namespace Internals
{
	internal class ObjectCache
	{
		public ObjectCache()
		{}

		/// <summary>
		/// Shared by every instance because it is static.
		/// </summary>
		private static Hashtable ht = new Hashtable();
	}
}
