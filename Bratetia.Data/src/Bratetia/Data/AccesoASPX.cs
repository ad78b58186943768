/*
 * Implements a remote data access that talks to a server page over HTTP. Each operation opens a
 * UrlRequestEx on the configured address, writes a method header and keyed values through
 * SendCommand, and reads the keyed reply back through ReceiveCommand. Before most requests,
 * VerifyConnection registers the per-URL request settings, loads the server information and
 * catalog once, and creates the permission and codelist helpers that later calls use. Most single
 * requests retry WebExceptions on the delays in DataDispatcher.ListaSegundosReintento, while the
 * paged readers and the packaged save retry only timeouts a fixed number of times. Catalogs are
 * cached per URL in a static list shared by every instance, and saves can go to a derived HTTPS
 * address, split into numbered packages, depending on the save version the server reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Xml;
using System.Net;
using Bratetia.Geometry;
using Bratetia.Data.DataUtils;
using Bratetia.Data.Internal;
using Bratetia.Network;
using Bratetia.SimpleControls;
using Bratetia.Globalization;
using Internals;

namespace Bratetia.Data
{
	/// <summary>
	/// Clase estilo ADO que permite el acceso a datos espaciales<br></br>
	/// Acceso ADONET que utiliza Web services a través de una página ASP
	/// </summary>
	public class AccesoASPX : ProxyServer, ICancelable
	{
		private string descripcion;
        /// <summary>
        /// Base address of every request and the key under which UrlRequestEx settings and the
        /// static catalog cache are stored. The URL setter also draws a new random IdUbicacion, but
        /// EditarAtributos writes this field directly and keeps the old one.
        /// </summary>
        private string _url;
        /// <summary>
        /// Secure address derived from _url by establecerURLs. It is filled only when
        /// TestConnection or one of the save paths calls that method, and LoadServerInformation
        /// uses it for any connection type other than the master one, so it must be set before such
        /// a call.
        /// </summary>
        private string _urlSeg;
        /// <summary>
        /// When true, TestConnection also probes the secure address, and DataSave and
        /// DataSavePackaged send changes to _urlSeg with _TimeOutJS instead of _url with _TimeOut.
        /// </summary>
        private bool connSeguraGrabar = false;
		private string alias;
        private int _numMaxPuntuales = 0;
        private int _numMaxOtros = 0;
        private bool _compatProxyAntiguo;
		/// <summary>
		/// Permission manager created once by VerifyConnection and kept afterwards; SetSecurity
		/// calls it without a null check, so VerifyConnection must have run on this instance before
		/// any SetSecurity call.
		/// </summary>
		SecurityManagerAspx manejadorPermisos;
		/// <summary>
		/// Catalog cache keyed by the exact URL string. Because it is static, every instance with
		/// the same URL sees the same entries, and ClearPendingState on any instance empties it for
		/// all of them. AlmacenarCatalogoCache only adds entries and never replaces one.
		/// </summary>
		private static SortedList sCatalogos = null;
        /// <summary>
        /// Request that CancelCurrentRequest aborts. GetDataWithCallback, ExchangeVersions,
        /// ExchangeIntVersions and GetDataByLayerBoxVersion store their request here before they
        /// write to it, so it always refers to the latest of those exchanges.
        /// </summary>
        UrlRequestEx currentRequest = null;
        /// <summary>
        /// Re-entry guard for VerifyConnection. While it is set, VerifyConnection is inside its
        /// loading block calling LoadServerInformation and GetCatalog, both of which lead back into
        /// VerifyConnection; the nested call sees the flag and skips the block instead of recursing
        /// without end.
        /// </summary>
        bool cargadoPorUnaSolaHebra = false;
        bool cacheActiva;
        /// <summary>
        /// Source of credentials for every UrlRequestEx built in this class; it is read through the
        /// CredentialsProvider property each time a request is created, so a new provider takes
        /// effect on the next request.
        /// </summary>
        private Func<NetworkCredential> credentialsProvider;
		/// <summary>
		/// Timeout for requests to _url, in milliseconds; the default 50000 is 50 seconds.
		/// SupportsCodelistCache restores it after its probe whatever happens.
		/// </summary>
		private int _TimeOut = 50000;
        /// <summary>
        /// Timeout in milliseconds used instead of _TimeOut for every request to the secure address
        /// _urlSeg, both for server information and for saves.
        /// </summary>
        int _TimeOutJS = 50000;
		/// <summary>
		/// Passed per URL to UrlRequestEx.SetDefaultKeepAlive by inicializarUrlRequest, so it only
		/// takes effect once that method runs again.
		/// </summary>
		private bool _KeepAlive = true;
        /// <summary>
        /// Compression flag written into most SendCommand headers. The two setters only let it hold
        /// 0 or 1. The packaged save and SendPackage pass 0 as this argument instead, so package
        /// bodies are built without compression.
        /// </summary>
        private byte byteTypeCompressionEnviada = (byte)AspxCompressionType.Compress;

		/// <summary>
		/// Server information filled by LoadServerInformation through ReadServerAttribute. An empty
		/// string means the master date (here) or the secure date has not been loaded yet, which is
		/// what the early-return checks in LoadServerInformation look for; after a failed load
		/// these hold a fixed StringTable entry instead.
		/// </summary>
		string strServerVersionDate = "";
		string strServerVersion = "";
		string strSecureServerVersionDate = "";
		string strSecureServerVersion = "";
		/// <summary>
		/// Instance id reported by the server; shared by both connection types, and set to a fixed
		/// StringTable entry when the reply has only two attributes or loading fails.
		/// </summary>
		string strIdInstance = "";
		/// <summary>
		/// Save versions reported for the master and secure addresses. DataSave switches to the
		/// packaged save when the one for the chosen address equals a fixed StringTable entry.
		/// </summary>
		string strSaveVersion = "";
		string strSecureSaveVersion = "";
        /// <summary>
        /// Protocol version passed to every SendCommand and ReceiveCommand. ReadServerAttribute
        /// overwrites it from the server reply and throws unless the value read is 1.
        /// </summary>
        short serverCommServerVersion = 1;
        /// <summary>
        /// Chooses the path in GetCodelistChanges: true uses the long-based ExchangeVersions
        /// exchange, false narrows versions to int and uses ExchangeIntVersions.
        /// LoadServerInformation sets it to true when the server reports a protocol version of at
        /// least 1.
        /// </summary>
        private bool compatiblePersonalCache = true;
        private bool canUsePersonalCache = true;
        /// <summary>
        /// The default of 10 lies inside the 5 to 60 range that the firewallIddleMinutes setter
        /// enforces; it reaches UrlRequestEx through inicializarUrlRequest.
        /// </summary>
        private int _firewallIddleMinutes = 10;

        /// <summary>
        /// Every setting starts from its field initialiser; URL has to be set before any request,
        /// because inicializarUrlRequest and every UrlRequestEx use _url.
        /// </summary>
        public AccesoASPX()
        {
        }

        public override bool isCache { get { return (cacheActiva); } }

        /// <summary>
        /// Indica si el acceso puede trabajar con la caché personal
        /// </summary>
        [Browsable(false)]
        [Category("Internal")]
        public override bool CanUsePersonalCache { get { return (canUsePersonalCache); } }

        internal Func<NetworkCredential> CredentialsProvider
        {
            get { return credentialsProvider; }
            set { credentialsProvider = value; }
        }

        /// <summary>
        /// Throws because this access holds no direct database connection; all operations go
        /// through HTTP requests built with UrlRequestEx instead.
        /// </summary>
        internal override IDbConnection CreateConnection2()
        {
            throw new NotSupportedException();
        }

		/// <summary>
		/// Llama al servidor para solicitar una prueba de conexión. Devuelve true o false dependiendo de
		/// si la conexión es correcta o no, respectivamente
		/// </summary>
		/// <returns>True o false, si la conexión fue correcta o no, respectivamente</returns>
		public override bool TestConnection()
		{
            // Shows a progress form while probing. The finally closes it even when a probe throws,
            // so a failed connection reaches the caller as an exception rather than as a false
            // result.
            frmTextConnection f = new frmTextConnection();
            try
            {
                f.Show();
                f.TextReadServer();
                f.Refresh();
                // Registers the per-URL request settings before the first request to _url, so the
                // probe uses the current keep-alive, proxy and firewall options.
                inicializarUrlRequest();
                // Building and disposing the request is the whole probe: no command is written to
                // it, and any failure while creating it propagates out of the method.
                using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, StringTable.di(64891), _TimeOut, CredentialsProvider))
                {
                }
                // With secure saving enabled, the derived HTTPS address is probed as well, with
                // its own timeout _TimeOutJS.
                if (connSeguraGrabar)
                {
                    f.TextWriteServer();
                    // establecerURLs has to run before the secure probe because _urlSeg is only
                    // filled there; the form text is switched first so the user sees which server
                    // is being tried.
                    this.establecerURLs(_url);
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_urlSeg, StringTable.di(64891), _TimeOutJS, CredentialsProvider))
                    {
                    }
                }
                f.Close();
                return (true);
            }
            finally
            {
                f.Close();
            }
		}

        internal override string GetCodelistKey()
        {
            return (StringTable.di(64898));
        }

        public override DataSet GetCodelistVersion(long[] idLayers)
        {
            // VerifyConnection sits outside the try, so its failures still propagate; only
            // failures of the version request itself fall back to the default table below.
            VerifyConnection();
            try
            {
                using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                {
                    // The layer ids travel in one keyed value and the reply is one DataSet read
                    // under the codelist-version key.
                    SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraCodelistVersion(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(SecurityUtilities.getLayersIdKey(), idLayers);
                    sc.Close();

                    ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                    return (rc.ReadDataSet(SecurityUtilities.getCodelisVersiontKey()));
                }
            }
            catch
            {
                // Any failure, not only network errors, is absorbed here: the fallback table lists
                // each requested layer with version 0, e.g. idLayers {5, 7} gives rows (5, 0) and
                // (7, 0), wrapped in a new DataSet.
                DataTable dt = UtilidadesBD.DameEstructutaCodelistVersion();
                for (int i = 0; i < idLayers.Length; i++)
                {
                    dt.Rows.Add(idLayers[i], 0);
                }
                DataSet ds = new DataSet();
                ds.Tables.Add(dt);
                return ds;
            }
        }
		/// <summary>
		/// Recupera información sobre el permiso existente, como combinación (o mascara) de bits.
		/// </summary>
        /// <param name="objType">Tipo de objeto por el que filtrar los permisos</param>
        /// <param name="obj">Objeto de partida recuperar desde él los permisos (el primero que se tenga, no combina)</param>
        /// <param name="scopeType">Tipo de permisos que se desean coger (directo o indirecto, es decir, con o sin herencia)</param>
        /// <param name="scopeValues">Valores para añadir la condición anterior</param>
        /// <param name="defaultValue">Valor a dar a los permisos si no se encuentra ninguno de los indicados</param>
        /// <returns>Combinación de bits</returns>
		public int GetPermissionMask(string objType, string obj, string[] scopeType, int[] scopeValues, int defaultValue)
		{
            // nIntentos counts failed attempts. With N delays in
            // DataDispatcher.ListaSegundosReintento the loop makes up to N + 1 requests, waiting
            // ListaSegundosReintento[0], then [1] and so on seconds between them, and rethrows the
            // last WebException when the delays run out.
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    // VerifyConnection runs inside the try, so a WebException raised while it
                    // probes or loads is retried like one from the request itself.
                    VerifyConnection();
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        // Cabecera especifica del método
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraGetPermisssionMask(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        // Each Send pairs a SecurityUtilities key with a value; Close ends the
                        // request body before the response stream is opened on the same request.
                        sc.Send(SecurityUtilities.getObjTypeKey(), objType);
                        sc.Send(SecurityUtilities.getObjKey(), obj);
                        sc.Send(SecurityUtilities.getScopeKey(), scopeType);
                        sc.Send(SecurityUtilities.getValueKey(), scopeValues);
                        sc.Send(SecurityUtilities.getDefaultKey(), defaultValue);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        // A recovery notice is raised only when an earlier attempt failed. It
                        // carries Error 0, which tells it apart from the retry warnings that
                        // throwSegmentEventWebException raises with Error 1.
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        return (rc.ReadInt("mask"));
                    }
                }
                catch (System.Net.WebException e)
                {
                    // Once nIntentos reaches the number of delays the original WebException is
                    // rethrown unchanged. Exceptions of other types are not caught and leave the
                    // method at once, without retry.
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
		}

        /// <summary>
        /// Asks the server with the initialisation header and returns its DataSet. There is no
        /// retry and no VerifyConnection call here, so _url must already be set.
        /// </summary>
        internal DataSet LoadCatalog()
        {
            DataSet ds = null;
            using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
            {
                SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraInicializar(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                sc.Close();
                ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                ds = rc.ReadDataSet(SecurityUtilities.getDataSetKey());
                // The first reply table is renamed so callers can find it by that name whatever
                // the server called it; a reply without tables would make this index throw.
                ds.Tables[0].TableName = "Mensajes";

                // When the reply lacks the table named by that StringTable entry, one is built
                // with two Int64 columns and a single row holding
                // SecurityUtilities.getCodelistKey() and 0, so later lookups by that name find a
                // table.
                if (ds.Tables[StringTable.di(61152)] == null)
                {
                    DataTable dtVersionesCodelist = new DataTable(StringTable.di(61152));
                    DataColumn dcCodelist = dtVersionesCodelist.Columns.Add(SecurityUtilities.getIdLayer(), Type.GetType("System.Int64"));
                    DataColumn dcVersionCodelist = dtVersionesCodelist.Columns.Add(SecurityUtilities.getVersionLayerGeographicCodelist(), Type.GetType("System.Int64"));
                    DataRow drVersionCodelistPeninsular = dtVersionesCodelist.Rows.Add(new object[] { SecurityUtilities.getCodelistKey(), 0 });
                    ds.Tables.Add(dtVersionesCodelist);
                }
            }
            return ds;
        }

        public override string ToString()
        {
            // An alias that is null or empty falls back to a fixed label; otherwise the alias is
            // returned as the display name.
            if (alias == null || alias.Length == 0)
            {
                return ("Servidor remoto");
            }
            else
            {
                return ServerAlias;
            }
        }


        //
        // acceso remoto ASP
        //

		/// <summary>
		/// Descripción abreviada de esta conexión y los datos que contiene
		/// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Descripción")]
        [Description("Descripción abreviada de esta conexión y los datos que contiene")]
        [Category("General")]
		public override string Description { get { return(descripcion); } set { descripcion = value; } }


		/// <summary>
		/// URL del servidor que proporciona los datos
		/// </summary>
		[Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
		[DisplayName("URL del servidor")]
		[Description("URL del servidor que proporciona los datos")]
		[Category("Conexión")]
		public string URL { 
			get { 
				return (_url); 
			}
			set { 
				// Changing the URL draws a new random IdUbicacion, so code comparing IdUbicacion
				// treats the changed access as a different location.
				_url = value;
                this.IdUbicacion = DataUtils.Utilidad.DameNumeroAleatorio(); 
			} 
		}

		/// <summary>
		/// Si se pone a true, la aplicación substituirá en las peticiones Web el nombre del servidor por su dirección IP
        /// Normalmente la opción deberá estar a 'false', pero si tiene problemas de conexión con servidores remotos, pruebe a activar esta opción.
		/// </summary>
		[Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
		[DisplayName("Resolver previamente la dirección del servidor")]
		[Description("Si se pone a true, la aplicación substituirá en las peticiones Web el nombre del servidor por su dirección IP\nNormalmente la opción deberá estar a 'false', pero si tiene problemas de conexión con servidores remotos, pruebe a activar esta opción.\n")]
		[Category("Conexión")]
		public bool resolucionPreviaNombres { get; set; }

        /// <summary>
        /// Si se pone a true, la aplicación detectará cuándo no se ha usado la conexión en un tiempo moderado, en cuyo caso
        /// volverá a abrir la conexión.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Prevenir posibles problemas con los cortafuegos de comunicaciones")]
        [Description("Si existen cortafuegos en el acceso al servidor, es posible que aparezcan errores que indiquen que la conexión ha sido rota, ya que los cortafuegos suelen 'romper' la conexión si no detectan actividad en un periodo de tiempo, y no informan a la aplicación cliente" +
        "\nSi pone a cierto ( true ) esta opción, la aplicación detectará si no ha usado la red en un cierto tiempo y, si es así, enviará unos datos adicionales para garantizar que se reabre la conexión" +
        "\nSi no se ha encontrado este problema, no necesita activar esta opción")]
        [Category("Cortafuegos")]
        public bool firewallPresent { get; set; }

        /// <summary>
        /// Número de minutos que deben pasar tras última comunicación de la aplicación antes de intentar abrir las conexiones
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Tiempo de inactividad máximo antes de forzar la reapertura de las conexiones")]
        [Description("Si ha indicado que quiere prevenir problemas con los cortafuegos, esta opción le permite indicar cuántos minutos de inactividad esperará la aplicación antes de intentar la reapertura de las conexiones.\nSi no sabe qué valor poner, le recomendamos 10")]
        [Category("Cortafuegos")]
        public int firewallIddleMinutes {
            get { return _firewallIddleMinutes; }
            set {
                // Values outside 5 to 60 inclusive are rejected: 4 or 61 throw an
                // ArgumentException and keep the old value, while 5 and 60 are stored.
                // EditarAtributos assigns through this setter, so the same range applies there.
                if (value < 5 || value > 60)
                {
                    throw new ArgumentException("Aun se esta buscando cuál es el valor mínimo necesario, de momento se dejan entre 5 y 60");
                }
                else
                {
                    _firewallIddleMinutes = value;
                }
            } 
        }

        /// <summary>
        /// Indica si se hacen las escrituras de los cambios (inserción, actualización, borrado) bajo https
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Conexión segura al grabar")]
        [Description("Indica si los cambios se realizan con conexión segura (https)")]
        [Category("Conexión")]
        public bool connSeguraAlGrabar
        {
            get { return connSeguraGrabar; }
            set { connSeguraGrabar = value; }
        }

        /// <summary>
        /// Indica si se quiere que los datos, al pasar por Internet, sean codificados usando el algoritmo ZIP antes de ser enviados, y deco-
        /// dificados al ser recibidos
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Comprimir los datos que se envían")]
        [Description("Indique si desea que los datos se compriman antes de enviarlos al servidor.\nSe recomienda usar siempre la compresión ( valor 1 ), excepto si la red con el servidor es una red local de alta velocidad")]
        [Category("Conexión")]
        public AccesoASPX.AspxCompressionType tipoCompresionEnvio {
            get { return (AccesoASPX.AspxCompressionType)byteTypeCompressionEnviada; }
            // Any value other than Compress is stored as NoCompress, so an out-of-range cast such
            // as (AspxCompressionType)7 ends up as 0 instead of failing.
            set { byteTypeCompressionEnviada = (value == AccesoASPX.AspxCompressionType.Compress ? (byte)AspxCompressionType.Compress : (byte)AspxCompressionType.NoCompress); }
        }

        /// <summary>
        /// Indica si se quiere que los datos, al pasar por Internet, sean codificados usando el algoritmo ZIP antes de ser enviados, y deco-
        /// dificados al ser recibidos
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("Indique si desea que los datos se compriman antes de enviarlos al servidor.\nSe recomienda usar siempre la compresión ( valor 1 ), excepto si la red con el servidor es una red local de alta velocidad")]
        [Category("Conexión")]
        public byte tipoCompresionEnvioAsByteData
        {
            get { return byteTypeCompressionEnviada; }
            set
            {
                // Only the byte values 0 and 1 are accepted; anything else, e.g. 2, throws a plain
                // Exception and leaves the current setting unchanged.
                byte valor = Convert.ToByte(value);
                if (valor == (byte)AspxCompressionType.Compress
                    || valor == (byte)AspxCompressionType.NoCompress)
                {
                    byteTypeCompressionEnviada = valor;
                }
                else
                {
                    throw (new Exception("El valor introducido en la propiedad tipoByteCompression no es ninguno de los válidos TIPOCOMPRES_Zip o TIPOCOMPRES_Ninguna"));
                }
            }
        }

        /// <summary>
        /// Tipo de compresión que se utiliza
        /// </summary>
        public enum AspxCompressionType : byte { 
            /// <summary>
            /// Los datos se envían sin comprimir
            /// </summary>
            NoCompress = 0, 
            /// <summary>
            /// Los datos se envían comprimidos usando el algoritmo Zip 
            /// </summary>
            Compress=1 
        };

		/// <summary>
		/// Alias, o nombre breve y significativo con el que se desea nombrar a esta conexión.
		/// Si se define, será el nombre que se mostrará cuando el sistema le quiera informar 
		/// sobre esta conexión
		/// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
		[DisplayName("Nombre Corto")]
		[Description("Alias, o nombre breve y significativo con el que se desea nombrar a esta conexión.\nSi se define, será el nombre que se mostrará cuando el sistema le quiera informar sobre esta conexión")]
		[Category("General")]
        public override string ServerAlias
		{get { 
				return (alias);
			}
			set {
                alias = value;
			}
		}
		/// <summary>
        /// Número máximo de registros de entidades puntuales que se leerán.
        /// Ponga 0 para que no exista límite
		/// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Máximo Elementos Puntuales")]
        [Description("Número maximo de registros de entidades puntuales que se leerán.\nPonga 0 para que no exista límite")]
        [Category("Limitaciones")]
        public override int numMaximoPuntuales { get { return _numMaxPuntuales; } set { _numMaxPuntuales = value; } }

        /// <summary>
        /// Número máximo de registros de entidades no puntuales que se leerán.
        /// Ponga 0 para que no exista límite
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Máximo Elementos No Puntuales")]
        [Description("Número maximo de registros de entidades no puntuales que se leerán.\nPonga 0 para que no exista límite")]
        [Category("Limitaciones")]
        public override int numMaximoOtros { get { return _numMaxOtros; } set { _numMaxOtros = value; } }

        /// <summary>
        /// Normalmente debe estar desactivado. Actívelo sólo si desea compatibilidad con proxys antiguos
        /// que tengan dificultades en procesar el atributo 'Expect'
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Activar compatibilidad para proxys antiguos")]
        [Description("Normalmente debe estar desactivado. Actívelo sólo si desea compatibilidad con proxys antiguos que tengan dificultades en procesar el atributo 'Expect'")]
        [Category("Limitaciones")]
        public bool compatProxyAntiguo { get { return _compatProxyAntiguo; } set { _compatProxyAntiguo = value; } }


		/// <summary>
		/// Descripción del acceso
		/// </summary>
        [Description("Descripción del acceso")]
		[Browsable(false)]
        [Category("Behavior")]
        public override string AccessDescription
        {
            get
            {
                // A null and an empty _url both fall through to the "not set" text. The result is
                // also registered per URL through UrlRequestEx.SetDefaultDescription by
                // inicializarUrlRequest.
                if (_url != null)
                {
                    if (_url.Length > 0)
                    {
                        return ("Fuente de datos remota; servidor de datos " + _url);
                    }
                }
                return ("Fuente de datos remota; servidor de datos no establecido?");
            }
        }

		/// <summary>
		/// Categoría del acceso, que define su tipo de ubicación
		/// </summary>
        [Browsable(false)]
        [Category("Internal")]
        public override string Category { get { return ("remota"); } }


        /// <summary>
        /// Indica si el acceso es singleton o no 
        /// </summary>
        [Category("Internal")]
        [Browsable(false)]
        public override bool Singleton { get { return (false); } }
		/// <summary>
		/// Tiempo de espera máximo para esta conexión, expresado en ms.
		/// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DisplayName("Tiempo límite de espera")]
        [Description("Tiempo de espera máximo para esta conexión, expresado en ms.")]
        [Category("Conexión")]
        public int TimeOut { get { return (_TimeOut); } set { _TimeOut = value; } }

		/// <summary>
		/// Indica si las peticiones al servidor han de ser de una en una, reutilizando la conexión
		/// utilizada previamente. Si se reutiliza, los recursos que consume de máquina y servidor son
		/// menores, aunque el rendimiento puede ser algo menor
		/// </summary>
		[Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
		[DisplayName("Reutilizar conexiones")]
		[Description("Indica si las peticiones al servidor han de ser de una en una, reutilizando la conexión utilizada previamente. Si se reutiliza, los recursos que consume de máquina y servidor son menores, aunque el rendimiento puede ser algo menor")]
		[Category("Conexión")]
        public bool KeepAlive { get { return (_KeepAlive); } set { _KeepAlive = value; } }

        void establecerURLs(string urlTrabajar)
        {
            urlTrabajar = urlTrabajar.Trim();
            if (urlTrabajar.Substring(0, 5).ToUpper() == "HTTP:")
            {
                // The first 5 characters are replaced by "HTTPS:".
                _urlSeg = "HTTPS:" + urlTrabajar.Substring(5);
                return;
            }
            else
            {
                _urlSeg = urlTrabajar;
                return;
            }
        }

        internal override long GetRelationId(int nIdFuente, string tabla, long nVersion)
        {
            // Table names longer than three characters that start with TR_ in any case are refused
            // before any request is made; a name of exactly three characters passes this check.
            if (tabla.Length > 3)
            {
                if (tabla.Substring(0, 3).ToUpper() == "TR_")
                {
                    throw new Exception("No puedo obtener la versión de una tabla en concreto cuando el flujo viene por la conexión remota actual");
                }
            }
            // Sends the source id, table name and version and returns the long read from the
            // reply, retrying WebExceptions over the delays in ListaSegundosReintento and raising
            // the recovery notice after a retry succeeds.
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        // Cabecera especifica del método
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraGetLastVersion(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getSourceIdKey(), nIdFuente);
                        sc.Send(SecurityUtilities.getTableKey(), tabla);
                        sc.Send(SecurityUtilities.getLastVersionKey(), nVersion);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        return (rc.ReadLong(StringTable.di(66004)));
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }

        }
        internal override bool SupportsCodelistCache()
        {
            // Uses ClearPendingState as a connectivity probe: it drops the held and static
            // catalogs and reconnects. Any exception is shown in a message box and turns into
            // false, and the finally restores _TimeOut in every case.
            int TimeOutOriginal = _TimeOut;
            try
            {
                this.ClearPendingState();
            }
            catch (Exception e)
            {
                DialogResult dr = MessageBox.Show("No es posible conectar con el servidor:" + e.Message);
                return (false); // no ha podido conectar
            }
            finally
            {
                this._TimeOut = TimeOutOriginal;
            }
            return true;
        }

        /// <summary>
        /// Abre un cuadro de diálogo que permite editar los atributos privados de este objeto
        /// </summary>
        /// <returns>Resultado de la operación DialogResult.OK si se acepta el nuevo valor de los atributos en el sistema</returns>
        public override DialogResult EditarAtributos()
        {
            // The form edits a separate AccesoASPX instance; only when it closes with OK are the
            // settings listed below copied into this one. _url is written directly, so the URL
            // setter does not run and IdUbicacion is kept.
            FormAccesoASP f = new FormAccesoASP(this);
            DialogResult dr = f.ShowDialog();
            if (f.DialogResult == DialogResult.OK)
            {
                AccesoASPX p = f.AccesoASPX;

                _url = p.URL;
                connSeguraGrabar = p.connSeguraAlGrabar;
                alias = p.ServerAlias;
                descripcion = p.Description;
                compatProxyAntiguo = p.compatProxyAntiguo;
                byteTypeCompressionEnviada = p.byteTypeCompressionEnviada;
                resolucionPreviaNombres = p.resolucionPreviaNombres;
                firewallPresent = p.firewallPresent;
                // firewallIddleMinutes goes through its setter, so a value outside 5 to 60 from
                // the form throws here after the earlier settings were already copied.
                firewallIddleMinutes = p.firewallIddleMinutes;
            }
            return (f.DialogResult);
        }

        /// <summary>
        /// Devuelve la prioridad de este acceso, un número que indica el grado de prioridad respecto del resto
        /// de accesos. Para ajustar la prioridad revise las propiedades de cada ubicación 
        /// </summary>
        public override int Priority()
        {
            // Fixed priority 10 shared by every remote access of this class.
            return(10);
        }

        /// <summary>
        /// Devuelve una cadena que identifica el tipo de ubicación que contiene este acceso, de cara a que 
        /// la capa del sistema que gestiona los permisos, acota las capas que debe solicitar al acceso
        /// </summary>
        /// <returns>Cadena que indica el tipo de acceso o tipo de ubicación que es ésta</returns>
        public override string GetTypeUbication()
        {
            return ("remota");
        }

        internal override void VerifyConnection()
        {
            // The settings are pushed to UrlRequestEx before anything else, so every later request
            // on _url uses the current description, keep-alive, proxy compatibility, name
            // resolution and firewall options.
            inicializarUrlRequest();
            // The bare probe request is skipped when the static cache already holds a catalog for
            // this URL; otherwise building it raises any connection failure before the loading
            // below.
            if (!ExisteCatalogoCacheAlmacenado(this.URL))
            {
                using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, StringTable.di(64891), _TimeOut, CredentialsProvider))
                {
                }
            }

            // The loading block runs only when this call is not nested inside it:
            // LoadServerInformation calls VerifyConnection again, and the flag makes that nested
            // call skip straight to the helper setup.
            if (!cargadoPorUnaSolaHebra)
            {
                {
                    cargadoPorUnaSolaHebra = true;
                    try
                    {
                        LoadServerInformation(SecurityMessage.strObtainingMasterConectionInformation);
                        // The catalog is fetched only when none is held; ReleaseLocks and
                        // ClearPendingState set it to null to force this fetch.
                        if (dsCatalogos == null) dsCatalogos = GetCatalog();
                    }
                    finally
                    {
                        // The flag is cleared in finally so a failed load does not leave every
                        // later call skipping the loading block.
                        cargadoPorUnaSolaHebra = false;
                    }
                    // The permission manager is created after the first load and then kept;
                    // SetSecurity depends on it existing.
                    if (manejadorPermisos == null)
                    {
                        manejadorPermisos = new SecurityManagerAspx(this);
                    }
                }
            }
            // Created lazily for GetChangesDataSet, which serves layers that need no filtering
            // through it.
            if (codelistManager == null)
            {
                codelistManager = new CodelistManager(this);
            }
            // Runs on every call with whatever catalog is held, which may still be null when a
            // nested call reaches this point before the outer call has loaded it.
            DataDispatcher.EstablecerSRIDpeninsula(dsCatalogos);
        }

        private void inicializarUrlRequest()
        {
            // The settings are registered through static UrlRequestEx calls keyed by _url rather
            // than on one request, so they must be refreshed whenever the URL or any of these
            // options changes; VerifyConnection and TestConnection call this first.
            UrlRequestEx.SetDefaultDescription(_url, AccessDescription);
            UrlRequestEx.SetDefaultKeepAlive(_url, _KeepAlive);
            UrlRequestEx.SetCompatibility(_url, this.compatProxyAntiguo);
            UrlRequestEx.SetDefaultPreviousNameResolution(_url, resolucionPreviaNombres);
            UrlRequestEx.SetFirewallParameters(_url, this.firewallPresent, this.firewallIddleMinutes);
        }

        internal override void SetCredentials(string pdbUser, string pdbPassword)
        {
            // Only reconnects through VerifyConnection; requests obtain their credentials from
            // CredentialsProvider rather than from these arguments.
            VerifyConnection();
        }


        internal override void ReleaseLocks()
        {
            // Dropping the held catalog makes the next VerifyConnection fetch it again through
            // GetCatalog.
            dsCatalogos = null;
        }


        /// <summary>
        /// Fuerza la recarga de todos los parámetros, catálogos y relaciones del proyecto
        /// </summary>
        internal override void ClearPendingState()
        {
            // Order matters: the held catalog and the static cache are cleared before
            // VerifyConnection, so both its probe request and its catalog load run again. Clearing
            // sCatalogos affects every instance.
            this.ReleaseLocks();
            if (sCatalogos != null) sCatalogos.Clear();
            this.VerifyConnection();
        }

        public override object GetAttributeLayer(long nLayer, string campoBusqueda, object clave, string nombreColumna)
        {
            return base.GetAttributeLayer(nLayer, campoBusqueda, clave, nombreColumna);
        }

        public override DataRow GetLayerInfo(long numLayer)
        {
            return base.GetLayerInfo(numLayer);
        }

        internal override int[] GetVersionsAtDate(long idUser, string[] usuarioss, string[] grups, DateTime dtime)
        {
            // Same retry scheme as the other single requests, with CheckServerInformation inside
            // the loop; the plain Exception that CheckServerInformation throws is not a
            // WebException and ends the loop at once.
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();
                    CheckServerInformation();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
	                {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraListarPermisos(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdUserKey(), idUser);
                        sc.Send(SecurityUtilities.DameCampoTablaControlSeguridadUsuario(), usuarioss);
                        sc.Send(SecurityUtilities.DameCampoTablaControlSeguridadGrupo(), grups);
                        sc.Send(SecurityUtilities.DameCampoTablaControlSeguridadFecha(), dtime);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        // The reply array is read under the same key that was sent as the request
                        // header.
                        int[] nRes = rc.ReadIntArray(SecurityUtilities.DameCabeceraListarPermisos());
                        if (nIntentos > 0) {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        return (nRes);
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }



		/// <summary>
		/// Recupera desde el servidor los datos sobre los permisos del usuario activo para la capa indicada,
		/// en función de la tabla de control de seguridad. A esto le llamamos la máscara de bits, y así se interpreta
		/// para saber si un usuario puede o no realizar una operación
		/// </summary>
		/// <param name="dr">Fila de datos en la que figuran los permisos existentes sobre la capa seleccionada</param>
		/// <param name="idLayer">Identificador de la capa para la que queremos recuperar los datos de seguridad</param>
        public override void SetSecurity(DataRow dr, long idLayer)
		{
            // A new mask is stored as is when the row has none; otherwise it is combined with AND,
            // so permissions can only narrow, e.g. a stored 7 (111) and a new 5 (101) leave 5
            // (101). manejadorPermisos must already exist.
            int security = manejadorPermisos.GetPermissionMask(dr, idLayer);
            if (dr["Valor_Seguridad"] == DBNull.Value)
			{
                dr["Valor_Seguridad"] = security;
			}
			else
			{
                dr["Valor_Seguridad"] = (int)dr["Valor_Seguridad"] & security;
			}
		}

        internal override DataSet GetDataWithCallback(long[] idLayers, int[] idProjects, DateTime date, DataCallBack DataCallBack, object sender)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();
                    CheckServerInformation();

                    // The request is kept in currentRequest before anything is written, so
                    // CancelCurrentRequest can abort it while the reply is being read.
                    UrlRequestEx urlPeticion = currentRequest = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                    using (urlPeticion)
                    {
                        SendCommand sc = new SendCommand(currentRequest.GetRequestStream(), SecurityUtilities.getHeadCall(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.GetLayerListKey(), idLayers);
                        sc.Send(SecurityUtilities.GetProjectListKey(), idProjects);
                        sc.Send(SecurityUtilities.getDateKey(), date, true);
                        sc.Send(SecurityUtilities.getModeKey(), true, true);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(currentRequest.GetResponseStream(), serverCommServerVersion);

                        // DataCallBack and sender are handed to ReadDataSet together with the
                        // answer key, and the whole DataSet is returned once reading ends.
                        DataSet ds = rc.ReadDataSet(SecurityUtilities.getAnswerKey(), DataCallBack, sender);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        return (ds);
                    }
                }
                catch (System.Net.WebException e)
                {
                    // A cancelled request is not retried: the caller gets one empty table per
                    // requested layer, named by its id, e.g. {12, 40} gives tables "12" and "40".
                    // Any other status follows the usual retry.
                    if (e.Status == WebExceptionStatus.RequestCanceled)
                    {

                        DataSet ds = new DataSet();
                        foreach (long il in idLayers)
                        {
                            ds.Tables.Add(new DataTable(il.ToString()));
                        }

                        return (ds);
                    }
                    else
                    {
                        if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                        throwSegmentEventWebException(nIntentos, e.Message, URL);
                        nIntentos++;
                    }
                }
            }
        }

        internal override DataSet GetChangesDataSet(long[] layers, string[] workingUnits, string[] processes, DateTime dtime, string operation, string indiceChoice , int numMaxRows)
        {
            // Short overload that passes cambiarRolesCache as true, so layers that need no
            // filtering may be served locally.
            return(GetChangesDataSet(layers, workingUnits, processes, dtime, operation, indiceChoice, numMaxRows, true));
        }

        private bool checkCodelistCachedNotNecessaryNextQuery(string[] unitsOfWork, string process, string selectionChoice, int numMaxRows)
        {
            // Local service is allowed only when there is no unit filter, no operation, no
            // selection and no row limit, e.g. an empty array, two nulls and 0 give true, while
            // numMaxRows 100 gives false. A null unitsOfWork would throw on Length.
            // GetChangesDataSet passes its operation argument as process.
            if (unitsOfWork.Length == 0 && process == null && selectionChoice == null && numMaxRows <= 0)
            {
                return (true);
            }
            return (false);
        }

        internal override IDataReader OpenDataReader(long idLayer, string[] strWorkingUnits, string[] acceso, DateTime dtime, string strOperation, string strSeleccionado)
		{
            AspxDataReader ra = null;
            DataSet ds = null;
            DataTable dtDatos = null;
            DataTable dtVersiones = null;
            // Rows per package; 5000 is kept for catalog type 3 and raised below for other types.
            int lengthPackage = 5000;
        
            // The layer's catalog row decides the page size: type 3 keeps 5000 rows per package,
            // every other type gets 20000. A layer missing from the codelist table throws before
            // any request.
            DataSet dslayerType = GetCatalog(); 
            DataRow[] drLayerSearched = dslayerType.Tables[SecurityUtilities.getCodelistKey()].Select(SecurityUtilities.getIdLayer() + "=" +idLayer.ToString()); 
            if (drLayerSearched.Length == 0)
            { 
                throw new Exception("El layer " + idLayer.ToString() + " no existe en tabla Codelist");
            }

            if (Convert.ToInt32(drLayerSearched[0][SecurityUtilities.getIdTypeLayer()]) != 3)
            { 
                lengthPackage = 20000; 
            } 

            VerifyConnection();
            // Random number that names this query on the server; the reader receives it as
            // QueryHandle, and FetchTable sends such a handle back under the same key to fetch
            // later pages.
            long transaction = DataUtils.Utilidad.DameNumeroAleatorio();

            // Up to five attempts, retried only on timeouts with a 10 s pause between them; any
            // other WebException, or a timeout on the fifth attempt, is rethrown. Setting the
            // counter to 0 ends the loop after success.
            int nIntentosTotales = 5;
            while (nIntentosTotales > 0)
            {
                UrlRequestEx urlPeticion = null;
                try
                {
                    VerifyConnection();
                    urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                    SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), StringTable.di(66335), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(SecurityUtilities.getCampoNConexion(), transaction);
                    sc.Send(SecurityUtilities.getIdLayer(), idLayer);
                    sc.Send(SecurityUtilities.GetUnitFiltersKey(), strWorkingUnits);
                    sc.Send(SecurityUtilities.GetProjectListKey(), acceso);
                    sc.Send(SecurityUtilities.getDateKey(), dtime);
                    sc.Send(StringTable.di(66422), strOperation);
                    sc.Send(SecurityUtilities.getSelected(), strSeleccionado);
                    sc.Send(SecurityUtilities.getLengthPackage(), lengthPackage);
                    sc.Close();

                    ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                    ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetDataReaderStageFinal());
                    // The reply carries two tables: the first is detached from ds and becomes the
                    // reader's SchemaTable, the second stays in ds and becomes its ResultTable.
                    dtDatos = ds.Tables[0];
                    dtVersiones = ds.Tables[1];
                    ds.Tables.Remove(dtDatos);
                    rc.Close();
                    nIntentosTotales = 0;
                }
                catch (System.Net.WebException webex)
                {
                    if (webex.Status != WebExceptionStatus.Timeout || nIntentosTotales == 1)
                    {
                        throw;
                    }
                    System.Threading.Thread.Sleep(10000);
                    nIntentosTotales--;
                }
                finally
                {
                    // Disposed in finally on every attempt, because a fresh request is built at
                    // the top of each pass.
                    if (urlPeticion != null) urlPeticion.Dispose();
                }
            }

            // The reader starts before its first row with CurrentRow -1, covers rows 1 to
            // lengthPackage, and keeps this access as Accessor for further requests.
            ra = new AspxDataReader();
            ra.QueryHandle = transaction;
            ra.SchemaTable = dtDatos;
            ra.ResultTable = dtVersiones;
            ra.StartRow = 1;
            ra.EndRow = lengthPackage;
            ra.CurrentRow = -1;
            ra.Accessor = this;
            return (ra);
        }

        /// <summary>
        /// Fetches the next page of a paged read. The queryHandle is sent as the
        /// transaction number of the open query. Timeouts are retried 5 times with 5 s waits.
        /// </summary>
        internal DataTable FetchTable(long queryHandle, int fromPk, int numMaxRows)
        { 
            // nIntentosTotales counts attempts: a timeout on attempts one to four waits 5 s and
            // tries again, while a timeout on the fifth or any other WebException is rethrown. The
            // page is detached from the reply DataSet before it is returned.
            int nIntentosTotales = 5; 
            DataTable dt = null;

            while (nIntentosTotales > 0)
            {
                UrlRequestEx urlPeticion = null;
                try
                {
                    VerifyConnection();
                    urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                    SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraGetDataReaderStageFinalDataTableFromPks(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(SecurityUtilities.getCampoNConexion(), queryHandle);
                    sc.Send(SecurityUtilities.getPk(), fromPk);
                    sc.Send(SecurityUtilities.getNumMaxRows(), numMaxRows);
                    sc.Close();
                    ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                    DataSet ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetDataReaderStageFinalDataTableFromPks());
                    dt = ds.Tables[0];
                    ds.Tables.Remove(dt);

                    rc.Close();
                    nIntentosTotales = 0;
                   
                }
                catch (System.Net.WebException webex)
                {
                    if (webex.Status == WebExceptionStatus.Timeout)
                    {
                        if (nIntentosTotales == 1)
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                    System.Threading.Thread.Sleep(5000);
                    nIntentosTotales--;
                }
                finally
                {
                    if (urlPeticion != null) urlPeticion.Dispose();
                }
            }
            return (dt); 
        }

        internal void NotifyIdRequest(long layerId)
        {
            // Sends layerId under the connection-number key with the massive-insert header,
            // retrying timeouts in the same five-attempt scheme as FetchTable; any other
            // WebException ends the method.
            int nIntentosTotales = 5;
            while (nIntentosTotales > 0)
            {
                UrlRequestEx urlPeticion = null;
                try
                {
                    VerifyConnection();
                    urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                    SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraMasiveInsert(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(SecurityUtilities.getCampoNConexion(), layerId);
                    sc.Close();
                    ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                    // The reply string is read before the receiver is closed, which completes the
                    // exchange; the method returns nothing.
                    string strError = rc.ReadString(SecurityUtilities.getError());
                    rc.Close();
                    nIntentosTotales = 0;

                }
                catch (System.Net.WebException webex)
                {
                    if (webex.Status == WebExceptionStatus.Timeout)
                    {
                        if (nIntentosTotales == 1)
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                    System.Threading.Thread.Sleep(5000);
                    nIntentosTotales--;
                }
                finally
                {
                    if (urlPeticion != null) urlPeticion.Dispose();
                }
            }
        }

        internal override IDataReader OpenVersionReader(long layerId, int[] usolUnitsRoot, DateTime dtime, string strSeleccionado)
        {
            AspxDataReader ra = null;
            DataSet ds = null;
            DataTable dtDatos = null;
            DataTable dtVersiones = null;
            // Unlike OpenDataReader, the page size stays at 5000 for every layer and no catalog
            // lookup is made; the working units travel as an int array.
            int lengthPackage = 5000;

            VerifyConnection();
            long transaction = DataUtils.Utilidad.DameNumeroAleatorio();

            // Same five-attempt timeout retry with 10 s pauses as OpenDataReader.
            int nIntentosTotales = 5;
            while (nIntentosTotales > 0)
            {
                UrlRequestEx urlPeticion = null;
                try
                {
                    VerifyConnection();
                    // Cabecera especifica del método
                    urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                    SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraGetDataReaderStageFinal(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(SecurityUtilities.getCampoNConexion(), transaction);
                    sc.Send(SecurityUtilities.getIdLayer(), layerId);
                    sc.Send(SecurityUtilities.getWorkingUnits(), usolUnitsRoot);
                    sc.Send(SecurityUtilities.getDateKey(), dtime);
                    sc.Send(SecurityUtilities.getSelected(), strSeleccionado);
                    sc.Send(SecurityUtilities.getLengthPackage(), lengthPackage);
                    sc.Close();

                    ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                    ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetDataReaderStageFinal());
                    dtDatos = ds.Tables[0];
                    dtVersiones = ds.Tables[1];
                    ds.Tables.Remove(dtDatos);

                    rc.Close();
                    nIntentosTotales = 0;
                }
                catch (System.Net.WebException webex)
                {
                    if (webex.Status == WebExceptionStatus.Timeout)
                    {
                        if (nIntentosTotales == 1)
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                    System.Threading.Thread.Sleep(10000);
                    nIntentosTotales--;
                }
                finally
                {
                    if (urlPeticion != null) urlPeticion.Dispose();
                }
            }

            ra = new AspxDataReader();
            // The reader also gets BatchSize 5000, which OpenDataReader does not set.
            ra.BatchSize = 5000;
            ra.QueryHandle = transaction;
            ra.SchemaTable = dtDatos;
            ra.ResultTable = dtVersiones;
            ra.StartRow = 1;
            ra.EndRow = lengthPackage;
            ra.CurrentRow = -1;
            ra.Accessor = this;
            return (ra);
        }



        internal override DataSet GetChangesDataSet(long[] idLayer, string[] workingUnits, string[] process, DateTime dtime, string operation, string seleccionado, int numMaxRows, bool cambiarRolesCache)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    DataSet ds = new DataSet();
                    DataSet dsCacheInformation = new DataSet();

                    VerifyConnection();

                    // Layers are split: those the catalog marks active and that need no filtering
                    // go to positivesCached and are served by codelistManager, the rest go to
                    // negativesCached and are requested from the server. E.g. with layers {3, 8},
                    // only 3 active and no filters, 3 is served locally and 8 is requested.
                    List<long> positivesCached = new List<long>();
                    List<long> negativesCached = new List<long>();
                    if (cambiarRolesCache)
                    {
                        foreach (long project in idLayer)
                        {
                            if (_UtilBD.IsActiveRecord(project, dsCatalogos))
                            {
                                if (checkCodelistCachedNotNecessaryNextQuery(workingUnits, operation, seleccionado, numMaxRows))
                                {
                                    positivesCached.Add(project);
                                    continue;
                                }
                            }
                            negativesCached.Add(project);
                        }
                    }
                    else
                    {
                        // With cambiarRolesCache false every layer is requested from the server,
                        // whatever the catalog says.
                        negativesCached.AddRange(idLayer);
                    }

                    if (positivesCached.Count > 0)
                    {
                        // Cached layers are read first and kept apart, so a retried server request
                        // does not ask codelistManager twice for the same attempt's data.
                        dsCacheInformation.Merge(codelistManager.GetCodelist(positivesCached.ToArray()));
                    }
                    // When every layer was served locally no request is made and ds stays the
                    // empty DataSet created above, so the result is only the cached data.
                    if (negativesCached.Count != 0)
                    {
                        CheckServerInformation();
                        UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                        using (urlPeticion)
                        {
                            // Blank means null or only whitespace. With no operation, no selection
                            // and no row limit the shorter request filters by units only;
                            // otherwise the by-table request also carries operation, selection and
                            // row limit.
                            bool cargaPorFiltroUnidades = (operation == null || operation.Trim() == "")
                                && (seleccionado == null || seleccionado.Trim() == "")
                                && numMaxRows <= 0;
                            if (cargaPorFiltroUnidades)
                            {
                                SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.getGetAllCodelistKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                                sc.Send(SecurityUtilities.GetLayerListKey(), negativesCached.ToArray());
                                sc.Send(SecurityUtilities.GetUnitFiltersKey(), workingUnits);
                                sc.Send(SecurityUtilities.GetProjectListKey(), process);
                                sc.Send(SecurityUtilities.getDateKey(), dtime);
                                sc.Close();
                                ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                                ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetAllCodelistKey());
                            }
                            else
                            {
                                SendCommand scol = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.getGetAllCodelistKeyByTable(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                                scol.Send(SecurityUtilities.GetLayerListKey(), negativesCached.ToArray());
                                scol.Send(SecurityUtilities.GetUnitFiltersKey(), workingUnits);
                                scol.Send(SecurityUtilities.GetProjectListKey(), process);
                                scol.Send(SecurityUtilities.getDateKey(), dtime);
                                scol.Send(SecurityUtilities.getMasiveOperation(), operation);
                                scol.Send(SecurityUtilities.getSeleccionado(), seleccionado);
                                scol.Send(SecurityUtilities.getNumMaxRows(), numMaxRows);
                                scol.Close();
                                ReceiveCommand rc2 = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                                ds = rc2.ReadDataSet(SecurityUtilities.getAnswerGetAllCodelistKeyByTable());
                            }
                        }
                    }
                    // The cached layers are merged into the server reply, so one DataSet covers
                    // every requested layer whichever side supplied it.
                    ds.Merge(dsCacheInformation);
                    if (nIntentos > 0)
                    {
                        AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                        er.Error = 0;
                        er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                        DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                    }
                    return (ds);
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        /// <summary>
        /// Raises a retry warning with Error 1 naming the delay, then blocks the calling thread for
        /// ListaSegundosReintento[nIntentos] seconds, e.g. 2 becomes 2000 ms. With nIntentos at or
        /// past the list size it does nothing; callers rethrow before reaching that case.
        /// </summary>
        private static void throwSegmentEventWebException(int nIntentos, string sMesaje, string url)
        {
            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
            if (nIntentos < DataDispatcher.ListaSegundosReintento.Count)
            {
                er.message = DateTime.Now.ToString() + ", " + url + ": " + "recuperando servidor en " + DataDispatcher.ListaSegundosReintento[nIntentos] + " segundo(s).\nPulse botón cancelar para abandonar servidor en un momento dado";
                er.exceptionText = sMesaje;
                er.numReintento = nIntentos;
                er.Error = 1;
                DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                System.Threading.Thread.Sleep(DataDispatcher.ListaSegundosReintento[nIntentos] * 1000);
            }
        }



        internal override void SendChangesWithCallback(long [] layerId, string [] unitFilters, string [] process, DateTime date, DataCallBack DataCallBack, object sender, string operation, string seleccionado, int numMaxRows)
        {
            // Fetches everything first through GetChangesDataSet, then feeds rows to DataCallBack
            // layer by layer in the order of layerId. Each layer needs a table named by its id in
            // the result; a missing one gives null from the lookup and the loop throws.
            DataSet ds = GetChangesDataSet(layerId, unitFilters, process, date, operation, seleccionado, numMaxRows);
            foreach (long layer in layerId)
            {
                foreach (DataRow dr in ds.Tables[layer.ToString()].Rows)
                {
                    DataCallBack(sender, dr);
                }
            }
        }

        internal override DataSet GetDataSetByLayers(long[] layerId, long[] OIDs, DateTime date)
        {
            // Sends the layer and OID arrays with the date and returns the whole reply read under
            // the catalog-dataset key, retrying WebExceptions over ListaSegundosReintento.
            int nIntentos = 0;

            while (true)
            {
                try
                {
                    VerifyConnection();
                    CheckServerInformation();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        // Cabecera especifica del método
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraByVersion(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.GetLayerListKey(), layerId);
                        sc.Send(SecurityUtilities.getOIDListKey(), OIDs);
                        sc.Send(SecurityUtilities.getDateKey(), date);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        DataSet ds = rc.ReadDataSet(SecurityUtilities.getdsCatalogosConst());
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        return (ds);
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        /// <summary>
        /// Obtiene un número de huella que nos detecta si algún catálogo ha ido cambiando.
        /// </summary>
        /// <returns>HashCode del catálogo, -99 si no se ha podido obtener</returns>
        public override long GetCatalogHashCode()
        {
            // Only reading the reply is guarded: any failure there gives -99, while errors while
            // building the request or sending the header propagate. There is no VerifyConnection
            // call and no retry.
            long lResult;
            using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
            {
                // Cabecera especifica del método
                SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraGetCatalogHashCode(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                sc.Close();

                try
                {
                    ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                    lResult = rc.ReadLong(SecurityUtilities.getCatalogHashCode());
                }
                catch
                {
                    lResult = -99;
                }
                
            }
            return (lResult);
        }

        /// <summary>
        /// Devuelve la tabla de codelist que existe en el servidor, completa, no tiene limite de número máximo de filas
        /// </summary>
        public override DataSet GetCatalog()
        {
            DataSet result = null;
            int nIntentos = 0;
            // First choice is the static cache for this URL, shared by every instance; a type
            // column is added through AddCampoDc_Type before the catalog is used.
            if (ExisteCatalogoCacheAlmacenado(URL))
            {
                result = GetCatalogoCacheAlmacenado(URL);
                UtilidadesBD.AddCampoDc_Type(result);
            }
            else
            {
                // Without a static entry, the held catalog is reused unless CatalogNeedsRefresh
                // asks for a new one.
                if (!CatalogNeedsRefresh())
                {
                    result = dsCatalogos;
                }
                else
                {
                    while (true)
                    {
                        try
                        {
                            using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                            {
                                // Cabecera especifica del método
                                SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraGetCatalog(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                                // The versions the client already holds go with the request, as
                                // the pairs built by DameVersionesDataSet, or {-1} when there is
                                // no held catalog.
                                sc.Send(SecurityUtilities.getCodelistTableChangesKey(), DameVersionesDataSet());
                                sc.Close();

                                ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                                result = rc.ReadDataSet(SecurityUtilities.getAnswerGetCatalog());
                                UtilidadesBD.AddCampoDc_Type(result);
                                // When the reply contains the table named by that StringTable
                                // entry, the held catalog is kept instead of the reply.
                                if (result.Tables[StringTable.di(67216)] != null)
                                {
                                    result = dsCatalogos;
                                }
                                if (nIntentos > 0)
                                {
                                    AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                                    er.Error = 0;
                                    er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                                    DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                                }
                                break;
                            }
                        }
                        catch (System.Net.WebException e)
                        {
                            if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                            throwSegmentEventWebException(nIntentos, e.Message, URL);
                            nIntentos++;
                        }
                    }
                    // After a fresh load the hash, the held catalog, the saved cache and the
                    // static cache are updated in that order, and the master server information is
                    // loaded.
                    cachedCatalogHash = DataUtils.DataTableStream.GetHashCode(result);
                    dsCatalogos = result;
                    SaveCatalogCache();
                    this.AlmacenarCatalogoCache(URL, result.Copy());
                    LoadServerInformation(SecurityMessage.strObtainingMasterConectionInformation);
                }
                // Storing again is harmless: AlmacenarCatalogoCache ignores a URL already present
                // and a catalog whose codelist table is empty.
                this.AlmacenarCatalogoCache(URL, result.Copy());
            }

            // Every path ends here: the layer rows are validated, the result becomes the held
            // catalog, storage precision is applied, and callers receive a copy, so changes they
            // make never reach dsCatalogos.
            this.ValidateLayerRows(result);
            dsCatalogos = result;
            ApplyStoragePrecision();
            return (dsCatalogos.Copy());
        }

        /// <summary>
        /// Returns {-1} when there is no held catalog, no codelist table or no row matching
        /// getACCEFilter. Otherwise it returns two longs per matching row, so two rows give four
        /// values.
        /// </summary>
        private long[] DameVersionesDataSet()
        {
            if (dsCatalogos == null)
            {
                return (new long[] { -1 });
            }
            if (dsCatalogos.Tables[SecurityUtilities.getCodelistKey()] == null)
            {
                return (new long[] { -1 });
            }
            DataRow[] drs = dsCatalogos.Tables[SecurityUtilities.getCodelistKey()].Select(SecurityUtilities.getACCEFilter());
            if (drs.Length == 0)
            {
                return (new long[] { -1 });
            }
            long[] vs = new long[drs.Length * 2];
            for (int i = 0; i < drs.Length; i++)
            {
                // The first value of a pair is the row's geographic codelist id or, when that is
                // DBNull, the latest version read from the first row of the table named by
                // getVersionLayerGeographicCodelist; the second is the row's layer id.
                if (drs[i][SecurityUtilities.getIdLayerGeographicCodelist()] == System.DBNull.Value)
                {
                    vs[i * 2] = long.Parse(dsCatalogos.Tables[SecurityUtilities.getVersionLayerGeographicCodelist()].Rows[0][SecurityUtilities.getLatestVersionGeographicCodelistTable()].ToString());
                }
                else
                {
                    vs[i * 2] = long.Parse(drs[i][SecurityUtilities.getIdLayerGeographicCodelist()].ToString());
                }
                vs[i * 2 + 1] = long.Parse(drs[i][SecurityUtilities.getIdLayer()].ToString());
            }
            return (vs);
        }

        internal override DataSet GetDataByVersions(long[] layerId, int[] processId, int[] beginningHashChanges, long[] lastVersion, int[] processOutHashChanges)
        {
            // Checks the connection and the server information, then returns an empty DataSet; the
            // request is created and disposed without any command written to it.
            VerifyConnection();
            CheckServerInformation();

            DataSet ds = new DataSet();
            using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
            {
            }
            return ds;
        }

        /// <summary>
        /// Indica si el acceso es local o no, es decir si es de acceso directo o a través de red.
        /// </summary>
        [Category("Internal")]
        [Browsable(false)]
        public override bool IsLocal { get { return (false); } }
        internal override DataTable GetLayerDataTable(long idLayer, string[] del, string[] user, string process, DateTime dtime)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();
                    CheckServerInformation();

                    // Sends the layer, units, user list, operation and date, and returns the first
                    // table of the reply read under the same answer key as the unit-filtered
                    // GetChangesDataSet request.
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        // Cabecera especifica del método
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.getOIDandGCKeys(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayer(), idLayer);
                        sc.Send(SecurityUtilities.getWorkingUnits(), del);
                        sc.Send(SecurityUtilities.GetProjectListKey(), user);
                        sc.Send(SecurityUtilities.getMasiveOperation(), process);
                        sc.Send(SecurityUtilities.getDateKey(), dtime);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        DataSet ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetAllCodelistKey());

                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }

                        return (ds.Tables[0]);
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        internal sealed override DataSet GetCodelistChanges(long idLayer, ArrayList lstLayers, object[] filtros, arrayVersion[] versionesInicio, arrayVersion[] versionesFin, out arrayVersion[] versionesServidor, out DataTable dtCodelist, object[] valoresFiltro, object[] objetosVersion)
        {
            // compatiblePersonalCache selects the long-based exchange. Otherwise the versions are
            // narrowed to int arrays, exchanged through ExchangeIntVersions, and each returned int
            // is wrapped in a new arrayVersion holding idLayer with that version.
            if (compatiblePersonalCache)
            {
                return (ExchangeVersions(idLayer, lstLayers, filtros, versionesInicio, versionesFin, out versionesServidor, out dtCodelist, valoresFiltro, objetosVersion));
            }
            int[] versionesInicio32 = arrayVersion.getVersiones32(versionesInicio);
            int[] versionesFin32 = arrayVersion.getVersiones32(versionesFin);
            int[] versionesServidor32;
            DataSet ds = ExchangeIntVersions(idLayer, lstLayers, filtros, versionesInicio32, versionesFin32, out versionesServidor32, out dtCodelist, valoresFiltro);
            versionesServidor = new arrayVersion[versionesServidor32.Length];
            for (int i = 0; i < versionesServidor.Length; i++)
            {
                versionesServidor[i] = new arrayVersion();
                versionesServidor[i].add(idLayer, versionesServidor32[i]);
            }
            return (ds);
        }

        internal DataSet ExchangeVersions(long idLayer, ArrayList lstLayers, object[] filtros, arrayVersion[] versionesInicio, arrayVersion[] versionesFin, out arrayVersion[] versionesServidor, out DataTable dtCodelist, object[] valoresFiltro, object[] objetosVersion)
        {
            // Checked once before the loop, so a server-information failure here is not retried.
            CheckServerInformation();
            versionesServidor = arrayVersion.createArray(lstLayers.Count);
            dtCodelist = new DataTable();
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();
                    // Each lstLayers element must be a boxed long; a boxed int would make the
                    // unboxing cast throw InvalidCastException.
                    long[] layers = new long[lstLayers.Count];
                    for (int i = 0; i < lstLayers.Count; i++)
                    {
                        layers[i] = (long)lstLayers[i];
                    }
                    // Filters are flattened by SerializeFilters inside the loop, so each retry
                    // rebuilds them from the same arguments.
                    long[] filtrosSerializados = SerializeFilters(filtros, valoresFiltro);

                    // Stored in currentRequest so CancelCurrentRequest can abort this exchange.
                    UrlRequestEx urlPeticion = currentRequest = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                    using (urlPeticion)
                    {
                        SendCommand sc = new SendCommand(currentRequest.GetRequestStream(), StringTable.di(67461), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.GetLayerListKey(), layers);
                        sc.Send(StringTable.di(67484), arrayVersion.serialarray(versionesInicio));
                        sc.Send(StringTable.di(67501), arrayVersion.serialarray(versionesInicio));
                        sc.Send(StringTable.di(67524), arrayVersion.serialarray(versionesFin));
                        sc.Send(StringTable.di(67547), filtrosSerializados);
                        sc.Send(StringTable.di(67570), arrayVersion.arobserial(objetosVersion));
                        // Tells the server whether DataDispatcher.personalCache exists on this
                        // client.
                        sc.Send(StringTable.di(67593), DataDispatcher.personalCache != null, false);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(currentRequest.GetResponseStream(), serverCommServerVersion);
                        DataSet ds = rc.ReadDataSet(StringTable.di(67626));
                        // The codelist table and the version array are taken from the reply, and
                        // that table is then removed so the returned DataSet only carries layer
                        // data while dtCodelist keeps the removed table.
                        dtCodelist = ds.Tables[StringTable.di(17152)];
                        long[] versiones = rc.ReadLongArray(StringTable.di(67665));
                        versionesServidor = arrayVersion.deserialArray(versiones);
                        ds.Tables.Remove(StringTable.di(17152));
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        return (ds);
                    }
                }
                catch (System.Net.WebException e)
                {
                    // Cancellation is not retried: it returns empty tables named by layer id and a
                    // versionesServidor array of lstLayers.Count null entries.
                    if (e.Status == WebExceptionStatus.RequestCanceled)
                    {
                        DataSet ds = new DataSet();
                        versionesServidor = new arrayVersion[lstLayers.Count];
                        foreach (long il in lstLayers)
                        {
                            ds.Tables.Add(new DataTable(il.ToString()));
                        }
                        return (ds);
                    }
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        /// <summary>
        /// Packs each filter as four header ints copied from filtros[i], then the count of its
        /// values, then the values; e.g. header {1,2,3,4} with values {10,20} becomes
        /// [1,2,3,4,2,10,20]. Buffer.BlockCopy works in bytes, hence the factor 4 and the 16-byte
        /// header.
        /// </summary>
        private int[] SerializeFilters32(object[] filtros, object[] valoresFiltro)
        {
            int longitud = 0;
            for (int i = 0; i < filtros.Length; i++)
            {
                // First pass sizes the result: five slots per filter plus its value count. Each
                // valoresFiltro[i] must be an int[] and each filtros[i] an int[] of at least four
                // items.
                longitud += 5 + ((int[])valoresFiltro[i]).Length;
            }
            int[] resultado = new int[longitud];
            longitud = 0;
            for (int i = 0; i < filtros.Length; i++)
            {
                int numValores = ((int[])valoresFiltro[i]).Length;
                Buffer.BlockCopy((int[])filtros[i], 0, resultado, longitud * 4, 16);
                resultado[longitud + 4] = numValores;
                Buffer.BlockCopy((int[])valoresFiltro[i], 0, resultado, (longitud + 5) * 4, numValores * 4);
                longitud += 5 + numValores;
            }
            return (resultado);
        }

        internal DataSet ExchangeIntVersions(long idLayer, ArrayList lstLayers, object[] filtros, int[] versionesInicio, int[] versionesFin, out int[] versionesServidor, out DataTable dtCodelist, object[] valoresFiltro)
        {
            CheckServerInformation();
            versionesServidor = new int[lstLayers.Count];
            dtCodelist = new DataTable();
            VerifyConnection();
            DataSet ds = new DataSet();
            long[] layers = new long[lstLayers.Count];
            for (int i = 0; i < lstLayers.Count; i++)
            {
                layers[i] = (long)lstLayers[i];
            }
            int[] filtrosSerializados = SerializeFilters32(filtros, valoresFiltro);
            // A single attempt: a WebException is not rethrown here, and ds is returned as it
            // stood, replaced by empty per-layer tables and a zeroed version array when the
            // request was cancelled.
            try
            {
                UrlRequestEx urlPeticion = currentRequest = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                using (urlPeticion)
                {
                    SendCommand sc = new SendCommand(currentRequest.GetRequestStream(), StringTable.di(67461), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(SecurityUtilities.GetLayerListKey(), layers);
                    sc.Send(StringTable.di(67484), versionesInicio);
                    sc.Send(StringTable.di(67524), versionesFin);
                    sc.Send(StringTable.di(67547), filtrosSerializados);
                    sc.Close();

                    ReceiveCommand rc = new ReceiveCommand(currentRequest.GetResponseStream(), serverCommServerVersion);
                    ds = rc.ReadDataSet(StringTable.di(67626));
                    dtCodelist = ds.Tables[StringTable.di(17152)];
                    DataTable dtVersiones = ds.Tables[StringTable.di(67690)];
                    // Each row's first column holds one server version, stored at the same index
                    // in versionesServidor; both helper tables are then removed so only layer data
                    // remains in ds.
                    for (int i = 0; i < dtVersiones.Rows.Count; i++)
                    {
                        versionesServidor[i] = (int)dtVersiones.Rows[i][0];
                    }
                    ds.Tables.Remove(StringTable.di(17152));
                    ds.Tables.Remove(StringTable.di(67690));
                    return (ds);
                }
            }
            catch (System.Net.WebException e)
            {
                if (e.Status == WebExceptionStatus.RequestCanceled)
                {
                    ds = new DataSet();
                    versionesServidor = new int[lstLayers.Count];
                    foreach (long il in lstLayers)
                    {
                        ds.Tables.Add(new DataTable(il.ToString()));
                    }
                }
                return (ds);
            }
        }

        /// <summary>
        /// Same layout as SerializeFilters32, written into longs one value at a time: four header
        /// ints from filtros[i], the count, then the values, which here must be long[]. Two filters
        /// with 1 and 3 values give (5+1) + (5+3) = 14 longs.
        /// </summary>
        private long[] SerializeFilters(object[] filtros, object[] valoresFiltro)
        {
            int longitud = 0;
            for (int i = 0; i < filtros.Length; i++)
            {
                longitud += 5 + ((long[])valoresFiltro[i]).Length;
            }
            long[] resultado = new long[longitud];
            longitud = 0;
            for (int i = 0; i < filtros.Length; i++)
            {
                for (short j = 0; j < 4; j++)
                {
                    resultado[longitud++] = ((int[])filtros[i])[j];
                }
                int numValores = ((long[])valoresFiltro[i]).Length;
                resultado[longitud++] = numValores;
                for (short j = 0; j < numValores; j++)
                {
                    resultado[longitud++] = ((long[])valoresFiltro[i])[j];
                }
            }
            return (resultado);
        }

        /// <summary>
        /// Recupera un conjunto de datos de una capa entre dos versiones, a partir de una clave primaria y con un máximo de filas
        /// </summary>
        public override System.Data.DataSet GetDataByVersion(long idLayer, int minVersion, int maxVersion, long firstPk, int numMaxRows)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        // Cabecera especifica del método
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraDataByVersion(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayer(), idLayer);
                        sc.Send(SecurityUtilities.getMinVersionKey(), minVersion);
                        sc.Send(SecurityUtilities.getMaxVersionKey(), maxVersion);
                        sc.Send(SecurityUtilities.getFirstPk(), firstPk);
                        sc.Send(SecurityUtilities.getNumMaxRow(), numMaxRows);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        // The recovery notice is raised before the DataSet is read, so it fires
                        // even if reading then fails.
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        DataSet ds = rc.ReadDataSet(AccesoAspx_RequestMethodKeys.getDataSetKey());
                        return (ds);
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }
        internal override DataSet GetLayerCatalog(long idSource)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    // Sends idSource under the layer-id key and returns null both for a missing
                    // reply DataSet and for one without tables.
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        // Cabecera especifica del método
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraGetSRSinformation(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayer(), idSource);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        DataSet ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetSRSsinformation());
                        if (ds == null || ds.Tables.Count == 0)
                        {
                            return (null);
                        }
                        else
                        {
                            return (ds);
                        }
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }
        /// <summary>
        /// Devuelve la última versión archivada en un determinado servidor.
        /// </summary>
        /// <returns>Integer con la última versión</returns>
        public override int GetLastVersionBySource(long idSource, bool considerarVersionConsolidada)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    // Returns the int read under the last-version key, retrying WebExceptions like
                    // the other single requests; the consolidated-version flag goes with the
                    // source id.
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        // Cabecera especifica del método
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraMaximumViewerVersion(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayer(), idSource);
                        sc.Send(SecurityUtilities.getConsiderarVersionConsolidada(), considerarVersionConsolidada, false); 
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        return (rc.ReadInt(SecurityUtilities.getLastVersionKey()));
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }


        /// <summary>
        /// Devuelve la siguiente versión, desde la que se le pasa como parámetro del método, en la que existe información
        /// y en este servidor concreto al que referencia este acceso
        /// </summary>
        /// <returns>Integer con la siguiente versión</returns>
        public override int GetNextVersionWithDataInDmod(long idLayer, int fromVersion)
        {
            // Always throws; this access does not offer the lookup.
            throw (new Exception("No se ha definido el método"));
        }
		public override DataTable GetDataByLayerBoxVersion(long idSource, long idLayer, XBox box, int version, long firstPk, int numMaxRows)
		{
            // Checked once before the loop, so a server-information failure is not retried.
            CheckServerInformation();

            DataSet ds = null;
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();
                    // Stored in currentRequest so CancelCurrentRequest can abort it; a
                    // cancellation here has no special case and goes through the normal
                    // WebException retry.
                    UrlRequestEx urlPeticion = currentRequest = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                    using (urlPeticion)
                    {
                        SendCommand sc = new SendCommand(currentRequest.GetRequestStream(), SecurityUtilities.DameCabeceraGetDataByLayerBoxVersion(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getLayerIdKey(), idSource);
                        sc.Send(SecurityUtilities.getIdLayer(), idLayer);
                        // The two corners travel as four separate text values produced by
                        // ToString, next to the version, first key and row limit.
                        sc.Send(SecurityUtilities.getBoxP1x_Key(), box.P1.X.ToString());
                        sc.Send(SecurityUtilities.getBoxP1y_Key(), box.P1.Y.ToString());
                        sc.Send(SecurityUtilities.getBoxP2x_Key(), box.P2.X.ToString());
                        sc.Send(SecurityUtilities.getBoxP2y_Key(), box.P2.Y.ToString());
                        sc.Send(SecurityUtilities.getVersionIdentificador(), version);
                        sc.Send(SecurityUtilities.getFirstPk(), firstPk);
                        sc.Send(SecurityUtilities.getNumMaxRow(), numMaxRows);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(currentRequest.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetDataByLayerBoxVersion());
                    }

                    // Null is returned both for a missing reply DataSet and for one without
                    // tables; otherwise only the first table.
                    if (ds == null || ds.Tables.Count == 0)
                    {
                        return (null);
                    }
                    else
                    {
                        return (ds.Tables[0]);
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
		}

		/// <summary>
		/// Apertura de transacciones. No realiza ninguna acción.
		/// </summary>
		public override void OpenTransaction()
		{
		}


		/// <summary>
		/// Compromiso de transacciones. No realiza ninguna acción.
		/// </summary>
		public override void CommitTransaction()
		{
		}


		/// <summary>
		/// Rollback de la transacciones. No realiza ninguna acción.
		/// </summary>
		public override void RollbackTransaction()
		{
		}

        private void CheckServerInformation()
        {
            // Loads the master server information when needed, then throws when
            // strServerVersionDate equals SecurityConstants.strConnectionSuccessExceptionText,
            // stopping the calling operation before it builds any request.
            LoadServerInformation(SecurityMessage.strObtainingMasterConectionInformation);
            if (strServerVersionDate == SecurityConstants.strConnectionSuccessExceptionText)
            {
                throw (new Exception("Se ha producido un error durante la conexión al servidor Web situado en la dirección " + _url + ".\nPulse en 'Cambiar Datos de Conexión' y revise este dato"));
            }
        }

        private void LoadServerInformation(string tipoConexion)
        {
            // Loads at most once per connection type: the master type returns when
            // strServerVersionDate is filled, the secure type when strSecureServerVersionDate is.
            // Any other tipoConexion value has no early return and loads on every call.
            if (tipoConexion == SecurityMessage.strObtainingMasterConectionInformation && strServerVersionDate != "")
            {
                return;
            }
            if (tipoConexion == StringTable.di(68831))
            {
                if (strSecureServerVersionDate != "")
                {
                    return;
                }
            }
            int nIntentos = 0;
            UrlRequestEx urlPeticion = null;
            while (true)
            {
                try
                {
                    try
                    {
                        if (tipoConexion == SecurityMessage.strObtainingMasterConectionInformation)
                        {
                            // The master type uses _url and _TimeOut; every other type uses
                            // _urlSeg and _TimeOutJS, so establecerURLs must have filled _urlSeg
                            // first.
                            urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                        }
                        else
                        {
                            urlPeticion = new UrlRequestEx(_urlSeg, SecurityUtilities.DameCabeceraBase(), _TimeOutJS, CredentialsProvider);
                        }
                        // Re-enters VerifyConnection; inside an outer VerifyConnection the
                        // cargadoPorUnaSolaHebra flag makes this call skip the loading block.
                        VerifyConnection();
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), StringTable.di(68842), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Close();
                        // The reply is read as XML rather than as a ReceiveCommand stream; its
                        // first element must carry the expected name, or an XmlException is thrown
                        // and caught below.
                        XmlTextReader reader = new XmlTextReader(urlPeticion.GetResponseStream());
                        if (reader.Read() && reader.IsStartElement() && reader.Name == StringTable.di(68873))
                        {
                            // The first two attributes are read unconditionally.
                            // ReadServerAttribute picks the field by attribute name, so their
                            // order in the element decides nothing about which field is filled.
                            reader.MoveToFirstAttribute();
                            ReadServerAttribute(tipoConexion, reader);
                            reader.MoveToNextAttribute();
                            ReadServerAttribute(tipoConexion, reader);
                            if (reader.MoveToNextAttribute())
                            {
                                ReadServerAttribute(tipoConexion, reader);
                            }
                            else
                            {
                                // A reply with only two attributes gets a fixed instance id.
                                strIdInstance = StringTable.di(68886);
                            }
                            if (reader.MoveToNextAttribute())
                            {
                                ReadServerAttribute(tipoConexion, reader);
                                // When the fourth attribute set serverCommServerVersion, a value
                                // of at least 1 marks the server as compatible with the personal
                                // cache.
                                if (serverCommServerVersion >= 1)
                                {
                                    compatiblePersonalCache = true;
                                }
                            }
                            if (reader.MoveToNextAttribute())
                            {
                                ReadServerAttribute(tipoConexion, reader);
                            }
                            if (nIntentos > 0)
                            {
                                AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                                er.Error = 0;
                                er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                                DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                            }
                            break;
                        }
                        else
                        {
                            throw new XmlException("Respuesta del servidor no reconocida");
                        }
                    }
                    catch (System.Net.WebException e)
                    {
                        // WebExceptions follow the usual retry over ListaSegundosReintento and are
                        // rethrown when the delays run out.
                        if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                        throwSegmentEventWebException(nIntentos, e.Message, URL);
                        nIntentos++;
                    }
                    catch
                    {
                        // Any other failure, including an unrecognised reply or the
                        // protocol-version exception from ReadServerAttribute, is not retried: the
                        // fields of the chosen type get a fixed StringTable entry and the loop
                        // ends. Those fields are then no longer empty, so the early-return checks
                        // above skip later loads.
                        if (tipoConexion == SecurityMessage.strObtainingMasterConectionInformation)
                        {
                            strServerVersionDate = StringTable.di(14748);
                            strServerVersion = StringTable.di(14748);
                            strIdInstance = StringTable.di(68886);
                        }
                        else
                        {
                            strSecureServerVersionDate = StringTable.di(14748);
                            strSecureServerVersion = StringTable.di(14748);
                        }
                        break;
                    }
                }
                finally
                {
                    // Runs on every pass, so each retry's request is disposed before the next one
                    // is built.
                    if (urlPeticion != null) urlPeticion.Dispose();
                }
            }
        }

        private void ReadServerAttribute(string tipoConexion, XmlTextReader reader)
        {
            // Maps one XML attribute to a field by name. Date, version and save version go to the
            // master or secure fields according to tipoConexion, while the instance id and
            // protocol version are shared. Unknown names are ignored.
            string nombre = reader.Name;
            if (nombre == null)
            {
                return;
            }
            bool conexionPrincipal = tipoConexion == SecurityMessage.strObtainingMasterConectionInformation;
            if (nombre == StringTable.di(68901))
            {
                if (conexionPrincipal) strServerVersionDate = reader.Value;
                else strSecureServerVersionDate = reader.Value;
            }
            else if (nombre == StringTable.di(68916))
            {
                if (conexionPrincipal) strServerVersion = reader.Value;
                else strSecureServerVersion = reader.Value;
            }
            else if (nombre == StringTable.di(68933))
            {
                strIdInstance = reader.Value;
            }
            else if (nombre == StringTable.di(68954))
            {
                // A protocol version other than 1 throws with a translated message;
                // LoadServerInformation absorbs it in its general catch.
                serverCommServerVersion = Convert.ToInt16(reader.Value);
                if (serverCommServerVersion != 1)
                {
                    throw new Exception(string.Format(Translator.T(StringTable.di(69020)), serverCommServerVersion));
                }
            }
            else if (nombre == StringTable.di(68985))
            {
                if (conexionPrincipal) strSaveVersion = reader.Value;
                else strSecureSaveVersion = reader.Value;
            }
        }

        /// <summary>
        /// Ejecución de una consulta directa a este acceso
        /// </summary>
        /// <param name="idSource">Identificador de la fuente sobre la que se ejecuta la consulta</param>
        /// <param name="sql">Cadena SQL a ejecutar sobre la ubicación</param>
        /// <returns>Datatable con el resultado de la consulta, null si no hay resultados</returns>
        public override System.Data.DataTable ExecuteQuery(long idSource, string sql)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();
                    // The SQL text goes to the server unchanged with idSource under the layer-id
                    // key; the first result table is detached from the reply before it is
                    // returned, and a reply without tables gives null.
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.getExecuteQueryKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getLayerIdKey(), idSource);
                        sc.Send(SecurityUtilities.getSqlKey(), sql);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        DataSet ds = rc.ReadDataSet(AccesoAspx_RequestMethodKeys.getDataSetKey());
                        if (ds == null || ds.Tables.Count == 0)
                        {
                            return (null);
                        }
                        else
                        {
                            DataTable dt = ds.Tables[0];
                            ds.Tables.Remove(dt);
                            return (dt);
                        }
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        #region métodos de seleccion por atributos y demás

        /// <summary>
        /// Obtiene del servidor la versión actual de la fuente indicada
        /// </summary>
        /// <param name="idSource">Identificador de la fuente</param>
        /// <param name="numHistory">Número de historia a considerar</param>
        /// <returns>Versión actual</returns>
        internal override long GetNextLayerId(long idSource, int numHistory)
        {
			int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    // Sends the source and history number and returns the long read under the
                    // current-version key, retrying WebExceptions over ListaSegundosReintento.
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameDataVersionDirectCacheKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayer(), idSource);
                        sc.Send(SecurityUtilities.DameIdNumHistoryValidConstant(), numHistory);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        long cn = rc.ReadLong(SecurityUtilities.getCurrentVersionKey());
                        return (cn);
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        /// <summary>
        /// Recupera los datos de estadísticas de definición/registro para la creación de informes de transacciones actuales
        /// </summary>
        public override DataTable GetDmodStatistic(DateTime initialDate, DateTime endDate, long idSource, string user, long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    // Sends the date range, source, user, layer list and geographic codelist
                    // object, and returns the first reply table, or null when the reply has none.
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameDmodStatisticsKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);

                        sc.Send(SecurityUtilities.getInitialDateKey(), initialDate);
                        sc.Send(SecurityUtilities.getEndDateKey(), endDate);
                        sc.Send(SecurityUtilities.getLayerIdKey(), idSource);
                        sc.Send(SecurityUtilities.getUserKey(), user);
                        sc.Send(SecurityUtilities.getLayerListKey(), layers);         
                        sc.Send(SecurityUtilities.getIdGeographicCodelistKey(), idGeographicCodelist);
                        sc.Send(SecurityUtilities.getOidGeographicCodelistKey(), oidGeographicCodelist);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        DataSet ds = rc.ReadDataSet(AccesoAspx_RequestMethodKeys.getDataSetKey());
                        if (ds == null || ds.Tables.Count == 0)
                        {
                            return (null);
                        }
                        else
                        {
                            return (ds.Tables[0]);
                        }
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }


        /// <summary>
        /// Recupera desde la ubicación todas las entidades modificadas que se le manden, por capa y versión mínima y máxima 
        /// para cada capa ( que es lo que se le ha mandado )
        /// </summary>
        public override DataSet GetD_Mod(long idSource, long[] idLayers, XBox box, int firstVersion, int maxVersion)
        {
			int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    // The box corners go as text under separate X1, Y1, X2 and Y2 keys together
                    // with the version range; the whole reply DataSet comes back, or null when it
                    // has no tables.
                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameGetD_ModKeyName(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayer(), idSource);
                        sc.Send(SecurityUtilities.getLayerListKey(), idLayers);
                        sc.Send(SecurityUtilities.getBoxX1Key(), box.P1.X.ToString());
                        sc.Send(SecurityUtilities.getBoxY1Key(), box.P1.Y.ToString());
                        sc.Send(SecurityUtilities.getBoxX2Key(), box.P2.X.ToString());
                        sc.Send(SecurityUtilities.getBoxY2Key(), box.P2.Y.ToString());
                        sc.Send(SecurityUtilities.getFirstVersionKey(), firstVersion);
                        sc.Send(SecurityUtilities.getMaxVersionKey(), maxVersion);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        DataSet ds = rc.ReadDataSet(AccesoAspx_RequestMethodKeys.getDataSetKey());
                        if (ds == null || ds.Tables.Count == 0)
                        {
                            return (null);
                        }
                        else
                        {
                            return (ds);
                        }
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        /// <summary>
        /// Recupera desde la ubicación acceso aquellos datos de las capas que se le pidan, sólo los datos de las capas idLayer entre las versiones minVersion y
        /// maxVersion que atiendan a la operación "operation"
        /// </summary>
        public override DataSet GetD_Mod_Upload(long idLayer, int minVersion, int maxVersion, string operation)
        {
			int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameD_ModUploadKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getCampoCapas(), idLayer);
                        sc.Send(SecurityUtilities.getMinVersionKey(), minVersion);
                        sc.Send(SecurityUtilities.getMaxVersionKey(), maxVersion);
                        sc.Send(SecurityUtilities.getOperationKey(), operation);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        // The reply DataSet is returned as read, including null or empty, unlike
                        // GetD_Mod, which maps an empty reply to null.
                        DataSet ds = rc.ReadDataSet(AccesoAspx_RequestMethodKeys.getDataSetKey());
                        return (ds);
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        #endregion

        #region INTERFAZ DE FASE 2
        internal override DataTable BuildInfoTable(string strTipo, long idSource, string strClave)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.getLastCurrentVersionKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(StringTable.di(68141), strTipo);
                        sc.Send(SecurityUtilities.getLayerIdKey(), idSource);
                        sc.Send(StringTable.di(68152), strClave);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        DataSet ds = rc.ReadDataSet(AccesoAspx_RequestMethodKeys.getDataSetKey());
                        // When the reply has no tables a one-row table is built instead, with one
                        // string column carrying SecurityMessage.strNotModificationsCheckOut, so
                        // callers always receive a table.
                        if (ds.Tables.Count > 0)
                        {
                            return (ds.Tables[0]);
                        }
                        else
                        {
                            DataTable dt = new DataTable();
                            DataColumn dc = dt.Columns.Add(SecurityUtilities.getVersionIdentificador(), Type.GetType("System.String"));
                            DataRow dr = dt.NewRow();
                            dr[0] = SecurityMessage.strNotModificationsCheckOut;
                            dt.Rows.Add(dr);
                            return (dt);
                        }
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }


        #endregion

        /// <summary>
        /// Función que realiza eliminaciones masivas delimitadas por un objeto de la codelist geográfica
        /// </summary>
        /// <param name="layers">Capas sobre las que se aplica la eliminación</param>
        /// <param name="idGeographicCodelist">Capa a la que pertenece el objeto que delimitará la eliminación</param>
        /// <param name="oidGeographicCodelist">OID del objeto que delimitará la eliminación</param>
        public override void MasiveDeleteByGeographicCodelist(long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
        {
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameMassiveDeleteK4Key(), 1, byteTypeCompressionEnviada, serverCommServerVersion);                        
                        sc.Send(SecurityUtilities.getLayerListKey(), layers);                        
                        sc.Send(SecurityUtilities.getIdGeographicCodelistKey(), idGeographicCodelist);
                        sc.Send(SecurityUtilities.getOidGeographicCodelistKey(), oidGeographicCodelist);
                        sc.Close();
                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        int blong = rc.ReadInt(SecurityUtilities.getSuccessfulOperationKey());// leo el int , no necesito su valor para nada en este método
                        // The loop ends once the reply is read; a WebException while sending or
                        // reading goes through the usual retries, which send the whole delete
                        // request again.
                        break;
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }


        /// <summary>
        /// Elimina elementos de la capa buscándolos por atributos, o establece su fecha de caducidad
        /// </summary>
        /// <param name="idLayer">Identificador de la capa de la que se desee eliminar información</param>
        /// <param name="keys">Array que contiene los nombres de los campos que se querrán validar para realizar el borrado</param>
        /// <param name="values">Array que contiene los valores que deberán tener los campos referenciados para realizar un borrado</param>
        /// <param name="dropHistory">Valor booleano que indica si quiere eliminar el registro en la capa o si por el contrario sólo quiere modificar su caducidad</param>
        /// <returns>Retorna un valor String con el resultado de la petición.</returns>
        public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory)
        {
            // The short overload passes DateTime.MinValue, built as new DateTime(0), as the end
            // date.
            return DeleteByAttributes(idLayer, keys, values, dropHistory, new DateTime(0));
        }

        public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory, DateTime enddate)
        {
            string cadenaLlamada = "";
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        // keys and values are sent as parallel arrays together with dropHistory
                        // and enddate, and the server's message string is returned unchanged.
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameModifyAttributesKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayer(), idLayer);
                        sc.Send(SecurityUtilities.getKeys(), keys);
                        sc.Send(SecurityUtilities.getValues(), values);
                        sc.Send(SecurityUtilities.getCampoModificarAtributosBorrar(), dropHistory);
                        sc.Send(SecurityUtilities.getEndDateKey(), enddate);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        cadenaLlamada = rc.ReadString(SecurityUtilities.getMensaje());
                        return (cadenaLlamada);
                    }
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        /// <summary>
        /// Función que consulta si existen entidades de una codelist de la que se conoce la versión
        /// </summary>
        /// <param name="idLayerGeographicCodelist">Id de la capa que almacena la codelist</param>
        /// <param name="oidGeographicCodelist">OID del objeto de la codelist sobre el que se van a realizar la comprobación</param>
        /// <returns>True si existen cambios en la codelist para la versión actual</returns>
        public override bool PendingChanges(long idLayerGeographicCodelist, long oidGeographicCodelist)
        {
            bool hayCambios = false;
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DamePendingChangesKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayerGeographicCodelist(), idLayerGeographicCodelist);
                        sc.Send(SecurityUtilities.getOidGeographicCodelistKey(), oidGeographicCodelist);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        // hayCambios starts false, but every successful pass overwrites it with
                        // the boolean read from the reply before it is returned.
                        hayCambios = rc.ReadBoolean(SecurityUtilities.getHayCambiosPendientesKey());
                    }

                    return (hayCambios);
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        /// <summary>
        /// Recupera los cambios de datos de las capas indicadas para los objetos de la codelist geográfica entre dos versiones
        /// </summary>
        /// <param name="idLayer">Capas de las que se recuperan los cambios</param>
        /// <param name="idLayerGeographicCodelist">Id de la capa que almacena la codelist</param>
        /// <param name="oidsGeographicCodelist">OIDs de los objetos de la codelist</param>
        /// <param name="minVersion">Versión mínima</param>
        /// <param name="maxVersion">Versión máxima</param>
        /// <returns>DataSet con los cambios</returns>
        public override DataSet DataChangesByGeographicCodelist(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion, long maxVersion)
        {
            DataSet ds = null;
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameDataChangesGeographicCodelistKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getIdLayer(), idLayer);
                        sc.Send(SecurityUtilities.getIdLayerGeographicCodelist(), idLayerGeographicCodelist);
                        sc.Send(SecurityUtilities.getOidGeographicCodelistsKey(), oidsGeographicCodelist);
                        sc.Send(SecurityUtilities.getMinVersionKey(), minVersion);
                        sc.Send(SecurityUtilities.getMaxVersionKey(), maxVersion);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        // The reply is read under the same answer key as the first page of
                        // OpenDataReader and returned without checks.
                        ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetDataReaderStageFinal());
                    }

                    return (ds);
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }



        /// <summary>
        /// Verifica la existencia de conflictos entre los registros a guardar y las versiones existentes en el servidor
        /// </summary>
        /// <param name="ds">DataSet de registros a actualizar.</param>
        /// <returns>Devuelve una tabla con los datos de los conflictos detectados.</returns>
        public override DataTable VerifyConflict(System.Data.DataSet ds)
        {
            DataSet dsVerificacion = null;
            DataTable dtResult = null;
            int nIntentos = 0;
            while (true)
            {
                try
                {
                    VerifyConnection();

                    using (UrlRequestEx urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider))
                    {
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameFormatVerifyConflictKey(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                        // The whole DataSet to be saved goes in one keyed value; the first reply
                        // table holds the conflicts and is detached before it is returned.
                        sc.Send(AccesoAspx_RequestMethodKeys.getDataSetKey(), ds, true, true);
                        sc.Close();

                        ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                        if (nIntentos > 0)
                        {
                            AspCommErrorRecoveryArgs er = new AspCommErrorRecoveryArgs();
                            er.Error = 0;
                            er.message = DateTime.Now.ToString() + ", " + URL + ": " + "servidor recuperado";
                            DataDispatcher.ThrowAvisoReintentoComunicacion(null, er);
                        }
                        dsVerificacion = rc.ReadDataSet(SecurityUtilities.getAnswerGetAllCodelistKey());
                        dtResult = dsVerificacion.Tables[0];
                        dsVerificacion.Tables.Remove(dtResult);
                    }

                    return (dtResult);
                }
                catch (System.Net.WebException e)
                {
                    if (nIntentos >= DataDispatcher.ListaSegundosReintento.Count) throw;
                    throwSegmentEventWebException(nIntentos, e.Message, URL);
                    nIntentos++;
                }
            }
        }

        private void DataSavePackaged(ArrayList lstLayersChanges, DateTime date, ref DataSet dsRespuesta, bool upload, bool masiveImport, bool romperTemporalidadEnUpdate, bool romperTemporalidadEnMasiveImport)
        {
            // dsRespuesta must already hold the results table and the select-list table; error
            // rows and returned rows are appended to them.
            DataTable dt = dsRespuesta.Tables[SecurityUtilities.getReceivingResultsKey()];
            string sUrlModificaciones = "";
            int iTimeOutMod = 0;
            // Secure saving goes to _urlSeg with _TimeOutJS, otherwise to _url with _TimeOut. A
            // server-information failure on the chosen address adds one error row (-1, -1, 2,
            // message) and returns without sending anything.
            if (connSeguraGrabar)
            {
                this.establecerURLs(_url);
                sUrlModificaciones = _urlSeg;
                iTimeOutMod = _TimeOutJS;
                LoadServerInformation(StringTable.di(68831));
                if (strSecureServerVersion == SecurityConstants.strConnectionSuccessExceptionText)
                {
                    dt.Rows.Add(-1, -1, (short)2, SecurityConstants.strConnectionErrorExceptionText + _urlSeg + ".\nPulse en 'Cambiar Datos de Conexión' y revise este dato");
                    return;
                }
            }
            else
            {
                sUrlModificaciones = _url;
                iTimeOutMod = _TimeOut;
                LoadServerInformation(SecurityMessage.strObtainingMasterConectionInformation);
                if (strServerVersion == SecurityConstants.strConnectionSuccessExceptionText)
                {
                    dt.Rows.Add(-1, -1, (short)2, SecurityConstants.strConnectionErrorExceptionText + _url + ".\nPulse en 'Cambiar Datos de Conexión' y revise este dato");
                    return;
                }
            }
            List<DataTable> lstDT = new List<DataTable>();
            for (int i = 0; i < lstLayersChanges.Count; i++)
            {
                lstDT.Add((DataTable)lstLayersChanges[i]);
            }
            // Random id that ties every package and the final result query to this save.
            long transaction = DataUtils.Utilidad.DameNumeroAleatorio();
            VerifyConnection();
            // The whole save request is first serialised into memory with compression byte 0, so
            // it can then be cut into packages of GetPackageSize bytes.
            MemoryStream msDatos = new MemoryStream();
            SendCommand sc = null;
            if (upload)
            {
                // The header and the extra continuity flag depend on the mode: upload takes
                // precedence, then massive import, otherwise a normal save.
                sc = new SendCommand(msDatos, StringTable.di(69702), 1, 0, serverCommServerVersion);
            }
            else if (masiveImport)
            {
                sc = new SendCommand(msDatos, StringTable.di(69733), 1, 0, serverCommServerVersion);
                sc.Send(SecurityUtilities.getBreakContinuityKey(), romperTemporalidadEnMasiveImport, false);
            }
            else
            {
                sc = new SendCommand(msDatos, StringTable.di(68985), 1, 0, serverCommServerVersion);
                sc.Send(StringTable.di(69841), romperTemporalidadEnUpdate, false);
            }
            sc.Send(SecurityUtilities.getCampoNConexion(), transaction);
            sc.Send(SecurityUtilities.getTableChangesKey(), lstDT, true, true);
            sc.Send(SecurityUtilities.getDateKey(), date);
            sc.Send(SecurityUtilities.getIdApplicationKey(), defaultText);
            // msDatos is read again below for its length and content, so this Close call must
            // leave it usable.
            sc.Close(false);

            // numPaquetes is the ceiling of longitud / tamPaquete with a minimum of one: 450000
            // bytes at 200000 per package give 3 packages (200000, 200000, 50000), 400000 give
            // exactly 2, and 0 bytes still give 1.
            int tamPaquete = GetPackageSize();
            int numPaquetes = 0;
            long longitud = msDatos.Length;
            msDatos.Position = 0;
            BinaryReader lector = new BinaryReader(msDatos);
            if (longitud <= tamPaquete)
            {
                numPaquetes = 1;
            }
            else if (longitud % tamPaquete == 0)
            {
                numPaquetes = Convert.ToInt32(longitud / tamPaquete);
            }
            else
            {
                numPaquetes = Convert.ToInt32(longitud / tamPaquete) + 1;
            }
            // Packages are sent in order, numbered from 1, each reading its slice from the same
            // BinaryReader, so they must not run in parallel.
            for (int i = 0; i < numPaquetes; i++)
            {
                SendPackage(transaction, i + 1, numPaquetes, lector, tamPaquete, sUrlModificaciones, iTimeOutMod);
            }
            lector.Close();
            msDatos.Close();

            // The result is requested only after every package has been sent.
            DataSet ds = ReceivePackagedResult(transaction, sUrlModificaciones, iTimeOutMod);
            dt = null;
            // Tables other than the results and select-list tables are moved into dsRespuesta by
            // Merge.
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                dt = ds.Tables[i];
                if (dt.TableName != SecurityUtilities.getReceivingResultsKey())
                {
                    if (dt.TableName != SecurityUtilities.getSelectListKey())
                    {
                        // Removing while iterating by index shifts the following tables down one
                        // place, so the index is stepped back to examine the table moved here.
                        ds.Tables.Remove(dt);
                        dsRespuesta.Merge(dt);
                        i--;
                    }
                }
            }
            // Rows of the results and select-list tables are appended one by one through
            // ItemArray, so their column layout must match the tables already in dsRespuesta.
            dt = ds.Tables[SecurityUtilities.getReceivingResultsKey()];
            DataTable dtVersiones = ds.Tables[SecurityUtilities.getSelectListKey()];
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dsRespuesta.Tables[SecurityUtilities.getReceivingResultsKey()].Rows.Add(dt.Rows[i].ItemArray);
                }
            }
            if (dtVersiones != null)
            {
                for (int i = 0; i < dtVersiones.Rows.Count; i++)
                {
                    DataRow dr = dsRespuesta.Tables[SecurityUtilities.getSelectListKey()].Rows.Add(dtVersiones.Rows[i].ItemArray);
                }
            }
        }

        private int GetPackageSize()
        {
            // Reads the package size from the first catalog row matching the filter; without a
            // match the size is 200000 bytes. dsCatalogos must be loaded at this point.
            DataRow[] drs = dsCatalogos.Tables[StringTable.di(22987)].Select(StringTable.di(69945));
            if (drs.Length == 0)
            {
                return (200000);
            }
            return (Convert.ToInt32(drs[0][StringTable.di(13629)]));
        }

        private DataSet ReceivePackagedResult(long transaction, string sUrl, int timeOut)
        {
            UrlRequestEx urlPeticion = null;
            SendCommand sc = null;
            ReceiveCommand rc = null;
            try
            {
                // First asks for the result directly; a timeout means the server is still working
                // and leads to polling below, while any other WebException is rethrown.
                urlPeticion = new UrlRequestEx(sUrl, SecurityUtilities.DameCabeceraBase(), timeOut, CredentialsProvider);
                sc = new SendCommand(urlPeticion.GetRequestStream(), StringTable.di(70008), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                sc.Send(SecurityUtilities.getCampoNConexion(), transaction);
                sc.Close();
                DataSet ds = null;
                try
                {
                    rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                    ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetAllCodelistKey());
                    // A null DataSet from this first read is returned as is and does not start
                    // polling.
                    return (ds);
                }
                catch (System.Net.WebException webex)
                {
                    if (webex.Status != WebExceptionStatus.Timeout)
                    {
                        throw;
                    }
                }

                // el servidor sigue procesando: se consulta periódicamente el resultado durante un máximo de 10 minutos
                ds = null;
                DateTime inicio = DateTime.Now;
                // TimeSpan.Minutes is the minutes part, not the total, which matches whole minutes
                // for spans under an hour; the loop stops once ten full minutes have passed, after
                // at most about 120 polls 5 s apart.
                TimeSpan transcurrido = DateTime.Now.Subtract(inicio);
                while (ds == null && transcurrido.Minutes < 10)
                {
                    System.Threading.Thread.Sleep(5000);
                    // Each poll disposes the previous request and builds a new one with a header
                    // different from the first query; a WebException during polling is not caught
                    // and ends the method.
                    if (urlPeticion != null) urlPeticion.Dispose();
                    urlPeticion = new UrlRequestEx(sUrl, SecurityUtilities.DameCabeceraBase(), timeOut, CredentialsProvider);
                    sc = new SendCommand(urlPeticion.GetRequestStream(), StringTable.di(70037), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(SecurityUtilities.getCampoNConexion(), transaction);
                    sc.Close();
                    rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                    ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetAllCodelistKey());
                    if (ds != null)
                    {
                        return (ds);
                    }
                    transcurrido = DateTime.Now.Subtract(inicio);
                }
                // No result within the window ends in an exception whose message ends with the
                // transaction number.
                throw new Exception(StringTable.di(70068) + transaction.ToString());
            }
            finally
            {
                // Disposes whichever request is current, on success, exception or timeout alike.
                if (urlPeticion != null) urlPeticion.Dispose();
            }
        }

        private void SendPackage(long transaction, int numPaquete, int totalPaquetes, BinaryReader lector, int tamPaquete, string sUrl, int timeOut)
        {
            UrlRequestEx urlPeticion = null;
            byte[] datos = null;
            try
            {
                // Only timeouts are retried, up to five attempts with 5 s between them; the fifth
                // timeout or any other WebException is rethrown.
                int nIntentosTotales = 5;
                while (nIntentosTotales > 0)
                {
                    try
                    {
                        if (urlPeticion != null) urlPeticion.Dispose();
                        urlPeticion = new UrlRequestEx(sUrl, SecurityUtilities.DameCabeceraBase(), timeOut, CredentialsProvider);
                        // Each attempt builds a new request that repeats the transaction, the
                        // package number and the total before the data.
                        SendCommand sc = new SendCommand(urlPeticion.GetRequestStream(), StringTable.di(70163), 1, 0, serverCommServerVersion);
                        sc.Send(SecurityUtilities.getCampoNConexion(), transaction);
                        sc.Send(StringTable.di(70176), numPaquete);
                        sc.Send(StringTable.di(70195), totalPaquetes);
                        // The bytes are read only once and kept across retries, so a retried
                        // attempt resends the same slice instead of advancing the reader to the
                        // next one.
                        if (datos == null)
                        {
                            datos = lector.ReadBytes(tamPaquete);
                        }
                        // An empty slice, once the reader is exhausted, skips the data send and
                        // the reply and leaves the loop.
                        if (datos.Length > 0)
                        {
                            sc.Send(StringTable.di(70163), datos);
                            sc.Close();
                            ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                            string resultado = rc.ReadString(SecurityUtilities.getMensaje());
                            // Any reply other than the success key throws a plain Exception, which
                            // is not retried because only WebExceptions are caught.
                            if (resultado == SecurityUtilities.getSuccessfulOperationKey())
                            {
                                nIntentosTotales = 0;
                            }
                            else
                            {
                                throw new Exception(StringTable.di(70224) + resultado);
                            }
                        }
                        nIntentosTotales = 0;
                    }
                    catch (System.Net.WebException webex)
                    {
                        if (webex.Status != WebExceptionStatus.Timeout || nIntentosTotales == 1)
                        {
                            throw;
                        }
                        System.Threading.Thread.Sleep(5000);
                        nIntentosTotales--;
                    }
                }
            }
            finally
            {
                if (urlPeticion != null) urlPeticion.Dispose();
            }
        }


        /// <summary>
        /// Método de grabación de capas en este acceso
        /// </summary>
        /// <param name="lstLayersChanges">ArrayList con las capas que guardar en este acceso</param>
        /// <param name="date">Fecha Actual para guardar</param>
        /// <param name="dsRespuesta">Objeto DataSet por referencia dónde insertar los resultados del proceso</param>
        /// <param name="upload">Determina que se trata de un upload de entidades puntuales</param>
        /// <param name="masiveImport">Determina que se está realizando un importado masivo</param>
        /// <param name="romperTemporalidadEnUpdate">Rompe la temporalidad en las actualizaciones</param>
        /// <param name="romperTemporalidadEnMasiveImport">Idem que el anterior pero para cuando se está en estado de importación masiva </param>
        /// <param name="InstanceApplicationId">Identificador de la instancia de la aplicación</param>
        public override void DataSave(ArrayList lstLayersChanges, DateTime date, ref DataSet dsRespuesta, bool upload, bool masiveImport, bool romperTemporalidadEnUpdate, bool romperTemporalidadEnMasiveImport, string InstanceApplicationId)
        {
            // The application instance id is kept in defaultText, which both save paths send with
            // the changes.
            this.defaultText = InstanceApplicationId;
            UrlRequestEx urlPeticion = null;
            DataTable dt = dsRespuesta.Tables[SecurityUtilities.getReceivingResultsKey()];
            try
            {
                // Server information for the chosen address decides the path: a failure adds an
                // error row and returns, a save version equal to the fixed StringTable entry
                // switches to the packaged save, and anything else sends the whole save in one
                // request.
                if (connSeguraGrabar)
                {
                    this.establecerURLs(_url);
                    // The request is created before the path is known; the finally disposes it
                    // even when the packaged save or an early return is taken.
                    urlPeticion = new UrlRequestEx(_urlSeg, SecurityUtilities.DameCabeceraBase(), _TimeOutJS, CredentialsProvider);
                    LoadServerInformation(StringTable.di(68831));
                    if (strSecureServerVersion == SecurityConstants.strConnectionSuccessExceptionText)
                    {
                        DataRow dr = dt.Rows.Add(-1, -1, (short)2,SecurityConstants.strConnectionErrorExceptionText + _urlSeg + ".\nPulse en 'Cambiar Datos de Conexión' y revise este dato");
                        return;
                    }
                    if (strSecureSaveVersion == StringTable.di(14748))
                    {
                        this.DataSavePackaged(lstLayersChanges, date, ref dsRespuesta, upload, masiveImport, romperTemporalidadEnUpdate, romperTemporalidadEnMasiveImport);
                        return;
                    }
                }
                else
                {
                    urlPeticion = new UrlRequestEx(_url, SecurityUtilities.DameCabeceraBase(), _TimeOut, CredentialsProvider);
                    LoadServerInformation(SecurityMessage.strObtainingMasterConectionInformation);
                    if (strServerVersion == SecurityConstants.strConnectionSuccessExceptionText)
                    {
                        DataRow dr = dt.Rows.Add(-1, -1, (short)2,SecurityConstants.strConnectionErrorExceptionText + _url + ".\nPulse en 'Cambiar Datos de Conexión' y revise este dato");
                        return;
                    }
                    if (strSaveVersion == StringTable.di(14748))
                    {
                        this.DataSavePackaged(lstLayersChanges, date, ref dsRespuesta, upload, masiveImport, romperTemporalidadEnUpdate, romperTemporalidadEnMasiveImport);
                        return;
                    }
                }
                List<DataTable> lstDT = new List<DataTable>();
                for (int i = 0; i < lstLayersChanges.Count; i++)
                {
                    lstDT.Add((DataTable)lstLayersChanges[i]);
                }
                VerifyConnection();
                SendCommand sc = null;
                // Upload wins when both mode flags are set; massive import and normal saves each
                // add their own continuity flag before the common values.
                if (upload)
                {
                    sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraSaveUpload(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                }
                else if (masiveImport)
                {
                    sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraSaveMasivo(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(SecurityUtilities.getBreakContinuityKey(), romperTemporalidadEnMasiveImport, false);
                }
                else
                {
                    sc = new SendCommand(urlPeticion.GetRequestStream(), SecurityUtilities.DameCabeceraSaveNormal(), 1, byteTypeCompressionEnviada, serverCommServerVersion);
                    sc.Send(StringTable.di(69841), romperTemporalidadEnUpdate, false);
                }
                sc.Send(SecurityUtilities.getTableChangesKey(), lstDT, true, true);
                sc.Send(SecurityUtilities.getDateKey(), date);
                sc.Send(SecurityUtilities.getIdApplicationKey(), defaultText);
                sc.Close();

                long transaction = DataUtils.Utilidad.DameNumeroAleatorio();

                // The reply is read from the same request and distributed as in DataSavePackaged:
                // extra tables are merged into dsRespuesta, and result and select-list rows are
                // appended to its existing tables.
                ReceiveCommand rc = new ReceiveCommand(urlPeticion.GetResponseStream(), serverCommServerVersion);
                DataSet ds = rc.ReadDataSet(SecurityUtilities.getAnswerGetAllCodelistKey());
                dt = null;
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    dt = ds.Tables[i];
                    if (dt.TableName != SecurityUtilities.getReceivingResultsKey())
                    {
                        if (dt.TableName != SecurityUtilities.getSelectListKey())
                        {
                            ds.Tables.Remove(dt);
                            dsRespuesta.Merge(dt);
                            i--;
                        }
                    }
                }
                dt = ds.Tables[SecurityUtilities.getReceivingResultsKey()];
                DataTable dtVersiones = ds.Tables[SecurityUtilities.getSelectListKey()];
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dsRespuesta.Tables[SecurityUtilities.getReceivingResultsKey()].Rows.Add(dt.Rows[i].ItemArray);
                    }
                }
                if (dtVersiones != null)
                {
                    for (int i = 0; i < dtVersiones.Rows.Count; i++)
                    {
                        DataRow dr = dsRespuesta.Tables[SecurityUtilities.getSelectListKey()].Rows.Add(dtVersiones.Rows[i].ItemArray);
                    }
                }

                rc.Close();
            }
            finally
            {
                urlPeticion.Dispose();
            }

        }


        private DataSet GetCatalogoCacheAlmacenado(string sUrl)
        {
            // Returns the cached object itself, not a copy, or null when the URL has no entry.
            if (sCatalogos != null)
            {
                if (ExisteCatalogoCacheAlmacenado(sUrl))
                {
                    DataSet ds = (DataSet)sCatalogos.GetByIndex(sCatalogos.IndexOfKey(sUrl));
                    return (ds);
                }
            }
            return (null);
        }
        void AlmacenarCatalogoCache(string sUrl, DataSet dsCat)
        {
            // Stores a catalog only when its codelist table has rows and the URL is not present
            // yet, so an existing entry is never replaced. A catalog without that table would make
            // the row lookup throw.
            if (dsCat.Tables[SecurityUtilities.getCodelistKey()].Rows.Count == 0)
            {
                return;
            }
            // The list is created on first use and then shared by every instance.
            if (sCatalogos == null) sCatalogos = new SortedList();
            if (!sCatalogos.ContainsKey(sUrl))
            {
                sCatalogos.Add(sUrl, dsCat);
            }
        }
        bool ExisteCatalogoCacheAlmacenado(string sUrl)
        {
            // True only when the static list exists and holds this exact URL string.
            bool Resultado = false;
            if (sCatalogos != null)
            {
                if (sCatalogos.ContainsKey(sUrl))
                {
                    Resultado = true;
                }
            }
            return (Resultado);
        }

        public void CancelCurrentRequest() {
            // Aborts the request of the last exchange that stored one in currentRequest and
            // forgets it; with none stored it does nothing. GetDataWithCallback, ExchangeVersions
            // and ExchangeIntVersions turn the resulting WebException with status RequestCanceled
            // into empty per-layer results.
            if (currentRequest != null)
            {
                currentRequest.Request.Abort();
                currentRequest.Dispose();
                currentRequest = null;
            }
        }
    }
}
