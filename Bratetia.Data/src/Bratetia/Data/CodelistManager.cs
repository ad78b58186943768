using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Bratetia.Data.DataUtils;
using Bratetia.Preferences;

namespace Bratetia.Data
{
    /// <summary>Keeps a set of codelists synchronized with a remote database.</summary>
    /// <remarks>This component keeps a set of codelists synchronized with a remote database.</remarks>
    public class CodelistManager
    {
        /// <summary>The cached codelists versions.</summary>
        /// <remarks>This resorce is static and shared by all 'CodelistManager' instances.
        /// <para>Contains the version of each layer codelist.</para></remarks>
        internal static Hashtable CodelistVersions = null;
        /// <summary>Manages the expiration of the cached codelist versions.</summary>
        internal static TimeSpan DefaultExpireGap = new TimeSpan(1,0,0); //one hour
        /// <summary>When the cache was last synchronized (need to check the expiration of the cache)</summary>
        private DateTime CreationI;
        /// <summary>Keeps a reference to the proxy.</summary>
        private ProxyServer myPs;

        /// <summary>Creates a manager that uses the specified proxy.</summary>
        /// <param name="Ps">The proxy used to reach the server.</param>
        public CodelistManager(ProxyServer Ps)
        {
            // All instances share the version table and the expiration gap, so only the proxy is
            // per instance.
            myPs = Ps;
        }

        /// <summary>The expiration control.</summary>
        /// <remarks>The gylph is read-write.</remarks>
        public TimeSpan ExpireGap
        {
            get
            {
                return DefaultExpireGap;
            }
            set
            {
                // Writes the static default, so a new gap applies to every instance at once.
                DefaultExpireGap = value;
            }
        }

        /// <summary>
        /// Does nothing; the shared version table is left as is.
        /// </summary>
        public static void Clear()
        {
        }

        /// <summary>Performs a sync of the cache (static and shared amongst all instances).</summary>
        private void updCache()
        {
            // CreationI starts at DateTime.MinValue, so the first call on each instance always
            // syncs.
            if (timeToSinc())
            {
                if (CodelistVersions == null)
                {
                    CodelistVersions = new Hashtable();
                }

                // Ids are collected from every catalog layer, not only the requested ones, so one
                // sync covers later requests.
                DataRow[] layers = myPs.dsCatalogos.Tables[Internal.StringTable.di(195)].Select(Internal.StringTable.di(10162));

                //! -Creates an array of layer codes (ids) from all rows of the table of layers.
                List<long> IDs = new List<long>();
                foreach (DataRow l in layers)
                    IDs.Add(Convert.ToInt64(l[Internal.StringTable.di(715)]));

                //! -For each id, do a query to the version of the layer codelist of its layer.
                DataSet vs = myPs.GetCodelistVersion(IDs.ToArray());

                //! -Save the versions to the static array
                foreach (DataRow v in vs.Tables[0].Rows)
                {
                    long l = Convert.ToInt64(v[Internal.StringTable.di(10197)]);
                    int ver = Convert.ToInt32(v[Internal.StringTable.di(10212)]);
                    // A version of zero is not stored; that layer keeps any earlier entry or stays
                    // absent until AddMissingVersions computes one.
                    if (ver != 0)
                    {
                        lock (CodelistVersions)
                        {
                            // Replaces existing entries, so a server version always overwrites a
                            // computed one.
                            if (CodelistVersions[l] == null) CodelistVersions.Add(l, ver);
                            else CodelistVersions[l] = ver;
                        }
                    }
                }

                // Stamped only after a successful sync; if the proxy call throws, the next call
                // retries.
                CreationI = DateTime.Now;
            }
        }
        /// <summary>Is it time to sync again the static caché of codelist versions?</summary>
        /// <returns>True if its time to refresh the cache.</returns>
        private bool timeToSinc()
        {
            // With a one hour gap, a sync at 10:00 is repeated by the first call after 11:00.
            TimeSpan elapsedTime = DateTime.Now.Subtract(CreationI);

            return elapsedTime.Ticks > ExpireGap.Ticks;
        }
        /// <summary>Does the user's configured cached codelist needs, syncrhonization?</summary>
        /// <param name="layer"></param>
        /// <returns>True if the client codelist must be synchronized again with the database.</returns>
        private bool updCache(Int64 layer)
        {           
            // Refreshes the shared version table first, so the comparison below uses current
            // server versions.
            updCache();

            //! - Get the version of the layer codelist in server,
            //! - and the version of the layer codelist in user configuration
            int codelistVersionServer = GetCodelistVersion(layer);
            // The first version is read from the user's preferences and the second from the shared
            // table; zero from preferences means nothing is stored locally.
            int codelistVersionConfig = CacheCodelistVersion(layer);

            //! - Need update if the versions are different?
            if (codelistVersionServer == 0) return true;
            else return codelistVersionServer != codelistVersionConfig;
        }
        /// <summary>Returns the codelist of the specified layer.</summary>
        /// <param name="idLayer">The id of the layer.</param>
        /// <returns>A 'System.Data.DataTable' table containing the codelist requested.</returns>
        public DataTable GetCodelist(Int64 idLayer)
        {
            DataSet cache = GetCodelist(new Int64[] { idLayer });
            return cache.Tables[0];
        }

        public DataTable GetCodelist(Int64 idLayer, DateTime dt)
        {
            DataSet cache = GetCodelistAsOf(new Int64[] { idLayer }, dt);
            return cache.Tables[0];
        }

        /// <summary>Returns a set of codelists, specified for its ids.</summary>
        /// <param name="idLayers">The selected ids.</param>
        /// <returns>A 'System.Data.DataSet' with one table per codelist.</returns>
        /// <remarks>This function syncrhonizes the codelist settings for the user configuration, with
        /// the codelists settings in database.</remarks>
        internal DataSet GetCodelistAsOf(Int64[] idLayers, DateTime dt) 
        {
            Int64[] localLayers, remoteLayers;
            // remoteLayers are read from preferences, and localLayers are downloaded.
            PartitionLayers(idLayers, out localLayers, out remoteLayers);

            DataSet masterDataSet = new DataSet();
            //! - Under the user's configuration are cached codelists, so these layers are recovered on the user's config.
            foreach (Int64 idLayer in remoteLayers)
            {
                // The first table found replaces the empty DataSet instead of merging into it.
                if (masterDataSet.Tables.Count == 0)
                    masterDataSet = this.GetCache(idLayer);
                else
                    masterDataSet.Merge(this.GetCacheTable(idLayer));
            }

            //! - The layers which the codelists are requested and not cached locally in the user's configuration are retrieved
            //! and added to the return dataSet.
            if (localLayers.Length > 0)
            {
                if (masterDataSet.Tables.Count == 0)
                    masterDataSet = this.getCodelist(localLayers);
                else
                    masterDataSet.Merge(this.getCodelist(localLayers));
            }

            //If some layer has been updated, we must save the settings files again.
            if (localLayers.Length > 0)
            {
                // Saves only when something was downloaded, because only getCodelist writes to the
                // preferences.
                SettingsUsr.Save();
            }

            // Runs on cached and downloaded tables alike, so both are filtered by the same date.
            this.RemoveOldRows(masterDataSet, dt);

            return masterDataSet;
        }

        private void AddMissingVersions(DataSet dscache)
        {
            foreach (DataTable dt in dscache.Tables)
            {
                // Tables are named by layer id, so the name parses back to the key.
                long layer = Convert.ToInt64(dt.TableName);
                lock (CodelistVersions)
                {
                    // Adds only missing layers and keeps versions already reported by the server.
                    if (CodelistVersions[layer] == null)
                        CodelistVersions.Add(layer, this.ComputeVersion(dt));
                }
            }
        }

        private int ComputeVersion(DataTable dt)
        {
            object version = null;
            version = dt.Compute(Internal.StringTable.di(10227), Internal.StringTable.di(10258));
            // An empty result, such as from a table with no matching rows, or a zero maps to
            // version 1, so a stored list never has version 0.
            if (version.ToString() == string.Empty) return 1;
            if ((int)version == 0) return 1;
            return (int)version;
        }

        private void RemoveOldRows(DataSet dscache, DateTime dt)
        {
            foreach (DataTable dtCache in dscache.Tables)
            {
                long layer = Convert.ToInt64(dtCache.TableName);
                if (this.IsDefaultLayer(layer))
                {
                    // DateTime(0) disables filtering, and only default layers are filtered.
                    if (dt.Ticks > 0)
                        this.RemoveOldRows(dtCache, dt);
                }
            }
            // Commits the removals so the returned tables carry no pending deletions.
            dscache.AcceptChanges();
        }

        /// <summary>Returns a set of codelists, specified for its ids.</summary>
        /// <param name="idLayers">The selected ids.</param>
        /// <returns>A 'System.Data.DataSet' with one table per codelist.</returns>
        /// <remarks>This function syncrhonizes the codelist settings for the user configuration, with
        /// the codelists settings in database.</remarks>
        public DataSet GetCodelist(Int64[] idLayers)
        {
            // GetCodelist without a date keeps rows valid at this moment.
            DateTime now = DateTime.Now;
            return GetCodelistAsOf(idLayers, now);
        }

        /// <summary> Split layers in remote and local</summary>
        /// <param name="idLayers">The id layer list</param>
        /// <param name="localLayers">Codelist layers that must be requested from the server</param>
        /// <param name="remoteLayers">Codelist layers cached in user configuration</param>
        private void PartitionLayers(Int64[] idLayers, out Int64[] localLayers, out Int64[] remoteLayers)
        {

            List<Int64> Local = new List<long>();
            List<Int64> remote = new List<long>();
            foreach (Int64 layer in idLayers)
            {
                //! Ask, need update from server
                if (updCache(layer))
                    Local.Add(layer);//local = must be requested from the server.
                else
                    remote.Add(layer); //remote = cached in the user' configuration file.
            }

            localLayers = Local.ToArray();
            remoteLayers = remote.ToArray();

        }

        /// <summary>Get a codelist from a remote database.</summary>
        /// <param name="idLayers"></param>
        /// <returns></returns>
        DataSet getCodelist(Int64[] idLayers) 
        {
            DataSet ds = myPs.GetChangesDataSet(idLayers, null, null, DateTime.Now, "", "", 0, false);            
            // Fills missing versions before saving, so each SaveCache below stores a non-zero
            // version from the shared table.
            AddMissingVersions(ds);

            foreach (Int64 layer in idLayers)
                SaveCache(layer, ds.Tables[layer.ToString()], CacheCodelistVersion(layer));

            return ds;
        }
        /// <summary>Returns the version of the codelist known from the server, kept in the shared cache.</summary>
        /// <param name="idLayer">The layer to be checked.</param>
        /// <returns>0 if there is no codelist. Otherwise returns the version.</returns>
        int CacheCodelistVersion(Int64 idLayer)
        {
            if (CodelistVersions[idLayer] == null) return 0;
            else return (int)CodelistVersions[idLayer];
        }
        void SaveCache(Int64 idLayer, DataTable dtCodlist, int version)
        {
            //**CONVIERTE EN DATASET
            DataSet ds = new DataSet();
            // The table is wrapped in a DataSet because DataTableStream serializes whole data
            // sets.
            ds.Merge(dtCodlist);

            //**LO GUARDA
            SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, Internal.StringTable.di(10265) + idLayer] = version;
            SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, Internal.StringTable.di(10272) + idLayer] = DataTableStream.WriteDataSet(ds);
        }
        /// <summary>Returns the version of the codelist cached in the user configuration file.</summary>
        /// <param name="layer">The codelist to be chacked.</param>
        /// <returns>Returns zero if there is no codelist in cache for the layer specified. Otherwise returns the version.</returns>
        public int GetCodelistVersion(Int64 layer)
        {
            // Both the version and the data are stored under the same key prefix plus the layer
            // id.
            object version = SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, Internal.StringTable.di(10265) + layer];

            if (version == null) return 0;
            else return (int)version;
        }
        DataTable GetCacheTable(Int64 idLayer)
        {
            byte[] bData = (byte[])SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, Internal.StringTable.di(10272) + idLayer];

            if (bData == null) return null;

            DataSet ds = DataTableStream.ReadDataSet(bData);
            DataTable dt = ds.Tables[0];

            // A DataTable belongs to one DataSet at a time; detaching it lets the caller merge or
            // add it elsewhere.
            ds.Tables.Remove(dt);

            return dt;
        }
        DataSet GetCache(Int64 idLayer)
        {
            byte[] bData = (byte[])SettingsUsr.PreferencesTable[Settings.Scope.GLOBAL, Internal.StringTable.di(10272) + idLayer];
            if (bData == null) return null;

            return DataTableStream.ReadDataSet(bData);
        }
        void RemoveOldRows(DataTable t, DateTime dt)
        {
            // Rows are collected first because removing rows while enumerating the collection
            // would throw.
            List<DataRow> rowsToRemove = new List<DataRow>();
            foreach (DataRow r in t.Rows)
            {
                DateTime creation = Convert.ToDateTime(r[Internal.StringTable.di(10279)]);
                DateTime desactivate = new DateTime(0);
                if (r[Internal.StringTable.di(10308)] != DBNull.Value)
                    desactivate = Convert.ToDateTime(r[Internal.StringTable.di(10308)]);
                
                // A row is kept only if it was created before dt and is either still active or
                // deactivated after dt. For example, a row created two months ago and deactivated
                // yesterday is kept for dt one month ago and removed for dt today.
                if ((creation < dt) && (r[Internal.StringTable.di(10308)] == DBNull.Value)) continue;
                else if ((creation < dt) && (desactivate > dt)) continue;
                
                rowsToRemove.Add(r);
            }

            foreach (DataRow r in rowsToRemove)
                t.Rows.Remove(r);
        }

        /// <summary>Reads the catalog flag of a layer.</summary>
        /// <param name="layer">The layer id id.</param>
        /// <returns>The value of the layer's flag in the catalog.</returns>
        bool IsDefaultLayer(long layer)
        {
            // Indexes the first match without a check, so a layer missing from the catalog throws.
            return Convert.ToBoolean(myPs.dsCatalogos.Tables[Internal.StringTable.di(195)].Select(Internal.StringTable.di(212) + layer)[0][Internal.StringTable.di(10329)]);
        }
    }
}
