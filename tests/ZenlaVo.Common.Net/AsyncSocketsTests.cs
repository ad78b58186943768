/*
 * Runs AsyncSockets servers on free loopback ports and talks to them with a plain TcpClient. The
 * first test writes two <EOF>-terminated messages in one write and expects each delivered
 * separately, in order. The second closes a port's server, gets a new one for the same port and
 * checks a client can connect.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZenlaVo.Common.Net.AsyncSockets;

namespace Tests.Net
{
    public class AsyncSocketsTests
    {
        /// <summary>
        /// Binding port 0 lets the system pick a free port; it is released on Stop and only its
        /// number is returned.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void TwoMessagesArrivingTogetherAreBothDelivered()
        {
            int port = FreePort();
            IServer server = AsyncSocketsFactory.GetServer(port);
            var messages = new List<string>();
            var received = new ManualResetEvent(false);
            // DataReceived fires off the test thread, so the list is locked and the event is set
            // once the second message is in.
            server.ClientConnected += (s, e) => e.DataChannel.DataReceived += (c, d) =>
            {
                lock (messages)
                {
                    messages.Add(d.Data);
                    if (messages.Count == 2)
                        received.Set();
                }
            };
            using (var client = new TcpClient("127.0.0.1", port))
            {
                byte[] bytes = Encoding.UTF8.GetBytes("uno<EOF>dos<EOF>");
                client.GetStream().Write(bytes, 0, bytes.Length);
                // Waits at most 5 seconds; a timeout is not asserted here but shows up below as
                // missing messages.
                received.WaitOne(5000);
            }
            server.Close();

            lock (messages)
                Assert.Equal(new[] { "uno", "dos" }, messages);
        }

        [Fact]
        public void ServerOfAPortIsOpenedAgainAfterItWasClosed()
        {
            int port = FreePort();
            AsyncSocketsFactory.GetServer(port).Close();
            // The server for the same port is asked for again after Close and must accept
            // connections.
            IServer server = AsyncSocketsFactory.GetServer(port);
            var connected = new ManualResetEvent(false);
            server.ClientConnected += (s, e) => connected.Set();
            using (var client = new TcpClient("127.0.0.1", port))
                Assert.True(connected.WaitOne(5000));
            server.Close();
        }
    }
}
