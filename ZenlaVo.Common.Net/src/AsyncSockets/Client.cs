/*
 * Connects over TCP to a fixed IPv4 endpoint and returns a data channel that is already waiting
 * for incoming data. The endpoint is parsed once, at construction. Each Connect call gets a fresh
 * socket from AsyncSocketsFactory, connects it synchronously and wraps it.
 */
using System.Net;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public class Client : IClient
    {
        #region Constants

        public const string LOCALHOST_IP_ADDRESS = "127.0.0.1";
        #endregion

        #region Private fields

        private readonly IPEndPoint ipEndPoint;
        #endregion

        #region Constructors

        /// <summary>
        /// IPAddress.Parse throws FormatException for text that is not an IP address, and
        /// IPEndPoint rejects ports outside 0 to 65535, so a bad endpoint fails when the client is
        /// created rather than on Connect.
        /// </summary>
        private Client(string ipString, int port)
        {
            IPAddress ipAddress = IPAddress.Parse(ipString);
            this.ipEndPoint = new IPEndPoint(ipAddress, port);
        }
        #endregion

        #region Internal methods

        internal static IClient Create(int port)
        {
            return Create(LOCALHOST_IP_ADDRESS, port);
        }

        internal static IClient Create(string ipString, int port)
        {
            return new Client(ipString, port);
        }

        #endregion

        #region Public methods

        public IDataChannel Connect()
        {
            IAsyncSocket asyncSocket = AsyncSocketsFactory.GetAsyncSocket();
            asyncSocket.Socket.Connect(this.ipEndPoint);
            return GetDataChannel(asyncSocket);
        }

        #endregion


        #region Private methods

        private static IDataChannel GetDataChannel(IAsyncSocket asyncSocket)
        {
            IDataChannel dataChannel = AsyncSocketsFactory.GetDataChannel(asyncSocket);
            // Starting the receive here means callers do not call WaitForData themselves after
            // Connect.
            dataChannel.WaitForData();
            return dataChannel;
        }
        #endregion
    }
}
