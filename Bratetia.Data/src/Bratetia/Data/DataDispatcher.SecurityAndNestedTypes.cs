/*
 * Builds data dispatchers from configuration presets, gates mass deletions across layers that
 * share a location, answers permission queries, and applies security columns to layer tables and
 * rows. Permission checks pass through an optional security manager and through every ASPX proxy
 * server in the configuration, and each security manager call is wrapped in Open/Close. The nested
 * Catalog merges several catalog DataSets into an internal and an external catalog. While merging
 * it remaps layer ids through ResolveMergedId and, when a distributed catalog has DATABASES rows,
 * tags image rows with a distributed scope id. Helper types wrap spatial areas for indexing and
 * carry close-file requests.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data;
using System.Net;

using Bratetia.Globalization;
using Bratetia.Geometry;

using Bratetia.Data;

namespace Bratetia.Data
{
    public partial class DataDispatcher : ISecurityManagerDataDispatcher, IDisposable
    {
		/// <summary>
		/// Static factory whose every method asks DataConfiguration.DataConfiguratorFactory for a
		/// configuration and wraps it in a new DataDispatcher, with no validation of its own.
		/// </summary>
		public static class DataDispatcherFactory
		{
			public static DataDispatcher SqlServer(string server, string dbName)
			{
				DataConfiguration dataConfiguration = DataConfiguration.DataConfiguratorFactory.SqlServer(server, dbName);
				return new DataDispatcher(dataConfiguration);
			}

			/// <summary>
			/// Same as the two-argument SqlServer overload but also passes an explicit user name
			/// and password to the configuration factory.
			/// </summary>
			public static DataDispatcher SqlServer(string server, string dbName, string userName, string usrPassword)
			{
				DataConfiguration dataConfiguration = DataConfiguration.DataConfiguratorFactory.SqlServer(server, dbName, userName, usrPassword);
				return new DataDispatcher(dataConfiguration);
			}

			/// <summary>
			/// The optional authenticationFunction defaults to null and is passed on unchanged,
			/// together with the url, timeout and keep-alive flag.
			/// </summary>
			public static DataDispatcher AspDataDispatcher(string url, int timeout, bool keepAlive, Func<NetworkCredential> authenticationFunction = null)
			{
				DataConfiguration dataConfiguration = DataConfiguration.DataConfiguratorFactory.AspDataDispatcher(url, timeout, keepAlive, authenticationFunction);
				return new DataDispatcher(dataConfiguration);
			}

			public static DataDispatcher Cache(string[] directories)
			{
				DataConfiguration dataConfiguration = DataConfiguration.DataConfiguratorFactory.Cache(directories);
				return new DataDispatcher(dataConfiguration);
			}

			public static DataDispatcher CacheSQLiteOGC(string file)
			{
				DataConfiguration dataConfiguration = DataConfiguration.DataConfiguratorFactory.CacheSQLiteOGC(file);
				return new DataDispatcher(dataConfiguration);
			}
		}

		private partial class CatalogTableEntry
		{
			private DataTable table;
			private Hashtable lookup;
			private Indexer spatialIndex;
			private string label;

			/// <summary>
			/// Keeps a reference to the given DataTable; the label stays null until the Label
			/// setter is called.
			/// </summary>
			public CatalogTableEntry(DataTable dt)
			{
				this.table = dt;
			}

			public string Label
			{
				get
				{
					return this.label;
				}
				set
				{
					this.label = value;
				}
			}
		}

        /// <summary>
        /// Checks every target layer before deleting anything, so a layer that fails the check
        /// stops the call before any delete happens. For example, with the origin on location 2 and
        /// layers {5, 7}, where 5 is on location 2 and 7 on location 3, the call throws at layer 7
        /// and deletes nothing.
        /// </summary>
        public void MasiveDeleteByGeographicCodelist(int key, long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
        {
            ProxyServer psDeOrigen = null;
            ProxyServer ps = null;

            // Any key other than this constant makes the call return silently, without an
            // exception and without touching data.
            if (key != 951753)
                return;

            //Localizamos la capa de origen para obtener el proxyserver.
            psDeOrigen = GetOnLineIfpossibleProxyServerFromIdLayer(idGeographicCodelist);
            // The origin layer must resolve to a proxy server, or the call throws with the
            // translated "not found" message.
            if (psDeOrigen == null)
                throw new Exception(string.Format(Translator.T("Layer {0} not found"), idGeographicCodelist));

            ps = null;
            //Localizamos proxyserver y los comparamos con la localizacion de origen el proxiserver de origen
            for (int i = 0; i < layers.Length; i++)
            {
                // A layer whose proxy server is null, or whose server has a different IdUbicacion
                // from the origin's, falls through to the throw below.
                ps = GetOnLineIfpossibleProxyServerFromIdLayer(layers[i]);
                if (ps != null)
                    if (ps.IdUbicacion == psDeOrigen.IdUbicacion)
                        continue;
                
                throw new Exception(string.Format(Translator.T("The layer {0} is not on the same location that the origin layer"), layers[i].ToString()));
            }

            // The whole layer array is handed to the origin's proxy server, which carries out the
            // delete for all layers at once.
            psDeOrigen.MasiveDeleteByGeographicCodelist(layers, idGeographicCodelist, oidGeographicCodelist);
        }

        /// <summary>
        /// Groups items under one location id and its proxy server; Items is an untyped ArrayList,
        /// so callers cast its elements themselves.
        /// </summary>
        private class ProxyGroup
        {
            public long Id;
            public ProxyServer Server;
            public ArrayList Items = new ArrayList();
            public ProxyGroup() { }
            public ProxyGroup(long idUbication)
            {
                this.Id = idUbication;
            }
        }

        #region methods of SecurityManager

        /// <summary>
        /// True only when a security manager has been set; the permission methods below fall back
        /// to defaults when it is null.
        /// </summary>
        public bool SecurityManagerAvailable
        {
            get
            {
                if (securityManager == null)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// With no security manager, write permission is granted. Otherwise the manager is opened
        /// for this single query, and the finally block closes it even when the query throws.
        /// </summary>
        public bool GetPermissionWrite(string obj, string[] scopeType, int[] scopeValues)
        {
            bool write = false;
            if (securityManager == null)
                return true;

            securityManager.Open();
            try
            {
                write = securityManager.GetPermissionWrite(obj, scopeType, scopeValues);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                securityManager.Close();
            }
            return write;
        }

        /// <summary>
        /// Starts at 63 and ANDs in each mask, so bits can only be cleared, never added. For
        /// example, if an ASPX server returns 47 and the local manager returns 30, the result is
        /// 63&amp;47=47, then 47&amp;30=14.
        /// </summary>
        public int GetPermissionMask(string objType, string obj, string[] scopeType, int[] scopeValues, int defaultLocalSMValue, int defaultRemoteSMValue)
        {
            int permissions = 63;
            int permissionsRemote = 0;

            foreach (ProxyServer ps in this.configuration.ServerList)
            {
                // Only servers whose Category is exactly "ASPX" are consulted, and each of them is
                // cast to AccesoASPX. Other server types do not affect the mask.
                if (ps.Category == "ASPX")
                {
                    permissionsRemote = ((AccesoASPX)(ps)).GetPermissionMask(objType, obj, scopeType, scopeValues, defaultRemoteSMValue);
					// A remote result of -1 is replaced by defaultRemoteSMValue before being ANDed
					// in.
					if (permissionsRemote == -1)
						permissionsRemote = defaultRemoteSMValue;
					permissions = permissions & permissionsRemote;
                }
            }

            if (securityManager != null)
            {
                securityManager.Open();
                try
                {
                    // An empty objType selects the security manager overload that takes no object
                    // type.
                    if (objType == "")
                        permissions = permissions & securityManager.GetPermission(obj, scopeType, scopeValues);
                    else
                        permissions = permissions & securityManager.GetPermission(objType, obj, scopeType, scopeValues);
                }
                catch (Exception ex)
                {
                    // Failures are passed to ErrorLogin and then rethrown, and the finally block
                    // still closes the manager.
                    ErrorLogin(ex);
                    throw;
                }
                finally
                {
                    securityManager.Close();
                }
            }
            else
                permissions = permissions & defaultLocalSMValue;

            return permissions;
        }

        /// <summary>
        /// Uses the same default for both the remote and the local fallback.
        /// </summary>
        public int GetPermissionMask(string objType, string obj, string[] scopeType, int[] scopeValues, int defaultSMValue)
        {
            return GetPermissionMask(objType, obj, scopeType, scopeValues, defaultSMValue, defaultSMValue);
        }

        /// <summary>
        /// Does nothing when security is disabled; otherwise each table in the DataSet goes through
        /// SetSecurityOnTable.
        /// </summary>
        private void SetSecurityOnTables(DataSet DS)
        {
            int i;

            if (!securityEnabled)
                return;

            for (i = 0; i < DS.Tables.Count; i++)
            {
                SetSecurityOnTable(DS.Tables[i]);
            }
        }

        /// <summary>
        /// The table name must parse as a long layer id, or long.Parse throws. The first server for
        /// that layer that is not a cache becomes the main server; if every server is a cache, the
        /// table is left untouched.
        /// </summary>
        private void SetSecurityOnTable(DataTable dt)
        {
            int i;

            if (!securityEnabled)
                return;

            long idLayer = long.Parse(dt.TableName);

            ProxyServer[] hashPS = GetServersForLayer(idLayer);

            ProxyServer psMain = null;
            for (i = 0; i < hashPS.Length; i++)
                if (hashPS[i].isCache != true)
                {
                    psMain = hashPS[i];
                    break;
                }

            if (psMain != null)
            {
                bool noSecurity = false;
                // A table is reprocessed in full when the security column is missing. It is also
                // reprocessed in full when even one row holds DBNull in that column.
                if (dt.Columns[Internal.StringTable.GetString(2207)] == null) //Si viene sin columna de seguridad
                {
                    UtilidadesBD.AddDefaultColumn(dt, 63);
                    noSecurity = true;
                }
                else
                    //Si hay una columna de seguridad pero no hay valor en todas
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i][Internal.StringTable.GetString(2207)] == DBNull.Value)
                        {
                            noSecurity = true;
                            break;
                        }
                    }

                if (noSecurity)
                {
                    UtilidadesBD.AddDefaultColumn(dt, 63);
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each row is passed to the main server's SetSecurity together with the
                        // layer id parsed from the table name.
                        psMain.SetSecurity(dt.Rows[i], idLayer);
                    }
                }
            }
        }

        /// <summary>
        /// Per-row counterpart of SetSecurityOnTable. The row's table name must parse as a layer
        /// id, and SetSecurity runs whenever a non-cache server exists, with no check of the
        /// security column.
        /// </summary>
        private void SetSecurityOnRow(DataRow dr)
        {
            int i;

            if (!securityEnabled)
                return;

            long idLayer = long.Parse(dr.Table.TableName);
            ProxyServer[] hashPS = GetServersForLayer(idLayer);

            ProxyServer psMain = null;
            for (i = 0; i < hashPS.Length; i++)
                if (hashPS[i].isCache != true)
                {
                    psMain = hashPS[i];
                    break;
                }

            if (psMain != null)
            {
                psMain.SetSecurity(dr, idLayer);
            }
        }

        /// <summary>
        /// Without a security manager, returns an empty "SecurityObjects" table with three Int32
        /// columns. The manager path is meant to return rows with the same column names.
        /// </summary>
        public DataTable GetSecurityObjectsProperties()
        {
            DataTable dt = null;

            if (securityManager == null)
            {
                dt = new DataTable("SecurityObjects");
                DataColumn dc;
                dc = dt.Columns.Add("IDOBJECT", Type.GetType("System.Int32"));
                dc = dt.Columns.Add("IDUSUARIOALTA", Type.GetType("System.Int32"));
                dc = dt.Columns.Add("IDUSUARIOALTATABLA", Type.GetType("System.Int32"));
            }
            else
            {
                dt = securityManager.GetObjectsProperties();
                // Accepting changes first makes every row Unchanged, so Delete below only marks
                // rows as Deleted. The second AcceptChanges then removes them all.
                dt.AcceptChanges();

                // The loop runs backwards so that marking rows does not disturb the indexes still
                // to be visited.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    string ObjectType = dt.Rows[i]["IDUSUARIOALTATABLA"].ToString().Trim();
                    // Rows whose trimmed IDUSUARIOALTATABLA value starts with "@" are dropped from
                    // the returned table.
                    if (ObjectType.Substring(0, 1) == "@")
                        dt.Rows[i].Delete();
                }

                dt.AcceptChanges();
            }
            return dt;
        }

        /// <summary>
        /// Does nothing for a null DataSet or one without tables. Otherwise the order is fixed: the
        /// security manager fills layer permissions for the DateTime dt, then SetSecurityOnTables
        /// fills any missing security values, then tables passing IsTableEnabled get a default
        /// column with value 0.
        /// </summary>
        private void LoadPermissionLayers(DataSet ds, DateTime dt)
        {
            int i;
            DataTable dt1;
            if (ds != null)
                if (ds.Tables.Count > 0)
                {
                    //primero llenamos la permissionmask de todas las tablas de layers
                    if (securityManager != null)
                    {
                        securityManager.Open();
                        try
                        {
                            securityManager.GetPermissionLayers(ds, dt);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogin(ex);
                            throw;
                        }
                        finally
                        {
                            securityManager.Close();
                        }
                    }

                    SetSecurityOnTables(ds);

                    for (i = 0; i < ds.Tables.Count; i++)
                    {
                        dt1 = ds.Tables[i];
                        if (IsTableEnabled(dt1))
                            UtilidadesBD.AddDefaultColumn(dt1, 0);
                    }
                }
        }

        /// <summary>
        /// The state must be an object[] holding the main object, a DataCallBack and a DateTime, in
        /// that order, or the casts throw. The callback receives the row only after the row
        /// permission and the row security have both been applied.
        /// </summary>
        private void InvokeRowCallback2(object state, DataRow dr)
        {
            object[] states = (object[])state;
            object objMain = states[0];
            DataCallBack del = (DataCallBack)states[1];
            DateTime dt = (DateTime)states[2];

            if (securityManager != null)
                securityManager.GetPermissionRow(dr, dt);
            SetSecurityOnRow(dr);
            del(objMain, dr);
        }

        /// <summary>
        /// Does nothing when no security manager is set.
        /// </summary>
        public void RenewUserCredential()
        {
            if (securityManager != null)
                securityManager.RenewUserCredential();
        }
        #endregion

		/// <summary>
		/// Pairs a GArea with a source id and exposes the area's bounds through IIndexable. The
		/// area cannot be replaced after construction, while Source stays writable.
		/// </summary>
		public class SourceContour : IIndexable
		{
			private GArea area;
			private long source;

			public SourceContour(GArea G, long Source)
			{
				this.area = G;
				this.source = Source;
			}

			public GArea gArea
			{
				get
				{
					return this.area;
				}
			}

			public long Source
			{
				get
				{
					return this.source;
				}
				set
				{
					this.source = value;
				}
			}
			#region IIndexable Miembros

			/// <summary>
			/// The bounds are read from the wrapped GArea on every call rather than stored, so they
			/// follow any change to that area.
			/// </summary>
			public double X1
			{
				get
				{
					return this.area.X1;
				}
			}

			public double X2
			{
				get
				{
					return this.area.X2;
				}
			}

			public double Y1
			{
				get
				{
					return this.area.Y1;
				}
			}

			public double Y2
			{
				get
				{
					return this.area.Y2;
				}
			}

			#endregion
		}

        /// <summary>
        /// Carries the layer and object ids of a close-file request; handled starts false and is
        /// set by whoever deals with the request.
        /// </summary>
        public class CloseFileRequestEventArgs
        {
            public long oid;
            public long idLayer;

            public bool handled;

            public CloseFileRequestEventArgs(long idLayer, long oid)
            {
                this.idLayer = idLayer;
                this.oid = oid;
            }
        }

        public partial class Catalog
        {
            const long idOffset = 10000000000000000L;

            /// <summary>
            /// Holds the merged internal catalog, which FusionarCatalogo assigns from its internal
            /// working copy.
            /// </summary>
            private DataSet fallbackLayerData = null;
            private DataSet externalCatalog = null;
            /// <summary>
            /// hasDistributedData is recomputed by each FusionarCatalogo call. distributedIdLayer
            /// and distributedColumnName keep their defaults until a "G" image row is merged in
            /// distributed mode.
            /// </summary>
            private DataSet distributedCatalog = null;
            private bool hasDistributedData = false;
            private long distributedIdLayer = -1;
            private string distributedColumnName = "";

            public Catalog()
            {

            }

            public long DistributedScopeIdLayer
            {
                get { return distributedIdLayer; }
            }

            public string DistributedScopeColumnName
            {
                get { return distributedColumnName; }
                set { distributedColumnName = value; }
            }

            public DataSet DsDistributed
            {
                get { return distributedCatalog; }
                // Stores a copy, so later changes to the caller's DataSet do not reach the
                // catalog. FusionarCatalogo, by contrast, stores its argument directly.
                set { distributedCatalog = value.Copy(); }
            }

            public DataSet DsInternalCatalog
            {
                get { return fallbackLayerData; }
                set
                {
                    // A null value clears the stored catalog; anything else is stored by
                    // reference.
                    if (value != null)
                        fallbackLayerData = value;
                    else
                        fallbackLayerData = null;
                }
            }

            public DataSet DsExternalCatalog
            {
                get { return externalCatalog; }
                set
                {
                    if (value != null)
                        externalCatalog = value;
                    else
                        externalCatalog = null;
                }
            }

            /// <summary>
            /// The order matters. Names are uppercased first, fresh empty catalogs are created, the
            /// distributed flag is set, IDSCOPEML is ensured, every input is merged into the
            /// internal copy, and then RemapLayerIds fills the external copy from it.
            /// </summary>
            public void FusionarCatalogo(DataSet[] dsCatalogs, DataSet dsDistr)
            {
                UppercaseNames(dsCatalogs);

                DataSet dsExternal = EmptyCatalogManager.GetEmptyCatalog();
                DataSet dsInternal = EmptyCatalogManager.GetEmptyCatalog();

            	distributedCatalog = dsDistr;
                // Distributed mode is on only when dsDistr is not null and contains a DATABASES
                // table with at least one row.
                if (distributedCatalog == null || distributedCatalog.Tables["DATABASES"] == null || distributedCatalog.Tables["DATABASES"].Rows.Count == 0)
                    hasDistributedData = false;
                else
                    hasDistributedData = true;

                EnsureDistributedColumn(dsInternal);
                EnsureDistributedColumn(dsExternal);

                // Every input catalog is merged into dsInternal; dsExternal stays empty until
                // RemapLayerIds copies rows into it.
                foreach (DataSet ds in dsCatalogs)
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, ds);

                ResetCatalogs(dsInternal, dsExternal);
                RemapLayerIds(dsInternal, dsExternal);

                // Both stored catalogs are replaced wholesale by the results of this merge.
                fallbackLayerData = dsInternal;
                externalCatalog = dsExternal;
            }

            /// <summary>
            /// Adds an Int64 IDSCOPEML column to IMAGENES if it is absent. The DataSet must already
            /// contain an IMAGENES table.
            /// </summary>
            private void EnsureDistributedColumn(DataSet ds)
            {
                if (!ds.Tables["IMAGENES"].Columns.Contains("IDSCOPEML"))
                    ds.Tables["IMAGENES"].Columns.Add("IDSCOPEML", Type.GetType("System.Int64"));
            }

            /// <summary>
            /// Renames tables and columns in the callers' own DataSets, so the change is visible
            /// outside the Catalog. The names then match the uppercase names used in the rest of
            /// the merge.
            /// </summary>
            private void UppercaseNames(DataSet[] catalogs)
            {
                foreach (DataSet ds in catalogs)
                    foreach (DataTable dt in ds.Tables)
                    {
                        dt.TableName = dt.TableName.ToUpper();
                        foreach (DataColumn dc in dt.Columns)
                            dc.ColumnName = dc.ColumnName.ToUpper();
                    }
            }

            private void ResetCatalogs(DataSet dsInternacl, DataSet dsExternal)
            {

            }

            /// <summary>
            /// For each layer row of the internal layer table, the layer id is resolved through
            /// ResolveMergedId. If the resolved id is not yet in the external LAYERS table, the
            /// layer's own rows and its dependent rows are copied across under the new id.
            /// </summary>
            private void RemapLayerIds(DataSet dsInternal, DataSet dsExternal)
            {
                long distributedId = GetDistributedId();

                //copiamos los registros de cada capa en el catálogo externo con su nuevo id
                foreach (DataRow dr in dsInternal.Tables[Internal.StringTable.GetString(2257)].Rows)
                {
                    long oldId = Convert.ToInt64(dr["IDLAYER"]);

                    long newId = ResolveMergedId(oldId);

                    // Checking for the new id first means that several internal rows mapping to
                    // the same id produce only one copy in the external catalog.
                    if (!ExistsInCatalog(newId, dsExternal))
                    {
                        RemapRowsByColumn(dsInternal, dsExternal, Internal.StringTable.GetString(2257), "IDLAYER", oldId, newId, distributedId);
                        RemapRowsWithParent(dsInternal, dsExternal, Internal.StringTable.GetString(20963), Internal.StringTable.GetString(20986), Internal.StringTable.GetString(21003), oldId, newId);
                        RemapRowsWithParent(dsInternal, dsExternal, Internal.StringTable.GetString(9731), Internal.StringTable.GetString(9772), Internal.StringTable.GetString(9789), oldId, newId);
                        RemapChildRows(dsInternal, dsExternal, Internal.StringTable.GetString(9541), Internal.StringTable.GetString(9564), Internal.StringTable.GetString(9583), oldId, newId,
                            Internal.StringTable.GetString(12362),
                            new string[] { Internal.StringTable.GetString(21044), Internal.StringTable.GetString(21079) },
                            new string[] { Internal.StringTable.GetString(21116), Internal.StringTable.GetString(21153) });
                        CopyRowsWithColumn(dsInternal, dsExternal, "TABLEMATCH", "IDLAYER", oldId, newId);
                        CopyChildRows(dsInternal, dsExternal, Internal.StringTable.GetString(21209), Internal.StringTable.GetString(21226), oldId, newId,
                            Internal.StringTable.GetString(6430),
                            new string[] { Internal.StringTable.GetString(21257) },
                            new string[] { Internal.StringTable.GetString(21288) });
                    }
                }

                // Runs after all layers have been copied: images first, then the permission rows
                // derived from the external LAYERS, then the two extra tables, which are merged
                // only in non-distributed mode.
                MergeTableWithColumn(dsInternal, dsExternal, distributedId);
                MapPermissionRows(dsInternal, dsExternal, distributedId);
                MergeIfNotDistributed(dsInternal, dsExternal, distributedId);
            }

            private void MergeIfNotDistributed(DataSet dsInternal, DataSet dsExternal, long distributedId)
            {
                if (!hasDistributedData)
                {
                    MergeExternalTable(dsInternal, dsExternal, distributedId);
                    MergeInternalTable(dsInternal, dsExternal, distributedId);
                }
            }

            private void MergeExternalTable(DataSet dsInternal, DataSet dsExternal, long distributedId)
            {
                Bratetia.Db_DataManager.Utils.Merge(dsExternal, dsInternal.Tables[Internal.StringTable.GetString(21311)]);
            }

            private void MergeInternalTable(DataSet dsInternal, DataSet dsExternal, long distributedId)
            {
                Bratetia.Db_DataManager.Utils.Merge(dsExternal, dsInternal.Tables[Internal.StringTable.GetString(21336)]);
            }

            /// <summary>
            /// Makes sure the external IMAGENES exists with an IDSCOPEML column, cloning the
            /// internal schema if needed. If neither catalog has IMAGENES, the method returns.
            /// Without distributed data, the internal table is merged as is.
            /// </summary>
            private void MergeTableWithColumn(DataSet dsInternal, DataSet dsExternal, long distributedId)
            {
                if (dsExternal.Tables["IMAGENES"] == null)
                {
                    if (dsInternal.Tables["IMAGENES"] == null)
                        return;
                    dsExternal.Tables.Add(dsInternal.Tables["IMAGENES"].Clone());
                }

                if (!dsExternal.Tables["IMAGENES"].Columns.Contains("IDSCOPEML"))
                {
                    DataColumn dc = dsExternal.Tables["IMAGENES"].Columns.Add("IDSCOPEML", Type.GetType("System.Int64"));
                }

                if (hasDistributedData)
                {
                    string[] parts;
                    foreach (DataRow dr in dsInternal.Tables["IMAGENES"].Rows)
                    {
                        // Only rows whose parameter name passes MergeableParameter, and that have
                        // no matching row in the external table yet, are copied.
                        if (MergeableParameter(dr[Internal.StringTable.GetString(21359)].ToString()))
                        {
                            if (dsExternal.Tables["IMAGENES"].Select(Internal.StringTable.GetString(21372) + dr[Internal.StringTable.GetString(21359)].ToString() + Internal.StringTable.GetString(2729)).Length == 0)
                            {
                                DataRow drNew = dsExternal.Tables["IMAGENES"].NewRow();
                                drNew[Internal.StringTable.GetString(21359)] = dr[Internal.StringTable.GetString(21359)];

                                // For "CIO" the value is a single layer id and is remapped through
                                // ResolveMergedId. For "G" the value must have exactly two
                                // ';'-separated parts, a layer id and a column name.
                                if (dr[Internal.StringTable.GetString(21359)].ToString().ToUpper() == "CIO")
                                {
                                    drNew[Internal.StringTable.GetString(13629)] = ResolveMergedId(Convert.ToInt64(dr[Internal.StringTable.GetString(13629)])).ToString();
                                }
                                else if (dr[Internal.StringTable.GetString(21359)].ToString().ToUpper() == "G")
                                {
                                    parts = dr[Internal.StringTable.GetString(13629)].ToString().Split(';');
                                    if (parts.Length != 2)
                                        throw new Exception(Internal.StringTable.GetString(21463) + dr[Internal.StringTable.GetString(13629)].ToString() + Internal.StringTable.GetString(21588));

                                    // For example, the value "12;NAME" sets distributedIdLayer to
                                    // ResolveMergedId(12) and distributedColumnName to "NAME". A
                                    // value such as "12" with only one part throws above.
                                    distributedIdLayer = ResolveMergedId(Convert.ToInt64(parts[0]));
                                    distributedColumnName = parts[1];
                                    drNew[Internal.StringTable.GetString(13629)] = distributedIdLayer.ToString() + Internal.StringTable.GetString(21707) + distributedColumnName;
                                }
                                else
                                {
                                    drNew[Internal.StringTable.GetString(13629)] = dr[Internal.StringTable.GetString(13629)];
                                }

                                // Every image row copied in distributed mode is tagged with the
                                // distributed id.
                                drNew["IDSCOPEML"] = distributedId;
                                dsExternal.Tables["IMAGENES"].Rows.Add(drNew);
                            }
                        }
                    }
                }
                else
                    Bratetia.Db_DataManager.Utils.Merge(dsExternal, dsInternal.Tables["IMAGENES"]);
            }

            /// <summary>
            /// Returns -1 when there is no distributed data; otherwise returns the first cell of
            /// the first row of a table in the distributed catalog.
            /// </summary>
            private long GetDistributedId()
            {
                long id = -1L;
                if (hasDistributedData)
                    id = Convert.ToInt64(distributedCatalog.Tables[Internal.StringTable.GetString(11292)].Rows[0][0]);
                return id;
            }

            /// <summary>
            /// For each external layer row, reads an id column and adds a row under that id to
            /// another external table when exactly one such row is not already there.
            /// </summary>
            private void MapPermissionRows(DataSet dsInternal, DataSet dsExternal, long distributedId)
            {
                foreach (DataRow dr in dsExternal.Tables["LAYERS"].Rows)
                {
                    long id = Convert.ToInt64(dr[Internal.StringTable.GetString(9522)]);
                    if (!ExistsRowWithId(dsExternal, id))
                        CopyRowWithIds(dsInternal, dsExternal, id, distributedId);
                }
            }

            /// <summary>
            /// Two cases. When the id equals distributedId, a new row is filled with fixed values.
            /// Otherwise the first matching internal row is copied, and so is its related row, but
            /// only when exactly one related row matches.
            /// </summary>
            private void CopyRowWithIds(DataSet dsInternal, DataSet dsExternal, long id, long distributedId)
            {
                DataRow drNew = dsExternal.Tables[Internal.StringTable.GetString(9437)].NewRow();

                if (id == distributedId)
                {
                    drNew[Internal.StringTable.GetString(8915)] = distributedId;
                    drNew[Internal.StringTable.GetString(11758)] = Internal.StringTable.GetString(21710);
                    drNew[Internal.StringTable.GetString(21747)] = Internal.StringTable.GetString(21710);
                    drNew[Internal.StringTable.GetString(21762)] = 1;
                }
                else
                {
                    DataRow[] drs = dsInternal.Tables[Internal.StringTable.GetString(9437)].Select(Internal.StringTable.GetString(21783) + id);
                    DataRow dr = drs[0];
                    drNew.ItemArray = dr.ItemArray;

                    DataRow[] drsRelated = dsInternal.Tables[Internal.StringTable.GetString(15693)].Select(Internal.StringTable.GetString(21810) + id);
                    if (drsRelated.Length == 1)
                    {
                        DataRow drRelatedNew = dsExternal.Tables[Internal.StringTable.GetString(15693)].NewRow();
                        drRelatedNew.ItemArray = drsRelated[0].ItemArray;
                        dsExternal.Tables[Internal.StringTable.GetString(15693)].Rows.Add(drRelatedNew);
                    }
                }

                dsExternal.Tables[Internal.StringTable.GetString(9437)].Rows.Add(drNew);
            }

            /// <summary>
            /// Counts as existing only when exactly one row matches, so two duplicate rows are
            /// reported as not existing.
            /// </summary>
            private bool ExistsRowWithId(DataSet ds, long id)
            {
                return ds.Tables[Internal.StringTable.GetString(9437)].Select(Internal.StringTable.GetString(21843) + id).Length == 1;
            }

            /// <summary>
            /// Copies every row of the named table by ItemArray into the table of the same name in
            /// the target; both DataSets must contain that table.
            /// </summary>
            private void CopyTableRows(DataSet dsFrom, DataSet dsTo, string table)
            {
                foreach (DataRow dr in dsFrom.Tables[table].Rows)
                {
                    DataRow drNew = dsTo.Tables[table].NewRow();
                    drNew.ItemArray = dr.ItemArray;
                    dsTo.Tables[table].Rows.Add(drNew);
                }
            }

            /// <summary>
            /// Rows are copied unchanged when the id stays the same, for example when 12 maps to
            /// 12. When the id changes, the key column is set to newId and another column to
            /// distributedId.
            /// </summary>
            private void RemapRowsByColumn(DataSet dsInternal, DataSet dsExternal, string table, string columnWhere, long oldId, long newId, long distributedId)
            {
                DataRow[] drs = dsInternal.Tables[table].Select(columnWhere + "=" + oldId);

                foreach (DataRow dr in drs)
                {
                    DataRow drNew = dsExternal.Tables[table].NewRow();
                    drNew.ItemArray = dr.ItemArray;
                    if (newId != oldId)
                    {
                        drNew[columnWhere] = newId;
                        drNew[Internal.StringTable.GetString(9522)] = distributedId;
                    }
                    dsExternal.Tables[table].Rows.Add(drNew);
                }
            }

            /// <summary>
            /// Unlike RemapRowsByColumn, this always writes newId into the key column, even when it
            /// equals oldId.
            /// </summary>
            private void CopyRowsWithColumn(DataSet dsInternal, DataSet dsExternal, string table, string columnWhere, long oldId, long newId)
            {
                DataRow[] drs = dsInternal.Tables[table].Select(columnWhere + "=" + oldId);

                foreach (DataRow dr in drs)
                {
                    DataRow drNew = dsExternal.Tables[table].NewRow();
                    drNew.ItemArray = dr.ItemArray;
                    drNew[columnWhere] = newId;
                    dsExternal.Tables[table].Rows.Add(drNew);
                }
            }

            /// <summary>
            /// The parent id is remapped through ResolveMergedId when present; a DBNull parent
            /// stays DBNull.
            /// </summary>
            private void RemapRowsWithParent(DataSet dsInternal, DataSet dsExternal, string table, string columnWhere, string columnParent, long oldId, long newId)
            {
                DataRow[] drs = dsInternal.Tables[table].Select(columnWhere + "=" + oldId);

                foreach (DataRow dr in drs)
                {
                    DataRow drNew = dsExternal.Tables[table].NewRow();
                    drNew.ItemArray = dr.ItemArray;
                    if (drNew[columnParent] != DBNull.Value)
                    {
                        long oldParentId = Convert.ToInt64(drNew[columnParent]);
                        long newParentId = ResolveMergedId(oldParentId);
                        drNew[columnWhere] = newId;
                        drNew[columnParent] = newParentId;
                    }
                    else
                    {
                        drNew[columnWhere] = newId;
                        drNew[columnParent] = DBNull.Value;
                    }
                    dsExternal.Tables[table].Rows.Add(drNew);
                }
            }

            /// <summary>
            /// Remaps the parent in the same way as RemapRowsWithParent. tablesChilds and
            /// columnsWhereChilds are parallel arrays. Child rows whose column equals this row's
            /// columnPkChilds value are copied unchanged before the row itself is added.
            /// </summary>
            private void RemapChildRows(DataSet dsInternal, DataSet dsExternal, string table, string columnWhere, string columnParent, long oldId, long newId,
                                string columnPkChilds, string[] tablesChilds, string[] columnsWhereChilds)
            {
                DataRow[] drs = dsInternal.Tables[table].Select(columnWhere + "=" + oldId);

                foreach (DataRow dr in drs)
                {
                    DataRow drNew = dsExternal.Tables[table].NewRow();
                    drNew.ItemArray = dr.ItemArray;
                    if (drNew[columnParent] != DBNull.Value)
                    {
                        long oldParentId = Convert.ToInt64(drNew[columnParent]);
                        long newParentId = ResolveMergedId(oldParentId);
                        drNew[columnWhere] = newId;
                        drNew[columnParent] = newParentId;
                    }
                    else
                    {
                        drNew[columnWhere] = newId;
                        drNew[columnParent] = DBNull.Value;
                    }

                    for (int i = 0; i < tablesChilds.Length; i++)
                        CopyRowsFromTable(dsInternal, dsExternal, Convert.ToInt64(drNew[columnPkChilds]), tablesChilds[i], columnsWhereChilds[i]);

                    dsExternal.Tables[table].Rows.Add(drNew);
                }
            }

            /// <summary>
            /// Variant without a parent column: each row is added under newId first, and its child
            /// rows are copied after it, keyed by the row's columnPkChilds value.
            /// </summary>
            private void CopyChildRows(DataSet dsInternal, DataSet dsExternal, string table, string columnWhere, long oldId, long newId,
                                string columnPkChilds, string[] tablesChilds, string[] columnsWhereChilds)
            {
                DataRow[] drs = dsInternal.Tables[table].Select(columnWhere + "=" + oldId);

                foreach (DataRow dr in drs)
                {
                    DataRow drNew = dsExternal.Tables[table].NewRow();
                    drNew.ItemArray = dr.ItemArray;
                    drNew[columnWhere] = newId;
                    dsExternal.Tables[table].Rows.Add(drNew);

                    for (int i = 0; i < tablesChilds.Length; i++)
                        CopyRowsFromTable(dsInternal, dsExternal, Convert.ToInt64(drNew[columnPkChilds]), tablesChilds[i], columnsWhereChilds[i]);
                }
            }

            /// <summary>
            /// Copies every row whose columnWhere equals idWith, with no values changed.
            /// </summary>
            private void CopyRowsFromTable(DataSet dsFrom, DataSet dsTo, long idWith, string table, string columnWhere)
            {
                DataRow[] drs = dsFrom.Tables[table].Select(columnWhere + "=" + idWith);

                foreach (DataRow dr in drs)
                {
                    DataRow drNew = dsTo.Tables[table].NewRow();
                    drNew.ItemArray = dr.ItemArray;
                    dsTo.Tables[table].Rows.Add(drNew);
                }
            }

            /// <summary>
            /// True only when exactly one external LAYERS row matches the id.
            /// </summary>
            private bool ExistsInCatalog(long id, DataSet ds)
            {
                return ds.Tables["LAYERS"].Select(Internal.StringTable.GetString(21875) + id).Length == 1;
            }

            /// <summary>
            /// A case-insensitive check against seven fixed codes. A null name throws on ToUpper,
            /// and the list is rebuilt on every call.
            /// </summary>
            public static bool MergeableParameter(string parametername)
            {
                List<string> list = new List<string>();
                list.Add("CIO");
                list.Add("CI");
                list.Add("IO");
                list.Add("I");
                list.Add("O");
                list.Add("W");
                list.Add("G");
                return list.Contains(parametername.ToUpper());
            }

            /// <summary>
            /// Trims external LAYERS columns unknown to the internal catalog, then adds default
            /// columns. It merges a fixed series of tables into dsInternal, each only when present,
            /// and finally makes sure every layer has a LASTGEOGRAPHICCODELIST row.
            /// </summary>
            internal static void MergeIntoTarget(ref DataSet dsInternal, DataSet dsExternal, string table, string fk)
            {
                UtilidadesBD ubd = new UtilidadesBD();

                // Walks from the last column down to index 1, so removals do not shift columns not
                // yet visited; column 0 is always kept.
                for (int i = dsExternal.Tables["LAYERS"].Columns.Count - 1; i > 0; i--)
                {
                    DataColumn dc = dsExternal.Tables["LAYERS"].Columns[i];
                    if (!dsInternal.Tables["LAYERS"].Columns.Contains(dc.ColumnName))
                        dsExternal.Tables["LAYERS"].Columns.Remove(dc.ColumnName);
                }              

                EmptyCatalogManager.AddColumnTable(dsExternal.Tables["LAYERS"], "waste", "System.Int16", null);
                EmptyCatalogManager.AddColumnTable(dsExternal.Tables["LAYERS"], "ggeo", "System.Int64", null);
                EmptyCatalogManager.AddColumnTable(dsExternal.Tables["LAYERS"], "HIGHSCALE", "System.Boolean", 2000, true);
                EmptyCatalogManager.AddColumnTable(dsExternal.Tables["LAYERS"], "LINEBYLINE", "System.Boolean", 0, null, true);
                EmptyCatalogManager.AddColumnTable(dsExternal.Tables["LAYERS"], "IDLAYERGEOCODELIST", "System.Int16", 0, 1, true);
                EmptyCatalogManager.AddColumnTable(dsExternal.Tables[Internal.StringTable.GetString(6561)], Internal.StringTable.GetString(22101), "System.Boolean", 0, false);

                if (dsExternal.Tables.Contains("USUARIOS_OBJETOS"))              
                    EmptyCatalogManager.AddColumnTable(dsExternal.Tables["USUARIOS_OBJETOS"], Internal.StringTable.GetString(13382), "System.Int64", null);

                EmptyCatalogManager.AddColumnTable(dsExternal.Tables[Internal.StringTable.GetString(651)], "Vigente", "System.Int32", null);

                Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(6561)]);
                Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables["LAYERS"]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(21311)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(21311)]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(21336)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(21336)]);

                if (dsExternal.Tables.Contains("IMAGENES"))
                {
                    DataTable dtAux = dsExternal.Tables["IMAGENES"];
                    if (!dtAux.Columns.Contains("IDSCOPEML"))
                        EmptyCatalogManager.AddColumnTable(dtAux, "IDSCOPEML", "System.Int64", 0, null, true);

                    for (int i = 0; i < dtAux.Rows.Count; i++)
                    {
                        // Empty IDSCOPEML values are filled from the first row of another external
                        // table, which must therefore have at least one row.
                        if (dtAux.Rows[i]["IDSCOPEML"] == DBNull.Value)
                            dtAux.Rows[i]["IDSCOPEML"] = long.Parse(dsExternal.Tables[Internal.StringTable.GetString(6561)].Rows[0][Internal.StringTable.GetString(8915)].ToString());
                    }

                    // Rows are reduced through UtilidadesBD.DistinctRows before merging, after
                    // IDSCOPEML has been filled in.
                    DataTable dtDistinct = ubd.DistinctRows(dsExternal.Tables["IMAGENES"], 2);

                    if (!dsInternal.Tables["IMAGENES"].Columns.Contains("IDSCOPEML"))
                    {
                        DataColumn dc = dsInternal.Tables["IMAGENES"].Columns.Add("IDSCOPEML", Type.GetType("System.Int64"));
                    }

                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dtDistinct);
                }

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(22165)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(22165)]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(477)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(477)]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(9635)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(9635)]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(22204)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(22204)]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(22241)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(22241)]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(404)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(404)]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(651)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(651)]);

                if (dsExternal.Tables.Contains("USUARIOS_OBJETOS"))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables["USUARIOS_OBJETOS"]);

                if (dsExternal.Tables.Contains(Internal.StringTable.GetString(6441)))
                    Bratetia.Db_DataManager.Utils.Merge(dsInternal, dsExternal.Tables[Internal.StringTable.GetString(6441)]);

                // Rows.Find needs a primary key on LASTGEOGRAPHICCODELIST. Layers that already
                // have an entry are skipped, and new rows get the layer id and the fk string.
                foreach (DataRow dr in dsInternal.Tables[Internal.StringTable.GetString(6561)].Rows)
                {
                    long tsIdLayer = long.Parse(dr[Internal.StringTable.GetString(8915)].ToString());
                    DataRow drLast = dsInternal.Tables["LASTGEOGRAPHICCODELIST"].Rows.Find(tsIdLayer);
                    if (drLast == null)
                    {
                        DataRow drNewLgc = dsInternal.Tables["LASTGEOGRAPHICCODELIST"].NewRow();
                        drNewLgc[Internal.StringTable.GetString(22307)] = tsIdLayer;
                        drNewLgc[Internal.StringTable.GetString(22332)] = fk;
                        dsInternal.Tables["LASTGEOGRAPHICCODELIST"].Rows.Add(drNewLgc);
                    }
                }
            }
        }
    }
}
