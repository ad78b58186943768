/*
 * Base factory for request wrappers that holds shared request options and process-wide web
 * defaults. Create(string) checks AllowCreate, parses the URI, lets the subclass build the request
 * in Create(Uri), and then applies the stored Timeout, Retries, credentials and gzip
 * Accept-Encoding header. CachePolicy and Proxy belong to no single instance: they read and write
 * the static WebRequest defaults, so they affect every request in the process. Settings are
 * applied and read back through the proxy factory, which must be a StdWebProxyFactory.
 */
using System;
using System.Net;
using System.Net.Cache;
using ZenlaVo.Common.Types.Net;

namespace ZenlaVo.Common.Net
{
    public abstract class StdWebRequestFactory : IWebRequestFactory, Settings.IConfigurable<WebRequestPreferences>
    {

        #region Constructors

        /// <summary>
        /// Timeout is in milliseconds, as WebRequest.Timeout expects, so new requests wait up to 10
        /// seconds by default.
        /// </summary>
        protected StdWebRequestFactory(IProxyFactory proxyFactory)
        {
            ProxyFactory = proxyFactory;
            AllowCreate = DEFAULT_ALLOW_CREATE;
            Retries = 0;
            Timeout = 10000;
            UseGZip = true;
        }

        #endregion

        #region Constants

        public const string GZIP_ENCODING = "gzip";

        private const bool DEFAULT_ALLOW_CREATE = true;

        #endregion

        #region Private fiels

        private int timeout;

        private int retries;
        
        #endregion

        #region Private methods

        private static void CheckTimeout(int timeout)
        {
            CheckValueIsNotNegative(timeout, "timeout", "El tiempo de espera no puede ser negativo.");
        }

        private static void CheckRetries(int retries)
        {
            CheckValueIsNotNegative(retries, "retries", "El número de reintentos no puede ser negativo.");
        }

        /// <summary>
        /// Zero passes this check, whereas CheckValueIsPositive below rejects it.
        /// </summary>
        protected static void CheckValueIsNotNegative(int value, string valueName, string message)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(valueName, value, message);
            }
        }

        protected static void CheckValueIsPositive(int value, string valueName, string message)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(valueName, value, message);
            }
        }

        protected static void CheckRequestCachePolicy(RequestCachePolicy requestCachePolicy)
        {
            CheckInstanceIsNotNull(requestCachePolicy, "requestCachePolicy");
        }

        private static void CheckWebProxy(IWebProxy webProxy)
        {
            CheckInstanceIsNotNull(webProxy, "webProxy");
        }

        private static void CheckInstanceIsNotNull(object instance, string objectName)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(objectName);
            }
        }

        /// <summary>
        /// Pushes the proxy part of the settings into the proxy factory and builds a proxy from it.
        /// The cast requires ProxyFactory to be a StdWebProxyFactory; any other IProxyFactory makes
        /// it throw InvalidCastException.
        /// </summary>
        private IWebProxy GetProxy(WebRequestPreferences settings)
        {
            ((StdWebProxyFactory)ProxyFactory).SetSettings(settings.Proxy);
            return ProxyFactory.Create();
        }

        /// <summary>
        /// Copies the factory's options onto a freshly built request: Factory and Retries go to the
        /// wrapper, while Timeout, PreAuthenticate and Credentials go to the inner WebRequest.
        /// </summary>
        private void InitializeWebRequest(StdWebRequest webRequest)
        {
            webRequest.Factory = this;
            webRequest.Retries = Retries;

            WebRequest innerWebRequest = webRequest.Request;
            innerWebRequest.Timeout = Timeout;
            innerWebRequest.PreAuthenticate = true;

            if (innerWebRequest.Credentials != Credentials)
            {
                innerWebRequest.Credentials = Credentials;
            }

            if (UseGZip)
            {
                innerWebRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, GZIP_ENCODING);
            }
        }

        /// <summary>
        /// Both Create(string) and the HTTP subclass's Create(Uri) call this, so turning
        /// AllowCreate off blocks either entry point with a plain Exception.
        /// </summary>
        protected void CheckAllowCreate()
        {
            if (!AllowCreate)
            {
                throw new Exception("Acceso a Internet denegado");
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Reads and writes the static WebRequest default, so a change applies to every later
        /// request in the process; null is rejected.
        /// </summary>
        public virtual RequestCachePolicy CachePolicy
        {
            get
            {
                return WebRequest.DefaultCachePolicy;
            }
            set
            {
                CheckRequestCachePolicy(value);
                WebRequest.DefaultCachePolicy = value;
            }
        }

        public ICredentials Credentials
        {
            get;
            set;
        }

        public IWebProxy GetSystemWebProxy()
        {
            return WebRequest.GetSystemWebProxy();
        }

        /// <summary>
        /// Has the same process-wide effect as CachePolicy, acting on WebRequest.DefaultWebProxy;
        /// null is rejected.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                return WebRequest.DefaultWebProxy;
            }
            set
            {
                CheckWebProxy(value);
                WebRequest.DefaultWebProxy = value;
            }
        }

        #endregion

        #region IWebRequestFactory Members

        public abstract IWebRequest Create(Uri requestUri);
        
        /// <summary>
        /// new Uri throws for null or malformed text. Create(Uri) must return a StdWebRequest,
        /// because otherwise the as cast hands null to InitializeWebRequest.
        /// </summary>
        public IWebRequest Create(string requestUriString)
        {
            CheckAllowCreate();
            Uri requestUri = new Uri(requestUriString);
            StdWebRequest myWebRequest = Create(requestUri) as StdWebRequest;
            InitializeWebRequest(myWebRequest);
            return myWebRequest;
        }

        public bool AllowCreate
        {
            get;
            set;
        }

        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                CheckTimeout(value);
                timeout = value;
            }
        }

        public int Retries
        {
            get
            {
                return retries;
            }
            set
            {
                CheckRetries(value);
                retries = value;
            }
        }

        public bool UseGZip
        {
            get;
            set;
        }

        private IProxyFactory ProxyFactory
        {
            get;
            set;
        }

        #endregion

        #region IConfigurable<WebRequestPreferences> Members

        /// <summary>
        /// The proxy is rebuilt and installed process-wide before the numeric values are checked,
        /// so a negative Retries or Timeout throws with the new proxy already in place.
        /// </summary>
        public void SetSettings(WebRequestPreferences settings)
        {
            Proxy = GetProxy(settings);
            Retries = settings.Retries;
            Timeout = settings.Timeout;
            UseGZip = settings.UseGZip;
        }

        public WebRequestPreferences GetSettings()
        {
            return null;
        }

        /// <summary>
        /// settings.Proxy must already be an object, because the proxy factory fills it in place
        /// rather than replacing it.
        /// </summary>
        public void GetSettings(WebRequestPreferences settings)
        {
            ((StdWebProxyFactory)ProxyFactory).GetSettings(settings.Proxy);
            settings.Retries = Retries;
            settings.Timeout = Timeout;
            settings.UseGZip = UseGZip;
        }

        #endregion
    }
}
