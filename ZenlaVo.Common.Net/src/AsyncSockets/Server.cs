/*
 * Listens for TCP connections on every local address of one port and keeps a data channel for each
 * accepted client. The constructor binds the socket and starts an accept. Each completed accept
 * wraps the socket in a data channel, stores it, raises ClientConnected, starts the channel
 * reading and then arms the next accept, so only one accept is pending at a time. Broadcast and
 * Close share one lock with the channel list, and Close sets the flag that AsyncSocketsFactory
 * checks before reusing a cached server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public class Server : IServer, IDisposable
    {
        #region Constructors

        private Server(int port)
        {
            this.asyncSocket = AsyncSocketsFactory.GetAsyncSocket();
            var endPoint = new IPEndPoint(IPAddress.Any, port);
            this.asyncSocket.Socket.Bind(endPoint);
            this.ListenForConnections();
        }

        #endregion

        #region Constants

        /// <summary>
        /// Queue length passed to Listen for connections the accept loop has not yet taken.
        /// </summary>
        private const int DEFAULT_BACKLOG = 100;
        #endregion

        #region Private fields

        private readonly IAsyncSocket asyncSocket;
        private readonly List<IDataChannel> dataChannels = new List<IDataChannel>();
        private readonly object locker = new object();
        #endregion

        #region Internal properties

        internal bool Closed { get; private set; }
        #endregion

        #region Events
        
        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check even when there are no
        /// subscribers.
        /// </summary>
        public event ClientConnectedEventHandler ClientConnected = delegate { };
        #endregion

        #region Private methods

        private void ListenForConnections()
        {
            this.asyncSocket.Socket.Listen(DEFAULT_BACKLOG);
            this.asyncSocket.Socket.BeginAccept(this.OnNewConnection, null);
        }

        private void OnNewConnection(IAsyncResult result)
        {
            IDataChannel dataChannel;
            try
            {
                var socket = this.asyncSocket.EndAccept(result);
                dataChannel = AsyncSocketsFactory.GetDataChannel(socket);
            }
            catch (ObjectDisposedException)
            {
                // The listening socket was closed, so the loop stops here without arming another
                // accept.
                return;
            }
            lock (this.locker)
            {
                this.dataChannels.Add(dataChannel);
            }
            this.OnClientConnected(new ClientConnectedEventArgs(dataChannel));
            dataChannel.WaitForData();
            // The accept is re-armed only after the handler has run, so a slow ClientConnected
            // subscriber delays the next client.
            this.ListenForConnections();
        }
        #endregion

        #region Internal methods

        internal static Server Create(int port)
        {
            return new Server(port);
        }

        #endregion

        #region Public methods

        public void Broadcast(string message)
        {
            lock (this.locker)
            {
                // Disconnected channels are dropped first so the send loop only touches live ones.
                // A send that still fails with a socket or disposed error is ignored, and the
                // other clients still get the message.
                this.dataChannels.RemoveAll(dc => !dc.Connected);

                this.dataChannels.ForEach(dc =>
                {
                    try
                    {
                        dc.Send(message);
                    }
                    catch (SocketException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                });
            }
        }

        public void Close()
        {
            lock (this.locker)
            {
                if (this.asyncSocket != null)
                {
                    this.asyncSocket.Close();
                }
                this.Closed = true;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }
        
        #endregion

        #region Protected methods

        private void OnClientConnected(ClientConnectedEventArgs e)
        {
            this.ClientConnected(this, e);
        }
        #endregion
    }
}
