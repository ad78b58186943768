/*
 * An HTTP request wrapper that builds its inner request with WebRequest.Create and returns the
 * response body stream through base-class helpers.
 */
using System;
using System.IO;
using System.Net;

namespace ZenlaVo.Common.Net
{
    public class StdHttpWebRequest : StdWebRequest
    {
        private StdHttpWebRequest(Uri requestUri) {
            // For a scheme other than HTTP, WebRequest.Create returns a different WebRequest type,
            // and the as cast then leaves Request null.
            Request = WebRequest.Create(requestUri) as HttpWebRequest;
        }

        internal static StdHttpWebRequest Create(Uri requestUri)
        {
            return new StdHttpWebRequest(requestUri);
        }

        public override Stream GetStream() {
            HttpWebResponse response = GetResponse() as HttpWebResponse;

		    return GetResponseStream(response); 
        }
    }
}
