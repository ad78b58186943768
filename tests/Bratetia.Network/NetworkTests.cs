/*
 * Tests of Download and UrlRequestEx against LocalServer, an HttpListener on a free loopback port
 * that serves one fixed body from a background thread. The server can fail a set number of first
 * requests with 503, drop later ones after their headers, omit the content length and demand Basic
 * authentication. These options let the tests drive plain and resumable downloads through retries.
 * The tests then check the final file, the temporary _tmp file and the progress events. readlink
 * over /proc/self/fd detects any handle still open on the temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Bratetia.Network;
using Xunit;

namespace Tests.NetworkTests
{
    /// <summary>A small HTTP server on 127.0.0.1 that answers GET with a fixed body, with its length or chunked,
    /// after answering the first requests it is told with 503 and dropping the next ones it is told after the headers.</summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly byte[] body;
        private readonly string basicAuth;
        private readonly bool sendLength;
        /// <summary>
        /// Counts of requests still to fail with 503 and still to drop. Only the server thread
        /// decrements them: unavailable on every GET, dropped on every GET that passes
        /// authentication.
        /// </summary>
        private int unavailable;
        private int dropped;
        public readonly string Url;

        public LocalServer(byte[] body, string basicAuth = null, bool sendLength = true, int unavailable = 0, int dropped = 0)
        {
            this.body = body;
            this.basicAuth = basicAuth;
            this.sendLength = sendLength;
            this.unavailable = unavailable;
            this.dropped = dropped;
            // Binding port 0 lets the system pick a free port, which is released and then used in
            // the HttpListener prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, and returning here ends the
                // thread.
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                if (ctx.Request.HttpMethod != "GET")
                    ctx.Response.StatusCode = 405;
                else if (unavailable-- > 0)
                    ctx.Response.StatusCode = 503;
                else if (basicAuth != null && ctx.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(basicAuth)))
                {
                    ctx.Response.StatusCode = 401;
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"pruebas\"");
                }
                else
                {
                    // Length or chunked mode is chosen before the drop check. A dropped answer is
                    // therefore aborted after that choice but before any body byte is written.
                    if (sendLength)
                        ctx.Response.ContentLength64 = body.Length;
                    else
                        ctx.Response.SendChunked = true;
                    if (dropped-- > 0)
                    {
                        // Abort ends the connection instead of closing the response, and continue
                        // skips Close for this context.
                        ctx.Response.Abort();
                        continue;
                    }
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext fail, which ends Serve.
            listener.Close();
        }
    }

    public class NetworkTests
    {
        /// <summary>
        /// readlink returns the length of the link target without a terminating zero, or −1 on
        /// failure. With /proc/self/fd it ties the resumable test to Linux.
        /// </summary>
        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buf, int size);

        [Fact]
        public void FileIsDownloadedFromLocalServer()
        {
            byte[] body = new byte[5000];
            new Random(7).NextBytes(body);
            // A unique name under the temp folder keeps runs apart. The test also checks that the
            // same name with _tmp appended is gone at the end.
            string file = Path.Combine(Path.GetTempPath(), "descarga-" + Guid.NewGuid().ToString("N") + ".bin");
            using (LocalServer server = new LocalServer(body))
            {
                Download download = new Download(server.Url + "capas/mapa.bin", file);
                List<DownLoadFileEventArgs> events = new List<DownLoadFileEventArgs>();
                download.OnDownloadProgress += (s, e) => events.Add(e);
                try
                {
                    Assert.True(download.DownloadFile());
                    Assert.Equal(body, File.ReadAllBytes(file));
                    Assert.False(File.Exists(file + "_tmp"));
                    // The first event must be Initialize and the last End. End carries the last
                    // URL segment as file name and 5000 as both file size and bytes downloaded.
                    Assert.Equal(DownloadStatus.Initialize, events[0].Status);
                    DownLoadFileEventArgs end = events[events.Count - 1];
                    Assert.Equal(DownloadStatus.End, end.Status);
                    Assert.Equal("mapa.bin", end.Filename);
                    Assert.Equal(5000, end.FileSize);
                    Assert.Equal(5000, end.BytesDownload);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedDownloadsLeaveTheServerFreeForTheNextOne(bool resumable)
        {
            Func<Download, bool> run = d => resumable ? d.ResumableDownload(1) : d.DownloadFile();
            byte[] body = new byte[5000];
            new Random(5).NextBytes(body);
            string file = Path.Combine(Path.GetTempPath(), "descarga-" + Guid.NewGuid().ToString("N") + ".bin");
            using (LocalServer server = new LocalServer(body))
            {
                // A target folder that doesn't exist makes the download fail once the server has answered.
                for (int i = 0; i < 2; i++)
                {
                    string missing = Path.Combine(Path.GetTempPath(), "no-existe-" + Guid.NewGuid().ToString("N"), "mapa.bin");
                    Assert.Throws<DirectoryNotFoundException>(() => run(new Download(server.Url + "capas/mapa.bin", missing)));
                }
                try
                {
                    Assert.True(run(new Download(server.Url + "capas/mapa.bin", file)));
                    Assert.Equal(body, File.ReadAllBytes(file));
                }
                finally
                {
                    File.Delete(file);
                    File.Delete(file + "_tmp");
                }
            }
        }

        // A file under the root; a server that fails the first attempt; a file sent without its length;
        // a server that drops the first answer before its body.
        [Theory]
        [InlineData("mapa.bin", 0, true)]
        [InlineData("capas/mapa.bin", 1, true)]
        [InlineData("capas/mapa.bin", 0, false)]
        [InlineData("capas/mapa.bin", 0, true, 1)]
        public void ResumableDownloadReplacesTheTargetWithTheWholeFile(string path, int unavailable, bool sendLength, int dropped = 0)
        {
            byte[] body = new byte[5000];
            new Random(13).NextBytes(body);
            string file = Path.Combine(Path.GetTempPath(), "descarga-" + Guid.NewGuid().ToString("N") + ".bin");
            // The target already holds other text, so equal bytes afterwards show it was replaced,
            // not appended to.
            File.WriteAllText(file, "version anterior");
            using (LocalServer server = new LocalServer(body, sendLength: sendLength, unavailable: unavailable, dropped: dropped))
            {
                Download download = new Download(server.Url + path, file);
                // Each attempt starts with no writer of an earlier attempt left open on the temp file.
                bool leftOpen = false;
                byte[] link = new byte[4096];
                // The scan runs on every event but only counts while the status is Initialize.
                // Math.Max turns readlink's −1 into length 0, so an unreadable entry gives an
                // empty string that cannot match.
                download.OnDownloadProgress += (s, e) =>
                {
                    foreach (string fd in Directory.GetFileSystemEntries("/proc/self/fd"))
                        leftOpen |= e.Status == DownloadStatus.Initialize && Encoding.UTF8.GetString(link, 0, Math.Max(0, readlink(fd, link, link.Length))).StartsWith(file + "_tmp");
                };
                try
                {
                    Assert.True(download.ResumableDownload());
                    Assert.Equal(body, File.ReadAllBytes(file));
                    Assert.False(File.Exists(file + "_tmp"));
                    Assert.False(leftOpen);
                }
                finally
                {
                    File.Delete(file);
                    File.Delete(file + "_tmp");
                }
            }
        }

        [Fact]
        public void UrlRequestAuthenticatesWithTheGivenCredentials()
        {
            using (LocalServer server = new LocalServer(Encoding.UTF8.GetBytes("hola"), "ana:s3creta"))
            {
                int asked = 0;
                // The callback counts its calls: the server demands credentials, and the request
                // must ask for them exactly once.
                using (UrlRequestEx request = new UrlRequestEx(server.Url + "datos?capa=1", "GET", 5000, () => { asked++; return new NetworkCredential("ana", "s3creta"); }))
                using (StreamReader reader = new StreamReader(request.GetResponseStream()))
                {
                    Assert.Equal("hola", reader.ReadToEnd());
                }
                Assert.Equal(1, asked);
                // After the successful request, the user name given by the callback is reported
                // for that URL.
                Assert.Equal("ana", UrlRequestEx.GetAuthenticatedUser(server.Url + "datos?capa=1"));
            }
        }

        [Fact]
        public void CredentialsAreSentWhenTheServerNameIsResolvedFirst()
        {
            using (LocalServer server = new LocalServer(Encoding.UTF8.GetBytes("hola"), "eva:clave2"))
            {
                // The URL names the host localhost while the listener's prefix uses 127.0.0.1.
                // Name resolution before the request is switched on for that URL, and the body
                // must come back with the credentials accepted.
                string url = server.Url.Replace("127.0.0.1", "localhost") + "datos";
                UrlRequestEx.SetDefaultPreviousNameResolution(url, true);
                using (UrlRequestEx request = new UrlRequestEx(url, "GET", 5000, () => new NetworkCredential("eva", "clave2")))
                using (StreamReader reader = new StreamReader(request.GetResponseStream()))
                {
                    Assert.Equal("hola", reader.ReadToEnd());
                }
            }
        }
    }
}
