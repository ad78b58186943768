using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.Net.AsyncSockets
{
    public class DataChannel : IDataChannel, IDisposable
    {
        #region Constructors

        private DataChannel(IAsyncSocket socket)
        {
            this.asyncSocket = socket;
            this.Id = Interlocked.Increment(ref currentId);
        }
        #endregion

        #region Constants

        private const int DEFAULT_BUFFER_SIZE = 1024;
        
        private const string EOF = "<EOF>";
        #endregion

        #region Private fields

        private readonly IAsyncSocket asyncSocket;

        private static int currentId;

        private byte[] dataBuffer = new byte[DEFAULT_BUFFER_SIZE];

        private string data = string.Empty;
        #endregion

        #region Events
        
        public event DataReceivedEventHandler DataReceived = delegate { };

        #endregion

        #region Private methods

        private void CheckResponse(string response)
        {
            int indexOfEof = response.IndexOf(EOF);
            if (indexOfEof >= 0)
            {
                int lngthOfEof = response.Length - indexOfEof;
                this.data += response.Remove(indexOfEof, lngthOfEof);
                OnDataReceived(new DataReceivedEventArgs(this.data));
                this.data = string.Empty;
            }
            else
            {
                this.data += response;
            }
        }

        private static byte[] GetBytes(string message)
        {
            return Encoding.UTF8.GetBytes(string.Format("{0}{1}", message, EOF));
        }

        private static string GetResponse(byte[] buffer, int length)
        {
            return Encoding.UTF8.GetString(buffer, 0, length);
        }

        private void OnReceiveData(IAsyncResult asyncResult)
        {
            try
            {
                if (this.Connected)
                {
                    int length = this.asyncSocket.Socket.EndReceive(asyncResult);
                    string response = GetResponse(dataBuffer, length);
                    CheckResponse(response);
                    this.WaitForData();
                }
            }
            catch (ObjectDisposedException)
            {
                // Ignore the exception and return.
            }
            catch (SocketException)
            {
            }
        }

        #endregion

        #region Internal methods

        internal static IDataChannel Create(IAsyncSocket socket)
        {
            return new DataChannel(socket);
        }

        #endregion

        #region Public methods

        #region IDataChannel
        public void Close()
        {
            if (this.asyncSocket != null)
            {
                this.asyncSocket.Close();
            }
        }

        public bool Connected
        {
            get
            {
                return this.asyncSocket.Socket.Connected;
            }
        }

        public int Id
        {
            get;
            private set;
        }

        public void Send(string message)
        {
            byte[] bytes = GetBytes(message);
            this.asyncSocket.Socket.Send(bytes);
        }

        public void WaitForData()
        {
            this.dataBuffer = Array.ConvertAll<byte, byte>(this.dataBuffer, value => 0);

            this.asyncSocket.Socket.BeginReceive(this.dataBuffer
                                                 , 0
                                                 , this.dataBuffer.Length
                                                 , SocketFlags.None
                                                 , this.OnReceiveData
                                                 , null);
        } 
        #endregion

        public void Dispose()
        {
            this.Close();
        }
        #endregion

        #region Protected methods

        private void OnDataReceived(DataReceivedEventArgs e)
        {
            this.DataReceived(this, e);
        }
        #endregion
    }
}
