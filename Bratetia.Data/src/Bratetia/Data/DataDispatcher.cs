/*
 * Extracts layer data and bounding boxes from proxy servers and answers layer and relation
 * questions from a catalog that holds an external dataset with an internal fallback. The
 * constructor works on a cloned configuration, subscribes to its change event and loads the
 * catalog before any query runs. Each public extraction method marks the calling thread through
 * accessCheck and releases it in a finally block. A layer that belongs to the distributed catalog
 * is expanded into its component layers, each handled by a recursive call, and the partial results
 * are combined. Static state is shared by every instance: the debug log writer, and a personal
 * cell cache that LoadCells builds, reuses or rebuilds while holding the lock on
 * countpersonalCache.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

using Bratetia.Geometry;
using Bratetia.SimpleControls;
using Bratetia.Cryptography;
using Bratetia.Globalization;
using Bratetia.Data.Internal;

namespace Bratetia.Data
{
	/// <summary>
	/// Consultor de MDP. 
    /// Implementa la interface ISecurityManagerDataDispatcher que permite 
    /// a SecurityManager obtener los parametros necesarios del 
    /// DataDispatcher.
	/// </summary>
	public partial class DataDispatcher : ISecurityManagerDataDispatcher, IDisposable
	{
        // indica si se quiere escribir información en un fichero 
        // de depuración.
        static private bool logOn = false;
        // para saber en que fichero se debe escribir la información para 
        // la depuración
        static private string logFilePath = "";

        // Se comparte entre todos los usos de los recursos compartidos
        private static string logLock = "";

        // el fichero para escribir la información de depuración
        static private StreamWriter logWriter = null;

        // Manejador interno para Excepciones de conexión
        private static AspCommErrorRecoveryHandler aspCommErrorRecoveryHandler = null;

        private static DataTable retryLockTable = new DataTable();

        private static List<int> batchSizes = new List<int>(new int[2] { 2, 10 });

        public static bool EnPruebas = false;

        internal static System.Collections.Hashtable baseVersions = new System.Collections.Hashtable();

        #region Variables globales static relacionadas con la cache personalizada
            /// <summary>
            /// Shared by every instance; LoadCells creates it, initPersonalCache drops it, and each
            /// access in this class happens inside a lock on countpersonalCache.
            /// </summary>
            static public manLocal personalCache = null;
            /// <summary>
            /// The array's reference serves as the monitor that guards personalCache in
            /// FlushPersonalCache, initPersonalCache and LoadCells.
            /// </summary>
            static public int[] countpersonalCache = new int[1];
            /// <summary>
            /// When true, the next LoadCells call discards the current personal cache and builds a
            /// new one; LoadCells clears the flag in a finally block, so one request triggers one
            /// rebuild.
            /// </summary>
            static public bool cambioPCF = false;
        #endregion

        #region Variables globales static relacionadas con la cache
            static public string ApplicationHost = "";
            static public string ApplicationUpload = "";

        #endregion

        private DataSet dataSetCache;

        private static SortedList catalogCache;

        // El GUID del proyecto.
        private string projectGuid = Params.ProjectGuid;

        private bool cacheEnabled = true;

        private bool mapTableNameFlag = true;

        private bool freshLoad = true;

        private Hashtable cacheTable = new Hashtable();

        private Hashtable relationCache = new Hashtable();

        internal DataConfiguration configuration = null;

        // Gestor de passwords.
        internal Bratetia.Preferences.PasswordManager passwordManager = new Bratetia.Preferences.PasswordManager();

        // gestor de seguridad
        private SecurityManager securityManager = null;

        private GeometryLock geometryLock;

        private bool securityEnabled;

        private LockManager lockManager2;

        private static string applicationIdCache = "";

        private string instanceAppId = "";

        private static byte defaultTypeCode = 1;

        private long catalogHashCode = -99L;

        /// <summary>
        /// Holds the external and internal catalog datasets; the lookup helpers below try the
        /// external one first and use the internal one only when the external gives nothing.
        /// </summary>
        private Catalog catalog = new Catalog();

        private CatalogTableEntry activeCatalogEntry;

        private static string errorLoginPath = "";

        private static FileStream errorLogStream = null;

        private static StreamWriter errorLogWriter = null;

        private static Hashtable catalogEntryCache = new Hashtable();

        private bool cloneCatalogFlag;

        /// <summary>
        /// Records the calling thread for the duration of each public extraction call; every
        /// SetThreadId in this class is paired with a ReleaseThreadId in a finally block.
        /// </summary>
        private SimultaneusAccessCheck accessCheck = new SimultaneusAccessCheck();

        private static CloseFileRequested closeFileRequest;

        private bool catalogLoaded = true;

        public DataDispatcher()
        {
        }

        public DataDispatcher(DataConfiguration source)
        {
            // Works on the copy returned by CloneWithCredentials, not on source itself.
            DataConfiguration config = source.CloneWithCredentials();
            ApplyConfiguration(config);
            // Removing the handler before adding it leaves it attached exactly once, even if
            // ApplyConfiguration already subscribed it; removing a delegate that is not attached
            // does nothing.
            configuration.OnDataConfigurationChanged -= new DataConfiguration.DataConfigurationChanged(HandleConfigurationChanged);
            configuration.OnDataConfigurationChanged += new DataConfiguration.DataConfigurationChanged(HandleConfigurationChanged);
            // The catalog is loaded first, so the distributed catalog is attached to a loaded
            // catalog and EnsureCatalogEntry sees it.
            GetCatalog(951753);
            if (configuration.DistributedCatalog != null)
            {
                catalog.DsDistributed = configuration.DistributedCatalog;
            }
            EnsureCatalogEntry();
        }

        /// <summary>
        /// Changes a static flag, so this enables logging for all instances, not just this one.
        /// </summary>
        public void SetLogOn()
        {
            logOn = true;
        }
        public void SetLogOff()
        {
            logOn = false;
        }
        /// <summary>
        /// Writes one line "local time; absolute elapsed milliseconds; message", so a TimeSpan of
        /// -250 ms is logged as 250. Every exception is swallowed, so logging can never make the
        /// caller fail; if the file could not be created, logWriter stays null and the line is
        /// silently dropped.
        /// </summary>
        internal static void WriteLog(string chorrada, TimeSpan datediff)
        {
            if (!logOn) return;
            try
            {

                // Called on every write, but it only creates the writer when none exists yet.
                OpenLogFile();
                lock (logLock)
                {
                    logWriter.WriteLine(DateTime.Now.ToString() + "; " + Math.Abs(datediff.TotalMilliseconds) + "; " + chorrada);
                    logWriter.Flush();
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Picks the file path once, in the user's temp folder with a timestamp in its name, and
        /// creates the writer once; a failure to create it is swallowed and leaves logWriter null.
        /// </summary>
        internal static void OpenLogFile()
        {
            if (!logOn) return;
            lock (logLock)
            {
                if (logFilePath == "")
                {
                    logFilePath = Path.GetTempPath() + @"logMDPDispatcher" + BuildTimestamp() + ".txt";
                }
                try
                {
                    if (logWriter == null)
                        logWriter = File.CreateText(logFilePath);
                }
                catch (System.Exception)
                {
                }
            }
        }
        /// <summary>
        /// Parts are not zero-padded: month 3, day 5, hour 9, minute 7 and second 3 end the string
        /// as "_3_5_9_7_3". Resolution is one second.
        /// </summary>
        internal static string BuildTimestamp()
        {
            DateTime d = DateTime.Now;
            return d.Year.ToString() + "_" + d.Month.ToString() + "_" + d.Day.ToString() + "_" + d.Hour.ToString() + "_" + d.Minute.ToString()
                + "_" + d.Second.ToString();
        }

        /// <summary>
        /// Extracts the rows of the given layers whose related oids are in <paramref name="dnrelatedoids"/>.
        /// </summary>
        /// <param name="layerAliasForExtracting">
        /// Layers from which the rows are extracted.
        /// </param>
        /// <param name="dnrelatedoids">
        /// Related oids to look for.
        /// </param>
        /// <param name="date">
        /// Reference date.
        /// </param>
        /// <returns>
        /// DataSet with one table per extracted layer.
        /// </returns>
        public DataSet DataByDnrelatedoid(long[] layerAliasForExtracting, long[] dnrelatedoids, DateTime date)
        {
            // Three cases are handled in turn: no ids gives empty table structures, any
            // distributed layer sends the work through recursion per group, and otherwise each
            // layer is read from its first usable server.
            try
            {
                accessCheck.SetThreadId();

                // ----------------------------
                // Caso 1: no nos pasan identificadores
                if ((dnrelatedoids == null) || (dnrelatedoids.Length == 0))
                {
                    // Even with nothing to look for, the caller gets one correctly shaped empty
                    // table per layer, passed through LoadPermissionLayers and PrefixAllTables
                    // like a real result.
                    DataSet dsTotalVacio = new DataSet();
                    foreach (long idLayer in layerAliasForExtracting)
                    {
                        DataTable dt = GetTableStructure(idLayer);
                        dsTotalVacio.Tables.Add(dt);
                    }
                    LoadPermissionLayers(dsTotalVacio, date);
                    catalog.PrefixAllTables(dsTotalVacio);
                    return dsTotalVacio;
                }

                // ----------------------------
                // Caso 2: capas del catalogo distribuido
                if (catalog.AnyExistsInDistribution(layerAliasForExtracting))
                {
                    // Obtenemos una Hashtable que mapea capa -> Array([ gfis ]), a partir de los dnrelatedoids
                    long[] gfisistemas = catalog.ExpandIds(layerAliasForExtracting);
                    // Each value is an ArrayList[] whose element 0 holds the layer ids of a group
                    // and element 1 the related oids that belong to it.
                    Hashtable layerDnrelatedoidsToExtract = catalog.GroupIdsByCodelist(
                        gfisistemas,
                        dnrelatedoids);

                    // Recorremos cada capa para obtener su extraccion correspondiente. Para
                    // ello, hacemos una llamada recursiva
                    DataSet dsFinal = new DataSet();
                    foreach (object oi_key in layerDnrelatedoidsToExtract.Keys)
                    {
                        // The keys must be boxed int; unboxing a boxed long as int would throw
                        // InvalidCastException.
                        int layer = (int)oi_key;
                        ArrayList[] listaArrayLists = (ArrayList[])layerDnrelatedoidsToExtract[layer];
                        // A group with no layers or no oids adds nothing, so it is skipped instead
                        // of issuing an empty recursive call.
                        if (listaArrayLists[0].Count <= 0) continue;
                        if (listaArrayLists[1].Count <= 0) continue;
                        long[] gfisi = new long[listaArrayLists[0].Count];
                        for (int i = 0; i < listaArrayLists[0].Count; i++)
                        {
                            // Convert.ToInt64 accepts whatever numeric type the ArrayList holds,
                            // where a direct cast would need exactly a boxed long.
                            gfisi[i] = Convert.ToInt64(listaArrayLists[0][i]);
                        }
                        long[] rele = new long[listaArrayLists[1].Count];
                        for (int i = 0; i < listaArrayLists[1].Count; i++)
                        {
                            rele[i] = Convert.ToInt64(listaArrayLists[1][i]);
                        }

                        // The recursive call runs the same three cases on the group's ids; its
                        // tables are merged into dsFinal, and MergeTablesByGroup then combines
                        // them per group.
                        DataSet dsParcial = DataByDnrelatedoid(
                            gfisi,
                            rele,
                            date);

                        MergeAllTables(dsFinal, dsParcial);
                    }

                    catalog.MergeTablesByGroup(dsFinal);
                    return dsFinal;
                }

                // ----------------------------
                // Caso 3: capas normales
                dnrelatedoids = catalog.GetLocalIds(dnrelatedoids);
                DataSet dsResultado = new DataSet();

                for (int i = 0 ; i < layerAliasForExtracting.Length ; i++)
                {
                    // A layer whose structure lacks any of the three columns checked by
                    // HasRequiredColumns aborts the whole extraction with an exception, before any
                    // server is queried.
                    if (!HasRequiredColumns(layerAliasForExtracting[i]))
                        throw new Exception(string.Format(Translator.T("Error en la extracción de capas para el DataDispatcher, se ha capturado algo de tipo caché en: {0}"),
                            layerAliasForExtracting[i].ToString()));

                    // extraemos los proxyServers de cada capa
                    ProxyServer[] ps = GetServersForLayer(layerAliasForExtracting[i]);

                    // Only one server answers per layer. A non-cache server is always queried and
                    // ends the loop; a cache server is used only when the layer has exactly one
                    // proxy server. Example: servers [cache, database] with two proxies skips the
                    // cache and reads from the database.
                    for (int j = 0; j < ps.Length; j++)
                    {
                        if (ps[j].isCache)
                        {
                            int numProxies = GetNumProxyServers(layerAliasForExtracting[i]);
                            if (numProxies != 1)
                                continue;

                            DataTable dsLocal = DataByDnrelatedoidFromServer(ps[j], layerAliasForExtracting[i], dnrelatedoids, date);
                            // The first table is added directly; later ones are merged, and
                            // DataSet.Merge matches tables by name, adding any table not yet
                            // present.
                            if (dsResultado.Tables.Count > 0)
                                dsResultado.Merge(dsLocal);
                            else
                                dsResultado.Tables.Add(dsLocal);
                            break;
                        }
                        else
                        {
                            // puede ser full grafico o alfanumerico
                            DataTable dsLocal = DataByDnrelatedoidFromServer(ps[j], layerAliasForExtracting[i], dnrelatedoids, date);
                            if (dsResultado.Tables.Count > 0)
                                dsResultado.Merge(dsLocal);
                            else
                                dsResultado.Tables.Add(dsLocal);

                            break;
                        }
                    }
                }// for i

                // Marks all merged rows Unchanged before permissions and prefixes are applied, so
                // the returned rows carry no pending changes.
                dsResultado.AcceptChanges();

                LoadPermissionLayers(dsResultado, date);
                catalog.PrefixAllTables(dsResultado);

                return dsResultado;
            }
            finally
            {
                accessCheck.ReleaseThreadId();
            }
        }

        /// <summary>
        /// Executes <see cref="DataByDnrelatedoid(long[], long[], System.DateTime)"/> and returns the resulting table.
        /// </summary>
        /// <param name="idlayer">
        /// Layer from which to extract.
        /// </param>
        /// <param name="oids">
        /// Related oids to look for.
        /// </param>
        /// <param name="date">
        /// Reference date.
        /// </param>
        /// <returns>
        /// Extracted table.
        /// </returns>
        public DataTable DataByDnrelatedoid(long idlayer, long[] oids, DateTime date)
        {
            // Wraps the layer in a one-element array and returns the first table of the result; if
            // no table was produced, Tables[0] throws IndexOutOfRangeException.
            long[] IDslayer = { idlayer };
            DataSet result = DataByDnrelatedoid(IDslayer, oids, date);
            return result.Tables[0];
        }

        private DataTable DataByDnrelatedoidFromServer(ProxyServer ps, long idLayer, long[] datos, DateTime date)
        {
            // Batch size for the WHERE clause; each server call receives at most this many ids.
            int INCREMENTO_BASE = 100;

            DataSet localTable = new DataSet();
            // Duplicates are dropped and the ids sorted before batching. Example: 250 distinct ids
            // give batches at cursor 0, 100 and 200, the last one of 50 ids because 200 + 100
            // exceeds 250.
            long[] mequedo = UtilidadesBD.SortAndDropDuplicatesInt64(datos);
            Array.Sort(mequedo, 0, mequedo.Length);
            // Vamos a consultarlo en bloques de INCREMENTO_BASE elementos.
            int cursor = 0;
            while (cursor < mequedo.Length)
            {
                int avance = INCREMENTO_BASE;
                if ((cursor + INCREMENTO_BASE) > mequedo.Length)
                {
                    avance = mequedo.Length - cursor;
                }
                long[] valores = new long[avance];
                // Converting cursor to long selects the Array.Copy overload that takes long
                // indexes.
                Array.Copy(mequedo, Convert.ToInt64(cursor), valores, 0, avance);
                string parteDeValores = UtilidadesBD.BuildIdRangeClause(StringTable.Get(11461), valores);
                DataSet dsParcial = ps.GetChangesDataSet(new long[] { idLayer }, new string[0], new string[0], date, null, "WHERE " + parteDeValores, 0);
                // The first batch's DataSet becomes the accumulator and later batches are merged
                // into it.
                if (cursor == 0)
                    localTable = dsParcial;
                else
                    localTable.Merge(dsParcial);

                cursor += INCREMENTO_BASE;
            }

            // The table is removed from its DataSet because a DataTable can belong to only one
            // DataSet, and the caller adds or merges it into its own.
            DataTable r_ = localTable.Tables[0];
            if (r_ != null)
                localTable.Tables.Remove(r_);
            return r_;
        }

        public DataTable GetLayerInfo(long idServer)
        {
            // Returns null when no server can be found for idServer.
            ProxyServer server = GetOnLineIfpossibleProxyServerFromIdserver(idServer);
            if (server == null)
                return null;
            return server.dsCatalogos.Tables[StringTable.Get(195)];
        }

        /// <summary>
        /// Returns null when the external catalog is not loaded; unlike the relation queries below,
        /// this method does not load it. Only external catalog layers are listed, one entry per
        /// row.
        /// </summary>
        public DataInfo[] GetAllLayerInfo()
        {
            if (catalog.DsExternalCatalog == null)
                return null;

            DataInfo[] result = new DataInfo[catalog.DsExternalCatalog.Tables[StringTable.Get(195)].Rows.Count];
            int index = 0;
            foreach (DataRow row in catalog.DsExternalCatalog.Tables[StringTable.Get(195)].Rows)
            {
                result[index++] = ToDataInfo(row);
            }
            return result;
        }

        /// <summary>
        /// Collects the layer ids offered by enabled servers that are caches or belong to the
        /// category in StringTable 11533, then resolves each id through FindLayerRow. Returns null
        /// when no data source is enabled.
        /// </summary>
        public DataInfo[] GetLocalidLayerInfo()
        {
            SortedList localLayers = new SortedList();
            int enabledSources = GetNumberDataSourcesEnabled;
            if (enabledSources == 0)
                return null;

            for (int i = 0; i < configuration.ServerList.Count; i++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[i];
                if (!server.Enabled)
                    continue;
                if (server.isCache || server.Category == StringTable.Get(11533))
                {
                    DataSet serverCatalog = server.GetCatalog();
                    if (serverCatalog != null)
                    {
                        DataTable layerTable = serverCatalog.Tables[StringTable.Get(195)];
                        for (int r = 0; r < layerTable.Rows.Count; r++)
                        {
                            // The cast requires the column to hold a boxed byte; any other stored
                            // type throws InvalidCastException.
                            GType type = ToGType((byte)layerTable.Rows[r][StringTable.Get(11550)]);
                            long id = long.Parse(layerTable.Rows[r][StringTable.Get(715)].ToString());
                            // The SortedList orders the result by id; SortedList.Add throws
                            // ArgumentException when two servers report the same layer id.
                            localLayers.Add(id, type);
                        }
                    }
                }
            }

            DataInfo[] result = new DataInfo[localLayers.Count];
            int index = 0;
            foreach (DictionaryEntry entry in localLayers)
            {
                result[index++] = ToDataInfo(FindLayerRow((long)entry.Key));
            }
            return result;
        }

        /// <summary>
        /// Joins a layer row with its type row, looked up by type id in either catalog; a missing
        /// type row throws, and a null in the optional type column becomes an empty string.
        /// </summary>
        private DataInfo ToDataInfo(DataRow row)
        {
            GType type = ToGType((byte)row[StringTable.Get(11550)]);
            long id = long.Parse(row[StringTable.Get(715)].ToString());
            string name = (string)row[StringTable.Get(11575)];
            long typeId = long.Parse(row[StringTable.Get(9522)].ToString());
            DataRow typeRow = FindTypeRow(typeId);
            if (typeRow == null)
                throw new Exception(string.Format(Translator.T(StringTable.Get(11590)), name));

            DataInfo info;
            if (typeRow[StringTable.Get(11758)] == DBNull.Value)
                info = new DataInfo(name, type, id, (string)typeRow[StringTable.Get(11787)], "", (string)row[StringTable.Get(379)]);
            else
                info = new DataInfo(name, type, id, (string)typeRow[StringTable.Get(11787)], (string)typeRow[StringTable.Get(11758)], (string)row[StringTable.Get(379)]);
            return info;
        }

        /// <summary>
        /// Maps the catalog code 0 to 3 onto Point, Line, Polygon and Alphanumeric; any other code
        /// falls back to Point.
        /// </summary>
        private GType ToGType(byte code)
        {
            GType result = GType.Point;
            switch (code)
            {
                case 0:
                    result = GType.Point;
                    break;
                case 1:
                    result = GType.Line;
                    break;
                case 2:
                    result = GType.Polygon;
                    break;
                case 3:
                    result = GType.Alphanumeric;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Loads the catalog if needed, then filters the relation table by child layer and relation
        /// code, both concatenated into the filter text. Returns null only when the relation table
        /// exists in neither catalog.
        /// </summary>
        public long[] GetParentLayer(long layer, DataDispatcher.RelationType relation)
        {
            if (catalog.DsExternalCatalog == null)
                GetCatalog(951753);

            DataRow[] rows = SelectCatalogRows(StringTable.Get(9635), StringTable.Get(11802) + layer.ToString() + StringTable.Get(11823) + ((int)relation).ToString());
            if (rows == null)
                return null;

            long[] result = new long[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                result[i] = (long)rows[i][StringTable.Get(9564)];
            }
            return result;
        }

        /// <summary>
        /// Builds chains of alphanumeric layers linked by the relations matched by the filter in
        /// StringTable 11868. Each layer may have at most one parent and one child, otherwise an
        /// exception is thrown. Example: relations A to B and B to C, with A having no parent, give
        /// the key prefix + "A" + separator + "B" + separator + "C" mapped to [A, B, C].
        /// </summary>
        public SortedList GetRelatedLayersByGeometry()
        {
            if (catalog.DsExternalCatalog == null)
                GetCatalog(951753);

            DataRow[] relations = SelectCatalogRows(StringTable.Get(9635), StringTable.Get(11868));
            if (relations == null)
                return null;

            Hashtable parentByChild = new Hashtable();
            Hashtable childByParent = new Hashtable();
            for (int i = 0; i < relations.Length; i++)
            {
                long parent = (long)relations[i][StringTable.Get(9564)];
                long child = (long)relations[i][StringTable.Get(9583)];
                // Both maps are checked before writing, so a second parent for a child, or a
                // second child for a parent, stops the whole method.
                if (parentByChild.Contains(child))
                    throw new Exception(string.Format(Translator.T(StringTable.Get(11905)), parentByChild[child]));
                parentByChild[child] = parent;
                if (childByParent.Contains(parent))
                    throw new Exception(string.Format(Translator.T(StringTable.Get(12053)), childByParent[parent]));
                childByParent[parent] = child;
            }

            SortedList result = new SortedList();
            DataInfo[] layers = GetAllLayerInfo();
            foreach (DataInfo info in layers)
            {
                if (info.Type != GType.Alphanumeric)
                    continue;

                long id = info.Id;
                // Only chain starts are followed: layers that have a child but no parent.
                if (childByParent[id] != null && parentByChild[id] == null)
                {
                    long current = id;
                    ArrayList chain = new ArrayList();
                    string name = GetLayerName(current, layers);
                    // A start layer with no name in the layer list produces no chain.
                    if (name != "")
                    {
                        string key = StringTable.Get(12199) + name;
                        chain.Add(current);
                        while (childByParent[current] != null)
                        {
                            long next = (long)childByParent[current];
                            if (next == id)
                                throw new Exception(Translator.T(StringTable.Get(12220)));
                            current = next;
                            key = key + StringTable.Get(2330) + GetLayerName(current, layers);
                            chain.Add(current);
                        }
                        // A single layer with no child is never returned; SortedList.Add throws if
                        // two chains build the same key.
                        if (chain.Count > 1)
                            result.Add(key, chain);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Mirror of GetParentLayer: filters by parent layer and relation code and returns the
        /// child column.
        /// </summary>
        public long[] GetChildLayers(long layer, DataDispatcher.RelationType relation)
        {
            if (catalog.DsExternalCatalog == null)
                GetCatalog(951753);

            DataRow[] rows = SelectCatalogRows(StringTable.Get(9635), StringTable.Get(12341) + layer.ToString() + StringTable.Get(11823) + ((int)relation).ToString());
            if (rows == null)
                return null;

            long[] result = new long[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                result[i] = (long)rows[i][StringTable.Get(9583)];
            }
            return result;
        }

        /// <summary>
        /// Returns every relation whose parent is the given layer, whatever the relation type. An
        /// empty list, never null, means none. Values are parsed from their string form, so
        /// bool.Parse needs "True" or "False" text, in any letter case.
        /// </summary>
        public ArrayList GetRelationInfo(long layer)
        {
            ArrayList result = new ArrayList();
            if (catalog.DsExternalCatalog == null)
                GetCatalog(951753);

            DataRow[] rows = SelectCatalogRows(StringTable.Get(9635), StringTable.Get(12341) + layer.ToString());
            if (rows != null)
            {
                for (int i = 0; i < rows.Length; i++)
                {
                    RelationInfo info = new RelationInfo();
                    info.id_relation = long.Parse(rows[i][StringTable.Get(12362)].ToString());
                    info.capa_padre = long.Parse(rows[i][StringTable.Get(9564)].ToString());
                    info.capa_hijo = long.Parse(rows[i][StringTable.Get(9583)].ToString());
                    info.tipo_relacion = short.Parse(rows[i][StringTable.Get(9602)].ToString());
                    info.opcional = bool.Parse(rows[i][StringTable.Get(12399)].ToString());
                    info.repetible = bool.Parse(rows[i][StringTable.Get(12422)].ToString());
                    result.Add(info);
                }
            }
            return result;
        }

        public DataRow GetLayerInfoFromIdLayer(long idLayer)
        {
            if (catalog.DsExternalCatalog == null)
                GetCatalog(951753);

            // Rows.Find needs a primary key on the layer table; the internal catalog is searched
            // only when the external one has no such row, and null means neither has it.
            DataRow row = catalog.DsExternalCatalog.Tables[StringTable.Get(195)].Rows.Find(idLayer);
            if (row == null)
                row = catalog.DsInternalCatalog.Tables[StringTable.Get(195)].Rows.Find(idLayer);
            return row;
        }

        public long GetIdByTableName(string tableName)
        {
            return GetIdByTableName(tableName, false);
        }

        /// <summary>
        /// Forwards with errors enabled, so a missing or ambiguous name throws instead of returning
        /// a code.
        /// </summary>
        public long GetIdByTableName(string tableName, bool SiHayMasDeUnoDevolverElPrimero)
        {
            return GetIdByTableName(tableName, SiHayMasDeUnoDevolverElPrimero, true);
        }

        /// <summary>
        /// With errors disabled, -1 means no layer has that table name and -2 means several do; the
        /// first-match flag takes priority over both the -2 code and the exception when several
        /// match.
        /// </summary>
        public long GetIdByTableName(string tableName, bool SiHayMasDeUnoDevolverElPrimero, bool devolverErrores)
        {
            GetCatalog();
            DataTable layers = catalog.DsExternalCatalog.Tables[StringTable.Get(195)];
            DataRow[] rows = layers.Select(StringTable.Get(12447) + tableName + StringTable.Get(2729));
            switch (rows.Length)
            {
                case 0:
                    if (devolverErrores)
                        throw new Exception(Translator.T(StringTable.Get(12478) + tableName));
                    return -1L;
                case 1:
                    return Convert.ToInt64(rows[0][StringTable.Get(715)]);
                default:
                    if (SiHayMasDeUnoDevolverElPrimero)
                        return Convert.ToInt64(rows[0][StringTable.Get(715)]);
                    if (devolverErrores)
                        throw new Exception(Translator.T(StringTable.Get(12583) + tableName));
                    return -2L;
            }
        }

        /// <summary>
        /// Searches only the internal catalog and returns an empty array when nothing matches.
        /// </summary>
        private long[] GetInternalLayerIds(string value)
        {
            DataRow[] rows = catalog.DsInternalCatalog.Tables[StringTable.Get(195)].Select(StringTable.Get(12682) + value + StringTable.Get(2729));
            long[] result = new long[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                result[i] = Convert.ToInt64(rows[i][StringTable.Get(715)]);
            }
            return result;
        }

        /// <summary>
        /// The internal table is consulted only when the external table is missing or gives no
        /// rows. Null comes back only when the table is in neither catalog; otherwise the result
        /// may be an empty array.
        /// </summary>
        private DataRow[] SelectCatalogRows(string tableName, string filter)
        {
            DataTable externalTable = catalog.DsExternalCatalog.Tables[tableName];
            DataTable internalTable = catalog.DsInternalCatalog.Tables[tableName];
            if (externalTable == null && internalTable == null)
                return null;

            DataRow[] rows = null;
            if (externalTable != null)
                rows = externalTable.Select(filter);
            if ((rows == null || rows.Length == 0) && internalTable != null)
                rows = internalTable.Select(filter);
            return rows;
        }

        /// <summary>
        /// Same external-then-internal order as FindLayerRow, applied to the type table.
        /// </summary>
        private DataRow FindTypeRow(long id)
        {
            DataRow row = catalog.DsExternalCatalog.Tables[StringTable.Get(6561)].Rows.Find(id);
            if (row == null)
                row = catalog.DsInternalCatalog.Tables[StringTable.Get(6561)].Rows.Find(id);
            return row;
        }

        private DataRow FindLayerRow(long id)
        {
            DataRow row = catalog.DsExternalCatalog.Tables[StringTable.Get(195)].Rows.Find(id);
            if (row == null)
                row = catalog.DsInternalCatalog.Tables[StringTable.Get(195)].Rows.Find(id);
            return row;
        }

        /// <summary>
        /// Stops at the first layer without the required columns and reports it; on success
        /// invalidLayer is 0, and an empty array counts as valid.
        /// </summary>
        private bool AllLayersValid(long[] layers, out long invalidLayer)
        {
            invalidLayer = 0L;
            foreach (long layer in layers)
            {
                if (!HasRequiredColumns(layer))
                {
                    invalidLayer = layer;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only when the layer structure contains all three columns checked here.
        /// </summary>
        private bool HasRequiredColumns(long idLayer)
        {
            DataTable structure = GetTableStructure(idLayer);
            if (structure.Columns.Contains(StringTable.Get(1827)) && structure.Columns.Contains(StringTable.Get(1702)))
                return structure.Columns.Contains(StringTable.Get(1838));
            return false;
        }

        /// <summary>
        /// Devuelve el bounding box de las geometrias de la capa que cumplen
        /// los valores indicados.
        /// </summary>
        /// <param name="idLayer">
        /// Capa en la que se genera el boundingbox.
        /// </param>
        /// <param name="values">
        /// Pares clave-valor que deben cumplir las geometrias.
        /// </param>
        /// <param name="date">
        /// Fecha de referencia.
        /// </param>
        /// <returns>
        /// BoundingBox resultante.
        /// </returns>
        public XBox Box(long idLayer, SortedList values, DateTime date)
        {

            // For a distributed layer, the boxes of its component layers are combined into their
            // union; components with no box are ignored, and null comes back when none has one.
            try
            {
                accessCheck.SetThreadId();

                if (catalog.ExistsInDistribution(idLayer))
                {
                    // capa del catalogo distribuido: unimos los boundingbox de sus capas
                    long[] layers = catalog.ExpandId(idLayer);
                    XBox xbox = null;
                    XBox res = null;
                    for (int i = 0; i < layers.Length; i++)
                    {
                        xbox = Box(layers[i], values, date);
                        if (xbox == null) continue;
                        // res refers to the first component's XBox object, which is then widened
                        // in place.
                        if (res == null) { res = xbox; continue; }
                        if (xbox.X1 < res.X1) res.X1 = xbox.X1;
                        if (xbox.Y1 < res.Y1) res.Y1 = xbox.Y1;
                        if (xbox.X2 > res.X2) res.X2 = xbox.X2;
                        if (xbox.Y2 > res.Y2) res.Y2 = xbox.Y2;
                    }
                    return res;
                }

                ProxyServer[] ps;


                XBox result = null;
                int[] res2 = { 0, 0, 0, 0 };

                // Keys go through ToString, but values are cast to string, so a non-string value
                // throws InvalidCastException.
                string[] valuesKey = new string[values.Count];
                string[] valuesValues = new string[values.Count];
                for (int i = 0; i < values.Count; i++)
                {
                    valuesKey[i] = values.GetKey(i).ToString();
                    valuesValues[i] = (string)values[valuesKey[i]];
                }

                ps = GetServersForLayer(idLayer);

                if (ps == null)
                    throw new Exception(string.Format(Translator.T("Error al extraer el bounding box de la capa {0}; no se ha podido localizar la capa en ningún servidor."), idLayer.ToString()));

                // A cache server is used only when the layer has exactly one proxy, and an empty
                // answer moves on to the next server. A non-cache server always ends the search,
                // and its empty answer returns null without trying the remaining servers.
                for (int i = 0; i < ps.Length; i++)
                {
                    if (ps[i].isCache)
                    {
                        int numProxies = GetNumProxyServers(idLayer);
                        if (numProxies != 1)
                            continue;

                        // consulta cache.
                        res2 = ps[i].GetVersionsAtDate(idLayer, valuesKey, valuesValues, date);
                        if (res2 != null && IsEmptyBox(res2))
                            res2 = null;
                        if (res2 == null)
                            continue;

                        // The server returns x1, y1, x2, y2 as integers, which are converted to
                        // double corner points.
                        GPoint p1 = new GPoint((double)res2[0], (double)res2[1]);
                        GPoint p2 = new GPoint((double)res2[2], (double)res2[3]);
                        result = new XBox(p1, p2);
                        break;
                    }

                    //llamada a la capa. 
                    res2 = ps[i].GetVersionsAtDate(idLayer, valuesKey, valuesValues, date);
                    if (res2 != null && IsEmptyBox(res2))
                        res2 = null;
                    if (res2 == null)
                        return null;

                    GPoint pp1 = new GPoint((double)res2[0], (double)res2[1]);
                    GPoint pp2 = new GPoint((double)res2[2], (double)res2[3]);
                    result = new XBox(pp1, pp2);
                    break;
                }
                return result;
            }
            finally
            {
                accessCheck.ReleaseThreadId();
            }
        }

        /// <summary>
        /// A box is empty when all four values are zero or when x1 exceeds x2: {0,0,0,0} and
        /// {5,0,3,9} are empty. Inverted y values are not checked.
        /// </summary>
        private bool IsEmptyBox(int[] res2)
        {
            if ((res2[0] == 0 && res2[1] == 0 && res2[2] == 0 && res2[3] == 0) || res2[0] > res2[2])
                return true;
            return false;
        }

        /// <summary>
        /// Devuelve el bounding box de las geometrias de la capa que cumplen
        /// los valores indicados, a fecha actual.
        /// </summary>
        /// <param name="idlayer">
        /// Capa en la que se genera el boundingbox.
        /// </param>
        /// <param name="values">
        /// Pares clave-valor que deben cumplir las geometrias.
        /// </param>
        /// <returns>
        /// BoundingBox resultante.
        /// </returns>
        public XBox Box(long idlayer, SortedList values)
        {
            // Uses the current local time as the reference date.
            DateTime d = DateTime.Now;
            return Box(idlayer, values, d);
        }

        /// <summary>
        /// Devuelve el bounding box de las geometrias de la capa que cumplen
        /// los valores indicados.
        /// </summary>
        /// <param name="idlayer">
        /// Capa en la que se genera el boundingbox.
        /// </param>
        /// <param name="keys">
        /// Claves que deben cumplir las geometrias.
        /// </param>
        /// <param name="values">
        /// Valores de las claves.
        /// </param>
        /// <param name="date">
        /// Fecha de referencia.
        /// </param>
        /// <returns>
        /// BoundingBox resultante.
        /// </returns>
        public int[] Box(long idlayer, string[] keys, string[] values, DateTime date)
        {
            // Unlike the XBox overload, cache servers are tried regardless of the proxy count, a
            // null answer moves to the next server, and the emptiness check is applied once at the
            // end. The distributed branch combines component arrays, with the first non-null array
            // widened in place.
            try
            {
                accessCheck.SetThreadId();

                if (catalog.ExistsInDistribution(idlayer))
                {
                    // capa del catalogo distribuido: unimos los boundingbox de sus capas
                    long[] layers = catalog.ExpandId(idlayer);
                    int[] box = null;
                    int[] res = null;
                    for (int k = 0; k < layers.Length; k++)
                    {
                        box = Box(layers[k], keys, values, date);
                        if (box == null) continue;
                        if (res == null) { res = box; continue; }
                        if (box[0] < res[0]) res[0] = box[0];
                        if (box[1] < res[1]) res[1] = box[1];
                        if (box[2] > res[2]) res[2] = box[2];
                        if (box[3] > res[3]) res[3] = box[3];
                    }
                    return res;
                }

                ProxyServer[] ps;


                int[] result = null;
                ps = GetServersForLayer(idlayer);

                {
                    int i = 0;
                    // i advances only in the cache branch; a non-cache server always breaks, so
                    // the loop ends either way.
                    while (i < ps.Length)
                    {
                        if (ps[i].isCache)
                        {
                            bool si = true;
                            if (si)
                            {
                                // consulta cache, llamada al proxyServer de la capa.
                                result = ps[i].GetVersionsAtDate(idlayer, keys, values, date);
                                if (result != null)
                                    break;

                            }
                            i++;
                        }
                        else
                        {
                            // llamada a la capa. 
                            result = ps[i].GetVersionsAtDate(idlayer, keys, values, date);
                            break;
                        }
                    }
                }
                if (result != null && IsEmptyBox(result))
                    result = null;
                return result;
            }
            finally
            {
                accessCheck.ReleaseThreadId();
            }
        }

        /// <summary>
        /// Ejecuta flush sobre la cache personalizada, si existe.
        /// </summary>
        public static void FlushPersonalCache()
        {
            // The flush runs under the same lock that LoadCells holds while it uses the cache.
            if (personalCache != null)
            {
                    lock (countpersonalCache)
                    {
                            personalCache.flush();
                    }
                }
        }

        /// <summary>
        /// Clears the static reference after the cache's own initPersonalCache call, so the next
        /// LoadCells builds a new cache. LoadCells calls this while holding the same lock; Monitor
        /// locks are re-entrant, so the nested lock does not block.
        /// </summary>
        public static void initPersonalCache()
        {
            if (personalCache != null)
            {
                lock (countpersonalCache)
                {
                    // vaciamos las conexiones antes de seguir
                    personalCache.initPersonalCache();
                    // la liberamos para que pueda morir algun dia
                    personalCache = null;
                }
            }
        }

        /// <summary>
        /// This function gets <paramref name="idLayers"/> cached cells thrugh
        /// the personal cache. If the cache isn't initiallized it is so if the
        /// appropiate information is at hand.
        /// </summary>
        /// <param name="idLayers">
        /// Id layers from which to get data.
        /// </param>
        /// <param name="idOfsistemas">
        /// Sistem ids to be used in the request.
        /// </param>
        /// <param name="dt">
        /// Date of request.
        /// </param>
        /// <param name="callback">
        /// Callback (model reference).
        /// </param>
        /// <param name="parameters">
        /// Request parameters.
        /// </param>
        /// <param name="visionOption">
        /// Vision option (0, 1 or 2).
        /// </param>
        /// <param name="status">
        /// Status when the function returns.
        /// </param>
        /// <returns>
        /// The requested <see cref="DataSet"/> or <c>null</c>
        /// </returns>
        internal DataSet LoadCells(long[] idLayers,
                int[] idOfsistemas, DateTime dt, DataCallBack callback,
                object parameters, short visionOption,
                ref int status)
        {
            // Under the cache lock this method reuses or rebuilds the personal cache, checks box
            // sizes, reads the cached versions, loads and writes any cells that are missing or
            // must be rewritten, and then reads the cells. On return, status is 0 on success, 2
            // when the box size check fails and 1 when the write fails.
            DataSet result = new DataSet();
            DataSet result3 = null;
            ArrayList layers = new ArrayList();
            ProxyServer ps = GetFirstCacheServer();

            // Keeps the incoming status, because status is overwritten with 0 below; it is passed
            // to LoadDataSets and decides whether the pattern list is written.
            int restOfParam = status;
            lock (countpersonalCache)
            {
                try
                {
                    // solo podemos trabajar con un estado.
                    status = 0;
                    if (personalCache != null)
                        if (personalCache.pagedStream.pagTransaction != null)
                            status = 0;

                    // The cache is rebuilt when none exists, when its status is -2, when a paged
                    // transaction is open or when cambioPCF is set. Status -2 is set just before
                    // getDatCells and reset to -1 after it, so a cache left at -2 by a failed read
                    // is rebuilt on the next call.
                    if (personalCache == null
                        || !(personalCache.status != -2
                                    && personalCache.pagedStream.pagTransaction == null
                                    && !cambioPCF))
                    {
                        if (cambioPCF)
                        {
                            initPersonalCache();
                            System.GC.Collect();
                        }
                        if (catalog.DsExternalCatalog == null)
                            GetCatalog(951753);
                        // The file personalCache.dat lives in the configured folder and the cache
                        // is built on the external catalog, which is why the catalog is loaded
                        // just before.
                        personalCache = new manLocal(
                            configuration.PathPersonalCache.Path +
                            @"\personalCache.dat", catalog.DsExternalCatalog, this);
                        
                        DeleteLocalLayers(personalCache);
                        GetVersionUbicaciones(null);
                    }
                }
                finally
                {
                    // Cleared even when the rebuild throws, so one change request causes at most
                    // one rebuild attempt.
                    cambioPCF = false;
                }

                freshLoad = false;
                int i;
                for (i = 0; i < idLayers.Length; i++)
                    layers.Add(idLayers[i]);

                // Parallel arrays indexed like idLayers, filled by getVersion and then handed to
                // LoadDataSets.
                object[] xInfo = new object[idLayers.Length];
                object[] xIdInfo = new object[idLayers.Length];
                arrayVersion[] vInfo = arrayVersion.createArray(idLayers.Length);

                if (!personalCache.checkBoxSizes(idOfsistemas, idLayers))
                {
                    status = 2;
                    return null;
                }

                object[] SIDs;
                personalCache.getVersion(idOfsistemas, idLayers, xIdInfo, xInfo, vInfo, out SIDs, (Hashtable)null);
                ArrayList patt = null;
                ArrayList patWrite;
                SortedList patNull;
                DataSet allOfType;

                Hashtable hotEquivalence;

                // Only vision option 2 passes rangeByLayer to LoadDataSets, and only when the
                // first layer has no version; option 1 empties rangeByLayer instead.
                if (visionOption == 2)
                {
                    if (!vInfo[0].withVersion())
                        hotEquivalence = personalCache.rangeByLayer;
                    else
                        hotEquivalence = null;
                }
                else
                {
                    hotEquivalence = null;
                }

                if (visionOption == 1)
                    if (personalCache.rangeByLayer != null)
                        personalCache.rangeByLayer.Clear();

                allOfType = LoadDataSets(layers,
                    xIdInfo,
                    vInfo,
                    out patt,
                    out patNull,
                    xInfo, SIDs,
                    out patWrite,
                    hotEquivalence,
                    restOfParam);

                // A write happens only when LoadDataSets reports missing cells (patNull) or cells
                // to rewrite (patWrite); box sizes are checked again first.
                if (patNull.Count != 0 || patWrite.Count != 0)
                {
                    LoadPermissionLayers(result, dt);

                    if (!personalCache.checkBoxSizes(idOfsistemas, idLayers))
                    {
                        status = 2;
                        return null;
                    }

                    // When the incoming status was 1, no pattern list is passed. Status 1 on
                    // return means the write failed, and the servers for these layers are
                    // disabled. With no missing cells the rewritten ones keep the first layer's
                    // cached version.
                    if (!personalCache.putDatCellsWithTables(idOfsistemas, allOfType, restOfParam == 1 ? null : patt, patNull.Count != 0 ? (arrayVersion)patNull.GetByIndex(0) : vInfo[0], patWrite, visionOption, this))
                    {
                        status = 1;
                        DisableServersForLayers(idLayers, idOfsistemas);
                        return null;
                    }
                    allOfType.Dispose();
                }
                // Status -2 marks the cache as busy during getDatCells; it is set back to -1 only
                // when the read returns normally.
                personalCache.status = -2;
                personalCache.parameters = parameters;
                result3 = personalCache.getDatCells(idOfsistemas, idLayers, dt, callback, parameters, visionOption, this);
                personalCache.status = -1;
            }

            // A null read leaves result as the fresh DataSet created at the start.
            if (result3 != null)
            {
                MergeAllTables(result, result3);
            }
            return result;
        }
    }
}
