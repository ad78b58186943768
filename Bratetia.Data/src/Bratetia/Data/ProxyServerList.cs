/*
 * An ArrayList for ProxyServer entries; only the internal AddProxyServer narrows what gets added.
 */
using System.Collections;

namespace Bratetia.Data
{
    public class ProxyServerList : ArrayList
    {
        public ProxyServerList()
        {
        }

        internal void AddProxyServer(ProxyServer proxyServer)
        {
            base.Add(proxyServer);
        }
    }
}
