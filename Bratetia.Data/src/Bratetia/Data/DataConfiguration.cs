/*
 * Holds a data-layer configuration: a list of proxy servers, security-server settings, the
 * distributed-transaction mode, a personal cache path and a distributed catalog. The first
 * instance built also scans for plugin server types next to this assembly and adds them to the
 * shared defaults. The nested factory builds configurations with one server each and gives that
 * server an IdUbicacion. DistributedLayers fetches each server's catalog in list order and
 * fingerprints every layer from its table name and columns. Layers whose fingerprints match across
 * servers are grouped under one shared id, and the result is written into a catalog DataSet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Oracle.DataAccess.Client;
using Internals;
using Bratetia.Data.DataUtils;
using Bratetia.Data.Internal;
using Bratetia.Data.Server.SpatialLite;
using Bratetia.Globalization;

namespace Bratetia.Data
{
    public class DataConfiguration : GlobalizedObject
    {
        /// <summary>Names of the errors and parameters tables a save answers with (see UtilidadesBD).</summary>
        public const string TABLA_ERRORS = "errors";
        public const string TABLA_PARAMETROS = "TableData";

        #region Variables
        /// <summary>
        /// Backs ObjectType, the object name used for layers in the security manager.
        /// </summary>
        string misObjectType = String.Empty;
        string misIPsecurityServer = String.Empty;
        /// <summary>
        /// Backs DataConfigurationId. The constructor seeds it with a random number; a setter or
        /// deserialization can replace it.
        /// </summary>
        long DataConfiguration_id = 0;
        /// <summary>
        /// Backs portConnectionServer, the security server's port. Zero until set.
        /// </summary>
        ushort press = 0;
        bool securityOn = false;
        public event DataConfigurationChanged OnDataConfigurationChanged;
        DistributedTransactionUse distributedTransactionUse;
        PathDirectoryCache pathCache;
        /// <summary>
        /// Created up front, so DistributedCatalog can read TablasDistribuidas without a null check
        /// unless DistributedCatalogConfig is later set to null.
        /// </summary>
        private DistributedDataSet distributedCatalogConfig = new DistributedDataSet();
        #endregion


        public DataConfiguration()
        {
            // Each instance gets a random id here, so two configurations built the same way do not
            // share an id.
            DataConfiguration_id = Utilidad.DameNumeroAleatorio();
            // defaultLoaded starts true and is set to false after one scan. Only the first
            // instance in the process pays for the plugin scan, and it replaces the shared static
            // defaultServers array.
            if (defaultLoaded)
            {
                defaultServers = LoadDefaultGateway(defaultServers, "Bratetia.*_data.dll", "Bratetia.Data.DbProxyServer");
                defaultLoaded = false;
            }
        }

        #region DataBase Servers collection
        ProxyServerList servers = new ProxyServerList();
        /// <summary>
        /// Built-in server instances shared by all configurations. After the first constructor
        /// call, the array also holds one instance of each plugin type found.
        /// </summary>
        static ProxyServer[] defaultServers = {new SQLDataBase(), new OracleServerSettings(),  new AccesoCache(), new AccesoASPX(), new OleDbDataBase(), new Bratetia.Data.Server.SpatialLite.SpatialLiteDataBase()};
        static bool defaultLoaded = true;

        [Category("Comportamiento"), DisplayName("Servidores de Datos"), Browsable(true), Description("Lista con los diferentes Servidores de Datos"), Editor(typeof(ListaUbicacionesTypeEditor), typeof(UITypeEditor))]
        public ProxyServerList ServerList
        {
            set
            {
                // Only replacing the whole list raises the change event. Adding or removing
                // servers on the existing list does not notify subscribers.
                servers = value;
                NotifyDataConfigurationChanged();
            }
            get { return servers; }
        }

        public void NotifyDataConfigurationChanged()
        {
            // The null check skips raising when nothing has subscribed, which would otherwise
            // throw a NullReferenceException.
            if (OnDataConfigurationChanged != null)
                OnDataConfigurationChanged(this, new DataConfigurationChangedEventArgs(this));
        }

        /// <summary>
        /// Returns a new array: the base servers first, in their order, then one new instance of
        /// each matching plugin type, in file and type order. Only types whose direct base class
        /// has exactly baseTypeName as its full name are taken; deeper subclasses are skipped. Each
        /// type needs a public parameterless constructor, and load or constructor exceptions
        /// propagate to the caller.
        /// </summary>
        private ProxyServer[] LoadDefaultGateway(ProxyServer[] baseServers, string filePattern, string baseTypeName)
        {
            Assembly executing = Assembly.GetExecutingAssembly();
            // CodeBase is a file URI; its local path is the assembly's file.
            string directory = Path.GetDirectoryName(new Uri(executing.CodeBase).LocalPath);
            // Copying into a list keeps the caller's array unchanged and lets plugins be appended.
            ArrayList list = new ArrayList();
            for (int i = 0; i < baseServers.Length; i++)
                list.Add(baseServers[i]);
            // Only the folder the assembly was loaded from is searched, not subfolders.
            string[] files = Directory.GetFiles(directory, filePattern);
            foreach (string file in files)
            {
                Assembly plugin = Assembly.LoadFrom(file);
                Type[] types = plugin.GetTypes();
                foreach (Type type in types)
                {
                    if (type.BaseType != null && type.BaseType.FullName == baseTypeName)
                        list.Add(Activator.CreateInstance(type));
                }
            }
            ProxyServer[] result = new ProxyServer[list.Count];
            list.CopyTo(result);
            return result;
        }
        #endregion


        #region Catalogo de Data_live
        [Editor(typeof(DistribuidasTypeEditor), typeof(UITypeEditor)), Browsable(false),
            Category("Capas Distribuidas"), DisplayName("Capas distribuidas"),
            Description("Configuración de las capas Distribuidas entre diferentes servidores")]
        public DistributedDataSet DistributedCatalogConfig
        {
            set { distributedCatalogConfig = value; }
            get { return distributedCatalogConfig; }
        }

        [Browsable(false)]
        public DataSet DistributedCatalog
        {
            // Both accessors forward to distributedCatalogConfig, so this property and
            // DistributedCatalogConfig always refer to the same DataSet.
            set { distributedCatalogConfig.TablasDistribuidas = value; }
            get
            {
                return distributedCatalogConfig.TablasDistribuidas;
            }
        }
        #endregion


        #region Agrupaciones de capas
        ArrayList layerGroups = new ArrayList();

        [Category("Grupos de capas"), DisplayName("Grupos de capas"), Browsable(false), Editor(typeof(LayerGroupTypeEditor), typeof(UITypeEditor)),
Description("Lista de las agrupaciones de capas")]
        public ArrayList layerGroupList
        {
            set
            {
                layerGroups = value;
            }
            get { return layerGroups; }
        }
        #endregion

        /// <summary>
        /// Gets the list of default server classes
        /// </summary>
        public static ProxyServer[] ClasesUbicacionesSoportadas
        {
            get
            {
                // Returns the shared static array itself, not a copy, so changes to its elements
                // are seen by every configuration.
                return defaultServers;
            }
        }

        public void Edit()
        {
        }

        [Description("Identificador interno"), Browsable(false)]
        public long DataConfigurationId
        {
            set
            { DataConfiguration_id = value; }
            get
            { return DataConfiguration_id; }
        }

        [Description("Dirección IP del Servidor de Seguridad"), Category("Gestor de Seguridad"),
        DisplayName("Servidor de Seguridad"), Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public string IPsecurityServer
        {
            get { return misIPsecurityServer; }
            set { misIPsecurityServer = value; }
        }

        [Browsable(true), DisplayName("Transacciones Distribuidas"), Category("Comportamiento"), Description("Indique cuando desea utilizar transacciones distribuidas.\nLas transacciones distribuidas garantizan la integridad si se salvan los datos contra varias BBDD simultáneamente. Las opciones son:\nNever - Nunca se usarán\nAutomatic - Sólo se usarán cuando se vaya a salvar datos contra más de una BD simultáneamente\nAlways - Siempre se usarán.\nSe recomienda usar la opción 'Automatic'")]
        public DistributedTransactionUse SQLDistributedTransactionUse
        {
            get { return distributedTransactionUse; }
            set { distributedTransactionUse = value; }
        }

        [Browsable(false)]
        public int intSQLDistributedTransactionUse
        {
            // Integer mirror of SQLDistributedTransactionUse: 0 is Never, 1 is Automatic, 2 is
            // Always. The setter casts without a range check, so any other integer is stored as
            // given.
            get { return (int)distributedTransactionUse; }
            set { distributedTransactionUse = (DistributedTransactionUse)value; }
        }

        [Description("Puerto utilizado por el Servidor de Seguridad"), Browsable(true),
        DisplayName("Nº de Puerto"), Category("Gestor de Seguridad"), EditorBrowsable(EditorBrowsableState.Always)]
        public ushort portConnectionServer
        {
            get { return press; }
            set { press = value; }
        }

        [Category("Gestor de Seguridad"), Browsable(true), Description("En el Gestor de Seguridad, las Capas son un tipo de objeto. Este atributo se debe rellenar con el nombre de dicho objeto"), DisplayName("Nombre del objeto Capa en el Gestor de Seguridad"), EditorBrowsable(EditorBrowsableState.Always)]
        public string ObjectType
        {
            get { return misObjectType; }
            set { misObjectType = value; }
        }

        [Category("Gestor de Seguridad"), Browsable(true), DisplayName("Habilitado"),
        EditorBrowsable(EditorBrowsableState.Always), Description("Seguridad habilitada si/no")]
        public bool SecurityOn
        {
            get { return securityOn; }
            set { securityOn = value; }
        }

        public void WriteToCfgFile(String cfgFile)
        {
            // FileMode.Create truncates an existing file, so the previous contents are lost before
            // the object is written.
            FileStream fs = new FileStream(cfgFile, FileMode.Create);
            Utils.WriteObject(this, fs);
            fs.Close();
        }

        [Category("Comportamiento"), Browsable(true), Description("Ubicación del Caché Personal de Datos"), Editor(typeof(PathDirectoryTypeEditor), typeof(UITypeEditor)),
        DisplayName("Caché Personal")]
        public PathDirectoryCache PathPersonalCache
        {
            get { return pathCache; }
            set { pathCache = value; }
        }

        [Obsolete]
        public static DataConfiguration ReadFromCfgFile(String cfgFile)
        {
            FileStream fs = new FileStream(cfgFile, FileMode.Open);
            // A fresh instance is passed to ReadObject, and the object it returns replaces that
            // instance. Constructing it may trigger the one-time plugin scan.
            DataConfiguration dc = new DataConfiguration();
            dc = (DataConfiguration)Utils.ReadObject(dc, fs);
            fs.Close();
            return dc;
        }

        /// <summary>
        /// Clones this configuration with Utils.Clone. Then, for each AccesoASPX server in the
        /// clone, it copies the CredentialsProvider delegate from the server at the same index in
        /// this instance, so both share the same provider. This relies on the clone keeping the
        /// same order and count of servers.
        /// </summary>
        internal DataConfiguration CloneWithCredentials()
        {
            DataConfiguration res = (DataConfiguration)Utils.Clone(this);
            for (short i = 0; i < res.ServerList.Count; i++)
            {
                AccesoASPX aspxServer = res.ServerList[i] as AccesoASPX;
                if (aspxServer != null)
                    aspxServer.CredentialsProvider = ((AccesoASPX)ServerList[i]).CredentialsProvider;
            }
            return res;
        }

        public static class DataConfiguratorFactory
        {
            public static DataConfiguration SqlServer(String server, String dbName)
            {
                // Each factory method returns a new configuration whose ServerList gets exactly
                // one new server added to it.
                DataConfiguration res = new DataConfiguration();
                SQLDataBase sqlDB = new SQLDataBase();
                sqlDB.ServerBD = server;
                sqlDB.DB = dbName;
                sqlDB.UseIntegratedSecurity = true;
                sqlDB.Password = "";
                sqlDB.Description = string.Format(StringTable.di(10501), server, dbName);
                // This two-argument overload does not hash locally. It opens a SQL connection to
                // the given server and database and takes the id from a query, so the server must
                // be reachable when the factory runs.
                sqlDB.IdUbicacion = Sha256String(server, dbName);
                res.ServerList.AddProxyServer(sqlDB);
                return res;
            }

            public static DataConfiguration SqlServer(String server, String dbName, String userName, String usrPassword)
            {
                DataConfiguration res = new DataConfiguration();
                SQLDataBase sqlDB = new SQLDataBase();
                sqlDB.ServerBD = server;
                sqlDB.DB = dbName;
                sqlDB.UseIntegratedSecurity = false;
                sqlDB.User = userName;
                sqlDB.Password = usrPassword;
                sqlDB.StorePassword = true;
                sqlDB.Description = string.Format(StringTable.di(10602), server, dbName, userName);
                // The id comes from a query run over a connection that uses these credentials. A
                // login failure surfaces here as a SqlException.
                sqlDB.IdUbicacion = Sha256String(server, dbName, userName, usrPassword);
                res.ServerList.AddProxyServer(sqlDB);
                return res;
            }

            public static DataConfiguration AspDataDispatcher(String url, int timeout, bool keepAlive, System.Func<System.Net.NetworkCredential> authenticationFunction = null)
            {
                DataConfiguration res = new DataConfiguration();
                AccesoASPX dataServer = new AccesoASPX();
                dataServer.URL = url;
                dataServer.TimeOut = timeout;
                dataServer.KeepAlive = keepAlive;
                dataServer.CredentialsProvider = authenticationFunction;
                // The URL is trimmed and lower-cased before hashing, so URLs that differ only in
                // case or surrounding spaces get the same id. No Description is set for this
                // server type.
                dataServer.IdUbicacion = Sha256String(url.Trim().ToLower());
                res.ServerList.AddProxyServer(dataServer);
                return res;
            }

            public static DataConfiguration Cache(String[] directories)
            {
                DataConfiguration res = new DataConfiguration();
                AccesoCache cacheServer = new AccesoCache();
                cacheServer.Directorios = directories;
                // Only the first directory is used for the description and the id. A null or empty
                // array throws here.
                cacheServer.Description = string.Format(StringTable.di(10667), directories[0]);
                cacheServer.IdUbicacion = Sha256String(directories[0].Trim().ToLower());
                res.ServerList.AddProxyServer(cacheServer);
                return res;
            }

            public static DataConfiguration CacheSQLiteOGC(String file)
            {
                DataConfiguration res = new DataConfiguration();
                SpatialLiteDataBase cacheServer = new SpatialLiteDataBase();
                cacheServer.Path = file;
                cacheServer.Description = string.Format(StringTable.di(10704), file);
                // The path is normalized like the URL above, so the same file written with
                // different case maps to the same id.
                cacheServer.IdUbicacion = Sha256String(file.Trim().ToLower());
                res.ServerList.AddProxyServer(cacheServer);
                return res;
            }

            private static long Sha256String(String server, String db)
            {
                return Sha256String(server, db, string.Empty, string.Empty);
            }

            /// <summary>
            /// Builds a connection string from the pieces. When userName is null or empty, the
            /// first form is used and the password is ignored. The query runs as a scalar and its
            /// text is parsed as Int64; if parsing fails, TryParse leaves 0, so the id is 0.
            /// Connection or query errors propagate.
            /// </summary>
            private static long Sha256String(String server, String db, String userName, String usrPassword)
            {
                string query = StringTable.di(10731);
                string connectionString = StringTable.di(10794) + server + StringTable.di(10819) + db + StringTable.di(10854);
                if (!String.IsNullOrEmpty(userName))
                    connectionString = StringTable.di(10794) + server + StringTable.di(10819) + db + StringTable.di(10998) + userName + StringTable.di(11111) + usrPassword;
                SqlConnection conn = new SqlConnection(connectionString);
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandText = query;
                long result = 0;
                bool convert = Int64.TryParse(command.ExecuteScalar().ToString(), out result);
                conn.Close();
                return result;
            }

            /// <summary>
            /// Hashes the UTF-16 bytes of the text with SHA-256 and folds the 32-byte digest into a
            /// long. Three 8-byte slices, at offsets 0, 8 and 24, are read as little-endian on
            /// common platforms and XORed together; bytes 16 to 23 do not take part. Null or empty
            /// input gives 0.
            /// </summary>
            private static long Sha256String(String server)
            {
                long hash = 0;
                if (!String.IsNullOrEmpty(server))
                {
                    byte[] srvBytes = Encoding.Unicode.GetBytes(server);
                    SHA256 sha = new SHA256CryptoServiceProvider();
                    byte[] hashval = sha.ComputeHash(srvBytes);
                    long hash1 = BitConverter.ToInt64(hashval, 0);
                    long hash2 = BitConverter.ToInt64(hashval, 8);
                    long hash3 = BitConverter.ToInt64(hashval, 24);
                    hash = hash1 ^ hash2 ^ hash3;
                }
                return hash;
            }
        }

        public class DistributedLayers
        {
            public DistributedLayers()
            {
            }

            /// <summary>
            /// Reuses the given DataSet when it already has tables. Clear removes every row but
            /// keeps the schema. A null or table-less DataSet is replaced by an empty catalog. The
            /// same instance, or the new one, is filled and returned.
            /// </summary>
            public static DataSet GenerateDistributedLayers(ProxyServerList ServerList, DataSet _dsDistributedData)
            {
                if (_dsDistributedData != null)
                    _dsDistributedData.Clear();
                if (_dsDistributedData == null || _dsDistributedData.Tables.Count == 0)
                    _dsDistributedData = EstablecerClaseTablaLocal();
                EstablecerInfoCabeceraTD(_dsDistributedData, ServerList);
                return _dsDistributedData;
            }

            static DataSet EstablecerClaseTablaLocal()
            {
                return EmptyCatalogManager.GetEmptyDistributedCatalog();
            }

            /// <summary>
            /// Copies each source row's origin id into a new destination row and tags it with the
            /// server's ordinal. Rows are appended, and existing rows are kept.
            /// </summary>
            static void MergeDataSourceTables(DataTable destTable, DataTable srcTable, short Servidor)
            {
                for (int i = 0; i < srcTable.Rows.Count; i++)
                {
                    DataRow fila = destTable.NewRow();
                    fila[StringTable.di(9437)] = srcTable.Rows[i][StringTable.di(8915)];
                    fila[StringTable.di(11122)] = Servidor;
                    destTable.Rows.Add(fila);
                }
            }

            static void EstablecerInfoCabeceraTD(DataSet _table, ProxyServerList ServerList)
            {
                Hashtable listaTablaCapas = new Hashtable();
                SortedList listaOrigenes = new SortedList();
                // Servers are numbered from 1 in list order. This ordinal is what later rows store
                // as the server, so reordering ServerList changes the output.
                Int16 cuentaClaseFuente = 1;

                // With no server list the DataSet is left cleared, without even a
                // DataConfiguration row.
                if (ServerList == null)
                    return;
                foreach (ProxyServer srv in ServerList)
                {
                    // The catalog is fetched lazily, only for servers that have not loaded it yet.
                    // Later code assumes dsCatalogos is filled afterwards.
                    if (srv.dsCatalogos == null)
                    {
                        srv.GetCatalog();
                    }
                    MergeDataSourceTables(_table.Tables[StringTable.di(11141)], srv.dsCatalogos.Tables[StringTable.di(6561)], cuentaClaseFuente);
                    EstablecerListaOrigenes(listaOrigenes, srv);
                    //Bucle - Conjuntos de capas
                    DataTable tablaF = srv.dsCatalogos.Tables[StringTable.di(195)];
                    for (int r = 0; r < tablaF.Rows.Count; r++)
                    {
                        DataRow fila = tablaF.Rows[r];
                        DataRow[] columnas = srv.dsCatalogos.Tables[StringTable.di(477)].Select(StringTable.di(5232) + (long)(fila[StringTable.di(715)]));
                        // The checksum is the layer's fingerprint. Layers with the same table name
                        // and column list on different servers produce the same value and fall
                        // into one group.
                        String checksum = EstablecerCapasDistribuidas(fila, columnas);

                        DnDistributedLayers capa;
                        if (!listaTablaCapas.ContainsKey(checksum))
                        {
                            capa = new DnDistributedLayers(checksum);
                            listaTablaCapas.Add(checksum, capa);
                        }
                        else
                            capa = (DnDistributedLayers)listaTablaCapas[checksum];
                        long clase = Convert.ToInt64(fila[StringTable.di(9522)]);
                        string tablaClase = fila[StringTable.di(379)].ToString().ToUpper().Trim();
                        // Within a group, AddLayer ignores a repeat of the same layer id on the
                        // same server ordinal.
                        capa.AddLayer(checksum, (long)(fila[StringTable.di(715)]), cuentaClaseFuente, clase, tablaClase);
                    }
                    cuentaClaseFuente++;
                }
                EstablecerTabla(listaTablaCapas, _table, listaOrigenes);
            }

            /// <summary>
            /// Maps each origin id to the first server that reports it. Later servers listing the
            /// same origin do not replace it. The SortedList keeps the keys in ascending order.
            /// </summary>
            static void EstablecerListaOrigenes(SortedList listaOrigenes, ProxyServer srv)
            {
                DataTable tabla = srv.dsCatalogos.Tables[StringTable.di(6561)];
                for (int s = 0; s < tabla.Rows.Count; s++)
                {
                    long origen = Convert.ToInt64(tabla.Rows[s][StringTable.di(8915)]);
                    if (!listaOrigenes.ContainsKey(origen))
                        listaOrigenes.Add(origen, srv);
                }
            }

            static void EstablecerTabla(Hashtable listaTablaCapas, DataSet _table, SortedList listaOrigenes)
            {
                // The configuration id is the XOR of all origin ids, so it does not depend on
                // server order. For example, origins 5 and 3 give 6. No origins give 0.
                long idDataConfiguration = ObtenerChecksum(listaOrigenes);
                int tableId = 0;
                AddDataConfiguration(idDataConfiguration, _table);
                Hashtable tableIds = ObtenerTablasConId(listaOrigenes);
                foreach (DictionaryEntry de in listaTablaCapas)
                {
                    DnDistributedLayers capasDistribuidas = (DnDistributedLayers)de.Value;

                    ArrayList capas = capasDistribuidas.GetLayers();
                    long idSource;
                    // A layer found on more than one server gets a computed shared id built from
                    // its table's id. A layer found on one server keeps its own layer id.
                    if (capas.Count > 1)
                    {
                        CapaSource capaInicial = (CapaSource)capas[0];
                        // If the table name is not among the ids gathered from the ready server,
                        // the lookup yields null. Convert.ToInt32 turns that into 0, so the id
                        // then ends in 0000.
                        tableId = Convert.ToInt32(tableIds[capaInicial.TableName]);
                        idSource = ComputeLayerId(idDataConfiguration, tableId);
                    }
                    else
                    {
                        CapaSource capaInicial = (CapaSource)capas[0];
                        idSource = capaInicial.Capa;
                    }
                    // One row is written per member of the group. Every row carries the group's
                    // shared id, the member's own layer id and its server ordinal.
                    for (int c = 0; c < capas.Count; c++)
                    {
                        CapaSource capaActual = (CapaSource)capas[c];
                        DataRow fila = _table.Tables[StringTable.di(11176)].NewRow();
                        fila[StringTable.di(11215)] = idSource;
                        fila[StringTable.di(11256)] = capaActual.Capa;
                        fila[StringTable.di(11273)] = capaActual.Servidor;
                        _table.Tables[StringTable.di(11176)].Rows.Add(fila);
                    }
                }
            }

            private static Hashtable ObtenerTablasConId(SortedList listaOrigenes)
            {
                Hashtable ret = new Hashtable();
                // Table ids come from the first origin, in key order, that reports it is ready to
                // distribute. If none is ready the table is returned empty.
                ProxyServer srv = ObtenerServidorListo(listaOrigenes);
                if (srv == null)
                    return ret;
                // Only the first ready server's layer table is read. Names are upper-cased and
                // trimmed to match the keys used when grouping. If a name repeats, its first id is
                // kept.
                DataTable tablaLayers = srv.dsCatalogos.Tables[StringTable.di(195)];
                for (int i = 0; i < tablaLayers.Rows.Count; i++)
                {
                    DataRow row = tablaLayers.Rows[i];
                    String tabla = row[StringTable.di(379)].ToString().ToUpper().Trim();
                    int Id = Convert.ToInt32(row[StringTable.di(785)]);
                    if (!ret.ContainsKey(tabla))
                        ret.Add(tabla, Id);
                }
                return ret;
            }

            private static ProxyServer ObtenerServidorListo(SortedList listaOrigenes)
            {
                // Servers are tried in ascending origin-id order. A server that reports several
                // origins can be visited more than once.
                foreach (DictionaryEntry de in listaOrigenes)
                {
                    ProxyServer srv = (ProxyServer)de.Value;
                    if (srv.IsReadyToDistribute())
                        return srv;
                }
                return null;
            }

            private static long ObtenerChecksum(SortedList listaOrigenes)
            {
                long result = 0;
                // XOR is order-independent. An id XORed twice cancels out, but the SortedList
                // cannot hold duplicate keys.
                foreach (long srvId in listaOrigenes.Keys)
                {
                    result = result ^ srvId;
                }
                return result;
            }

            private static void AddDataConfiguration(long ChkSum, DataSet _table)
            {
                // Adds a single row holding the combined configuration id. It runs once per
                // generation, after the tables were cleared.
                DataRow dataConfigurationRow = _table.Tables[StringTable.di(11292)].NewRow();
                dataConfigurationRow[StringTable.di(9437)] = ChkSum;
                _table.Tables[StringTable.di(11292)].Rows.Add(dataConfigurationRow);
            }

            /// <summary>
            /// Concatenates the upper-cased table name with each column's two upper-cased fields,
            /// in the order Select returned them. It hashes the ASCII bytes with SHA-256 and
            /// returns the hex-style text of the digest. Changing the column order changes the
            /// checksum. Non-ASCII characters all encode as '?', so names that differ only in such
            /// characters collide.
            /// </summary>
            static String EstablecerCapasDistribuidas(DataRow fila, DataRow[] columnas)
            {
                HashAlgorithm md5 = new SHA256Managed();
                String capa = ((String)fila[StringTable.di(379)]).ToUpper();
                foreach (DataRow columna in columnas)
                    capa += ((String)columna[StringTable.di(5265)]).ToUpper() + ((String)columna[StringTable.di(6176)]).ToUpper();
                byte[] bcapa = Encoding.ASCII.GetBytes(capa);
                return ByteArrayToString(md5.ComputeHash(bcapa));
            }

            static String ByteArrayToString(byte[] arrInput)
            {
                // The initial capacity is a sizing hint only; the builder grows as each formatted
                // byte is appended.
                StringBuilder sOutput = new StringBuilder(arrInput.Length);
                for (int i = 0; i < arrInput.Length; i++)
                {
                    sOutput.Append(arrInput[i].ToString(StringTable.di(11333)));
                }
                return sOutput.ToString();
            }

            /// <summary>
            /// Removes all rows from every table but keeps the schema, and returns the same DataSet
            /// it was given.
            /// </summary>
            internal static DataSet ClearTables(DataSet _table)
            {
                for (int i = 0; i < _table.Tables.Count; i++)
                {
                    DataTable current = _table.Tables[i];
                    current.Rows.Clear();
                }
                return _table;
            }

            /// <summary>
            /// Replaces the last four decimal digits of the configuration id with the table id. For
            /// example, 1234567 with table 42 gives 1234567 - 4567 + 42 = 1230042. A table id of
            /// 10000 or more carries into the higher digits. For negative ids, C#'s % keeps the
            /// sign: -1234567 gives -1230000 + 42 = -1229958.
            /// </summary>
            internal static long ComputeLayerId(long dataConfigurationId, int tableId)
            {
                return dataConfigurationId - (dataConfigurationId % 10000) + tableId;
            }

            /// <summary>
            /// Collects every occurrence of one layer fingerprint across servers.
            /// </summary>
            public class DnDistributedLayers
            {
                private ArrayList capas = new ArrayList();
                public String _checksum;
                public DnDistributedLayers(String checksum)
                {
                    _checksum = checksum;
                }

                public void AddLayer(String checksum, long capa, int servidor, long idSource, string tableName)
                {
                    CapaSource obj = new CapaSource(capa, servidor, idSource, tableName);
                    // The stored checksum is replaced only when it is the empty string; otherwise
                    // the one given to the constructor is kept.
                    if (_checksum == "")
                        _checksum = checksum;
                    // Contains relies on CapaSource.Equals, so an entry with the same layer id and
                    // server ordinal is added once. Its source id and table name are not compared.
                    if (!capas.Contains(obj))
                        capas.Add(obj);
                }

                public ArrayList GetLayers()
                {
                    // Returns the internal list itself, in insertion order. EstablecerTabla treats
                    // the first entry as the group's representative.
                    return capas;
                }
            }

            public class CapaSource
            {
                public CapaSource(long capa, int servidor, long idSource, string tableName)
                {
                    _capa = capa;
                    _servidor = servidor;
                    _idSource = idSource;
                    _tableName = tableName;
                }

                public long Capa { get { return _capa; } }
                public int Servidor { get { return _servidor; } }
                public long idSource { get { return _idSource; } }
                public string TableName { get { return _tableName; } }


                public override string ToString()
                {
                    // Joins the layer id and the server ordinal with a separator read from the
                    // string table.
                    return _capa.ToString() + StringTable.di(2289) + _servidor.ToString();
                }

                /// <summary>
                /// Two entries are equal when the layer id and the server ordinal match; idSource
                /// and TableName are ignored. The cast is unconditional, so comparing with any
                /// other non-null type throws InvalidCastException.
                /// </summary>
                public override bool Equals(object obj)
                {
                    if (obj == null) return false;
                    if (((CapaSource)obj)._capa == _capa)
                        if (((CapaSource)obj)._servidor == _servidor)
                            return true;
                    return false;
                }

                public override int GetHashCode()
                {
                    return base.GetHashCode();
                }
                private long _capa;
                private int _servidor;
                private long _idSource;
                private string _tableName;
            }

        }

        /// <summary>
        /// Signature of OnDataConfigurationChanged; the event args carry the configuration that
        /// changed.
        /// </summary>
        public delegate void DataConfigurationChanged(object sender, DataConfigurationChangedEventArgs e);

        /// <summary>
        /// Implicit values 0, 1 and 2 are the integers read and written through
        /// intSQLDistributedTransactionUse.
        /// </summary>
        public enum DistributedTransactionUse
        {
            Never,
            Automatic,
            Always
        }
    }
}
