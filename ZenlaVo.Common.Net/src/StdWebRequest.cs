/*
 * Base for web requests that wrap a WebRequest built by a subclass or factory and read the reply
 * as a response object, a byte array, a string or a stream. GetResponse drives the request,
 * retrying timeouts up to Retries times and answering one proxy authentication challenge by
 * building a fresh request through Factory. GetBytes and GetResponseStream unwrap the body when
 * the response declares the factory's gzip encoding. SetRequestStream must run before GetResponse
 * when posting a body.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Net;

namespace ZenlaVo.Common.Net
{
    public abstract class StdWebRequest : IWebRequest
    {
        public WebRequest Request
        {
            get;
            protected set;
        }

        public IWebRequestFactory Factory
        {
            get;
            set;
        }

        /// <summary>
        /// Loops until a response arrives. A timeout with retries left repeats the same request, so
        /// Retries = 2 allows three attempts in all. A 407 response is answered once; a second 407
        /// or any other error is rethrown.
        /// </summary>
        public WebResponse GetResponse() {
            WebResponse response = null;
            WebRequest webRequest = Request;
            int retries = 0; // initial request
            bool proxyAuthenticated = false;

            do {
                try {
                    response = webRequest.GetResponse(); // may throw an exception
                } catch (WebException ex) {
                    if ((ex.Status == WebExceptionStatus.Timeout) && (retries < Retries))
                    {
                        retries = retries + 1; // retry
                    }
                    else if (ex.Status == WebExceptionStatus.ProtocolError )
                    {
                        if (!proxyAuthenticated && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            proxyAuthenticated = true;
                            // Made from the address text, so the factory sets its timeout, credentials and gzip header.
                            webRequest = (Factory.Create(Request.RequestUri.AbsoluteUri) as StdWebRequest).Request;
                            Authenticate(ex.Response, webRequest);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (response == null); // response is null after a retried timeout or a proxy authentication

            Request = webRequest; // in case a proxy authentication is required

            return response;
        }

        /// <summary>
        /// Builds the Proxy-Authorization header from the challenge in the 407 response. It uses
        /// the original request's credentials, or the process's default network credentials if
        /// there are none. If no registered module can answer, the header is set to null.
        /// </summary>
        private void Authenticate(WebResponse response, WebRequest webRequest)
        {
            string proxyChallenge = response.Headers[HttpResponseHeader.ProxyAuthenticate];
            ICredentials c = Request.Credentials ?? CredentialCache.DefaultNetworkCredentials;
            Authorization auth = AuthenticationManager.Authenticate(proxyChallenge, Request, c);
            string proxyResponse = auth == null ? null : auth.Message;

            webRequest.Headers.Set(HttpRequestHeader.ProxyAuthorization, proxyResponse);
        }

        public Stream GetResponseStream(WebResponse response) {
            Stream myStream = response.GetResponseStream();

            return response.Headers[HttpResponseHeader.ContentEncoding] == StdWebRequestFactory.GZIP_ENCODING ?
                new GZipStream(myStream, CompressionMode.Decompress) : myStream;
        }

        public byte[] GetBytes()
        {
            using (var response = GetResponse()) {
                long contentLength = response.ContentLength;
                // A length of zero or below, including the -1 that WebResponse reports for an
                // unknown length, gives an empty array without reading the body.
                if (contentLength < 1) {
                    return new byte[0];
                }

                using (var responseStream = GetResponseStream(response)) {
                        // With gzip the declared length counts compressed bytes, so the body is
                        // read to its end instead of by length.
                        if (responseStream is GZipStream) {
                        return ReadGzip(responseStream as GZipStream);
                    }
                    const int BUFF_SIZE = Int16.MaxValue;
                    using (var data = new MemoryStream())
                    {
                        // The buffer holds at most 32767 bytes. A length of 70000 is read in
                        // chunks of up to 32767, 32767 and 4466, stopping early if the stream
                        // ends.
                        byte[] buffer = new byte[(int)Math.Min(contentLength, BUFF_SIZE)];
                        long remaining = contentLength;
                        int count = 0;
                        do
                        {
                            int lastContentLengh = (int)Math.Min(remaining, buffer.Length);
                            count = responseStream.Read(buffer, 0, lastContentLengh);
                            data.Write(buffer, 0, count);
                            remaining -= count;
                        } while (count > 0 && remaining > 0);
                        return data.ToArray();
                    }
                }   
            }            
        }

        /// <summary>
        /// Reads the decompressed stream in 4096-byte chunks. Any exception ends the read, and the
        /// bytes gathered so far are returned.
        /// </summary>
        private static byte[] ReadGzip(GZipStream streamGZip)
        {
            Stream streamData = new MemoryStream(); ;
            int totalData = 0;
            byte[] incomingBytes;
            try
            {
                byte[] gzipBuffer = new byte[4096];
                int bytesRead;
                while ((bytesRead = streamGZip.Read(gzipBuffer, 0, gzipBuffer.Length)) != 0)
                {
                    streamData.Write(gzipBuffer, 0, bytesRead);
                    totalData += bytesRead;
                }
            }
            catch (Exception)
            {
            }

            incomingBytes = new byte[totalData];
            streamData.Position = 0;
            streamData.Read(incomingBytes, 0, incomingBytes.Length);
            return incomingBytes;
        }      
        
        /// <summary>
        /// Reads the subclass's GetStream to its end with StreamReader's default encoding.
        /// </summary>
        public string GetString() {
            using (Stream stream = GetStream())
            using (StreamReader reader = new StreamReader(stream))
                return  reader.ReadToEnd();
        }  
        #region Properties

        /// <summary>
        /// Number of extra attempts GetResponse makes after timeouts; only this assembly can set
        /// it.
        /// </summary>
        public int Retries
        {
            get;
            internal set;
        }
        #endregion

        /// <summary>
        /// Turns the request into a POST with the given body. The body stream is written and closed
        /// here, so this call must come before GetResponse.
        /// </summary>
        public void SetRequestStream(byte[] requestData, string contentType)
        {
            Request.ContentLength = requestData.Length;
            Request.ContentType = contentType;
            Request.Method = WebRequestMethods.Http.Post;
            Stream requestStream = Request.GetRequestStream();
            requestStream.Write(requestData, 0, requestData.Length);
            requestStream.Close();
        }

        public abstract Stream GetStream();
    }
}
