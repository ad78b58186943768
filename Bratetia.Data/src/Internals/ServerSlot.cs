using System.Collections;

namespace Internals
{
	/// <summary>
	/// Pairs a long key with a proxy server and a list of items.
	/// </summary>
	internal class ServerSlot
	{
		public ArrayList Items = new ArrayList();
		public long Key;
		public Bratetia.Data.ProxyServer Proxy;
		public ServerSlot(long key)
		{
			this.Key = key;
		}
	}
}
