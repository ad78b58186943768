/*
 * Produces HTTP request wrappers and adds two things to the base factory: a minimum per-host
 * connection count and the HTTP cache policy. Each Create checks that creation is allowed, builds
 * the request, and raises its ServicePoint connection limit to Sockets. Settings pass through the
 * base class first and then through Sockets, both when applying them and when reading them back.
 */
using System;
using System.Net;
using System.Net.Cache;
using ZenlaVo.Common.Types.Net;
namespace ZenlaVo.Common.Net
{
    public class StdHttpWebRequestFactory : StdWebRequestFactory, IHttpWebRequestFactory, Settings.IConfigurable<HttpWebRequestPreferences>
    {
        private int sockets;

        #region Constructors

        public StdHttpWebRequestFactory(IProxyFactory proxyFactory)
            : base(proxyFactory)
        {
            // Setting CachePolicy here writes the process-wide HttpWebRequest.DefaultCachePolicy,
            // so constructing a factory resets it for every later HttpWebRequest.
            Sockets = 5;
            CachePolicy = GetDefaultCachePolicy();
        }
        #endregion

        #region Constants

        private const HttpRequestCacheLevel DEFAULT_CACHEPOLICY = HttpRequestCacheLevel.Default;

        #endregion

        #region Private methods
        
        private static HttpRequestCachePolicy GetDefaultCachePolicy()
        {
            return new HttpRequestCachePolicy(HttpRequestCacheLevel.Default);
        }

        private static void CheckSockets(int sockets)
        {
            CheckValueIsPositive(sockets, "sockets", "El número de sockets debe ser mayor que 0.");
        }

        /// <summary>
        /// The limit is only raised, never lowered. Example: with Sockets set to 5, a service point
        /// at 2 becomes 5 and one at 10 stays 10. Requests to the same host share the ServicePoint,
        /// so the change reaches them too.
        /// </summary>
        private void InitializeHttpWebRequest(StdHttpWebRequest webRequest)
        {
            HttpWebRequest innerWebRequest = webRequest.Request as HttpWebRequest;
            if (innerWebRequest.ServicePoint.ConnectionLimit < Sockets) {
                innerWebRequest.ServicePoint.ConnectionLimit = Sockets;
            }
        }
        #endregion
        #region Overrides

        /// <summary>
        /// Only the connection limit is applied here; timeout, retries, credentials and the gzip
        /// header are added when the request comes through the base Create(string).
        /// </summary>
        public override IWebRequest Create(Uri requestUri)
        {
            CheckAllowCreate();
            StdHttpWebRequest webRequest = StdHttpWebRequest.Create(requestUri);
            InitializeHttpWebRequest(webRequest);
            return webRequest;
        }

        public override RequestCachePolicy CachePolicy
        {
            get
            {
                return HttpWebRequest.DefaultCachePolicy;
            }
            set
            {
                CheckRequestCachePolicy(value);
                HttpWebRequest.DefaultCachePolicy = value;
            }
        }
        #endregion

        #region Properties

        public int Sockets
        {
            get
            {
                return sockets;
            }
            set
            {
                CheckSockets(value);
                sockets = value;
            }
        }
        #endregion

        #region IConfigurable<HttpWebRequestPreferences> Members

        public void SetSettings(HttpWebRequestPreferences settings)
        {
            base.SetSettings(settings);
            // If the Sockets setter rejects the value, the base settings have already been
            // applied.
            Sockets = settings.Sockets;
        }

        /// <summary>
        /// The new modifier hides the base GetSettings(), so a call made through a
        /// StdWebRequestFactory reference runs the base method instead.
        /// </summary>
        public new HttpWebRequestPreferences GetSettings()
        {
            HttpWebRequestPreferences settings = new HttpWebRequestPreferences();
            GetSettings(settings);
            return settings;
        }

        public void GetSettings(HttpWebRequestPreferences settings)
        {
            base.GetSettings(settings);
            settings.Sockets = Sockets;
        }        
        #endregion
    }
}
