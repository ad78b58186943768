/*
 * Wraps a System.Net.Sockets.Socket so the rest of the socket layer can create, accept on and
 * close it through IAsyncSocket. Create() builds an unconnected IPv4 TCP stream socket, and
 * EndAccept turns each completed asynchronous accept into a new wrapper around the accepted
 * socket. Close and Dispose both shut the connection down in both directions before releasing the
 * socket.
 */
using System;
using System.Net.Sockets;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public class AsyncSocket : IAsyncSocket, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Used by Create(); the defaults below give an IPv4, stream-oriented TCP socket that is
        /// not yet bound or connected.
        /// </summary>
        private AsyncSocket() : this(new Socket(DEFAULT_ADDRESSFAMILY, DEFAULT_SOCKETTYPE, DEFAULT_PROTOCOLTYPE))
        {
        }

        private AsyncSocket(Socket socket)
        {
            Socket = socket;
        }

        #endregion

        #region Constants

        private const AddressFamily DEFAULT_ADDRESSFAMILY = AddressFamily.InterNetwork;
        private const ProtocolType DEFAULT_PROTOCOLTYPE = ProtocolType.Tcp;
        private const SocketShutdown DEFAULT_SOCKETSHUTDOWN = SocketShutdown.Both;
        private const SocketType DEFAULT_SOCKETTYPE = SocketType.Stream;
        #endregion

        #region Internal menthods

        internal static AsyncSocket Create()
        {
            return new AsyncSocket();
        }

        #endregion

        #region Public methods

        public void Close()
        {
            // Shutdown runs before Close so data still moving in either direction is finished
            // before the socket is released.
            try
            {
                Socket.Shutdown(DEFAULT_SOCKETSHUTDOWN);
            }
            catch (SocketException)
            {
                // A socket that is not connected, such as a listening one, has nothing to shut down.
            }
            Socket.Close();
        }

        /// <summary>
        /// asyncResult must come from a BeginAccept on this listening socket; the returned wrapper
        /// owns the accepted connection, while this one keeps listening.
        /// </summary>
        public IAsyncSocket EndAccept(IAsyncResult asyncResult)
        {
            return Create(Socket.EndAccept(asyncResult));
        }

        #endregion

        #region Public properties

        public Socket Socket
        {
            get;
            private set;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }
        #endregion

        #region Private methods
        
        private static AsyncSocket Create(Socket socket)
        {
            return new AsyncSocket(socket);
        }
        #endregion
    }
}
