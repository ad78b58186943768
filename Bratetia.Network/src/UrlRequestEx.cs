/*
 * Wraps an HttpWebRequest with per-URL behaviour kept in static tables shared by every instance: a
 * credential cache, a property store keyed by URL and property name, and a live-request counter
 * reported through static begin and end events. Constructing from a URL builds the request, then
 * Negotiate probes it with a GET and, on authentication or certificate failures, asks for new
 * credentials or a certificate and retries. A successful probe is remembered per URL, so later
 * instances skip it until it is reset. The static Set* methods must run before construction to
 * affect a request. Callers must Dispose each instance.
 */
using System;
using System.Collections;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.AccessControl;
using Org.Mentalis.Security.Certificates;

using Bratetia.Globalization;
using Bratetia.Preferences;

namespace Bratetia.Network
{
    /// <summary>
    /// Each instance owns one request and at most one tracked response, while the credential cache,
    /// property store and counter are static and shared.
    /// </summary>
    public class UrlRequestEx : IDisposable
    {	
        #region Constructor de la Clase

        /// <summary>
        /// Carries the value of the shared request counter at the moment an event is raised, not an
        /// identifier of a particular request.
        /// </summary>
        public class WebRequestEventArgs : EventArgs
        {
            private int counter;
            public int Counter
            {
                get{return counter;}
                set {counter = value;}
            }
            public WebRequestEventArgs(int counter)
            {
                this.counter = counter;		
            }
        }
        public delegate void WebRequestEventHandler(object sender, WebRequestEventArgs e);
        /// <summary>
        /// Number of instances constructed and not yet disposed: every constructor adds one and
        /// Dispose subtracts one, never going below zero.
        /// </summary>
        private static int requestCounter=0;
        /// <summary>
        /// Raised with a null sender right after a constructor increments the counter, so handlers
        /// see a count that includes the new request.
        /// </summary>
        public static event WebRequestEventHandler WebRequestBegin;
        private static void OnWebRequestBegin(WebRequestEventArgs e)
        {
            if (WebRequestBegin != null)
            {
                WebRequestBegin(null,e);
            }
        }
        /// <summary>
        /// Raised from Dispose after the decrement, so handlers see the remaining count; the
        /// finalizer path never raises it.
        /// </summary>
        public static event WebRequestEventHandler WebRequestEnd;
        private static void OnWebRequestEnd(WebRequestEventArgs e)
        {
            if (WebRequestEnd != null)
            {
                WebRequestEnd(null, e);
            }
        }

        /// <summary>
        /// Shared by all instances and URLs: InitializeRequest adds default Windows credentials
        /// under Negotiate, and AskForNewUserAndPassword adds Basic and Digest entries. Several
        /// accesses lock on this object.
        /// </summary>
        private static CredentialCache cacheCredential = new CredentialCache() ;
        private static Hashtable hashCertificados = new Hashtable();
        /// <summary>
        /// Holds per-URL values under property names: those written by the static Set* methods,
        /// plus "isOk", "Certificado" and "datetimelastuse", which are written during negotiation.
        /// Readers pass a fallback; for example, KeepAlive and FirewallPresent fall back to true.
        /// </summary>
        private static DoubleKeyHash urlDefaultProperties=new DoubleKeyHash(100);
        private string _description="";
        private string _method="GET";
        private int _timeOut=10000; //milisegundos

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="url">Dirección </param>
        /// <param name="method">"GET"/"POST"</param>
        /// <param name="timeOut">Milisegundos de timeOut</param>
        public UrlRequestEx(string url, string method, int timeOut, Func<NetworkCredential> authenticationFunction = null)
        {
            ConstructWebRequest(url,method,timeOut,null, authenticationFunction);
        }
        /// <summary>
        /// Same as the previous constructor, but later probes GET urlForCheckingConnection instead
        /// of the request URL stripped of its query.
        /// </summary>
        public UrlRequestEx(string url, string method, int timeOut, string urlForCheckingConnection, Func<NetworkCredential> authenticationFunction = null)
        {
            ConstructWebRequest(url,method,timeOut,urlForCheckingConnection, authenticationFunction);
        }
        /// <summary>
        /// Order matters. The stored description and certificate are loaded and the proxy resolved
        /// before InitializeRequest, so the first request gets them. Negotiate may change
        /// credentials or the certificate, so if it needed more than one attempt the request is
        /// rebuilt to pick them up.
        /// </summary>
        internal void ConstructWebRequest(string url, string method, int timeOut, string urlForCheckingConnection, Func<NetworkCredential> authenticationFunction)
        {
            this.url = url;
            this.authenticationFunction = authenticationFunction;
            _description=(string)urlDefaultProperties.Get(url,"Description","");
            _certificado=(X509Certificate)urlDefaultProperties.Get(url,"Certificado",null);
            _timeOut=timeOut;
            _method=method;
            _urlForCheckingConnection=urlForCheckingConnection;

            try
            {
                // Proxy lookup failures are swallowed, which leaves _wp null, so the request keeps
                // the proxy WebRequest.Create gave it.
                _wp = Preferences.Settings.Proxy.GetIWebProxyByUrl(url);
            }
            catch (Exception){}

            InitializeRequest(ref wReq, this.url);
            // Esta llamada renegocia las credenciales
            int intentos = Negotiate();
            //Si se han hecho más de un intento, se obtiene un nuevo HttpWebRequest con las modificaciones
            if (intentos > 1)
                InitializeRequest(ref wReq, this.url);
            //Comprobamos si existe un firewall intermedio que nos pone barreras
            CheckFirewall(wReq);

            requestCounter+=1;			
            OnWebRequestBegin(new WebRequestEventArgs(requestCounter));
        }

        /// <summary>
        /// Wraps an existing request without probing or negotiating; only its proxy is replaced
        /// when one is configured. Unlike the URL constructors, an exception from the proxy lookup
        /// is not caught here.
        /// </summary>
        public UrlRequestEx(HttpWebRequest wReqa, string urlForCheckingConnection, Func<NetworkCredential> authenticationFunction = null)
        {
            url=wReqa.Address.AbsoluteUri;
            this.authenticationFunction = authenticationFunction;
            _timeOut=wReqa.Timeout;
            _method=wReqa.Method;
            _urlForCheckingConnection=urlForCheckingConnection;			
            _wp=Settings.Proxy.GetIWebProxyByUrl(url);
            if (_wp != null)
                wReqa.Proxy = _wp;
            wReq=wReqa;

            requestCounter+=1;			
            OnWebRequestBegin(new WebRequestEventArgs(requestCounter));
        }

        /// <summary>
        /// Like the previous constructor, but the proxy is looked up by Uri and
        /// _urlForCheckingConnection stays null, so any later probe GETs the URL without its query
        /// string.
        /// </summary>
        public UrlRequestEx(HttpWebRequest wReqa, Func<NetworkCredential> authenticationFunction = null)
        {
            url=wReqa.Address.AbsoluteUri;
            this.authenticationFunction = authenticationFunction;
            _timeOut=wReqa.Timeout;
            _method=wReqa.Method;
            _wp=Settings.Proxy.GetIWebProxyByUri(wReqa.Address);
            if (_wp != null)
                wReqa.Proxy = _wp;
            wReq=wReqa;

            requestCounter+=1;			
            OnWebRequestBegin(new WebRequestEventArgs(requestCounter));
        }
        #endregion

        #region Utilidades para el URL en crudo
        /// <summary>
        /// Returns the URL with its host name replaced by the first address DNS gives for it,
        /// keeping scheme, port, local path and query. For example, a URL on port 8080 with a path
        /// and a query keeps all three and only swaps the host. Throws if no address is returned.
        /// </summary>
        private string replaceServerName(string url)
        {
            Uri nuri=new Uri(url);
            string                    scheme=nuri.Scheme;
            String                    dnsSafeHost=nuri.DnsSafeHost;
            System.Net.IPAddress[]   ipAddress=System.Net.Dns.GetHostAddresses(dnsSafeHost);
            if (ipAddress==null || ipAddress.Length==0)
                throw new Exception(String.Format("The DNS couldn't resolve the server name {0} ( specified at url:'{1}' )",dnsSafeHost,url));
            int port=nuri.Port;
            string query=nuri.Query;
            string localPath=nuri.LocalPath;

            UriBuilder builder=new UriBuilder(scheme,ipAddress[0].ToString(),port,localPath,query);

            return builder.ToString();
        }
        #endregion


        #region Métodos de inicialización de la conexión y de validación de la conexión
        /// <summary>
        /// Creates a new request for url, which is either the instance URL or a probe URL, then
        /// attaches credentials, proxy and client certificate; it does not send anything. Settings
        /// such as KeepAlive are read under the url argument, so a probe to a different address
        /// uses that address's settings.
        /// </summary>
        private void InitializeRequest(ref System.Net.HttpWebRequest request, string url)
        {		
            String urlApp;
            Boolean prevNameRes=(bool)urlDefaultProperties.Get(url,"PreviousNameResolution",false);
            if (prevNameRes)
                urlApp = replaceServerName(url);
            else
                urlApp = url;

            request = (HttpWebRequest)WebRequest.Create(urlApp);

            request.Method=_method;
            request.Timeout = _timeOut;
            request.KeepAlive=(bool)urlDefaultProperties.Get(url,"KeepAlive",true);
            // AŅADIMOS LAS CREDENCIALES DE WINDOWS, SI YA NO ESTAN AŅADIDAS
            // WARNING = ERROR DE MICROSOFT !! SOLO CON EL CacheCredentialAdd Y - credentialCache! ; NO VALE CON URL_STRING!!!
            lock (cacheCredential)
            {
                System.Net.NetworkCredential credential = cacheCredential.GetCredential(new Uri(url), "Negotiate");
                // Only Windows has these credentials; Mono refuses the default credentials for every scheme.
                if (credential==null && Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Default credentials are added only when no Negotiate entry exists for the
                    // URL, so integrated authentication is tried before any user prompt.
                    cacheCredential.Add(new Uri(url), "Negotiate", System.Net.CredentialCache.DefaultNetworkCredentials);
                }
            }

            // With PreAuthenticate, once a URI has authenticated, later requests to it send the
            // Authorization header up front instead of waiting for a 401 challenge.
            request.PreAuthenticate = true;

            if (_wp!= null)
                request.Proxy=_wp;

            bool compatibility=(bool)urlDefaultProperties.Get(url,"Compatibility",false);
            if (compatibility)
                System.Net.ServicePointManager.Expect100Continue = false;
            // After IP substitution, the shared cache no longer matches the request URI. So
            // credentials found under the host-name URI for each of the three schemes are copied
            // into a new cache keyed by the IP URI.
            if (prevNameRes)
            {
                Uri hostUri=new Uri(url);
                Uri ipUri=new Uri(urlApp);
                System.Net.CredentialCache ipCache=new System.Net.CredentialCache();
                lock (cacheCredential)
                {
                    foreach (string scheme in new string[] {"Negotiate","Basic","Digest"})
                    {
                        System.Net.NetworkCredential nc=cacheCredential.GetCredential(hostUri,scheme);
                        if (nc!=null)
                            ipCache.Add(ipUri,scheme,nc);
                    }
                }
                request.Credentials = ipCache;
            }
            else
                request.Credentials = cacheCredential;
            if (_certificado!=null)
                request.ClientCertificates.Add(_certificado);
        }
        /// <summary>
        /// Copies the Negotiate, Basic and Digest entries for one URI into a new cache, reading
        /// them under the shared lock.
        /// </summary>
        internal System.Net.CredentialCache CloneCredentialCache(Uri uri)
        {
            System.Net.CredentialCache cache=new System.Net.CredentialCache();

            lock (cacheCredential)
            {
                cache.Add(uri, "Negotiate", cacheCredential.GetCredential(uri,"Negotiate"));
                cache.Add(uri, "Basic",     cacheCredential.GetCredential(uri,"Basic"));
                cache.Add(uri, "Digest",    cacheCredential.GetCredential(uri,"Digest"));
            }
            return cache;
        }
        /// <summary>
        /// Runs only when the URL is marked as behind a firewall, which is the default. If the time
        /// since the URL's last use exceeds FirewallMinutesIddle (default 10), it clears "isOk" and
        /// renegotiates with a 1000 ms probe timeout, ignoring failures. For example, last use 12
        /// minutes ago gives 12 &gt; 10, so a probe runs. On first use the fallback is now, so
        /// nothing runs.
        /// </summary>
        internal void CheckFirewall(HttpWebRequest request)
        {
            //Para determinar si ha pasado mucho tiempo desde la ultima negociación, sólo si hay firewall y hay que comprobarlo
            Boolean firewall=(bool)urlDefaultProperties.Get(url,"FirewallPresent",true);
            if (!firewall)
                return ;
            DateTime idle=request.ServicePoint.IdleSince;
            // The stored value is unboxed as int, so SetFirewallParameters must be the writer; it
            // is then widened to double for the comparison.
            double valIddle=(int)urlDefaultProperties.Get(url,"FirewallMinutesIddle",10);

            DateTime lastUseDate=((DateTime)urlDefaultProperties.Get(url,"datetimelastuse",System.DateTime.Now));
            TimeSpan unused=new TimeSpan(System.DateTime.Now.Ticks-lastUseDate.Ticks);              
            if (unused.TotalMinutes>valIddle)
            {
                if (firewall)
                {
                    try
                    {
                        urlDefaultProperties.Add(url,"isOk",false);
                        this.Negotiate(1000);
                    }
                    catch (Exception) {}
                }
            }   
            urlDefaultProperties.Add(url,"datetimelastuse",System.DateTime.Now);
        }
        /// <summary>
        /// Este método hace que se comprueben y  renueven las credenciales y el certificado del usuario
        /// </summary>
        /// <returns></returns>
        internal int Negotiate()
        {
            return Negotiate(0);
        }
        /// <summary>
        /// Este método hace que se comprueben y  renueven las credenciales y el certificado del usuario
        /// </summary>
        /// <returns></returns>
        internal int Negotiate(int miliSecondsTimeout)
        {
            // The success flag is per URL and shared, so only the first instance for a URL pays
            // for the probe until CheckFirewall or ClearAuthentication(string) resets it.
            bool negotiationSucceeded=(bool)urlDefaultProperties.Get(url,"isOk",false);
            int contador=1;
            bool negotiatedWithCustomFunction=false;

            while (!negotiationSucceeded)
            {
                //retry negotiation
                //if fail, stacktrace will be corrupted, but i don't mind
                try
                {
                    TestConnection(miliSecondsTimeout);
                    negotiationSucceeded=true;
                    urlDefaultProperties.Add(url,"isOk",negotiationSucceeded);
                }
                catch (WebException e)
                {
                    // All recovery, including message boxes and dialogs, runs under the shared
                    // credential lock, so other threads building requests wait until the user
                    // answers.
                    lock (cacheCredential)
                    {
                        // Without a custom function, up to four probes run. Trace: contador starts
                        // at 1, and failures at 1, 2 and 3 each change authentication and
                        // increment it. A failure at 4 passes 4 > 3, so credentials are cleared
                        // and the error is rethrown. From the second failure on, the error is also
                        // shown to the user.
                        if (authenticationFunction == null)
                        {
                            // Más de un intento, CONEXIÓN PROBADA
                            if (contador > 1)
                            {
                                System.Net.WebExceptionStatus st=e.Status;
                                string cadenaRecuperada=st.ToString();
                                String cadenaRecuperada2="";
                                if (st == System.Net.WebExceptionStatus.ProtocolError)
                                {
                                    // A ProtocolError carries an HTTP response, so the cast gives
                                    // access to the status code.
                                    System.Net.HttpWebResponse httpWebResponse=(System.Net.HttpWebResponse)e.Response;
                                    cadenaRecuperada2=String.Format("HttpWebResponse devolvió {0}", httpWebResponse.StatusCode.ToString());
                                }
                                MessageBox.Show(
                                    String.Format("Se ha probado la conexión a la dirección:\n{0}\nEl error devuelto es:\n{1}\nEl código de error web es:\n{2}\n{3}",url,e.Message,cadenaRecuperada,cadenaRecuperada2),
                                    "Error al conectarse al servidor remoto");
                                try
                                {
                                    this.TestConnection(5);
                                }
                                catch (Exception) {}
                            }
                            // Si llega a un cuarto intento, se da error
                            if (contador++ > 3)
                            {
                                ClearAuthentication();
                                throw(e);
                            }
                            // ChangeAuthentication rethrows failures it cannot handle, such as
                            // timeouts, name resolution errors or HTTP statuses other than 401 and
                            // 403. Such a failure leaves this loop at once without clearing
                            // credentials.
                            ChangeAuthentication(e);
                            // Closing the error response releases its connection before the next
                            // probe.
                            if (e.Response != null)
                                e.Response.Close();
                                
                        }
                        else
                        {
                            // With a custom function, only one re-ask is allowed. The first
                            // failure asks the function for credentials and a second failure
                            // clears them and rethrows, so at most two probes run and a success
                            // after the re-ask returns 2.
                            if (negotiatedWithCustomFunction)
                            {
                                ClearAuthentication();
                                throw(e);
                            }
                            ChangeAuthentication(e);
                            if (e.Response != null)
                                e.Response.Close();
                            negotiatedWithCustomFunction=true;
                            contador++;
                        }
                    }
                }
            }

            return contador;
        }
        internal void TestConnection()
        {
            TestConnection(0);
        }
        /// <summary>
        /// Probes with a plain GET on a newly built request and discards the body; success means no
        /// exception was thrown. Without a probe URL the query is cut, so a URL ending in page?id=3
        /// is probed as just page. A timeout of 0 keeps _timeOut.
        /// </summary>
        internal void TestConnection(int milisecondsTimeout)
        {
            string urlParam;
            if ( _urlForCheckingConnection==null)
                urlParam=this.url.Split('?')[0];
            else
                urlParam=_urlForCheckingConnection;

            // This local shadows the field, so probing never replaces the instance's own request.
            HttpWebRequest wReq=null;

            InitializeRequest(ref wReq,urlParam);
            if (milisecondsTimeout>0)
                wReq.Timeout=milisecondsTimeout;
            wReq.Method="GET";

            WebClient client=new WebClient();
            WebResponse response=wReq.GetResponse();
            Stream streamData = response.GetResponseStream();
            streamData.Close();
        }
        #endregion

        #region Métodos para la inscripción de los comportamientos de las URLs
        /// <summary>
        /// Asigna una descripción de la URL que se puede usar en los mensajes de error 
        /// </summary>
        /// <param name="url">Dirección URL</param>
        /// <param name="description">Descripción</param>
        public static void SetDefaultDescription(string url, string description)
        {
            // Read only by the URL constructors, so instances that already exist keep the
            // description they copied.
            urlDefaultProperties.Add(url,"Description",description);
        }
        /// <summary>
        /// Determina si el servidor URL de "url" admite o no conexiones "keep alive"
        /// </summary>
        /// <param name="url">Dirección URL</param>
        /// <param name="keepAlive">true si admite "keep alive"</param>
        public static void SetDefaultKeepAlive(string url, bool keepAlive)
        {
            // Read every time InitializeRequest builds a request, probes included.
            urlDefaultProperties.Add(url,"KeepAlive",keepAlive);
        }
        /// <summary>
        /// Algunos servidores ISA tienen un bug que causa errores de conexión
        /// Con esta instrucción se avisa al componente de tal hecho
        /// </summary>
        /// <param name="url">Dirección URL</param>
        /// <param name="compatibility">true=Presenta el problema. false=No presenta el problema.</param>
        public static void SetCompatibility(string url, bool compatibility)
        {
            urlDefaultProperties.Add(url,"Compatibility",compatibility);
        }
        /// <summary>
        /// Si hay problemas con InterScan de Trend Micro, hay que poner esto a true
        /// </summary>
        /// <param name="url">La url</param>
        /// <param name="previousNameResolution">Sustituir el nombre del servidor por su equivalente IP?</param>
        public static void SetDefaultPreviousNameResolution(string url, bool previousNameResolution)
        {
            // Read on every InitializeRequest; when true, each request and each probe costs a DNS
            // lookup through replaceServerName.
            urlDefaultProperties.Add(url,"PreviousNameResolution",previousNameResolution);
        }
        /// <summary>
        /// En algunas situaciones, existen comprobaciones si las conexiones son tan sensibles que se cortan. 
        /// Para respetar estos brutos, se debe determinar si existe un firewall o algo similar que corte las 
        /// conexiones sin estar pasando por la pila del protocolo de transporte (TCP por ejemplo).
        /// En estas situaciones y si la conexión es muy sensible a los cortes, es necesario tener precauciones
        /// </summary>
        /// <param name="url">Dirección URL</param>
        /// <param name="firewallPresent">true=Hay un firewall intermedio. false=NO lo hay</param>
        /// <param name="firewallMinutesIddle">En el caso de haber firewall intermedio activo, número de minutos en el que la conexión está ociosa. Con este valor en minutos, se consideran cerradas las conexiones en el caso de time outs.</param>
        public static void SetFirewallParameters(string url, bool firewallPresent,int firewallMinutesIddle)
        {
            // A URL that was never configured is treated as behind a firewall with a 10-minute
            // idle limit.
            urlDefaultProperties.Add(url,"FirewallPresent",firewallPresent);
            urlDefaultProperties.Add(url,"FirewallMinutesIddle",firewallMinutesIddle);
        }
        #endregion

        #region Métodos para autentificaciones
        /// <summary>
        /// Rutina que se encarga de renegociar las autentificaciones. Determina el tipo de errores de negociación.
        /// </summary>
        /// <param name="e">La excepción que ha sido lanzada</param>
        internal void ChangeAuthentication(System.Net.WebException e)
        {
            System.Net.WebExceptionStatus st=e.Status;
            System.Net.HttpWebResponse httpWebResponse =null;

            //Determina si el error lanzado es del tipo que puede ser manejado
            httpWebResponse=CheckException(e);

            ClearAuthentication();
            if (st==System.Net.WebExceptionStatus.ProtocolError &&
                httpWebResponse!=null && httpWebResponse.StatusCode==System.Net.HttpStatusCode.Unauthorized)
            {
                this.AskForNewUserAndPassword();
                return;
            }
            if (url.ToLower().StartsWith("https:"))
            {
                if (st==System.Net.WebExceptionStatus.TrustFailure ||
                        (httpWebResponse!=null && httpWebResponse.StatusCode==System.Net.HttpStatusCode.Forbidden))
                {
                    // Stored per URL so later instances load it in ConstructWebRequest, and also
                    // added to the current request. AskForCertificate throws when the user cancels
                    // or has no certificates.
                    _certificado=AskForCertificate("MY");
                    urlDefaultProperties.Add(url,"Certificado",_certificado);
                    wReq.ClientCertificates.Add(_certificado);
                    return;
                }
            }
            this.AskForNewUserAndPassword();
        }
        /// <summary>
        /// Returns the HTTP response for a 401 or 403 protocol error and null for a trust failure.
        /// Every other status or HTTP code is rethrown to the caller.
        /// </summary>
        private static HttpWebResponse CheckException(WebException e)
        {
            System.Net.WebExceptionStatus st=e.Status;
            System.Net.HttpWebResponse httpWebResponse =null;
            switch (st)
            {
                case System.Net.WebExceptionStatus.ProtocolError:
                case System.Net.WebExceptionStatus.TrustFailure:
                    if (st==System.Net.WebExceptionStatus.ProtocolError)
                    {
                        httpWebResponse=(System.Net.HttpWebResponse)e.Response;
                        if (httpWebResponse.StatusCode!=System.Net.HttpStatusCode.Unauthorized &&
                            httpWebResponse.StatusCode!=System.Net.HttpStatusCode.Forbidden)
                            throw(e);
                    }
                    break;
                default:
                    throw(e);
            }
            return httpWebResponse;
        }
        /// <summary>
        /// Stores the same credential under both Basic and Digest so either challenge is answered,
        /// and the next probe's new request reads them from the shared cache. ChangeAuthentication
        /// clears the entries first, which matters because CredentialCache.Add rejects a duplicate
        /// URI and scheme. If no credential comes back, nothing is added.
        /// </summary>
        private void AskForNewUserAndPassword()
        {
            if (authenticationFunction == null)
            {
                dp = PasswordManager.GetPasswordData("ASP", url, "ASP:" + url);
                if (dp!=null)
                {
                    cacheCredential.Add(new System.Uri(url),"Basic", new System.Net.NetworkCredential(dp.User, dp.Password));
                    cacheCredential.Add(new System.Uri(url),"Digest", new System.Net.NetworkCredential(dp.User, dp.Password));
                }
            }
            else
            {
                NetworkCredential nc = authenticationFunction();
                if (nc != null)
                {
                    cacheCredential.Add(new System.Uri(url),"Basic", nc);
                    cacheCredential.Add(new System.Uri(url),"Digest", nc);
                }
            }
        }
        /// <summary>
        /// Forgets the Basic and Digest credentials, the client certificate (on this instance, its
        /// request and the per-URL store) and the remembered password for the URL. The Negotiate
        /// entry and "isOk" are kept.
        /// </summary>
        private void ClearAuthentication()
        {
            //Se limpia la cache de correspondencia de la url, manteniendo las urls
            cacheCredential.Remove(new System.Uri(url),"Basic");
            cacheCredential.Remove(new System.Uri(url),"Digest");
            if (_certificado != null)
            {
                _certificado=null;
            }
            wReq.ClientCertificates.Clear();
            urlDefaultProperties.Add(url,"Certificado",null);
            PasswordManager.ClearPasswordAtHash("ASP:" + url);
        }
        /// <summary>
        /// Public reset for a URL that also removes "isOk", so the next instance for that URL
        /// probes again; unlike the instance version, it leaves a stored certificate in place.
        /// </summary>
        public static void ClearAuthentication(string url)
        {
            //Se limpia la cache de correspondencia de la url, manteniendo las urls
            cacheCredential.Remove(new System.Uri(url),"Basic");
            cacheCredential.Remove(new System.Uri(url),"Digest");
            urlDefaultProperties.Remove(url,"isOk");
            PasswordManager.ClearPasswordAtHash("ASP:" + url);
        }
        /// <summary>
        /// Reports the user name from the Basic entry, then the Digest entry, and otherwise an
        /// empty string; Negotiate default credentials are not considered.
        /// </summary>
        public static string GetAuthenticatedUser(string url)
        {
            string user;
            NetworkCredential nc;
            nc = cacheCredential.GetCredential(new System.Uri(url), "Basic");
            if (nc == null)
                nc = cacheCredential.GetCredential(new System.Uri(url), "Digest");
            if (nc != null)
                user = nc.UserName;
            else
                user = String.Empty;
            return user;
        }
         /// <summary>
         /// Lists certificates in the personal store and lets the user pick one in a dialog. It
         /// throws a translated message when the store is empty or the dialog is not confirmed with
         /// OK.
         /// </summary>
         internal X509Certificate AskForCertificate(string store)
        {		
            CertificateStore certs = new CertificateStore("MY");
            Org.Mentalis.Security.Certificates.Certificate [] mCerts = certs.EnumCertificates();
            Org.Mentalis.Security.Certificates.Certificate cert=null;
                
            if ( mCerts.Length > 0 )
            {
                SelectCertificateFromStore dialog = new SelectCertificateFromStore( mCerts );					
                if ( dialog.ShowDialog()==DialogResult.OK && dialog!=null)
                {
                    cert=dialog.SelectedCertificate;
                }
                else
                {
                    throw(new Exception (Translator.T("No se ha seleccionado un certificado válido")));
                }
            }
            else
            {
                throw(new Exception (Translator.T("El servidor exige un certificado digital válido, pero no tiene usted ninguno instalado. Por favor, consulte con su administrador"))); 
            }		
            return cert.ToX509();
        }
        #endregion
        #region Descripción, TimeOut, Propiedades y métodos públicos atados en la práctica ł PATRON UNIT
        /// <summary>
        /// Setting this replaces the wrapped request, and Dispose aborts whichever request is set
        /// at that time.
        /// </summary>
        public HttpWebRequest Request
        {
            get{return wReq;}
            set{wReq=value;}
        }
        /// <summary>
        /// Method, TimeOut and KeepAlive act on the live request, while _method and _timeOut only
        /// feed InitializeRequest when a request is built.
        /// </summary>
        public string Method
        {	
            get{return wReq.Method;}
            set{wReq.Method=value;}
        }
        /// <summary>
        /// Refleja la descripcion informada
        /// </summary>
        public string Description
        {
            get{return _description;}
            set{_description=value;}        
        }
        public int TimeOut
        {
            get{return wReq.Timeout;}
            set{wReq.Timeout=value;}
        }
        public bool KeepAlive
        {
            get{return wReq.KeepAlive;}
            set{wReq.KeepAlive=value;}
        }
        /// <summary>
        /// For a request with a body, the body must be written and this stream closed before
        /// GetResponse is called.
        /// </summary>
        public Stream GetRequestStream()
        {
            return wReq.GetRequestStream();
        }
            
        /// <summary>
        /// This response is not tracked, so the caller must close it; only GetResponseStream keeps
        /// its response for Dispose.
        /// </summary>
        public WebResponse GetResponse()
        {
            return wReq.GetResponse();
        }
        public Stream GetResponseStream()
        {
            // The response is kept so Dispose can close it, and the caller owns only the returned
            // stream.
            response=wReq.GetResponse();
            return response.GetResponseStream();
        }
        #endregion
        #region Dispose
        private bool disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }      

        /// <summary>
        /// On the finalizer path only the flag is set, so an instance that is never disposed keeps
        /// its place in the counter and raises no end event.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!this.disposed)
            {
                if(disposing)
                {
                    // The guard keeps the count reported to handlers from going negative.
                    if (requestCounter>0)
                    {
                        requestCounter-=1;
                    }
                    OnWebRequestEnd(new WebRequestEventArgs(requestCounter));
                    if (response!=null)
                        response.Close();
                    if (wReq != null)
                    {
                        //Se debe abortar el request para no tener problemas con el bug de .NET
                        //no se puede cerrar el Response sin más
                        wReq.Abort();
                    }
                }
                disposed = true;
            }
        }
        ~UrlRequestEx()
        {
            Dispose(false);
        }
        #endregion

        #region Campos privados
        /// <summary>
        /// Rebuilt by ConstructWebRequest after negotiation and given certificates by
        /// ChangeAuthentication.
        /// </summary>
        private HttpWebRequest wReq=null;
        private WebResponse response=null;
        private string url;
        private string _urlForCheckingConnection;
        private IWebProxy _wp=null;
        private X509Certificate _certificado=null;
        /// <summary>
        /// Last password data fetched by AskForNewUserAndPassword, kept only on this instance.
        /// </summary>
        private PasswordData dp;
        #endregion
        /// <summary>
        /// When set, it replaces the password prompt and limits Negotiate to a single re-ask.
        /// </summary>
        private Func<NetworkCredential> authenticationFunction;
    }
}
