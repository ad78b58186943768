/*
 * Checks that StdHttpWebRequestFactory, sent through a proxy, repeats a request after a 407
 * challenge with its own settings. A thread plays the proxy on a loopback port. It answers the
 * first connection with 407 and a Basic challenge, the second with 200 and body ok, and records
 * each request head. The repeated request must still ask for gzip encoding.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZenlaVo.Common.Net;

namespace Tests.Net
{
    public class StdWebRequestTests
    {
        [Fact]
        public void ARequestSentAgainForProxyAuthenticationKeepsTheFactorySettings()
        {
            // A proxy that asks for authentication first and then answers.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var heads = new List<string>();
            var proxy = new Thread(() =>
            {
                // Each status serves one connection, since every reply says Connection: close.
                foreach (var status in new[] { "407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"", "200 OK" })
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string head = "", line;
                        // Header lines are read up to the blank line that ends them; any request
                        // body is left unread.
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                            head += line + "\n";
                        heads.Add(head);
                        var reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                        stream.Write(reply, 0, reply.Length);
                    }
            });
            proxy.Start();
            // The process-wide default proxy is saved and put back in finally, so this test leaves
            // it as it found it.
            IWebProxy systemProxy = WebRequest.DefaultWebProxy;
            try
            {
                var factory = new StdHttpWebRequestFactory(new StdWebProxyFactory(null));
                // The factory's proxy points at the local thread, so every request reaches it
                // whatever host the URL names.
                factory.Proxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);

                Assert.Equal("ok", factory.Create("http://mapas.example/capas").GetString());
                // Two heads mean exactly one repeat after the 407.
                Assert.Equal(2, heads.Count);
                // heads[1] is the repeated request, which must carry the factory's gzip header.
                Assert.Contains("Accept-Encoding: gzip", heads[1]);
            }
            finally
            {
                WebRequest.DefaultWebProxy = systemProxy;
                listener.Stop();
            }
        }
    }
}
