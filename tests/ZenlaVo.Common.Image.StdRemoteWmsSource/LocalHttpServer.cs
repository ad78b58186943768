/*
 * Provides a minimal HTTP server for tests. The constructor picks a free loopback port, starts an
 * HttpListener on it and passes each request's URL to a caller-supplied handler on a background
 * thread. The handler returns a content type and body, or null for a 404, and every URL is
 * recorded in Requests. Static helpers build text and solid-colour PNG answers and read the centre
 * pixel of returned image bytes. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.RasterSources
{
    /// <summary>An HTTP server on 127.0.0.1 (a free port) answering each request with what the handler gives.</summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The server thread appends to this under a lock.
        /// </summary>
        public readonly List<Uri> Requests = new List<Uri>();
        public readonly string BaseUrl;

        public LocalHttpServer(Func<Uri, Tuple<string, byte[]>> handler)
        {
            // Binding to port 0 lets the OS choose a free port. The probe is then stopped so
            // HttpListener can use that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash, and callers append their paths to this.
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed, and that ends the thread.
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    lock (Requests) Requests.Add(context.Request.Url);
                    // The handler runs on the server thread, one request at a time.
                    var answer = handler(context.Request.Url);
                    if (answer == null)
                        context.Response.StatusCode = 404;
                    else
                    {
                        context.Response.ContentType = answer.Item1;
                        // The content length is set before the body is written.
                        context.Response.ContentLength64 = answer.Item2.Length;
                        context.Response.OutputStream.Write(answer.Item2, 0, answer.Item2.Length);
                    }
                    // Closing the response completes it, including the 404 case with no body.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public static Tuple<string, byte[]> Text(string contentType, string text)
        {
            return Tuple.Create(contentType, System.Text.Encoding.UTF8.GetBytes(text));
        }

        public static Tuple<string, byte[]> Png(int width, int height, Color color)
        {
            using (var bmp = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(color);
                bmp.Save(ms, ImageFormat.Png);
                return Tuple.Create("image/png", ms.ToArray());
            }
        }

        public static Color CentreColor(object imageData)
        {
            // imageData must be the bytes of an encoded image. The centre pixel is taken at
            // integer halves; for example, a 64x48 image is sampled at (32,24).
            using (var bmp = new Bitmap(new MemoryStream((byte[])imageData)))
                return bmp.GetPixel(bmp.Width / 2, bmp.Height / 2);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
