/*
 * Carries text messages over a connected socket and marks the end of each one with a fixed marker.
 * Send writes the message and its marker synchronously. WaitForData starts an asynchronous receive
 * whose callback decodes the bytes, raises DataReceived for every complete message and then starts
 * the next receive, so one call keeps the channel listening until the peer closes or the socket
 * fails. Text that arrives before its marker is held between reads in the data field.
 */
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
            // Interlocked keeps ids unique across threads; the first channel created in the
            // process gets 1 and the next gets 2.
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

        /// <summary>
        /// The decoder keeps state, so the leading bytes of a UTF-8 character split across two
        /// reads are held back and completed on the next read.
        /// </summary>
        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        #endregion

        #region Events
        
        /// <summary>
        /// Because of the empty delegate, raising the event needs no null check, even when nothing
        /// has subscribed.
        /// </summary>
        public event DataReceivedEventHandler DataReceived = delegate { };

        #endregion

        #region Private methods

        /// <summary>
        /// Appends new text to the carried-over text and raises DataReceived once for each complete
        /// message, in order. Example: carry-over "" plus "ab&lt;EOF&gt;cd" raises "ab" and keeps
        /// "cd"; a later "e&lt;EOF&gt;" raises "cde" and leaves the carry-over empty.
        /// </summary>
        private void CheckResponse(string response)
        {
            this.data += response;
            int indexOfEof = this.data.IndexOf(EOF);
            while (indexOfEof >= 0)
            {
                string message = this.data.Substring(0, indexOfEof);
                this.data = this.data.Substring(indexOfEof + EOF.Length);
                OnDataReceived(new DataReceivedEventArgs(message));
                indexOfEof = this.data.IndexOf(EOF);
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
            // When Connected is false, or when either caught exception occurs, no new receive is
            // started and the loop ends quietly.
            try
            {
                if (this.Connected)
                {
                    int length = this.asyncSocket.Socket.EndReceive(asyncResult);
                    // Zero bytes means the peer has closed its side; returning without calling
                    // WaitForData ends the receive loop.
                    if (length == 0)
                    {
                        return;
                    }
                    char[] chars = new char[this.decoder.GetCharCount(dataBuffer, 0, length)];
                    int charCount = this.decoder.GetChars(dataBuffer, 0, length, chars, 0);
                    string response = new string(chars, 0, charCount);
                    CheckResponse(response);
                    // The next receive starts only after this chunk is handled, which keeps events
                    // in arrival order.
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
            // ConvertAll returns a new zero-filled array of the same length, so the receive below
            // writes into fresh memory.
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
