/*
 * Fetches binary geometry from several tile URLs at once and merges it into one dictionary keyed
 * by geometry ID. SendAllUrls sets a shared counter to the tile count, starts one asynchronous
 * GetRequest per tile, and blocks on an auto-reset event. Each GetRequest decrements the counter
 * once on every path, and the call that brings it to zero sets the event. Additions to the shared
 * dictionary happen under a lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZenlaVo.Common.IO;
using ZenlaVo.Common.Types;
using System.Xml;
using System.Threading;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Net;

namespace ZenlaVo.Common.Vector.StdRemoteKmlSource
{
    class SendAndReceive
    {
        /// <summary>
        /// Counts the requests still outstanding in the current batch. Once requests are running,
        /// it changes only through Interlocked.
        /// </summary>
        long conThread;
        readonly IHttpWebRequestFactory WebFactory;
        readonly object lockThis = new object();
        readonly AutoResetEvent autoEvent = new AutoResetEvent(false);

        public SendAndReceive(IHttpWebRequestFactory factory)
        {
            WebFactory = factory;
        }

        public Dictionary<long, IGeometryEntity> SendAllUrls(TileData[] tiles)
        {
            Dictionary<long, IGeometryEntity> features = new Dictionary<long, IGeometryEntity>();
            Action<string, Dictionary<long, IGeometryEntity>> wsRequest = GetRequest; 

            // The counter is set before any request starts, so an early finisher can't reach zero
            // too soon. With 3 tiles, the third request to finish takes it from 1 to 0 and sets
            // the event.
            conThread = tiles.Length;
            // With no tiles, nothing would ever set the event, so the empty result is returned at
            // once.
            if (conThread == 0)
                return features;

            foreach (TileData tile in tiles)
                wsRequest.BeginInvoke(tile.Url, features, null,null);

            autoEvent.WaitOne();
            return features;
        }

        public void GetRequest(string url, Dictionary<long, IGeometryEntity> features)
        {
            IWebRequest wrq;
            try
            {
                wrq = WebFactory.Create(url);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                wrq = null;
            }
            if (wrq == null)
            {
                // Without this decrement, the waiting caller would block forever when a request
                // can't be created.
                if (Interlocked.Decrement(ref conThread) == 0)
                    autoEvent.Set();
                return;
            }

            if (wrq != null)
            {
                try
                {
                    byte[] data = wrq.GetBytes();
                    // Returning here still runs the finally block below, so the counter is still
                    // decremented.
                    if (data == null) return;

                    string sData = Encoding.UTF8.GetString(data);
                    if (string.IsNullOrEmpty(sData)) return;

                    // The body is UTF-8 text that carries Base64. Invalid Base64 throws, and the
                    // outer catch logs it.
                    data = Convert.FromBase64String(sData);
                    List<IGeometryEntity> geometries;
                    try
                    {
                        geometries = BinaryGeometrySerializer.Read(data);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message, ex);
                    }

                    if(geometries!=null)
                    {
                        lock (lockThis)
                        {
                            foreach (IGeometryEntity geometry in geometries)
                            {
                                // A geometry ID that appears in several tiles keeps whichever copy
                                // was added first, and that depends on the order in which requests
                                // complete.
                                if (!features.ContainsKey(geometry.ID))
                                    features.Add(geometry.ID, geometry);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex);
                }
                finally
                {
                    if (Interlocked.Decrement(ref conThread) == 0)
                        autoEvent.Set();
                }
            }
        }

        public XmlDocument GetXmlRequest(string url)
        {
            IWebRequest wrq = WebFactory.Create(url);

            if (wrq != null)
            {
                try
                {
                    var xml = new XmlDocument();
                    // With no resolver, external DTDs and entities that the document references
                    // are not fetched.
                    xml.XmlResolver = null;
                    xml.Load(wrq.GetStream());
                    return xml;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex); 
                }
                finally
                {
                    // This uses the same counter and event as GetRequest, so each call here counts
                    // as one completed request.
                    if (Interlocked.Decrement(ref conThread) == 0)
                        autoEvent.Set();
                }
            }
            // Null means no request was created or loading failed. An exception thrown by Create
            // itself is not caught here.
            return null;
        }
    }
}
