/*
 * Hands out socket, client, data-channel and server objects. The first three simply forward to
 * each type's Create method. Servers are cached per port in a shared dictionary, so callers asking
 * for the same port get the same listening Server until it is closed.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public static class AsyncSocketsFactory
    {
        #region Constants

        #endregion

        #region Private fields
        private static readonly object locker = new object();
        /// <summary>
        /// Keyed by port number. Entries are replaced, never removed, so a closed server stays here
        /// until the next GetServer call for its port swaps it out.
        /// </summary>
        private static readonly Dictionary<int, IServer> servers = new Dictionary<int, IServer>();
        #endregion

        #region Public methods

        public static IAsyncSocket GetAsyncSocket()
        {
            return AsyncSocket.Create();
        }

        public static IClient GetClient(int port)
        {
            return Client.Create(port);
        }

        public static IClient GetClient(string ipString, int port)
        {
            return Client.Create(ipString, port);
        }

        public static IDataChannel GetDataChannel(IAsyncSocket socket)
        {
            return DataChannel.Create(socket);
        }

        #region Server

        public static IServer GetServer(int port)
        {
            IServer server;

            // Lock so no other threads race and use the same server
            lock (locker)
            {
                // Create the server if not exists or was closed
                if (!servers.TryGetValue(port, out server) || ((Server)server).Closed)
                {
                    server = Server.Create(port);
                    servers[port] = server;
                }
            }
            return server;
        }
        #endregion
        #endregion
    }
}
