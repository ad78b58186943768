/*
 * Routes data, catalog and version requests from callers to the ProxyServer instances in the
 * configuration's server list. LoadCatalog builds the merged catalog once under a lock, either
 * from each eligible server or from ObjectCache keyed by the configuration id, and the other
 * catalog methods read or reset that shared state. IndexServersByLayer and IndexServersById fill
 * cacheTable and relationCache, and server lookups return nothing for a layer or source until
 * those tables hold it. Query methods such as DataByCodeList and the Data overloads pick servers
 * through those indexes and merge the per-layer DataSets they get back. The version helpers align
 * arrayVersion, int and bool arrays between two layer lists by position.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Bratetia.Data.DataUtils;
using Microsoft.Win32;
using System.Windows.Forms;
using Bratetia.Geometry;
using Bratetia.Globalization;
using Bratetia.Spatial;
using Bratetia.Preferences;
using Bratetia.Data.Internal;
using Internals;

namespace Bratetia.Data
{
    public partial class DataDispatcher : ISecurityManagerDataDispatcher, IDisposable
    {
        /// <summary>
        /// For each local oid and each layer, ResolveRelatedRow supplies one of three ways to fetch
        /// rows: attribute name/value lists, an active-record layer, or bounds. The chosen query's
        /// DataSet is merged into a single result. Returns null when codelistOid is null. Throws
        /// when the codelist or any layer is in the distribution, or when no local ids are found.
        /// </summary>
        public DataSet DataByCodeList(long idCodelist, object codelistOid, long[] layers, DateTime Date, DataCallBack dcb, object parameters)
        {
            // The distribution check runs before the null-oid test, so a distributed codelist or
            // layer throws even when codelistOid is null.
            if (catalog.ExistsInDistribution(idCodelist) || catalog.AnyExistsInDistribution(layers))
            {
                throw new Exception(StringTable.GetString(15318));
            }

            DataSet result = new DataSet();
            UtilidadesBD utils = new UtilidadesBD();
            DataCallBack onceCallback = new DataCallBack(InvokeCallbackOnce);
            Hashtable seenRows = new Hashtable();
            if (codelistOid == null)
            {
                return null;
            }

            long[] oids;
            // A single Int32 or Int64 oid becomes a one-element array. Any other type must already
            // be a long[]. Otherwise the 'as' cast yields null, and that null is handed to
            // GetLocalIds.
            TypeCode typeCode = Type.GetTypeCode(codelistOid.GetType());
            if (typeCode == TypeCode.Int32 || typeCode == TypeCode.Int64)
            {
                oids = new long[] { Convert.ToInt64(codelistOid) };
            }
            else
            {
                oids = codelistOid as long[];
            }

            // A null result from GetLocalIds is reported as an error. This includes the case where
            // the input oid type was not accepted.
            oids = catalog.GetLocalIds(oids);
            if (oids == null)
            {
                throw new Exception(Translator.T(StringTable.GetString(15419)));
            }

            foreach (long oid in oids)
            {
                foreach (long layer in layers)
                {
                    string[] values = null;
                    string[] attributeNames;
                    object[] attributeValues;
                    int[] bounds;
                    // Exactly one branch below runs for each (oid, layer) pair. Non-null
                    // attributeNames wins, then the active-record test, then non-null bounds. When
                    // none applies, layerData stays null and nothing is merged for that pair.
                    ResolveRelatedRow(idCodelist, oid, layer, out attributeNames, out attributeValues, out bounds);
                    long[] layerIds = new long[] { layer };
                    DataSet layerData = null;

                    if (attributeNames != null)
                    {
                        layerData = new DataSet();
                        // attributeValues[0] holds the values of the first attribute. The optional
                        // second list is read at the same index k, so it needs at least as many
                        // entries as the first. Only values[0] and values[1] are filled, whatever
                        // the length of attributeNames.
                        ArrayList firstValues = (ArrayList)attributeValues[0];
                        ArrayList secondValues = null;
                        if (attributeValues.Length == 2)
                        {
                            secondValues = (ArrayList)attributeValues[1];
                        }
                        values = new string[attributeNames.Length];
                        for (int k = 0; k < firstValues.Count; k++)
                        {
                            values[0] = (string)firstValues[k];
                            if (secondValues != null)
                            {
                                values[1] = (string)secondValues[k];
                            }
                            // Each value (or value pair) runs its own attribute query against this
                            // single layer. For example, three entries in firstValues give three
                            // queries whose DataSets are merged into layerData.
                            DataSet found = DataByAttributes(layerIds, attributeNames, values, Date, dcb, parameters);
                            if (found != null)
                            {
                                layerData.Merge(found);
                            }
                        }
                    }
                    else if (utils.IsActiveRecord(layer, catalog.DsInternalCatalog))
                    {
                        // The whole-layer query runs only while result has no table named after
                        // the layer id. Later oids that resolve to the same active-record layer
                        // therefore reuse the rows already merged instead of querying again.
                        if (!result.Tables.Contains(layerIds[0].ToString()))
                        {
                            layerData = DataByAttributes(layerIds, attributeNames, values, Date, dcb, parameters);
                        }
                    }
                    else if (bounds != null)
                    {
                        // With a caller callback, the data is delivered through
                        // InvokeCallbackOnce. The state array carries the caller's callback, the
                        // seenRows set shared across the whole call, the layer and the parameters,
                        // so that wrapper has them when it is invoked.
                        if (dcb != null)
                        {
                            object[] callbackState = new object[] { dcb, seenRows, layer, parameters };
                            layerData = Data(layerIds, bounds, Date, onceCallback, callbackState);
                        }
                        else
                        {
                            layerData = new DataSet();
                            DataSet found = Data(layerIds, bounds, Date, dcb, parameters);
                            DataTable table = found != null ? found.Tables[layer.ToString()] : null;
                            // Rows are walked from last to first so that RemoveAt(k) only shifts
                            // rows already visited. The key joins the layer id, a separator and
                            // one column's value. seenRows lives for the whole call, so a row with
                            // layer 7 and key value 42 that comes back again for a later oid is
                            // dropped, and only its first occurrence is kept.
                            for (int k = (table != null ? table.Rows.Count : 0) - 1; k > -1; k--)
                            {
                                DataRow row = table.Rows[k];
                                string rowKey = string.Concat(layer, StringTable.GetString(1648), row[StringTable.GetString(1827)].ToString());
                                if (!seenRows.ContainsKey(rowKey))
                                {
                                    seenRows.Add(rowKey, null);
                                }
                                else
                                {
                                    table.Rows.RemoveAt(k);
                                }
                            }
                            if (found != null)
                            {
                                layerData.Merge(found);
                            }
                        }
                    }

                    if (layerData != null)
                    {
                        result.Merge(layerData);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the text before the first ';', or the whole text when there is none: "a=1;b=2"
        /// gives "a=1". The only caller in this class passes it a non-blank string.
        /// </summary>
        private string GetFirstToken(string text)
        {
            string[] tokens = text.Split(new char[] { ';' });
            return tokens[0];
        }

        private void ApplyCatalogChanges(DataSet changes)
        {
        }

        /// <summary>
        /// Fills versions from sourceVersions wherever a layer also appears in sourceLayers, then
        /// derives resultVersions from baseVersions and freshLoad. Both output arrays have
        /// layers.Count entries. Positions with no match keep the entries arrayVersion.createArray
        /// produced.
        /// </summary>
        internal void ResolveVersions(ArrayList layers, ArrayList sourceLayers, arrayVersion[] sourceVersions, out arrayVersion[] versions, out arrayVersion[] resultVersions)
        {
            resultVersions = arrayVersion.createArray(layers.Count);
            versions = arrayVersion.createArray(layers.Count);
            // Copies the source version of each layer that appears in sourceLayers. Matching uses
            // value equality on boxed values, so equal long values boxed separately match.
            for (int r = 0; r < sourceLayers.Count; r++)
            {
                for (int s = 0; s < layers.Count; s++)
                {
                    if (Equals(sourceLayers[r], layers[s]))
                    {
                        versions[s].copy(sourceVersions[r]);
                    }
                }
            }

            // With no base versions recorded, every result entry is reset with init(), whatever
            // was copied into versions.
            if (baseVersions.Count == 0)
            {
                for (int v = 0; v < layers.Count; v++)
                {
                    resultVersions[v].init();
                }
                return;
            }

            // Only layers present in baseVersions are written here. A layer whose version equals
            // the base keeps that version; otherwise the base version is copied. The outer loop
            // rewrites resultVersions[s] on each pass over r, so the value that remains comes from
            // the last pass.
            if (!freshLoad)
            {
                for (int r = 0; r < versions.Length; r++)
                {
                    for (int s = 0; s < layers.Count; s++)
                    {
                        if (baseVersions.Contains(layers[s]))
                        {
                            if (versions[r].equal((arrayVersion)baseVersions[layers[s]]))
                            {
                                resultVersions[s].copy(versions[r]);
                            }
                            else
                            {
                                resultVersions[s].copy((arrayVersion)baseVersions[layers[s]]);
                            }
                        }
                    }
                }
                return;
            }

            // On a fresh load, every result entry is reset with init(), as in the no-base case.
            for (int x = 0; x < layers.Count; x++)
            {
                resultVersions[x].init();
            }
        }

        /// <summary>
        /// Two passes over the same catalog table. The first collects the source ids of rows whose
        /// layer id equals idLayer. The second returns the layer column of every row whose source
        /// id is in that set, so idLayer itself is included when it has a row. A layer with several
        /// matching rows is added once per row. Values are added as the raw column objects, not
        /// converted to long.
        /// </summary>
        internal ArrayList GetSourceLayerIds(ProxyServer server, long idLayer)
        {
            DataSet internalCatalog = catalog.DsInternalCatalog;
            if (internalCatalog == null)
            {
                // The internal catalog is loaded on demand. If it is still null afterwards, the
                // method returns an empty list.
                GetCatalog(951753);
                internalCatalog = catalog.DsInternalCatalog;
            }

            DataTable table;
            ArrayList sources = new ArrayList();
            if (internalCatalog != null && (table = internalCatalog.Tables[StringTable.GetString(2257)]) != null)
            {
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    if (Convert.ToInt64(table.Rows[r][StringTable.GetString(715)]) == idLayer)
                    {
                        sources.Add(Convert.ToInt64(table.Rows[r][StringTable.GetString(9522)]));
                    }
                }
            }

            ArrayList layers = new ArrayList();
            if (internalCatalog != null && (table = internalCatalog.Tables[StringTable.GetString(2257)]) != null)
            {
                for (int x = 0; x < table.Rows.Count; x++)
                {
                    bool found = false;
                    foreach (object source in sources)
                    {
                        if ((long)source == Convert.ToInt64(table.Rows[x][StringTable.GetString(9522)]))
                        {
                            found = true;
                        }
                    }
                    if (found)
                    {
                        layers.Add(table.Rows[x][StringTable.GetString(715)]);
                    }
                }
            }
            return layers;
        }

        /// <summary>
        /// Copies sourceVersions[r] into versions[n] for each matching pair of layers. Positions in
        /// versions without a match are left unchanged.
        /// </summary>
        internal void UpdateVersionsByMatch(ArrayList layers, ArrayList sourceLayers, ref arrayVersion[] versions, arrayVersion[] sourceVersions)
        {
            for (int n = 0; n < layers.Count; n++)
            {
                for (int r = 0; r < sourceLayers.Count; r++)
                {
                    // == compares boxed objects by reference here.
                    if (sourceLayers[r] == layers[n])
                    {
                        versions[n].copy(sourceVersions[r]);
                    }
                }
            }
        }

        /// <summary>
        /// Both results are sized by targetLayers and indexed by position in targetLayers, with
        /// values taken from position s in layers. Targets without a match keep their createArray
        /// entries. The == test compares the boxed elements by reference, so a match needs the same
        /// object instance in both lists.
        /// </summary>
        internal void SplitVersions(ArrayList layers, ArrayList targetLayers, arrayVersion[] firstVersions, arrayVersion[] secondVersions, out arrayVersion[] firstResult, out arrayVersion[] secondResult)
        {
            firstResult = arrayVersion.createArray(targetLayers.Count);
            secondResult = arrayVersion.createArray(targetLayers.Count);
            for (int s = 0; s < layers.Count; s++)
            {
                for (int v = 0; v < targetLayers.Count; v++)
                {
                    if (targetLayers[v] == layers[s])
                    {
                        firstResult[v].copy(firstVersions[s]);
                        secondResult[v].copy(secondVersions[s]);
                    }
                }
            }
        }

        /// <summary>
        /// Same positional mapping as SplitVersions, but for an int array and a bool array.
        /// Unmatched targets stay 0 and false. Matching again compares the boxed elements by
        /// reference.
        /// </summary>
        internal void MapIntsAndFlags(ArrayList layers, ArrayList targetLayers, int[] values, out int[] mappedValues, bool[] flags, out bool[] mappedFlags)
        {
            mappedValues = new int[targetLayers.Count];
            mappedFlags = new bool[targetLayers.Count];
            for (int s = 0; s < layers.Count; s++)
            {
                for (int v = 0; v < targetLayers.Count; v++)
                {
                    if (targetLayers[v] == layers[s])
                    {
                        mappedValues[v] = values[s];
                        mappedFlags[v] = flags[s];
                    }
                }
            }
        }

        /// <summary>
        /// Asks the first server in GetServersForLayer order. That lookup returns null for a layer
        /// with no index entry, and indexing the null result then throws NullReferenceException.
        /// </summary>
        public long Get_Uniques_Numbers(int count, long nCapa, string type)
        {
            ProxyServer[] servers = GetServersForLayer(nCapa);
            return servers[0].GetRelationId(count, type, nCapa);
        }

        /// <summary>
        /// Errors never propagate from here. A missing server, or any exception from the server,
        /// comes back as a one-column, one-row table holding a message, so callers have to check
        /// the column to tell an error from real data.
        /// </summary>
        public DataTable Consulta(string clave, long idSource, string consulta)
        {
            ProxyServer server = GetOnLineIfpossibleProxyServerFromIdserver(idSource);
            try
            {
                if (server == null)
                {
                    DataTable missingTable = new DataTable();
                    missingTable.Columns.Add(StringTable.GetString(15607), Type.GetType(StringTable.GetString(5321)));
                    DataRow missingRow = missingTable.NewRow();
                    missingRow[0] = StringTable.GetString(15618) + idSource.ToString();
                    missingTable.Rows.Add(missingRow);
                    return missingTable;
                }
                return server.BuildInfoTable(clave, idSource, consulta);
            }
            catch (Exception ex)
            {
                DataTable errorTable = new DataTable();
                errorTable.Columns.Add(StringTable.GetString(15607), Type.GetType(StringTable.GetString(5321)));
                DataRow errorRow = errorTable.NewRow();
                errorRow[0] = ex.Message;
                errorTable.Rows.Add(errorRow);
                return errorTable;
            }
        }

        public DataSet Get_Range()
        {
            return new DataSet();
        }

        public DataSet Get_Changes()
        {
            return new DataSet();
        }

        public void Send_Modif(DataSet dsModif)
        {
        }

        /// <summary>
        /// Any exception while converting (a null layer row, or a value that is not a boxed byte,
        /// since the unboxing cast needs exactly byte) is swallowed and default(GType) is returned.
        /// </summary>
        public GType GTypeLayer(long idLayer)
        {
            DataRow layerInfo = GetLayerInfoFromIdLayer(idLayer);
            GType result = default(GType);
            try
            {
                result = ToGType((byte)layerInfo[StringTable.GetString(11550)]);
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Reloads when the external catalog is missing or the checked table has no columns.
        /// Returns copies of three tables, so callers can change the result without touching the
        /// shared catalog. Throws if the checked table ends up missing or empty.
        /// </summary>
        public DataSet GetCatalog()
        {
            if (catalog.DsExternalCatalog == null || catalog.DsExternalCatalog.Tables[StringTable.GetString(195)].Columns.Count == 0)
            {
                GetCatalog(951753);
            }
            DataSet result = new DataSet();
            result.Tables.Add(catalog.DsExternalCatalog.Tables[StringTable.GetString(6561)].Copy());
            result.Tables.Add(catalog.DsExternalCatalog.Tables[StringTable.GetString(195)].Copy());
            result.Tables.Add(catalog.DsExternalCatalog.Tables[StringTable.GetString(15693)].Copy());
            UtilidadesBD.AddCampoDc_Type(result);
            if (result.Tables[StringTable.GetString(195)] == null || result.Tables[StringTable.GetString(195)].Rows.Count == 0)
            {
                throw new Exception(StringTable.GetString(15724));
            }
            return result;
        }

        public DataSet GetCatalog(int id)
        {
            DataSet result = LoadCatalog(id);
            UtilidadesBD.AddCampoDc_Type(result);
            return result;
        }

        /// <summary>
        /// Restart clears the in-memory catalog and catalogCache. LoadCatalog still consults
        /// ObjectCache first, so the catalog may come back from that cache instead of the servers.
        /// Reload removes the ObjectCache entry as well.
        /// </summary>
        public DataSet GetCatalog(bool Restart)
        {
            if (Restart)
            {
                catalog.DsExternalCatalog = null;
                catalogCache = null;
            }
            return GetCatalog(951753);
        }

        /// <summary>
        /// The hash is computed once and then kept. -99 marks "not computed yet".
        /// </summary>
        public long GetCatalogHashCode()
        {
            if (catalog.DsExternalCatalog == null)
            {
                GetCatalog(951753);
            }
            if (catalog.DsExternalCatalog == null)
            {
                throw new Exception(StringTable.GetString(15767));
            }
            if (catalogHashCode == -99L)
            {
                catalogHashCode = DataTableStream.GetHashCode(catalog.DsExternalCatalog);
            }
            return catalogHashCode;
        }

        /// <summary>
        /// Accepts only the key 951753 and returns null for any other key. The body runs under
        /// lock(this), so two concurrent callers cannot both query the servers: the second finds
        /// the filled catalog at the first check.
        /// </summary>
        private DataSet LoadCatalog(int key)
        {
            DataSet result = null;
            if (key != 951753)
            {
                return null;
            }

            lock (this)
            {
                if (catalog.DsExternalCatalog != null && catalog.DsExternalCatalog.Tables[StringTable.GetString(195)].Rows.Count > 0)
                {
                    // Unlike the other branches, this returns the live external catalog itself
                    // rather than a copy.
                    return catalog.DsExternalCatalog;
                }

                if (!HasCachedCatalog(configuration.DataConfigurationId))
                {
                    List<DataSet> catalogs = new List<DataSet>();
                    for (int i = 0; i < configuration.ServerList.Count; i++)
                    {
                        ProxyServer server = (ProxyServer)configuration.ServerList[i];
                        // A server contributes only when it is enabled and either caching is on or
                        // the server is local. VerifyConnection runs before its catalog is
                        // fetched.
                        if (server.Enabled && (cacheEnabled || server.IsLocal))
                        {
                            server.VerifyConnection();
                            catalogs.Add(server.GetCatalog());
                        }
                    }
                    catalog.FusionarCatalogo(catalogs.ToArray(), configuration.DistributedCatalog);
                    // Copies are stored, so later changes to the live catalog do not change the
                    // cached pair.
                    DataSetPair pair = new DataSetPair(catalog.DsInternalCatalog.Copy(), catalog.DsExternalCatalog.Copy());
                    StoreCatalogPair(configuration.DataConfigurationId, pair);
                    result = catalog.DsExternalCatalog.Copy();
                }
                else
                {
                    // A null pair raises an error naming the configuration id. On success the live
                    // catalog takes the cached instances themselves, while the caller gets a copy.
                    DataSetPair cached = LoadCachedCatalog(configuration.DataConfigurationId);
                    if (cached == null)
                    {
                        throw new Exception(string.Format(Translator.T(StringTable.GetString(15886)), configuration.DataConfigurationId.ToString()));
                    }
                    catalog.DsExternalCatalog = cached.SecondDataSet;
                    catalog.DsInternalCatalog = cached.FirstDataSet;
                    result = catalog.DsExternalCatalog.Copy();
                }
            }
            return result;
        }

        private bool HasCachedCatalog(long idConfiguration)
        {
            return ObjectCache.Contains(idConfiguration.ToString());
        }

        private DataSetPair LoadCachedCatalog(long idConfiguration)
        {
            if (HasCachedCatalog(idConfiguration))
            {
                return (DataSetPair)ObjectCache.Get(idConfiguration.ToString());
            }
            return new DataSetPair();
        }

        /// <summary>
        /// An empty pair (no rows in the checked table of the first DataSet) is not cached, so the
        /// next load queries the servers again.
        /// </summary>
        private void StoreCatalogPair(long idConfiguration, DataSetPair pair)
        {
            if (pair.FirstDataSet.Tables[StringTable.GetString(9437)].Rows.Count == 0)
            {
                return;
            }
            ObjectCache.Set(idConfiguration.ToString(), pair);
        }

        /// <summary>
        /// Clears pending state on enabled servers, drops both the ObjectCache entry and the
        /// in-memory catalog, and then rebuilds. Because the cache entry is gone, the rebuild goes
        /// back to the servers.
        /// </summary>
        public void Reload()
        {
            for (int b = 0; b < configuration.ServerList.Count; b++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[b];
                if (server.Enabled)
                {
                    server.ClearPendingState();
                }
            }
            RemoveCachedCatalog(configuration.DataConfigurationId);
            catalog.DsExternalCatalog = null;
            GetCatalog();
        }

        /// <summary>
        /// Builds a map from source id to alias. The first pass reads non-cache servers: one id
        /// from the first row of their source table, with the server's own alias. The second pass
        /// adds cache servers' source rows only for ids not yet present, so online aliases take
        /// precedence. The output order follows Hashtable enumeration, which is not defined.
        /// </summary>
        public string[] GetServerAlias()
        {
            Hashtable aliases = new Hashtable();
            for (int c = 0; c < configuration.ServerList.Count; c++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[c];
                if (server.Enabled && !server.isCache)
                {
                    long idSource = long.Parse(server.dsCatalogos.Tables[StringTable.GetString(6561)].Rows[0][StringTable.GetString(16070)].ToString());
                    if (!aliases.ContainsKey(idSource))
                    {
                        aliases.Add(idSource, server.ServerAlias);
                    }
                }
            }

            for (int n = 0; n < configuration.ServerList.Count; n++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[n];
                if (server.Enabled && server.isCache)
                {
                    DataTable sources = server.dsCatalogos.Tables[StringTable.GetString(6561)];
                    for (int v = 0; v < sources.Rows.Count; v++)
                    {
                        if (!aliases.ContainsKey(sources.Rows[v][StringTable.GetString(16070)]))
                        {
                            aliases.Add(sources.Rows[v][StringTable.GetString(16070)], sources.Rows[v][StringTable.GetString(16089)]);
                        }
                    }
                }
            }

            string[] result = new string[aliases.Count];
            int y = 0;
            foreach (string alias in aliases.Values)
            {
                result[y++] = alias;
            }
            return result;
        }

        /// <summary>
        /// Any exception from setting the credentials, including one caused by a null server, is
        /// discarded.
        /// </summary>
        [Obsolete("Este método NO DEBE SER USADO!! (mlp)")]
        public void login(long idServer, string Usr, string Pwd)
        {
            ProxyServer server = GetOnLineIfpossibleProxyServerFromIdserver(idServer);
            try
            {
                server.SetCredentials(Usr, Pwd);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the lists built by IndexServersById. Returns the first non-cache server, otherwise
        /// the last server in the list. Returns null when the id is not indexed or its list is
        /// empty.
        /// </summary>
        public ProxyServer GetOnLineIfpossibleProxyServerFromIdserver(long idServer)
        {
            ArrayList servers = (ArrayList)relationCache[idServer];
            if (servers == null)
            {
                return null;
            }
            ProxyServer result = null;
            foreach (ProxyServer server in servers)
            {
                result = server;
                if (!result.isCache)
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first non-cache server in GetServersForLayer order, falling back to the
        /// first server. A layer with no index entry makes the foreach throw, because the lookup
        /// returns null.
        /// </summary>
        public ProxyServer GetOnLineIfpossibleProxyServerFromIdLayer(long idLayer)
        {
            ProxyServer[] servers = GetServersForLayer(idLayer);
            ProxyServer result = null;
            foreach (ProxyServer server in servers)
            {
                if (result == null)
                {
                    result = server;
                }
                if (!server.isCache)
                {
                    return server;
                }
            }
            return result;
        }

        public string[] GetUserAttributesName(DataRow dr)
        {
            ArrayList names = new ArrayList();
            foreach (DataColumn column in dr.Table.Columns)
            {
                if (!column.ColumnName.StartsWith(StringTable.GetString(9930)))
                {
                    names.Add(column.ColumnName);
                }
            }
            return (string[])names.ToArray(typeof(string));
        }

        private ProxyServer GetFirstCacheServer()
        {
            for (int b = 0; b < configuration.ServerList.Count; b++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[b];
                if (server.Enabled && server.isCache)
                {
                    return server;
                }
            }
            return null;
        }

        internal Hashtable GroupServers(ArrayList layers)
        {
            return GroupServersWithOptions(layers, false);
        }

        /// <summary>
        /// Groups the given layers by the server chosen for each one, using the ProxyServer
        /// instance as the hashtable key. With preferOnline, a cache server in first place is
        /// replaced by the second server, but only when more than one data source is enabled.
        /// Layers have to be boxed longs for the cast, and a layer with no servers throws.
        /// </summary>
        internal Hashtable GroupServersWithOptions(ArrayList layers, bool preferOnline)
        {
            Hashtable groups = new Hashtable();
            int enabledSources = GetNumberDataSourcesEnabled;
            for (int i = 0; i < layers.Count; i++)
            {
                ProxyServer[] servers = GetServersForLayer((long)layers[i]);
                if (servers == null || servers.Length == 0)
                {
                    throw new Exception(string.Format(Translator.T(StringTable.GetString(16118)), layers[i]));
                }
                ProxyServer server = servers[0];
                if (preferOnline && server.isCache && enabledSources > 1 && servers.Length > 1)
                {
                    server = servers[1];
                }
                if (!groups.Contains(server))
                {
                    ArrayList group = new ArrayList();
                    group.Add(layers[i]);
                    groups.Add(server, group);
                }
                else
                {
                    ArrayList group = (ArrayList)groups[server];
                    group.Add(layers[i]);
                }
            }
            return groups;
        }

        /// <summary>
        /// Returns {P1.X, P1.Y, P2.X, P2.Y} as ints. The casts truncate toward zero, so 10.7
        /// becomes 10 and -3.9 becomes -3.
        /// </summary>
        private int[] ToIntBounds(XBox box)
        {
            int[] bounds = new int[4];
            bounds[0] = (int)box.P1.X;
            bounds[1] = (int)box.P1.Y;
            bounds[2] = (int)box.P2.X;
            bounds[3] = (int)box.P2.Y;
            return bounds;
        }

        /// <summary>
        /// Builds cacheTable as layer id → SortedList keyed by server priority → list of servers.
        /// SortedList keeps keys in ascending order, which fixes the order GetServersForLayer
        /// returns. The Contains check keeps repeated calls from adding a server twice under the
        /// same layer and priority.
        /// </summary>
        internal void IndexServersByLayer()
        {
            for (int c = 0; c < configuration.ServerList.Count; c++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[c];
                if (!server.Enabled)
                {
                    continue;
                }
                server.VerifyConnection();
                DataSet serverCatalog = server.dsCatalogos;
                if (serverCatalog == null)
                {
                    continue;
                }
                DataTable layerTable = serverCatalog.Tables[StringTable.GetString(195)];
                for (int i = 0; i < layerTable.Rows.Count; i++)
                {
                    long idLayer = long.Parse(layerTable.Rows[i][StringTable.GetString(715)].ToString());
                    SortedList byPriority = (SortedList)cacheTable[idLayer];
                    if (byPriority == null)
                    {
                        byPriority = new SortedList();
                        cacheTable.Add(idLayer, byPriority);
                    }
                    ArrayList servers = (ArrayList)byPriority[server.Priority()];
                    if (servers == null)
                    {
                        servers = new ArrayList();
                        byPriority.Add(server.Priority(), servers);
                    }
                    if (!servers.Contains(server))
                    {
                        servers.Add(server);
                    }
                }
            }
        }

        /// <summary>
        /// Builds relationCache as source id → servers that list that source. There is no duplicate
        /// check here, so each call appends the server again.
        /// </summary>
        internal void IndexServersById()
        {
            for (int b = 0; b < configuration.ServerList.Count; b++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[b];
                if (!server.Enabled)
                {
                    continue;
                }
                server.ValidateLayerRows(server.dsCatalogos);
                foreach (DataRow row in server.dsCatalogos.Tables[StringTable.GetString(6561)].Rows)
                {
                    long idServer = long.Parse(row[StringTable.GetString(8915)].ToString());
                    ArrayList servers = (ArrayList)relationCache[idServer];
                    if (servers == null)
                    {
                        servers = new ArrayList(3);
                        servers.Add(server);
                        relationCache.Add(idServer, servers);
                    }
                    else
                    {
                        servers.Add(server);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens the priority lists in ascending key order. The swap loop then moves servers
        /// whose Category equals the string behind the others. For example, [A(match), B, C]
        /// becomes [B, C, A], so servers[0] is a non-matching server whenever one exists. Returns
        /// null for a layer with no index entry.
        /// </summary>
        internal ProxyServer[] GetServersForLayer(long idLayer)
        {
            SortedList byPriority = (SortedList)cacheTable[idLayer];
            if (byPriority == null)
            {
                return null;
            }

            ArrayList list = new ArrayList();
            foreach (DictionaryEntry entry in byPriority)
            {
                ArrayList servers = (ArrayList)entry.Value;
                for (int v = 0; v < servers.Count; v++)
                {
                    list.Add(servers[v]);
                }
            }

            ProxyServer[] result = new ProxyServer[list.Count];
            for (int x = 0; x < list.Count; x++)
            {
                result[x] = (ProxyServer)list[x];
            }

            for (int y = 0; y < list.Count - 1; y++)
            {
                for (int k = y + 1; k < list.Count; k++)
                {
                    if (result[y].Category == StringTable.GetString(12807))
                    {
                        ProxyServer swap = result[k];
                        result[k] = result[y];
                        result[y] = swap;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The alias manager's alias takes precedence. Otherwise the name of the first DataInfo
        /// with that id is used, and "" when neither gives one.
        /// </summary>
        internal string GetLayerName(long idLayer, DataInfo[] infos)
        {
            string alias = Bratetia.AliasManager.DataAliasManager.GetAlias(idLayer);
            if (alias != "")
            {
                return alias;
            }
            foreach (DataInfo info in infos)
            {
                if (info.Id == idLayer)
                {
                    return info.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// The preference key is a fixed prefix plus the server's location id. The first exception
        /// stops the loop silently, so servers after it keep their current catalogs.
        /// </summary>
        private void RestoreCatalogsFromPreferences()
        {
            try
            {
                foreach (ProxyServer server in configuration.ServerList)
                {
                    string key = StringTable.GetString(16386) + server.IdUbicacion.ToString();
                    if (SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, key] != null)
                    {
                        byte[] data = (byte[])SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, key];
                        DataSet savedCatalog = DataTableStream.ReadDataSet(data);
                        server.SetCatalog(savedCatalog);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works on a copy and walks the tables backwards, so removing one does not skip the next.
        /// Only tables named by a numeric layer id whose layer code is null or empty are dropped.
        /// Tables with non-numeric names are kept.
        /// </summary>
        public DataSet GetDataSetDroppingExternalLayers(DataSet ds)
        {
            DataSet result = ds.Copy();
            for (int e = result.Tables.Count - 1; e >= 0; e--)
            {
                long idLayer;
                if (long.TryParse(result.Tables[e].TableName, out idLayer))
                {
                    string code = GetLayerCode(idLayer);
                    if (code == null || code == "")
                    {
                        result.Tables.Remove(idLayer.ToString());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the file-access server is not a
        /// GenericDataProvider. The provider's catalog is rebuilt only when opening the file
        /// increased the number of schemas.
        /// </summary>
        public void OpenExternalFile()
        {
            ProxyServer server = GetFileAccessServer();
            if (server == null)
            {
                throw new Exception(Translator.T(StringTable.GetString(16411)));
            }
            GenericDataProvider provider = (GenericDataProvider)server;
            Hashtable schemas = provider.HashTableSchemas;
            int schemaCount = schemas.Count;
            provider.OpenFile();
            schemas = provider.HashTableSchemas;
            if (schemaCount < schemas.Count)
            {
                provider.dsCatalogos = null;
                provider.GetCatalog();
            }
        }

        private ProxyServer GetFileAccessServer()
        {
            for (int b = 0; b < configuration.ServerList.Count; b++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[b];
                if (server.AccessDescription == StringTable.GetString(16641))
                {
                    return server;
                }
            }
            return null;
        }

        public GenericDataProvider[] GetGenericsProviders()
        {
            ArrayList providers = new ArrayList();
            for (int c = 0; c < configuration.ServerList.Count; c++)
            {
                ProxyServer server = (ProxyServer)configuration.ServerList[c];
                if (server is GenericDataProvider)
                {
                    providers.Add(server);
                }
            }
            GenericDataProvider[] result = new GenericDataProvider[providers.Count];
            for (int n = 0; n < providers.Count; n++)
            {
                result[n] = (GenericDataProvider)providers[n];
            }
            return result;
        }

        /// <summary>
        /// Subscribers signal that they dealt with the request by setting handled. With no
        /// subscribers the result is false.
        /// </summary>
        public bool CloseExternalFile(long idLayer, long oid)
        {
            DataDispatcher.CloseFileRequestEventArgs args = new DataDispatcher.CloseFileRequestEventArgs(idLayer, oid);
            if (closeFileRequest != null)
            {
                closeFileRequest(this, args);
            }
            return args.handled;
        }

        private void RemoveCachedCatalog(long idConfiguration)
        {
            if (HasCachedCatalog(idConfiguration))
            {
                ObjectCache.Remove(idConfiguration.ToString());
            }
        }

        public DataSet GetDataSourceCatalog(long idSource)
        {
            ProxyServer server = GetProxyServer(idSource);
            if (server == null)
            {
                return null;
            }
            return server.GetLayerCatalog(idSource);
        }

        /// <summary>
        /// Only servers implementing ICancelable are asked to cancel. The others are skipped.
        /// </summary>
        public void CancelCurrentRequest()
        {
            foreach (ProxyServer server in configuration.ServerList)
            {
                ICancelable cancelable = server as ICancelable;
                if (cancelable != null)
                {
                    cancelable.CancelCurrentRequest();
                }
            }
        }

        /// <summary>
        /// Moves every table from source into target. Each table is removed from source after its
        /// merge, which is what ends the loop, and it leaves source empty.
        /// </summary>
        internal static void MergeAllTables(DataSet target, DataSet source)
        {
            if (source == null || target == null)
            {
                return;
            }
            while (source.Tables.Count > 0)
            {
                DataTable table = source.Tables[0];
                target.Merge(table);
                source.Tables.Remove(table);
            }
        }

        public static void ThrowAvisoReintentoComunicacion(object sender, AspCommErrorRecoveryArgs args)
        {
            if (aspCommErrorRecoveryHandler != null)
            {
                aspCommErrorRecoveryHandler(sender, args);
            }
        }

        /// <summary>
        /// Throws for a layer in the distribution or a layer without servers. A non-blank condition
        /// is cut at its first ';' ("a=1;b=2" becomes "a=1"). The reader is opened on the first
        /// server in GetServersForLayer order.
        /// </summary>
        public IDataReader DataReaderData(long idLayer, XBox box, DateTime date, string condition)
        {
            if (catalog.AnyExistsInDistribution(new long[] { idLayer }))
            {
                throw new Exception(Translator.T(StringTable.GetString(16670)));
            }
            if (condition != null && condition.Trim() != "")
            {
                condition = GetFirstToken(condition);
            }
            ProxyServer[] servers = GetServersForLayer(idLayer);
            if (servers == null || servers.Length == 0)
            {
                throw new Exception(Translator.T(string.Format(StringTable.GetString(16804), idLayer.ToString())));
            }
            int[] bounds = ToIntBounds(box);
            return servers[0].OpenVersionReader(idLayer, bounds, date, condition);
        }

        public DataSet DataForEdit(long[] numCapas, XBox box, DateTime date)
        {
            int[] bounds = ToIntBounds(box);
            return Data(numCapas, bounds, date, (DataCallBack)null, null);
        }

        /// <summary>
        /// Uses the current local time as the version date.
        /// </summary>
        public SortedList Data(ArrayList idLayers, XBox box)
        {
            DateTime now = DateTime.Now;
            return Data(idLayers, box, now);
        }

        /// <summary>
        /// The elements must be boxed longs; a boxed int throws InvalidCastException on the
        /// unboxing cast.
        /// </summary>
        public SortedList Data(ArrayList idLayers, XBox box, DateTime date)
        {
            long[] ids = new long[idLayers.Count];
            for (int e = 0; e < idLayers.Count; e++)
            {
                ids[e] = (long)idLayers[e];
            }
            return Data(ids, box, date);
        }

        /// <summary>
        /// Each requested layer gets an entry: its rows, or null when no table came back. A layer
        /// id repeated in idLayers makes SortedList.Add throw ArgumentException.
        /// </summary>
        public SortedList Data(long[] idLayers, XBox box, DateTime date)
        {
            SortedList result = new SortedList();
            int[] bounds = ToIntBounds(box);
            DataSet data = Data(idLayers, bounds, date);
            for (int i = 0; i < idLayers.Length; i++)
            {
                if (data.Tables[idLayers[i].ToString()] == null)
                {
                    result.Add(idLayers[i], null);
                }
                else
                {
                    result.Add(idLayers[i], data.Tables[idLayers[i].ToString()].Rows);
                }
            }
            return result;
        }
    }
}
