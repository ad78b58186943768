/*
 * Routes catalog setup and per-source data requests to the ProxyServer objects held in the current
 * DataConfiguration, and answers catalog questions by filtering the DataTables of the internal and
 * external catalogs. ApplyConfiguration is the entry point for a configuration: it first releases
 * the previous servers and caches, then stores the new configuration and rebuilds the catalogs and
 * server indexes from it. Most public queries resolve a proxy through FindSourceServer, which
 * skips cache proxies, or through GetProxyServer, which falls back to a cache proxy, and then
 * forward the call unchanged. A missing proxy makes a call return null or -1, or throw. The
 * configuration, catalog, caches and security manager are fields shared by every method here, so
 * calls made after ReleaseServers and before a new ApplyConfiguration find no configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using XBOX = Bratetia.Geometry.XBox;
using System.Web;
using Bratetia.Geometry;
using Bratetia.AliasManager;
using Bratetia.Network;
using Bratetia.Spatial;
using Bratetia.Globalization;
using Internals;

namespace Bratetia.Data
{
    public partial class DataDispatcher : ISecurityManagerDataDispatcher, IDisposable
    {
        /// <summary>
        /// Establece el DsProp a partir del EmptyDescriptionLayer de cada proxy
        /// </summary>
        private void PushCatalogChanges()
        {
            // Without a Dmod table in the internal catalog there is nothing to read, so the active
            // catalog entry's prop descriptions are left untouched.
            if (catalog.DsInternalCatalog.Tables[TablesName.Dmod] == null)
                return;

            // Stays empty until the first data row is read; that row's key column then becomes the
            // reference name, and every other server must use the same name, compared
            // case-insensitively.
            string keyName = "";

            // Obtener el id_layer de cada PropDescriptions.dat de cada servidor
            DataRow[] dr = catalog.DsInternalCatalog.Tables[TablesName.Dmod].Select("id_globa = " + ServerDefTypes.PROPDESCRIPTIONS);
            // Each new row stores the description value in column 0 and the owning id source in
            // column 1, so the default table must have at least these two columns.
            DataTable propDescriptions = EmptyCatalogManager.CreateDefaultTable();
            List<long> lstIdLayers = new List<long>();
            foreach (DataRow row in dr)
            {
                // DATA_PATH holds the layer id and the key column name separated by ';'; for
                // example "120;DESCR" gives layer 120 and key column DESCR. A value without a
                // second part makes dataPath[1] throw.
                string[] dataPath = row[DmodColumnNames.DATA_PATH].ToString().Split(';');
                long idLayer = Convert.ToInt64(dataPath[0]);
                // Several Dmod rows can point to the same layer, so each layer is read and added
                // only once.
                if (lstIdLayers.Contains(idLayer))
                    continue;
                else
                    lstIdLayers.Add(idLayer);

                // The id source is read once per layer and is stamped on every row taken from that
                // layer, so the descriptions can later be told apart by server.
                long idSource = (long)FindLayerRow(idLayer)[GlobaCatalogColumnNames.ID_SOURCE];
                // Only Tables[0] of the result is read, because only one layer id is requested.
                DataSet ds = DataByAttributes(new long[] { idLayer }, DateTime.Now);
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    DataRow rNew = propDescriptions.NewRow();
                    // Establecemos en la primera posición del registro la descripción
                    // de la capa que la define
                    if (keyName == "") keyName = dataPath[1];
                    // A second server that names a different key column aborts the whole method,
                    // so SetEmptyPorpDescriptions is not called and the table built so far is
                    // discarded.
                    if (keyName.ToUpper() != dataPath[1].ToUpper())
                        throw new Exception("Error EmptyPropDescriptions: Los campos de PropDescriptions en los servidores configurados son diferentes");
                    rNew[0] = r[keyName];
                    rNew[1] = idSource;
                    propDescriptions.Rows.Add(rNew);
                }
            }
            // Runs even when no rows were found; in that case the table is empty and keyName is
            // still "".
            activeCatalogEntry.SetEmptyPorpDescriptions(propDescriptions, keyName);
        }

        /// <summary>
        /// Combines the rows of every VERSIONS layer into one table, tags each row with the
        /// id_source of its layer, and hands the result to the active catalog entry.
        /// </summary>
        private void MergeVersionedTables()
        {
            // With no VERSIONS layers, SetEmptyVersions is never called and the previous versions
            // table stays in place.
            long[] lstIdVersions = GetInternalLayerIds(ServerDefTypes.VERSIONS);
            DataTable vers = null;
            if (lstIdVersions.Length > 0)
            {
                // The result holds one table per requested layer, named after the layer id, which
                // the loop below relies on.
                DataSet dsV = DataByAttributes(lstIdVersions, DateTime.Now);
                foreach (DataTable tv in dsV.Tables)
                {
                    // The first table's schema is cloned before id_source is added to it; Merge
                    // then adds id_source and any other missing columns to vers.
                    if (vers == null) vers = tv.Clone();
                    // TableName is parsed back into a layer id, so a table whose name is not
                    // numeric makes Convert.ToInt64 throw.
                    long idSourceV = (long)FindLayerRow(Convert.ToInt64(tv.TableName))[GlobaCatalogColumnNames.ID_SOURCE];
                    // The column is added to the source table before the merge so that every
                    // merged row carries the server it came from.
                    if (!tv.Columns.Contains("id_source")) tv.Columns.Add("id_source", typeof(long));
                    foreach (DataRow dr in tv.Rows) dr["id_source"] = idSourceV;
                    vers.Merge(tv);
                }
                // Los ponemos en el dataset de los catalogos internos
                activeCatalogEntry.SetEmptyVersions(vers);
            }
        }

        /// <summary>
        /// Establece el valor del SRID de la peninsula en el constructor de geometrias del Bratetia.Geometry que se utilizará
        /// para generar las geometrias tanto al leer de db como al escribirlas
        /// </summary>
        public static void EstablecerSRIDpeninsula(DataSet dsCatalogo)
        {
            // A null or empty dataset leaves the static SRID value as it is.
            if (dsCatalogo == null || dsCatalogo.Tables.Count == 0) return;
            int intSRID;
            // Used only when the catalog has no SRIDPENINSULA row in Dmod.
            int intDefaultSRID = 994230;

            // The filter is built as the column name, the comparison constant and the server def
            // type. The first matching row's DATA_PATH must parse as an Int32.
            DataRow[] drws = dsCatalogo.Tables[TablesName.Dmod].Select(DmodColumnNames.ID_GLOBA + GlobalConstants.STRCMPEQUAL + ServerDefTypes.SRIDPENINSULA);
            if (drws.Length != 0)
                intSRID = Convert.ToInt32(drws[0][DmodColumnNames.DATA_PATH]);
            else
                intSRID = intDefaultSRID;

            // SRID.SRIDpeninsula is static and shared by every dispatcher in the process. Zero
            // means unset, so the first catalog fixes the value, and any later catalog with a
            // different value throws. For example, a first value of 25 followed by 30 fails.
            if (SRID.SRIDpeninsula == 0)
                SRID.SRIDpeninsula = intSRID;
            else if (SRID.SRIDpeninsula != intSRID)
                throw new Exception(Translator.T("Hay proxy's de diferentes peninsulas en el mismo catalogo USR_ERROR_MANY_SRID_PENINSULA"));
        }


        #region MÉTODOS PUBLICOS --------------------------------------------------------------

        //----------------------------------------------------------------------------------------
        public Hashtable GetPermissionLiveConnections()
        {
            return null;
        }

        //----------------------------------------------------------------------------------------
        private void HandleConfigurationChanged(object o, DataConfigurationChangedEventArgs e)
        {
            // The servers of the current configuration are released before the new one is applied,
            // so proxy locks and caches do not outlive their configuration.
            if (configuration != null)
            {
                if (configuration.ServerList.Count > 0) ReleaseServers();
            }

            // ApplyConfiguration receives the result of Utils.Clone rather than e.DataCfg itself.
            // Because ReleaseServers has already set configuration to null, ApplyConfiguration
            // does not release a second time.
            DataConfiguration config = (DataConfiguration)Utils.Clone(e.DataCfg);
            ApplyConfiguration(config);
        }

        //----------------------------------------------------------------------------------------
        /// <summary>
        /// Devuelve una copia de esta instancia de datadispatcher
        /// </summary>
        public DataDispatcher Clone()
        {
            // The new dispatcher is built from the same configuration reference this instance
            // holds.
            return new DataDispatcher(configuration);
        }

        //----------------------------------------------------------------------------------------
        private void ApplyConfiguration(DataConfiguration config)
        {
            // Releases only when the old configuration actually lists servers; an empty list
            // leaves caches and securityManager as they are until configuration is overwritten
            // below.
            if (configuration != null)
            {
                if (configuration.ServerList.Count > 0) ReleaseServers();
            }

            // Stored before the restore and index calls, so those calls run against the new
            // configuration.
            configuration = config;
            RestoreCatalogsFromPreferences();
            IndexServersByLayer();
            IndexServersById();

            // A security manager is created only when SecurityOn is set. Otherwise securityManager
            // keeps whatever value it had, which is null if ReleaseServers ran.
            if (config.SecurityOn)
            {
                securityManager = new SecurityManager(this,
                    config.IPsecurityServer, config.portConnectionServer,
                    config.ObjectType);
                securityEnabled = true;
            }

            // The lock manager is created once and then kept across every later reload.
            if (lockManager2 == null)
                lockManager2 = new LockManager(this);
        }

        //----------------------------------------------------------------------------------
        private void ReleaseServers()
        {
            // For each proxy, the catalog dataset it holds is dropped and its locks are released
            // before the configuration reference is lost.
            for (int i = 0; i < configuration.ServerList.Count; i++)
            {
                ProxyServer proxy = (ProxyServer)configuration.ServerList[i];
                proxy.dsCatalogos = null;
                proxy.ReleaseLocks();
            }

            relationCache.Clear();
            cacheTable.Clear();
            securityManager = null;
            // After this, methods that walk configuration.ServerList, such as FindSourceServer,
            // cannot run until a configuration is applied again.
            configuration = null;

            // Only the external catalog is dropped here; the internal catalog is kept.
            if (catalog.DsExternalCatalog != null)
            {
                catalog.DsExternalCatalog = null;
            }
        }

        //----------------------------------------------------------------------------------
        public void Reload(DataConfiguration source)
        {
            // Applies source directly, without the clone and event subscription done by the
            // two-argument overload.
            ApplyConfiguration(source);
        }

        //----------------------------------------------------------------------------------
        public void Reload(DataConfiguration source, bool exitsChangeServer)
        {
            // When exitsChangeServer is false, the call does nothing at all.
            if (exitsChangeServer)
            {
                ApplyConfiguration((DataConfiguration)Utils.Clone(source));
                // Unsubscribing first keeps HandleConfigurationChanged attached exactly once, even
                // if Reload is called repeatedly.
                this.configuration.OnDataConfigurationChanged -= new DataConfiguration.DataConfigurationChanged(HandleConfigurationChanged);
                this.configuration.OnDataConfigurationChanged += new DataConfiguration.DataConfigurationChanged(HandleConfigurationChanged);

                DataSet k = GetCatalog(951753);

                //El catálogo distribuido existe?
                if (configuration.DistributedCatalog != null)
                    catalog.DsDistributed = configuration.DistributedCatalog;

                // Runs after the distributed catalog, if any, has been attached, so the entry is
                // built with it.
                EnsureCatalogEntry();
            }
        }

        //----------------------------------------------------------------------------------
        public void Dispose()
        {
            // Disposing releases the servers and clears the caches, leaving configuration null.
            this.ReleaseServers();
        }

        /// <summary>
        /// Indica si alguno de los proxies que sirven la capa permite editarla
        /// </summary>
        public bool IsEditableLayer(long idLayer)
        {
            // Returns true at the first proxy that can edit, so the order of proxies does not
            // change the result; with no proxies the answer is false.
            ProxyServer[] lstProxy = GetServersForLayer(idLayer);

            foreach (ProxyServer p in lstProxy)
            {
                if (p.CanEditLayers())
                    return true;                
            }
            return false;
        }

        //----------------------------------------------------------------------------------
        internal ProxyServer FindSourceServer(long idSource)
        {
            // The scan follows ServerList order, and the first non-cache proxy that contains the
            // source wins.
            for (int i = 0; i < configuration.ServerList.Count; i++)
            {
                ProxyServer p1 = (ProxyServer)configuration.ServerList[i];
                if (!p1.isCache)
                    if (p1.ContainsIdSource(idSource))
                        return p1;
            }
            return null;
        }

        //----------------------------------------------------------------------------------
        internal ProxyServer FindCacheServer(long idSource)
        {
            // Same scan as FindSourceServer, but only cache proxies are considered.
            for (int i = 0; i < configuration.ServerList.Count; i++)
            {
                ProxyServer p1 = (ProxyServer)configuration.ServerList[i];
                if (p1.isCache)
                    if (p1.ContainsIdSource(idSource)) 
                        return p1;
            }
            return null;
        }

        //----------------------------------------------------------------------------------
        internal ProxyServer GetProxyServer(long idSource)
        {
            // A source proxy is preferred; a cache proxy is used only when no source proxy holds
            // idSource.
            ProxyServer p1 = FindSourceServer(idSource);

            if (p1 == null)
                p1 = FindCacheServer(idSource);
            return p1;
        }
        //----------------------------------------------------------------------------------

        public DataTable GetDmodStatistic(DateTime initialDate, DateTime endDate, long idSource, string user, long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
        {

            // The span must be at most 70 days: exactly 70 passes and 70.5 throws. An end date
            // before the start date gives a negative span and is not rejected here.
            if (endDate.Subtract(initialDate).TotalDays > 70)
                throw new Exception(Translator.T("USR_DATA_DISPATCHER_04"));

            // Statistics are asked only of a non-cache proxy; cache proxies are never used for
            // them.
            ProxyServer p = FindSourceServer(idSource);
            if (p == null)
                throw new Exception(string.Format(Translator.T("USR_DATA_DISPATCHER_08"), idSource.ToString()));
            return p.GetDmodStatistic(initialDate,endDate, idSource, user, layers, idGeographicCodelist, oidGeographicCodelist);
        }
        public DataSet GetD_Mod(long idSource, long[] idLayers, XBox box, int firstVersion, int maxVersion)
        {
            // Unlike GetDmodStatistic, a missing proxy gives null here instead of an exception.
            ProxyServer p = GetProxyServer(idSource);
            if (p==null)
                return null;

            return p.GetD_Mod(idSource, idLayers, box, firstVersion, maxVersion);
        }

        public DataSet GetD_Mod_Upload(long idLayer, int minVersion, int maxVersion, string operation)
        {
            DataRow layerCatalogRecord = GetLayerInfoFromIdLayer(idLayer);

            // The id source is parsed from the text of the layer's catalog row, so the value must
            // print as an integer.
            long idSource = long.Parse(layerCatalogRecord[GlobaCatalogColumnNames.ID_SOURCE].ToString());
            ProxyServer p = GetProxyServer(idSource);
            if (p == null)
                return null;

            return p.GetD_Mod_Upload(idLayer, minVersion, maxVersion, operation);
        }


        public DataSet GetDataByVersion(long idLayer, int minVersion, int maxVersion, long firstPk, int numMaxRows)
        {
            DataRow layerCatalogRecord = GetLayerInfoFromIdLayer(idLayer);

            // Same resolution as GetD_Mod_Upload: layer row, then id source, then a source or
            // cache proxy.
            long idSource = long.Parse(layerCatalogRecord[GlobaCatalogColumnNames.ID_SOURCE].ToString());
            ProxyServer p = GetProxyServer(idSource);
            if (p == null)
                return null;
            return p.GetDataByVersion(idLayer, minVersion, maxVersion, firstPk, numMaxRows);
        }


        public DataTable GetDataByLayerBoxVersion(long idSource, long idLayer, XBox box, int version, long firstPk, int numMaxRows)
        {
            // Only a non-cache proxy can answer, and if there is none the result is null.
            ProxyServer p = FindSourceServer(idSource);
            if (p == null)
                return null;
            return p.GetDataByLayerBoxVersion(idSource, idLayer, box, version, firstPk, numMaxRows);
        }


        public int GetLastVersionBySource(long idSource)
        {
            // Defaults to not considering the consolidated version.
            return GetLastVersionBySource(idSource, false);
        }
        public int GetLastVersionBySource(long idSource, bool considerarVersionConsolidada)
        {
            ProxyServer p = GetProxyServer(idSource);
            // -1 tells the caller that no proxy, source or cache, holds idSource.
            if (p == null) return -1;
            return p.GetLastVersionBySource(idSource, considerarVersionConsolidada);            
        }


        /// <summary>
        /// Nos dice la primera versión en la que han habido cambios 
        /// </summary>
        public int GetNextVersionWithDataInDmod(long idLayer, int fromVersion)
        {
            ProxyServer[] configuredProxies = GetServersForLayer(idLayer);

            // A layer served by no proxy is an error; the message code is followed directly by the
            // layer id.
            if (configuredProxies.Length <= 0)
                throw new Exception("USR_DATA_DISPATCHER_ERROR_NO_LOCAL_PROXY_ON_LAYER" + idLayer.ToString());

            // Only the first configured proxy is asked, even when several serve the layer.
            return configuredProxies[0].GetNextVersionWithDataInDmod(idLayer, fromVersion);
        }
        #endregion

        public bool PendingChanges(long idLayerGeographicCodelist, long oidGeographicCodelist)
        {
            // VERIFICACIÓN ---------------------
            if (catalog.AnyExistsInDistribution(new long[] { idLayerGeographicCodelist }) || catalog.ExistsInDistribution(idLayerGeographicCodelist))
                throw new Exception("USR_CUSTOM_MSG_NOT_SUPPORTED_LAYERS_WITH_VERSIONS_RELATIONS (Fmod 4.0.37900)");

            // OBTENCIÓN DE PROXY ---------------------
            ProxyServer p = GetOnLineIfpossibleProxyServerFromIdLayer(idLayerGeographicCodelist);

            // The layer id is formatted into the translated message as its only argument.
            if (p == null)
                throw new Exception(string.Format(Translator.T("USR_DATA_DISPATCHER_08"), idLayerGeographicCodelist.ToString()));

            return p.PendingChanges(idLayerGeographicCodelist,oidGeographicCodelist);
        }

        public DataSet DataChangesByGeographicCodelist(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion)
        {
            // -1 is passed on as maxVersion, and the proxy decides what it means.
            return DataChangesByGeographicCodelist(idLayer, idLayerGeographicCodelist, oidsGeographicCodelist, minVersion, -1);
        }
        public DataSet DataChangesByGeographicCodelist(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion, long maxVersion)
        {
            // Layers that belong to the distributed catalog are rejected before any proxy is
            // chosen.
            if (catalog.AnyExistsInDistribution(idLayer) || catalog.ExistsInDistribution(idLayerGeographicCodelist))
                throw new Exception("USR_CUSTOM_MSG_NOT_SUPPORTED_LAYERS_WITH_VERSIONS_RELATIONS (Fmod 4.0.37900)");

            //Como varias layer están a la vez no hacemos balanceo de carga (esto del FS o el On Line lo miramos con la primera capa)
            ProxyServer p = GetOnLineIfpossibleProxyServerFromIdLayer(idLayer[0]);
            // The proxy was chosen from idLayer[0] alone, so every layer in the array is sent to
            // that one proxy; an empty array throws before this point.
            if (p == null)
                throw new Exception(string.Format(Translator.T("USR_DATA_DISPATCHER_08"), idLayer.ToString()));

            return p.DataChangesByGeographicCodelist(idLayer, idLayerGeographicCodelist,oidsGeographicCodelist, minVersion, maxVersion);
        }
        #region MÉTODOS PRIVADOS -------------------------------------------------------------

        public bool IsRepetibleFeature(long idLayer)
        {
            // Reads the geographic table of the catalog returned by GetCatalog(951753).
            DataSet dsCatalogo = GetCatalog(951753);
            DataRow[] rws = dsCatalogo.Tables[TablesName.GEOGRAPHIC_TABLE].Select("id_layer = " + idLayer.ToString() + " ");
            // A layer missing from the geographic table counts as not repeatable.
            if (rws.Length == 0) return false;
            string tmp = rws[0]["multiple_place"].ToString().ToUpper();
            // The stored value is uppercased and compared against both true constants, so either
            // form counts as true.
            if (tmp == FactoryConstants.VI_T_VALUE || tmp == FactoryConstants.VI1_T_VALUE)
                return true;
            else
                return false;
        }

        public bool IsOptionalFeature(long idLayer)
        {
            // Same lookup as IsRepetibleFeature, but on the is_optional column.
            DataSet dsCatalogo = GetCatalog(951753);
            DataRow[] rws = dsCatalogo.Tables[TablesName.GEOGRAPHIC_TABLE].Select("id_layer = " + idLayer.ToString() + " ");
            if (rws.Length == 0) return false;
            string tmp = rws[0]["is_optional"].ToString().ToUpper();
            if (tmp == FactoryConstants.VI_T_VALUE || tmp == FactoryConstants.VI1_T_VALUE)
                return true;
            else
                return false;
        }

        public long GetOids(long idLayer, int numOids)
        {
            // Asks the chosen proxy for numOids new identifiers for the layer through
            // GetNextLayerId.
            ProxyServer p = GetOnLineIfpossibleProxyServerFromIdLayer(idLayer);
            return p.GetNextLayerId(idLayer, numOids);
        }

        //----------------------------------------------------------------------------------
        public DataRow[] GetParameters(string parameterName)
        {
            // The result is null when there is no catalog or no Dmod table, and an empty array
            // when no row matches.
            DataSet ds = GetCatalog(951753);
            if (ds != null)
            {
                if (ds.Tables.Contains(TablesName.Dmod))
                    return ds.Tables[TablesName.Dmod].Select("prop_desc = '" + parameterName + "'");
            }
            return null;
        }

        //----------------------------------------------------------------------------------
        internal bool CanUsePersonalCacheForLayer(long idLayer)
        {
            // A null server list means the personal cache cannot be used.
            ProxyServer[] lp = GetServersForLayer(idLayer);
            if (lp == null)
                return false;

            // Every proxy of the layer must allow the personal cache. An empty array skips the
            // loop and returns true.
            bool todosEsCache = true;
            for (int i = 0; i < lp.Length; i++)
            {
                if (!lp[i].CanUsePersonalCache)
                    todosEsCache = false;
            }
            return todosEsCache;
        }

        //----------------------------------------------------------------------------------
        private bool IsTableEnabled(DataTable tabla)
        {
            // The DataTable's name is expected to be the layer id; a non-numeric name makes
            // long.Parse throw.
            return IsLayerEnabled(long.Parse(tabla.TableName));
        }

        //----------------------------------------------------------------------------------
        private bool IsLayerEnabled(long idLayer)
        {
            DataSet ds = GetCatalog();
            // Catalogs without an update-mode column treat every layer as not enabled.
            if (!ds.Tables[CatalogTableNames.LAYERS].Columns.Contains(LayerColumnNames.UPDATEMODE)) return false;

            DataRow[] rows = ds.Tables[CatalogTableNames.LAYERS].Select("id_layer = " + idLayer.ToString());
            if (rows == null || rows.Length <= 0) return false;

            string mode = rows[0][LayerColumnNames.UPDATEMODE].ToString();
            // Only the DMOD update mode counts as enabled; any other mode, or an empty value,
            // gives false.
            if (mode == ModeUpdateLayer.DMOD) return true;

            return false;
        }

        //----------------------------------------------------------------------------------
        private DataTable FindTableByName(ArrayList tablas, long idLayer)
        {
            // A null list gives null, the same as a list without the table.
            if (tablas == null) return null;

            foreach (object tabla in tablas)
            {
                // Matches on the decimal text of the id, so a table must be named exactly like
                // idLayer.ToString().
                if (((DataTable)tabla).TableName == idLayer.ToString())
                    return (DataTable)tabla;
            }
            return null;
        }

        //----------------------------------------------------------------------------------
        private void DeleteRelatedRows(long idLayer, DataTable destino, DataTable origen, int modo)
        {
            foreach (DataRow row in origen.Rows)
            {
                // Mode 1 processes every origin row; any other mode skips rows whose layer column
                // differs from idLayer.
                if (modo != 1)
                {
                    if ((long)row[Internal.StringTable.Get(1859)] != idLayer) continue;
                }

                // Destination rows that match the origin row's key are deleted, which marks
                // existing rows as deleted and drops rows that were only added.
                foreach (DataRow rowBorrar in destino.Select(Internal.StringTable.Get(14820) + row[Internal.StringTable.Get(14833)].ToString()))
                    rowBorrar.Delete();
            }
        }

        //----------------------------------------------------------------------------------
        private DataTable MergeRowsByDate(DataTable destino, DataTable origen, DateTime fecha)
        {
            // When one side is null the other is returned as it is, and when both are null the
            // result is null.
            if (destino == null) return origen;
            if (origen == null) return destino;

            int numRows = origen.Rows.Count;
            for (int n = 0; n < numRows; n++)
            {
                DataRow row = origen.Rows[n];
                // Destination rows with the same key are deleted before the date check, so an
                // origin row outside the date range still removes its matching destination rows.
                foreach (DataRow rowBorrar in destino.Select(Internal.StringTable.Get(14820) + row[Internal.StringTable.Get(1827)].ToString()))
                    rowBorrar.Delete();

                // The date window is applied only when the origin has a validity column and a date
                // was given; default(DateTime) has 0 ticks and disables the filter.
                if (row.Table.Columns.Contains(Internal.StringTable.Get(1777)) && fecha.Ticks > 0)
                {
                    object desde = row[Internal.StringTable.Get(1777)];
                    object hasta = row[Internal.StringTable.Get(1806)];
                    // A DBNull bound becomes 0, which means no lower bound for desde and no upper
                    // bound for hasta.
                    long ticksDesde = desde != DBNull.Value ? ((DateTime)desde).Ticks : 0;
                    long ticksHasta = hasta != DBNull.Value ? ((DateTime)hasta).Ticks : 0;
                    // A row is kept when desde <= fecha < hasta. With desde = 100 ticks and hasta
                    // = 200, a date of 150 is kept and a date of 200 is skipped.
                    if (fecha.Ticks < ticksDesde || (ticksHasta != 0 && fecha.Ticks >= ticksHasta))
                        continue;
                }

                // ItemArray is copied by position, so the origin and destination must have the
                // same column order.
                destino.Rows.Add(row.ItemArray);
            }
            return destino;
        }

        //----------------------------------------------------------------------------------
        public DataTable ExecuteQuery(long idSource, string sql)
        {
            // Queries run only on a non-cache proxy, and a missing one throws instead of returning
            // null.
            ProxyServer p = FindSourceServer(idSource);
            if (p == null)
                throw new Exception(string.Format(Translator.T(Internal.StringTable.Get(14844)), idSource.ToString()));
            return p.ExecuteQuery(idSource, sql);
        }

        //----------------------------------------------------------------------------------
        public ArrayList getCodelistAndGeographicRelatedLayers(long idCodelist, int mask)
        {
            // Collects the external catalog's layers related to idCodelist. The mask bits filter
            // the result: 1 skips enabled layers, 8 keeps only layers with the same source, and 4
            // and 2 switch off the box and active-record inclusion branches.
            ArrayList answer = new ArrayList();
            UtilidadesBD utils = new UtilidadesBD();
            // Whether the codelist's structure has a box column is checked once and reused for
            // every layer.
            bool tieneCaja = GetTableStructure(idCodelist).Columns.Contains(Internal.StringTable.Get(1733));

            foreach (DataRow row in catalog.DsExternalCatalog.Tables[Internal.StringTable.Get(195)].Rows)
            {
                long idLayer = Convert.ToInt64(row[Internal.StringTable.Get(715)]);

                // For example, mask 5 (1 + 4) skips enabled layers and drops the box branch, but
                // the relation and active-record branches still apply.
                if ((mask & 1) == 1 && IsLayerEnabled(idLayer)) continue;
                if ((mask & 8) == 8 && !HaveSameSource(idCodelist, idLayer)) continue;

                // A direct relation always includes the layer, whatever bits 4 and 2 say.
                if (GetRelationIds(idLayer, idCodelist) != null)
                    answer.Add(idLayer);
                else if ((mask & 4) != 4 && IsCodelistLayer(idLayer) && tieneCaja)
                    answer.Add(idLayer);
                else if ((mask & 2) != 2)
                {
                    if (utils.IsActiveRecord(idLayer, catalog.DsExternalCatalog))
                        answer.Add(idLayer);
                }
            }
            return answer;
        }

        //----------------------------------------------------------------------------------
        private bool HaveSameSource(long idLayer1, long idLayer2)
        {
            // Both layers are looked up in the catalog, and their source ids are compared
            // numerically.
            long idSource1 = Convert.ToInt64(GetLayerInfoFromIdLayer(idLayer1)[Internal.StringTable.Get(14915)]);
            long idSource2 = Convert.ToInt64(GetLayerInfoFromIdLayer(idLayer2)[Internal.StringTable.Get(14915)]);
            return idSource1 == idSource2;
        }

        //----------------------------------------------------------------------------------
        public ArrayList getCodelistAndGeographicRelatedLayers(long idCodelist)
        {
            // Gives the same result as the masked overload with mask 0: no layer is skipped and
            // all three inclusion branches apply.
            ArrayList answer = new ArrayList();
            UtilidadesBD utils = new UtilidadesBD();
            bool tieneCaja = GetTableStructure(idCodelist).Columns.Contains(Internal.StringTable.Get(1733));

            foreach (DataRow row in catalog.DsExternalCatalog.Tables[Internal.StringTable.Get(195)].Rows)
            {
                long idLayer = Convert.ToInt64(row[Internal.StringTable.Get(715)]);

                if (GetRelationIds(idLayer, idCodelist) != null)
                {
                    answer.Add(idLayer);
                    continue;
                }

                if (IsCodelistLayer(idLayer) && tieneCaja)
                {
                    answer.Add(idLayer);
                    continue;
                }

                if (utils.IsActiveRecord(idLayer, catalog.DsExternalCatalog))
                    answer.Add(idLayer);
            }
            return answer;
        }

        //----------------------------------------------------------------------------------
        private string[] GetTableNamesByIds(long[] idLayers)
        {
            // Returns one name per id, in input order. Selecting [0] throws when an id has no
            // catalog row.
            string[] names = new string[idLayers.Length];
            int cont = 0;
            foreach (long idLayer in idLayers)
            {
                names[cont] = catalog.DsInternalCatalog.Tables[Internal.StringTable.Get(477)]
                    .Select(Internal.StringTable.Get(14934) + idLayer)[0][Internal.StringTable.Get(513)].ToString();
                cont++;
            }
            return names;
        }

        //----------------------------------------------------------------------------------
        private long[] GetRelationIds(long idLayer, long idCodelist)
        {
            long idPrimero, idSegundo;

            // A layer related to itself is looked up in a different internal table from the pair
            // relation table used below.
            if (idLayer == idCodelist)
            {
                DataRow[] rows = catalog.DsInternalCatalog.Tables[Internal.StringTable.Get(404)].Select(Internal.StringTable.Get(14949) + idLayer);
                // No self-relation row means no relation, so the caller gets null.
                if (rows.Length <= 0) return null;

                idPrimero = Convert.ToInt64(rows[0][Internal.StringTable.Get(14972)].ToString());
                if (rows[0][Internal.StringTable.Get(14999)] != DBNull.Value)
                    idSegundo = Convert.ToInt64(rows[0][Internal.StringTable.Get(14999)].ToString());
                else
                    idSegundo = 0;

                // The second id is returned only when it is present and non-zero; otherwise the
                // array holds one element.
                if (idSegundo != 0) return new long[] { idPrimero, idSegundo };
                return new long[] { idPrimero };
            }

            DataTable relaciones = catalog.DsInternalCatalog.Tables[Internal.StringTable.Get(651)];
            // The filter combines both ids, so only a row linking this layer to this codelist
            // matches.
            DataRow[] found = relaciones.Select(Internal.StringTable.Get(692) + idLayer + Internal.StringTable.Get(15036) + idCodelist);
            if (found.Length <= 0) return null;

            idPrimero = Convert.ToInt64(found[0][Internal.StringTable.Get(15126)].ToString());
            if (found[0][Internal.StringTable.Get(15145)] != DBNull.Value)
                idSegundo = Convert.ToInt64(found[0][Internal.StringTable.Get(15145)].ToString());
            else
                idSegundo = 0;

            // Same one-or-two-element rule as the self-relation case.
            if (idSegundo != 0) return new long[] { idPrimero, idSegundo };
            return new long[] { idPrimero };
        }

        //----------------------------------------------------------------------------------
        private bool IsCodelistLayer(long idLayer)
        {
            // The layer counts as a codelist when its type equals any of the three accepted
            // values.
            string tipo = GetLayerInfoFromIdLayer(idLayer)[Internal.StringTable.Get(11550)].ToString();
            if (tipo == FactoryConstants.VI_T_VALUE || tipo == ModeUpdateLayer.DMOD || tipo == Internal.StringTable.Get(15182))
                return true;
            return false;
        }

        //----------------------------------------------------------------------------------
        private void ResolveRelatedRow(long idCodelist, long oid, long layer, out string[] idColumns, out object[] attributes, out int[] lstBoxes)
        {
            // The out parameters are set first so every early return leaves them defined; lstBoxes
            // stays null unless a box is found.
            lstBoxes = null;
            idColumns = null;
            attributes = null;

            // The relation between the layers is tried first, and when it yields columns no box
            // lookup is done.
            RelationUtils.GetRelationBetweenLayers(this, idCodelist, layer, new long[] { oid }, out idColumns, out attributes);
            if (idColumns != null) return;

            // Without a relation, the codelist row is fetched by oid at the current time.
            DataTable table = DataByOid(idCodelist, new long[] { oid }, DateTime.Now);
            DataRow row = null;
            idColumns = null;
            attributes = null;

            if (table.Rows.Count > 0)
                row = table.Rows[0];
            else
            {
                // When no row comes back by oid, all current rows of the codelist are filtered by
                // oid instead.
                DataRow[] rows = DataByAttributes(new long[] { idCodelist }, DateTime.Now).Tables[0]
                    .Select(string.Format(Internal.StringTable.Get(15185), oid));
                if (rows.Length > 0) row = rows[0];
            }

            // A box is produced only when the row exists, has box columns and the target layer is
            // a codelist layer.
            if (row == null) return;
            if (!row.Table.Columns.Contains(Internal.StringTable.Get(1733))) return;
            if (!IsCodelistLayer(layer)) return;

            // The four integers are read in column order and later passed in that same order to
            // the XBox constructor.
            lstBoxes = new int[]
            {
                Convert.ToInt32(row[Internal.StringTable.Get(1733)]),
                Convert.ToInt32(row[Internal.StringTable.Get(1744)]),
                Convert.ToInt32(row[Internal.StringTable.Get(1755)]),
                Convert.ToInt32(row[Internal.StringTable.Get(1766)])
            };
        }

        //----------------------------------------------------------------------------------
        private void InvokeCallbackOnce(object state, DataRow row)
        {
            // state must be an object[] packed as callback, capture table, layer id and user
            // state, in that order.
            object[] args = (object[])state;
            DataCallBack callback = (DataCallBack)args[0];
            Hashtable tableCaptured = (Hashtable)args[1];
            long idLayer = (long)args[2];
            object userState = args[3];

            // The key joins the layer id and the row key, so the same row of two different layers
            // counts twice.
            string key = string.Concat(idLayer, Internal.StringTable.Get(1648), row[Internal.StringTable.Get(1827)].ToString());
            if (tableCaptured.ContainsKey(key)) return;

            // The key is recorded before the callback runs, so a row is never delivered twice
            // through the same table, even if the callback throws.
            tableCaptured.Add(key, null);
            callback(userState, row);
        }

        public DataSet GetCodelistVersion(long[] idLayers)
        {
            // 1º Comprobar si los layers están en el catálogo distribuido
            if (catalog.AnyExistsInDistribution(idLayers))
            {
                // Distributed layers are expanded into their local ids, and the method then runs
                // again on those ids.
                long[] notInDistributedCatalog = catalog.ExpandIds(idLayers);

                // 2º Recursividad con los layers obtenidos
                DataSet dsAux = GetCodelistVersion(notInDistributedCatalog);

                // 3º Almacenar el resultado en una hash table. No podría usarse el merge, porque los datos 
                //   de cada proxy no están normalizados 
                Hashtable htbAux = new Hashtable();
                // The update counts are summed per resolved id. For example, two rows with 3 and 4
                // updates that resolve to the same id give one entry with 7.
                for (int r = 0; r < dsAux.Tables[TablesName.CodelistVersion].Rows.Count; r++)
                {
                    long idLayerCodelist = Convert.ToInt64(dsAux.Tables[TablesName.CodelistVersion].Rows[r][CodelistVersionColumnNames.id_layer]);
                    long numUpdates = Convert.ToInt64(dsAux.Tables[TablesName.CodelistVersion].Rows[r][CodelistVersionColumnNames.num_updates]);
                    long idSource = catalog.ResolveDistributedId(idLayerCodelist);

                    if (htbAux.ContainsKey(idSource))
                    {
                        // Si la proxy ya tenia en la colección, se suma el número de actualizaciones
                        long actValue = Convert.ToInt64(htbAux[idSource]);
                        actValue += numUpdates;
                        htbAux[idSource] = actValue;
                    }
                    else
                        // No se aceptaban valores duplicados en la Hash
                        htbAux.Add(idSource, numUpdates);
                }

                // 4º Obtener los datos de estructura del dataset
                DataSet dsEnd = new DataSet();
                dsEnd.Tables.Add(UtilidadesBD.DameEstructutaCodelistVersion());
                foreach (long idSource in htbAux.Keys)
                {
                    // Each row is built as id then total, which relies on the column order of the
                    // codelist version structure. Hashtable key order is not fixed, so the row
                    // order is not defined.
                    dsEnd.Tables[0].Rows.Add(new object[] { idSource, Convert.ToInt64(htbAux[idSource]) });
                }

                return dsEnd;
            }
            else
            {

                // 1º Agrupamos los layers por el ProxyServer que los gestiona
                Hashtable htbProxy = new Hashtable();
                // The layers are grouped by the IdUbicacion of their proxy, so each proxy is
                // called once with all of its layers.
                for (int i = 0; i < idLayers.Length; i++)
                {
                    long idLayerAux = idLayers[i];

                    // Obtenemos el ProxyServer que contiene el idLayer que nos han pasado
                    ProxyServer pRecuperado = GetOnLineIfpossibleProxyServerFromIdLayer(idLayerAux);
                    // A layer with no proxy aborts the whole call; no partial result is returned.
                    if (pRecuperado == null)
                        throw new Exception(Translator.T("Error en GetVersiones_V3. No se encuentra el proxy que gestiona el idLayer" + idLayerAux.ToString()));

                    ServerSlot arrAux;
                    if (htbProxy.ContainsKey(pRecuperado.IdUbicacion))
                    {
                        arrAux = (ServerSlot)htbProxy[pRecuperado.IdUbicacion];
                    }
                    else
                    {
                        // Crear el valor
                        arrAux = new ServerSlot(pRecuperado.IdUbicacion);
                        // The slot keeps the first proxy found for that IdUbicacion, and later
                        // layers only add their ids.
                        arrAux.Proxy = pRecuperado;
                        htbProxy.Add(pRecuperado.IdUbicacion, arrAux);
                    }

                    // Hay que agregar un Id
                    arrAux.Items.Add(idLayerAux);
                }

                // Recorremos la hashtable y hacemos la llamadas a métodos
                long[] arrIds = new long[htbProxy.Keys.Count];
                htbProxy.Keys.CopyTo(arrIds, 0);
                DataSet answer = new DataSet();
                answer.Tables.Add(UtilidadesBD.DameEstructutaCodelistVersion());

                for (int i = 0; i < arrIds.Length; i++)
                {
                    ServerSlot arrAux = ((ServerSlot)htbProxy[arrIds[i]]);
                    long[] idCapasAux = new long[arrAux.Items.Count];
                    arrAux.Items.CopyTo(idCapasAux, 0);
                    // One request per proxy, and the per-proxy results are merged into the shared
                    // result set.
                    DataSet dsAux2 = arrAux.Proxy.GetCodelistVersion(idCapasAux);
                    answer.Merge(dsAux2);
                }

                return answer;
            }
        }
        #endregion

        #region MÉTODOS REDEFINIDOS DE ISecurityManagerDataDispatcher -------------------------


        public System.Data.IDataReader DataReaderDataByCodelist(long idCodelist, object codelistOid, long layer, DateTime Date)
        {
            // Distributed codelists or layers are rejected before any work is done.
            if (this.catalog.ExistsInDistribution(idCodelist) || this.catalog.AnyExistsInDistribution(new long[] { layer }))
                throw new Exception("USR_CUSTOM_MSG_NOT_SUPPORTED_LAYERS_WITH_JOIN_MODE (Fmod 4.0.37900)");

            IDataReader ans = null;
            DataTable merged = null;
            UtilidadesBD utils = new UtilidadesBD();

            // A null oid returns null instead of an empty reader.
            if (codelistOid == null)
                return null;

            long[] arrOids;
            // An Int32 or Int64 becomes a one-element array. Any other type goes through 'as
            // long[]', which gives null for anything that is not a long[].
            if (Type.GetTypeCode(codelistOid.GetType()) == TypeCode.Int32)
                arrOids = new long[] { Convert.ToInt64(codelistOid) };
            else if (Type.GetTypeCode(codelistOid.GetType()) == TypeCode.Int64)
                arrOids = new long[] { Convert.ToInt64(codelistOid) };
            else
                arrOids = codelistOid as long[];

            arrOids = catalog.GetLocalIds(arrOids);

            // A null local-id array means the ids could not be resolved, and it is reported as an
            // error.
            if (arrOids == null)
                throw new Exception(Translator.T("USR_DATA_DISPATCHER_ERROR_NO_LAYER_FOUND_IN_CATALOG"));

            foreach (long singleOid in arrOids)
            {
                string[] idColumns = null;
                object[] attributes = null;
                int[] lstBoxes;
                string[] realAttributes = null;
                // Each oid is resolved separately, so one oid can use the relation path while
                // another uses the box path.
                ResolveRelatedRow(idCodelist, singleOid, layer, out idColumns, out attributes, out lstBoxes);

                if (idColumns != null)
                {
                    ArrayList arrCodelistAttribVal = (ArrayList)attributes[0];
                    ArrayList arrGeographicTableAttribVal = null;
                    if (attributes.Length == 2)
                        arrGeographicTableAttribVal = (ArrayList)attributes[1];

                    // Sized to idColumns, but only positions 0 and 1 are filled. The codelist and
                    // geographic value lists are read in parallel by index i.
                    realAttributes = new string[idColumns.Length];
                    for (int i = 0; i < arrCodelistAttribVal.Count; i++)
                    {
                        realAttributes[0] = (string)arrCodelistAttribVal[i];
                        if (arrGeographicTableAttribVal != null)
                            realAttributes[1] = (string)arrGeographicTableAttribVal[i];

                        // One reader is requested per related value, and all their rows are
                        // appended to the same merged table.
                        AppendReader(ref merged, DataReaderDataByAttributes(layer, idColumns, realAttributes, Date, string.Empty, string.Empty));
                    }
                }
                else if (utils.IsActiveRecord(layer, catalog.DsInternalCatalog))
                {
                    // Reached only when no relation was found, so idColumns and realAttributes are
                    // both null here.
                    AppendReader(ref merged, DataReaderDataByAttributes(layer, idColumns, realAttributes, Date, string.Empty, string.Empty));
                }
                else if (lstBoxes != null)
                {
                    // The box comes from ResolveRelatedRow in the order of its four box columns.
                    XBox box = new XBox(lstBoxes[0], lstBoxes[1], lstBoxes[2], lstBoxes[3]);
                    AppendReader(ref merged, DataReaderData(layer, box, Date, string.Empty));
                }
            }
            // When no reader produced rows or a table, the result is null.
            if (merged != null)
                ans = merged.CreateDataReader();
            return ans;
        }

        private static void AppendReader(ref DataTable merged, IDataReader reader)
        {
            // A null reader is ignored, so merged stays null when every reader is null.
            if (reader == null) return;
            using (reader)
            {
                // The table is created lazily. Load takes its schema from the first reader, and
                // later readers can add columns.
                if (merged == null) merged = new DataTable();
                merged.Load(reader);
            }
        }
        #endregion
    }
}
