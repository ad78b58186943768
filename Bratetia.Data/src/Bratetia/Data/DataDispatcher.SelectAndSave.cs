/*
 * Reads layer rows by filter or by oid and saves DataSet changes, sending each layer to the proxy
 * server that holds it. On both paths, layers that the catalog marks as distributed are expanded
 * into their component layers. Reads recurse per component and merge the results. Saves go through
 * SaveSplitByLayer, which copies each table into its component aliases and then calls
 * SaveChangesCore again. Oid reads can be answered from a personal LRU cache, which each save
 * clears, and SaveChangesCore and VerifyConflict report failures as rows in an error table instead
 * of throwing.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Collections.Generic;
using System.Transactions;
using System.IO;
using System.Windows.Forms;
using System.Security.Principal;
using Bratetia.Globalization;
using Bratetia.Network;

using Bratetia.Preferences;
using NSpring.Logging;

namespace Bratetia.Data
{
	public partial class DataDispatcher : ISecurityManagerDataDispatcher, IDisposable
	{
		/// <summary>
		/// Returns the rows of one layer, filtered by the parallel keys and values arrays, limited
		/// to the given columns and read as of date. A distributed layer is answered by recursing
		/// into each component id from catalog.ExpandId and merging the results. Any other layer
		/// goes to its servers in turn until one returns a table.
		/// </summary>
		public DataTable DataBySelect(long layerAlias, string[] keys, string[] values, string columns, DateTime date)
		{
            if (catalog.ExistsInDistribution(layerAlias))
            {
                long[] componentesDistribuciones = catalog.ExpandId(layerAlias);
                DataSet dsRes = new DataSet();
                DataTable dtComponente = null;
                for (int i = 0; i < componentesDistribuciones.Length; i++)
                {
                    dtComponente = DataBySelect(componentesDistribuciones[i], keys, values, columns, date);
                    // A DataTable can belong to only one DataSet, so each component result is
                    // detached from its own DataSet before it is merged into dsRes.
                    if (dtComponente.DataSet != null)
                        dtComponente.DataSet.Tables.Remove(dtComponente);
                    dsRes.Merge(dtComponente);
                }
                // The catalog combines the merged component tables by group. The first table of
                // dsRes is then taken as the answer and detached, so the caller gets a table that
                // can be added to another DataSet.
                catalog.MergeTablesByGroup(dsRes);
                dtComponente = dsRes.Tables[0];
                dsRes.Tables.Remove(dtComponente);
                return dtComponente;
            }
            DataTable dtOut = null;
            // Servers are tried in the order GetServersForLayer returns them. The first non-null
            // table wins, and later servers are not asked.
            ProxyServer[] servers = GetServersForLayer(layerAlias);
            for (Int16 iServer = 0; iServer < servers.Length; iServer++)
            {
                dtOut = servers[iServer].GetLayerDataTable(layerAlias, keys, values, columns, date);
                if (dtOut != null)
                    break;
            }

			// The default column and the catalog id prefix are applied on this direct path. In the
			// distributed branch, component results get them inside their own recursive call.
			UtilidadesBD.AddDefaultColumn(dtOut, 1);
            catalog.PrefixTableIds(dtOut);
            return dtOut;
		}

		/// <summary>
		/// Turns a SortedList of column to value into the parallel keys and values arrays, in the
		/// list's sorted key order, with each value converted to text by ToString. Reads as of
		/// DateTime.Now.
		/// </summary>
		public DataTable DataBySelect(long idlayer, SortedList columnValue,string columns)
		{
			DateTime date = DateTime.Now;
			long[] layers = new long[1];
			layers[0]=idlayer;
			string[] keys = new string[columnValue.Count];
			string[] values = new string[columnValue.Count];
			int i=0;
			foreach(string key in columnValue.Keys) 
			{
				keys[i] = key; 
				values[i++] =columnValue[key].ToString();
			}
			return DataBySelect (layers[0], keys, values, columns,date);
		}

		/// <summary>
		/// Reads the rows with the given oids from each layer in layerAliasForExtracting and
		/// returns them in one DataSet. The thread id set on accessCheck is released in the finally
		/// block on every exit, including the early returns.
		/// </summary>
		public DataSet DataByOid(long[] layerAliasForExtracting, long[] oids, DateTime date)
		{
            try
            {
                accessCheck.SetThreadId();
                // With no oids there is nothing to fetch, so each layer contributes only its empty
                // table structure.
                if (oids == null || oids.Length == 0)
                {
                    DataSet dsOut = new DataSet();
                    foreach (long layerAlias in layerAliasForExtracting)
                    {
                        DataTable dtEstructura = GetTableStructure(layerAlias);
                        dsOut.Tables.Add(dtEstructura);
                    }

                    return (dsOut);
                }
                if (catalog.AnyExistsInDistribution(layerAliasForExtracting))
                {
                    // In the distributed case the layers are expanded, and GroupIdsByCodelist
                    // returns, for each net layer, an array of two ArrayLists: element 0 holds the
                    // layer ids and element 1 the oids to read. A group is skipped when either
                    // list is empty. Each remaining group is read by a recursive call, and its
                    // tables are merged into dsOut.
                    long[] netLayers = catalog.ExpandIds(layerAliasForExtracting);
                    Hashtable htGrupoOid = catalog.GroupIdsByCodelist(netLayers, oids);
                    DataSet dsOut = new DataSet();
                    foreach (int netLayer in htGrupoOid.Keys)
                    {
                        //Vemos si para la red tenemos oids y layers a partir de los cuales resolver la extracción
                        ArrayList[] datosOids = (ArrayList[])htGrupoOid[netLayer];
                        if (datosOids[0].Count != 0)
                        {
                            if (datosOids[1].Count != 0)
                            {

                                //obtengo un array con los layeralias y oids en base a los arraylist de esta red
                                long[] layers = new long[datosOids[0].Count];
                                for (Int32 iLayer = 0; iLayer < datosOids[0].Count; iLayer++)
                                {
                                    layers[iLayer] = Convert.ToInt64(datosOids[0][iLayer]);
                                }
                                long[] oidsTmp = new long[datosOids[1].Count];
                                for (Int32 iOid = 0; iOid < datosOids[1].Count; iOid++)
                                {
                                    oidsTmp[iOid] = Convert.ToInt64(datosOids[1][iOid]);
                                }
                                DataSet dsTmp = this.DataByOid(layers, oidsTmp, date);
                                DataDispatcher.MergeAllTables(dsOut, dsTmp);
                            }
                        }
                    }
                    catalog.MergeTablesByGroup(dsOut);
                    return (dsOut);
                }
                // The catalog converts the oids to local ids before they are sent to the servers.
                oids = catalog.GetLocalIds(oids);

                //Caso de extracción de varios layeralias y varios oids
                DataSet dsRes = new DataSet();
                for (Int32 iLayerAliasExtract = 0; iLayerAliasExtract < layerAliasForExtracting.Length; iLayerAliasExtract++)
                {
                    //1º Obtener la información de capas para la extracción
                    if (HasRequiredColumns(layerAliasForExtracting[iLayerAliasExtract]) == false)
                    {
                        // A layer without its required columns stops the whole read with a
                        // translated message that names the layer id.
                        throw new Exception(string.Format(Translator.T("No existe ninguna capa con la clave '{0}', en las preferencias"), layerAliasForExtracting[iLayerAliasExtract].ToString()));
                    }
                    ProxyServer[] myProxyServers = GetServersForLayer(layerAliasForExtracting[iLayerAliasExtract]);
                    // Only one server per layer is queried. A non-cache server is used and the
                    // loop stops. A cache server is used only when GetNumProxyServers reports
                    // exactly one server for the layer; otherwise it is skipped and the next
                    // server is tried.
                    for (int p_proxy = 0; p_proxy < myProxyServers.Length; p_proxy++)
                    {
                        if (myProxyServers[p_proxy].isCache)
                        {
                            int nServidores = GetNumProxyServers(layerAliasForExtracting[iLayerAliasExtract]);
                            if (nServidores != 1) continue;
                            DataTable dtaRes = QueryLayerFromProxy(myProxyServers[p_proxy], layerAliasForExtracting[iLayerAliasExtract], oids, date);
                            // The first result becomes dsRes's first table. Later layers are
                            // merged into dsRes, and tables with other names are added alongside
                            // it.
                            if (dsRes.Tables.Count > 0) dsRes.Merge(dtaRes);
                            else dsRes.Tables.Add(dtaRes);
                            break;
                        }
                        else
                        {
                            DataTable dtaRes = QueryLayerFromProxy(myProxyServers[p_proxy], layerAliasForExtracting[iLayerAliasExtract], oids, date);
                            if (dsRes.Tables.Count > 0) dsRes.Merge(dtaRes);
                            else dsRes.Tables.Add(dtaRes);
                            break;
                        }
                    }
                }
                // AcceptChanges marks every fetched row Unchanged, so rows that came in through
                // merges are not reported by later HasChanges or GetChanges calls. Permissions and
                // id prefixes are applied after that.
                dsRes.AcceptChanges();
                LoadPermissionLayers(dsRes, date);
                catalog.PrefixAllTables(dsRes);
                return dsRes;
            }
            finally
            {
                accessCheck.ReleaseThreadId();
            }
		}

		/// <summary>
		/// Single-layer overload. It returns the first table of the DataSet that is read, which is
		/// the layer's empty structure when there are no oids.
		/// </summary>
		public DataTable DataByOid(long idlayer, long[] oids, DateTime date)
		{
			long[] layers = new long[1];
			layers[0]=idlayer;
			DataSet ds =  DataByOid(layers,oids, date);
			return ds.Tables[0];
		}

		/// <summary>
		/// Reads the rows whose oids are listed in the oid column of dtOids. An empty dtOids yields
		/// only the layer's table structure.
		/// </summary>
		public DataTable DataByOid(long layer, DataTable dtOids, DateTime date)
		{
			if (dtOids.Rows.Count == 0)
			{
				return GetTableStructure (layer);
			}
			long[] oids = new long[dtOids.Rows.Count];
			for (int a = 0; a < dtOids.Rows.Count; a++)
			{			
				// A deleted row keeps its value only in the Original version, because reading
				// Current on a deleted row throws. This lets deleted rows supply oids alongside
				// added and changed rows.
				if (dtOids.Rows[a].RowState == DataRowState.Deleted)
				{
					oids[a] = System.Convert.ToInt64 (dtOids.Rows[a]["oid", DataRowVersion.Original]);
				}
				else
				{ 
					oids[a] = System.Convert.ToInt64(dtOids.Rows[a]["oid",DataRowVersion.Current]);
				}
			}
			return DataByOid (layer, oids,date);
		}		

		/// <summary>
		/// Returns one layer's rows for the oids from a single server. The personal cache is used
		/// only when all of these hold: it is configured and switched on, the layer allows it,
		/// IsLayerEnabled is false and IsLayerAvailable is true. In every other case the server is
		/// asked directly.
		/// </summary>
		private DataTable QueryLayerFromProxy(ProxyServer myProxyServer, long layer, long[] oids, DateTime date)
		{
			if (configuration.PathPersonalCache != null)
			{
				if (configuration.PathPersonalCache.UsePersonalCache == true && CanUsePersonalCacheForLayer(layer) == true)
				{
					if (IsLayerEnabled(layer) == false)
					{
						if (IsLayerAvailable(layer) == true)
						{
							return QueryWithPersonalCache(myProxyServer, layer, oids, date);
						}
					}
				}
			}
			// The table is detached from the server's DataSet so the caller can add it to its own
			// DataSet.
			DataSet dsAux = myProxyServer.GetDataSetByLayers(new long[] { layer }, oids, date);
			DataTable dtAux = dsAux.Tables[0];
			dsAux.Tables.Remove(dtAux);
			return dtAux;
		}

        /// <summary>
        /// Answers from the LRU cache where possible, keyed by Clave(layer, oid, date), and fetches
        /// all misses from the server in a single call. Each oid's rows are cached as a list of
        /// ItemArray object arrays, one per row.
        /// </summary>
        private DataTable QueryWithPersonalCache(ProxyServer myProxyServer, long layer, long[] oids, DateTime date)
		{
			// The result starts from the layer's empty structure, so cached object arrays can be
			// added as rows with matching columns. With no oids the empty table is returned.
			DataTable dtRes = GetTableStructure (layer);
			if (oids.Length == 0)
			{
				return dtRes;
			}
			//Obtengo la información de cache personal para ese idLayer y esos oids y esos from.
			ArrayList arrFadaltan = new ArrayList();
			for (int i = 0; i < oids.Length; i++)
			{
				Clave clave = new Clave(layer, oids[i], date);
				ArrayList arrRows = (ArrayList)LRU.Value(clave);
				// A null list is a miss. An empty list is a cached answer of no rows and adds
				// nothing.
				if (arrRows == null)
				{
					int a = arrFadaltan.Add(oids[i]);	
				}
				else
				{					
					for (int a = 0; a < arrRows.Count; a++)
					{
						DataRow aDataRow = dtRes.Rows.Add(((object[])arrRows[a]));
					}
				}
			}
			if (arrFadaltan.Count > 0)
			{
                DataSet dsAux = myProxyServer.GetDataSetByLayers(new long[] { layer }, (long[])arrFadaltan.ToArray(typeof(long)), date);
				DataTable dtAux = dsAux.Tables[0];
				Hashtable htAux = new Hashtable();
				foreach (DataRow row in dtAux.Rows)
				{
					// Each fetched oid is taken off the miss list; Remove drops one occurrence.
					// The oids that remain are those the server returned nothing for. The oid cell
					// must hold a boxed long for these casts to work.
					arrFadaltan.Remove((long)row["oid"]);
					Clave clave = new Clave(layer, (long)row["oid"], date);
					// Rows are grouped per key because one oid can return several rows.
					if (htAux.Contains(clave) == true)
					{
						((ArrayList)htAux[clave]).Add(row.ItemArray);
					}
					else
					{
						ArrayList arrAux = new ArrayList();
						arrAux.Add(row.ItemArray);
						htAux.Add(clave, arrAux);
					}			
				}
				// Example: for oids 1, 2 and 3 with only 1 cached, 2 and 3 are fetched. If the
				// server returns two rows for 2 and none for 3, the cache gets key 2 with two
				// arrays and key 3 with an empty list. On the next call 3 is then a hit that adds
				// no rows.
				for (int i = 0; i < arrFadaltan.Count; i++)
				{
					Clave clave = new Clave(layer, (long)arrFadaltan[i], date);
					htAux.Add(clave, new ArrayList());
				}
				//Guardar los datos en el cache personal
				Clave[] claves = new Clave[htAux.Count];
				ArrayList[] arrRows = new ArrayList[htAux.Count];				
				Int32 iPosHashTabla = 0;
				foreach (DictionaryEntry de in htAux)
				{
					claves[iPosHashTabla] = (Clave)de.Key;
					arrRows[iPosHashTabla] = (ArrayList)de.Value;
					iPosHashTabla++;
				}
				LRU.Add(claves, arrRows);
				// After the cache is updated, the fetched rows are merged from dtAux, not from the
				// cached lists.
				dtRes.Merge(dtAux);
			}
			return dtRes;
		}

        /// <summary>
        /// Scans the table that holds the layer's info row for the row whose idlayer matches, and
        /// reads its distributed byte. Returns true only when that byte is 0. If no row matches,
        /// the start value 255 is kept and the result is false.
        /// </summary>
        private bool IsLayerAvailable(long layer)
        {
            DataRow dr = GetLayerInfoFromIdLayer(layer);
            byte EsConfigurada = 255;
            for (int iLayer = 0; iLayer < dr.Table.Rows.Count; iLayer++)
            {
                if (dr.Table.Rows[iLayer]["idlayer"].ToString() == layer.ToString())
                {
                    EsConfigurada = (byte)dr.Table.Rows[iLayer]["distributed"];
                    break;
                }
            }
            if (EsConfigurada != (byte)0)
            {
                return false;
            }
            return true;
        }
		
		/// <summary>
		/// Asks each server whether the changed rows of ds conflict and gathers all the answers
		/// into one error table. Table names are parsed as layer ids, and tables are grouped by
		/// server location so each location is called once with all its tables. Cache servers are
		/// refused. Any exception is logged and returned as one error row instead of being thrown.
		/// </summary>
		public DataTable VerifyConflict (DataSet ds) 
		{
			int i;
			DataTable dt = UtilidadesBD.DameEstructutaTablaErrores();

            try
            {
			// With no pending changes, the empty error table is returned and no server is
			// contacted.
			if (! ds.HasChanges()) return dt;
			Hashtable htRecorrer = new Hashtable();
			DataSet dsChanges = ds.GetChanges();
			for(i=0; i < dsChanges.Tables.Count; i++)
			{
				long idLayer = long.Parse(dsChanges.Tables[i].TableName);				
				ProxyServer myProxyServer = GetOnLineIfpossibleProxyServerFromIdLayer(idLayer);
                // A layer with no reachable server aborts the check through the catch below.
                if (myProxyServer == null) throw (new Exception(Translator.T("Capa" + idLayer.ToString())));
				if (myProxyServer.isCache) 
				{
					throw (new Exception(Translator.T("Invalid operation with cache servers"))); 
				}
				ProxyGroup group;
				if (htRecorrer.ContainsKey(myProxyServer.IdUbicacion)) 
				{
					group = (ProxyGroup)htRecorrer[myProxyServer.IdUbicacion];
				}
				else 
				{
					group = new ProxyGroup(myProxyServer.IdUbicacion);
					group.Server = myProxyServer;
					htRecorrer.Add(myProxyServer.IdUbicacion, group);
				}
				group.Items.Add(dsChanges.Tables[i]);
			}
			IDictionaryEnumerator enumerator = htRecorrer.GetEnumerator();
			while (enumerator.MoveNext()) 
			{
				ProxyGroup group = (ProxyGroup)enumerator.Value;
				DataSet dsMove = new DataSet();
				for (i = 0; i < group.Items.Count; i++) 
				{
					DataTable dtRows = (DataTable)group.Items[i];
					// Each table is detached from dsChanges before the merge, because a DataTable
					// can belong to only one DataSet. ds itself is unaffected, since GetChanges
					// returned a copy.
					dtRows.DataSet.Tables.Remove(dtRows);	
					dsMove.Merge(dtRows);					
				}
				DataTable dtRes = group.Server.VerifyConflict(dsMove);
				for (i = 0; i < dtRes.Rows.Count; i++)
				{
					// Rows are copied by ItemArray, which relies on the server's result having the
					// same column layout as the error table.
					dt.Rows.Add(dtRes.Rows[i].ItemArray);
				}
			}			
			return dt;
            }
            catch (Exception h)
            {
                ErrorLogin(h);
                // Uses the same error-row shape that SaveChangesCore adds on failure, with the
                // exception message in the last cell.
                dt.Rows.Add(new object[] { -1, -1, 2, h.Message });
                return dt;
            }
		}

		/// <summary>
		/// The shorter MasiveImport overloads default actionType to 0, actionKey to empty and the
		/// temporality flag to false.
		/// </summary>
		public DataTable MasiveImport(int key, DataSet ds, DateTime date)
		{
            return this.MasiveImport(key, ds, date, 0, "", false);
		}

        public DataTable MasiveImport(int key, DataSet ds, DateTime date, bool romperTemporalidadEnMasiveImport)
        {
            return this.MasiveImport(key, ds, date, 0, "", romperTemporalidadEnMasiveImport);
        }

        public DataTable MasiveImport(int key, DataSet ds, DateTime date, short actionType, string actionKey)
        {
            return this.MasiveImport(key, ds, date, actionType, actionKey, false);
        }

		/// <summary>
		/// Bulk save. The key must equal the constant checked below, or the call throws before
		/// anything is saved. Runs SaveChangesCore in bulk mode, which skips row-relation
		/// validation. Passes the temporality flag both as romperTemporalidadEnUpdate and as
		/// dejarEditarRegAntiguos. Only the error table is returned.
		/// </summary>
		public DataTable MasiveImport(int key, DataSet ds, DateTime date, short actionType, string actionKey, bool romperTemporalidadEnMasiveImport)
		{
            if (key != 951753) throw new Exception("No explicit bulk process operation entered");
            DataSet dsOut = this.SaveChangesCore(ds, date, false, true, actionType, actionKey, romperTemporalidadEnMasiveImport, romperTemporalidadEnMasiveImport);
            return (dsOut.Tables[DataConfiguration.TABLA_ERRORS]);
		}


        /// <summary>
        /// Saves with the Upload action code and an empty action key.
        /// </summary>
        public DataSet Upload(DataSet ds, DateTime date)
        {
            return this.Upload(ds, date, (short)AD.ActionCodes.Upload, "");
        }

        /// <summary>
        /// Saves with useDataTableCrashedAsLog set, which also skips row-relation validation in
        /// SaveChangesCore. Returns the whole output DataSet, parameters table included.
        /// ActionNotSpecified is replaced by Upload.
        /// </summary>
        public DataSet Upload(DataSet ds, DateTime date, short actionType, string actionKey)
        {
            if (actionType == (short)AD.ActionCodes.ActionNotSpecified)
            {
                actionType = (short)AD.ActionCodes.Upload;
            }
            return this.SaveChangesCore(ds, date, true, false, actionType, actionKey, true, false);
        }


        /// <summary>
        /// Saves with the Upload action code and an empty action key.
        /// </summary>
        public DataSet DataSaveExtended(DataSet ds)
        {
            return this.DataSaveExtended(ds, (short)AD.ActionCodes.Upload, "");
        }

        /// <summary>
        /// Saves ds and returns the full output DataSet. If ds holds the CODELISTS table, named by
        /// its layer id, that table is taken out of ds and saved after the others by
        /// SaveAndMergeRows. Otherwise everything goes straight to SaveChangesCore.
        /// </summary>
        public DataSet DataSaveExtended(DataSet ds, short actionType, string actionKey)
        {
            long idCodelist = this.GetIdByTableName("CODELISTS", false);
            // A return of -2 is treated as a failed lookup and throws. A return of -1 is handled
            // like a DataSet without the CODELISTS table.
            if (idCodelist == -2)
            {
                throw (new Exception("Error al obtener el idLayer de CODELISTS. Error Interno."));
            }
            if (idCodelist == -1 || ds.Tables[idCodelist.ToString()] == null)
            {
                return this.SaveChangesCore(ds, DateTime.Now, false, false, actionType, actionKey, true, false);
            }
            else
            {
                DataTable dtCodelist = ds.Tables[idCodelist.ToString()];
                ds.Tables.Remove(dtCodelist);
                return this.SaveAndMergeRows(ds, dtCodelist, actionType, actionKey);
            }
		}

		/// <summary>
		/// Saves the other tables first, then records the oids they produced in each CODELISTS
		/// row's info blob before saving the codelist table. The blob is an Int32 count followed by
		/// that many pairs of an Int64 oid and an Int32 layer id. Returns the first save's output
		/// unless the codelist save reports errors.
		/// </summary>
		private DataSet SaveAndMergeRows(DataSet ds, DataTable dtCodelists, short actionType, string actionKey)
		{
			DataSet dsSaved = this.SaveChangesCore(ds, DateTime.Now, false, false, actionType, actionKey, true, false);
			// Nothing more is done when there are no codelist rows, when the first save reported
			// errors, or when it returned no parameters table.
			if (dtCodelists == null || dtCodelists.Rows.Count == 0
				|| dsSaved.Tables[DataConfiguration.TABLA_ERRORS].Rows.Count > 0
				|| dsSaved.Tables[DataConfiguration.TABLA_PARAMETROS] == null)
			{
				return dsSaved;
			}
			int cont = 0;
			MemoryStream mStrOut = null;
			BinaryWriter binWriter = null;
			MemoryStream mStrIn = null;
			BinaryReader binReader = null;
			int nRegs = 0;
			ArrayList oidsModificados = null;
			ArrayList idLayerModificados = null;
			byte[] fichOut = null;
			DataRow drFila = null;
			try
			{
				for (int fila = 0; fila < dtCodelists.Rows.Count; fila++)
				{
					drFila = dtCodelists.Rows[fila];
					mStrOut = new MemoryStream();
					binWriter = new BinaryWriter(mStrOut);
					nRegs = 0;
					oidsModificados = new ArrayList();
					idLayerModificados = new ArrayList();
					fichOut = null;
					// An existing blob is read first, so new entries are added after the ones
					// already recorded.
					if (drFila["info"] != System.DBNull.Value)
					{
						fichOut = (byte[])drFila["info"];
						if (fichOut.Length > 0)
						{
							try
							{
								try
								{
									mStrIn = new MemoryStream(fichOut);
									binReader = new BinaryReader(mStrIn);
									nRegs = binReader.ReadInt32();
									for (cont = 0; cont < nRegs; cont++)
									{
										oidsModificados.Add(binReader.ReadInt64());
										idLayerModificados.Add(binReader.ReadInt32());
									}
								}
								catch (Exception er)
								{
									DataDispatcher.ErrorLogin(er);
									throw;
								}
							}
							finally
							{
								binReader.Close();
								mStrIn.Close();
							}
						}
					}
					long oidRegModificado = 0;
					DataTable dtParametros = dsSaved.Tables[DataConfiguration.TABLA_PARAMETROS];
					// Every parameter row of type oid is appended to every codelist row, and
					// oidRegModificado ends up holding the last such oid. Example: a blob with 2
					// entries plus 1 oid parameter is rewritten with count 3 and three pairs.
					for (cont = 0; cont < dtParametros.Rows.Count; cont++)
					{
						if (dtParametros.Rows[cont]["tipo"].ToString() == "oid")
						{
							nRegs++;
							oidsModificados.Add(System.Convert.ToInt64(dtParametros.Rows[cont]["valor"]));
							oidRegModificado = System.Convert.ToInt64(dtParametros.Rows[cont]["valor"]);
							idLayerModificados.Add(System.Convert.ToInt32(dtParametros.Rows[cont]["idlayer"]));
						}
					}
					// The blob and oidCodelistModificado are written only when there is at least
					// one entry. A row with no old entries and no oid parameters is left
					// unchanged.
					if (nRegs > 0)
					{
						binWriter.Write(nRegs);
						for (cont = 0; cont < nRegs; cont++)
						{
							binWriter.Write((long)oidsModificados[cont]);
							binWriter.Write((int)idLayerModificados[cont]);
						}
						drFila["info"] = mStrOut.GetBuffer();
						drFila["oidCodelistModificado"] = oidRegModificado;
					}
				}
				// The table is detached from any DataSet so it can be added to dsCodelist and
				// saved on its own.
				if (dtCodelists.DataSet != null)
				{
					dtCodelists.DataSet.Tables.Remove(dtCodelists);
				}
				DataSet dsCodelist = new DataSet();
				dsCodelist.Tables.Add(dtCodelists);
				DataSet dsResult = this.SaveChangesCore(dsCodelist, DateTime.Now, false, false, actionType, actionKey, true, false);
				if (dsResult.Tables[DataConfiguration.TABLA_ERRORS].Rows.Count > 0)
				{
					return dsResult;
				}
				return dsSaved;
			}
			catch (Exception er)
			{
				DataDispatcher.ErrorLogin(er);
				throw;
			}
			finally
			{
				binWriter.Close();
				mStrOut.Close();
			}
		}

		/// <summary>
		/// These overloads save with the Upload action code and an empty action key. Temporality
		/// breaking is on unless it is passed in.
		/// </summary>
		[Obsolete]
		public DataTable DataSave (DataSet ds)
		{
			return this.DataSave(ds, (short)AD.ActionCodes.Upload, "", true);			
		}

        [Obsolete]
        public DataTable DataSave(DataSet ds, bool romperTemporalidadEnUpdate)
        {
            return this.DataSave(ds, (short)AD.ActionCodes.Upload, "", romperTemporalidadEnUpdate);
        }

        public DataTable DataSave(DataSet ds, short actionType, string actionKey)
        {
            return this.DataSave(ds, actionType, actionKey, true);
        }

        /// <summary>
        /// Saves ds and returns only an error table. If the CODELISTS table is present, it is
        /// removed from ds and saved in its own DataSet after the others, and only if they saved
        /// without errors. In that case the returned table holds the errors of the codelist save.
        /// </summary>
        public DataTable DataSave(DataSet ds, short actionType, string actionKey, bool romperTemporalidadEnUpdate)
		{
            DataSet dsRes = null;
			// A return of -2 throws as a failed lookup. A return of -1 means there is no CODELISTS
			// layer, and everything is saved at once.
			long idCodelist = this.GetIdByTableName("CODELISTS", false,false);
			if (idCodelist == -2)
			{
				throw (new Exception("Error al obtener el idLayer de CODELISTS. Error Interno."));
			}
			if (idCodelist == -1 || ds.Tables[idCodelist.ToString()] == null)
			{
				dsRes = this.SaveChangesCore(ds, DateTime.Now, false, false,actionType,actionKey, romperTemporalidadEnUpdate, false);
			}
			else 
			{
				DataTable dtCodelist = ds.Tables[idCodelist.ToString()];
				ds.Tables.Remove(dtCodelist);
				dsRes = this.SaveChangesCore(ds, DateTime.Now, false, false,actionType,actionKey, romperTemporalidadEnUpdate, false);
				if (dsRes.Tables[DataConfiguration.TABLA_ERRORS].Rows.Count == 0)
				{
					DataSet dsCodelist = new DataSet();
					dsCodelist.Tables.Add(dtCodelist);
					dsRes = this.SaveChangesCore(dsCodelist, DateTime.Now, false, false, actionType,actionKey, romperTemporalidadEnUpdate, false);
				}
			}
			return dsRes.Tables[DataConfiguration.TABLA_ERRORS];
		}

		/// <summary>
		/// Builds dsDestino, in which each distributed table is replaced by one table per component
		/// alias and every other table is moved over unchanged. dsDestino is then saved through
		/// SaveChangesCore.
		/// </summary>
		private DataSet SaveSplitByLayer(DataSet dsOrigen, DateTime date, bool useDataTableCrashedAsLog, bool bulkInsertMode, short actionType, string actionKey, bool romperTemporalidadEnUpdate, bool dejarEditarRegAntiguos)
		{
            int iDsOrigen;
            // Validation runs before anything is built. A distributed layer whose type is not
            // PDistributed.exe is rejected if it is a distributed codelist without the
            // administrative-layer key, or if its table lacks the column named by
            // activeCatalogEntry.Label.
            for (iDsOrigen = 0; iDsOrigen < dsOrigen.Tables.Count; iDsOrigen++)
            {                
                Int64 idLayerOrigen = System.Convert.ToInt64 (dsOrigen.Tables[iDsOrigen].TableName);
                if (catalog.ExistsInDistribution(idLayerOrigen))
                {
                    string sEjecutable = catalog.GetLayerTypeName(idLayerOrigen);
                    if (sEjecutable != "PDistributed.exe")
                    {
                        if (catalog.EsCodelistDistribuidoNoCapaAdministrativa(System.Convert.ToInt64(dsOrigen.Tables[iDsOrigen].TableName)))
                        {
                            throw (new Exception("No se permiten codelist distribuidos que no tengan la clave de capa administrativa"));
                        }
                        if (dsOrigen.Tables[iDsOrigen].Columns[activeCatalogEntry.Label] == null)
                        {
                            throw (new Exception("No se puede tocar la capa de administracion. El campo " + activeCatalogEntry.Label));
                        }
                    }

                }
            }

            DataSet dsDestino = new DataSet();
            int nTablaPrincipal = 0;                        
            // Distributed tables stay in dsOrigen and the index moves on. Removing a
            // non-distributed table shifts the next table into the same index, so that branch
            // continues without incrementing.
            while (nTablaPrincipal < dsOrigen.Tables.Count)
            {
                Int64 idLayerOrigen = System.Convert.ToInt64 (dsOrigen.Tables[nTablaPrincipal].TableName);      
          
    			string tabla = catalog.GetLayerTypeName(idLayerOrigen);
                if(catalog.ExistsInDistribution(idLayerOrigen))
                {
                    Int64[] aListAliases = catalog.ExpandId(idLayerOrigen);
                    for(int p_listAlias=0; p_listAlias < aListAliases.Length; p_listAlias++)
                    {
                        // Clone copies only the schema, so each alias table starts empty and
                        // ReplicarCampos fills it from the source table.
                        DataTable dtDistribuido = dsOrigen.Tables[nTablaPrincipal].Clone();
                        dtDistribuido.TableName = aListAliases[p_listAlias].ToString();
                        dsDestino.Merge(dtDistribuido);
                    }
                    // PDistributed.exe layers are replicated without the catalog; other layers
                    // also pass the catalog.
                    if (tabla == "PDistributed.exe")
                        activeCatalogEntry.ReplicarCampos(dsOrigen.Tables[nTablaPrincipal], ref dsDestino, aListAliases);
                    else
                        activeCatalogEntry.ReplicarCampos(dsOrigen.Tables[nTablaPrincipal], ref dsDestino, aListAliases, catalog);
                }
                else
                {
                    DataTable dtNoDistribuido = dsOrigen.Tables[nTablaPrincipal];
                    dsOrigen.Tables.Remove(dtNoDistribuido);
                    dsDestino.Merge(dtNoDistribuido);
                    continue;
                }
                nTablaPrincipal++;
            }
            // The caller's temporality and old-record flags go on to the save of the split tables.
            return SaveChangesCore(dsDestino, date, useDataTableCrashedAsLog, bulkInsertMode, actionType, actionKey, romperTemporalidadEnUpdate, dejarEditarRegAntiguos);
		}

		/// <summary>
		/// Shared save path. It takes the pending changes of dsSource, validates them, groups the
		/// tables by server location and lets each location's server save its tables into dsOut.
		/// dsOut always holds the error table and the parameters table, and a save succeeded when
		/// the error table is empty. Failures are logged and added as an error row instead of being
		/// thrown.
		/// </summary>
		private DataSet SaveChangesCore(DataSet dsSource, DateTime date, bool useDataTableCrashedAsLog,bool bulkInsertMode, short actionType, string actionKey, bool romperTemporalidadEnUpdate, bool dejarEditarRegAntiguos)
		{
			DataSet dsOut = new DataSet();
			DataTable dtLocalErrors = UtilidadesBD.DameEstructutaTablaErrores();
			dsOut.Tables.Add (dtLocalErrors);
			dsOut.Tables.Add (UtilidadesBD.DameEstructutaTablaParametros());
			try
			{
                RenewUserCredential();
				// Action keys longer than 50 characters are cut to their first 50.
				if (actionKey.Length > 50)
				{
					actionKey = actionKey.Substring(0,50);
				}
				if (! dsSource.HasChanges())
				{
					return dsOut;
				}
				// Only changed rows are saved. GetChanges returns a copy, so the later detaching
				// and splitting leave dsSource untouched.
				DataSet dsOrigin = dsSource.GetChanges();
                // Layer tables are merged only once catalogLoaded is set, which happens below on
                // the first call that gets past the distributed check.
                if (this.catalogLoaded == true)
                {
                    this.MergeLayerTables(dsOrigin, actionType, actionKey);
                }
                // If any table is distributed, the whole save goes to SaveSplitByLayer, which
                // calls back into this method with the split DataSet.
                if (catalog.ContainsDistributedTable(dsOrigin))
                {
                    return this.SaveSplitByLayer(dsOrigin, date, useDataTableCrashedAsLog, bulkInsertMode, actionType, actionKey, romperTemporalidadEnUpdate, dejarEditarRegAntiguos);
                }
                this.catalogLoaded = true;

				// The permission, geometry-lock and row-relation checks run in this order, each
				// receiving dtLocalErrors. A false result from any of them ends the save and
				// returns dsOut as it stands.
				if (! this.CheckPermissionChanges(dsOrigin, date, dtLocalErrors))
				{
					return dsOut;
				}
								
				if (! this.TryAcquireGeometryLock(dsOrigin, dtLocalErrors))
				{
					return dsOut;
				}

				// Row relations are not validated in bulk mode or when useDataTableCrashedAsLog is
				// set.
				if (! bulkInsertMode && ! useDataTableCrashedAsLog)
				{
                    if (!this.ValidateRowRelations(dsOrigin, date, dtLocalErrors))
                    {
						return dsOut;
					}
				}

                // Obtenemos las ubicaciones y tablas asociadas que están implicadas.
				Hashtable htPlaces = new Hashtable();
				int i=0;
                
				// Each table name is a layer id. Tables are grouped by the server's IdUbicacion so
				// each location saves all its tables in one DataSave call. A layer with no server,
				// or with a cache server, aborts the save through the outer catch.
				while(i < dsOrigin.Tables.Count)
				{
					long idLayer = long.Parse(dsOrigin.Tables[i].TableName);
                    ProxyServer myProxyServer = this.GetOnLineIfpossibleProxyServerFromIdLayer(idLayer);
					if (myProxyServer == null) throw (new Exception (Translator.T("Capa" + idLayer.ToString())));
					if (myProxyServer.isCache)
					{
						throw (new Exception (Translator.T("Invalid operation with cache servers"))); 
					}
					ProxyGroup group;
					if (htPlaces.ContainsKey(myProxyServer.IdUbicacion)) 
					{
						group = (ProxyGroup)htPlaces[myProxyServer.IdUbicacion];
					}
					else 
					{
						group = new ProxyGroup(myProxyServer.IdUbicacion);
						group.Server = myProxyServer;
						htPlaces.Add(myProxyServer.IdUbicacion, group);
					}
					group.Items.Add(dsOrigin.Tables[i]);
					i++;
				}
				if (htPlaces.Keys.Count == 0)
				{
					return dsOut;
				}
				// The keys are copied into an array first, because entries are removed from
				// htPlaces inside the loop.
				long [] idUbicaciones = new long[htPlaces.Keys.Count];
				htPlaces.Keys.CopyTo(idUbicaciones,0);
				for (i=0;i < idUbicaciones.Length;i++)
				{
                    ProxyGroup group = (ProxyGroup)htPlaces[idUbicaciones[i]];
                    // Groups whose rows are all in PDistributed.exe tables, or that have no rows
                    // at all, are not saved.
                    if (!HasTablesWithRows(group))
                    {
                        htPlaces.Remove(idUbicaciones[i]);
                    }
				}
            
                if (htPlaces.Keys.Count == 0)
                {
                    return dsOut;
                }
                TransactionScope ts = null;
                try
                {
                        // A TransactionScope is used when more than one location is involved and
                        // the setting is Automatic, and always when the setting is Always. Every
                        // group's server is cast to ProxyServerSql on this path. Connections are
                        // closed before the scope is created, and OpenTransaction is called
                        // afterwards while the new scope is ambient.
                        if ((htPlaces.Count > 1 && configuration.SQLDistributedTransactionUse == DataConfiguration.DistributedTransactionUse.Automatic) || (configuration.SQLDistributedTransactionUse == DataConfiguration.DistributedTransactionUse.Always))
                        {
                            EnlistSqlProxies(htPlaces);
                            ts = new TransactionScope(TransactionScopeOption.RequiresNew);
                            CompleteSqlProxies(htPlaces);
                        }


                        try
                        {

                            if (configuration.PathPersonalCache != null)
                            {
                                if (configuration.PathPersonalCache.UsePersonalCache == true)
                                {
                                    // The personal cache is cleared before writing, so later oid
                                    // reads do not return rows from before this save.
                                    LRU.Clear();
                                }
                            }
                            foreach (long idUbicacion in htPlaces.Keys)
                            {
                                ProxyGroup group = (ProxyGroup)htPlaces[idUbicacion];

                                // Each server writes its errors and parameters into dsOut. The
                                // loop stops at the first location that reports errors, and later
                                // locations are not saved.
                                group.Server.DataSave(group.Items, date, ref dsOut, useDataTableCrashedAsLog,
                                    bulkInsertMode, romperTemporalidadEnUpdate, dejarEditarRegAntiguos, this.InstanceApplicationId);
                                ReleaseRowsBuffer(group.Items);


                                dtLocalErrors = dsOut.Tables[DataConfiguration.TABLA_ERRORS];
                                if (dtLocalErrors.Rows.Count > 0)
                                {
                                    break;
                                }

                            }
                        }
                        catch (Exception)
                        {
                            // On an exception the scope is disposed without Complete, which rolls
                            // it back, and the exception goes on to the outer catch.
                            if (ts != null)
                                ts.Dispose();
                            throw;
                        }

						// The transaction is completed only when no location reported errors;
						// otherwise it is disposed without Complete.
						if (dsOut.Tables [DataConfiguration.TABLA_ERRORS].Rows.Count <= 0)
						{
							if (ts != null)
								ts.Complete();
						}
						else if (ts != null)
						{
							ts.Dispose();					
						}
                }
                finally
                {
                    if (ts != null)
                        ts.Dispose();
                    ts = null;
                    // HandleReaderFailure runs on each SQL proxy after every save attempt, whether
                    // it succeeded or not.
                    this.PrepareSqlProxies(htPlaces);
                }

				dtLocalErrors = dsOut.Tables[DataConfiguration.TABLA_ERRORS];
				if (dtLocalErrors.Rows.Count == 0) 
				{
					// Location versions are refreshed only after a save with no errors.
					this.GetVersionUbicaciones (null);
				}
				return dsOut;
			}
			catch(Exception e)
			{
				DataDispatcher.ErrorLogin(e);
				dtLocalErrors.Rows.Add (new object[]{-1,-1,2,e.Message});
				return dsOut;
			}
		}

        // Comprueba si el grupo tiene alguna tabla no distribuida con filas
        private bool HasTablesWithRows(ProxyGroup group)
        {
            // Tables whose layer type is PDistributed.exe never count, so a group that holds only
            // those is treated as having no rows.
            bool hasRows = false;
            for (int i = 0; i < group.Items.Count; i++)
            {
                DataTable dt = (DataTable)group.Items[i];
                long idLayer = System.Convert.ToInt64(dt.TableName);
                string sEjecutable = catalog.GetLayerTypeName(idLayer);
                if (sEjecutable != "PDistributed.exe")
                {
                    if (dt.Rows.Count > 0)
                    {
                        hasRows = true;
                        break;
                    }
                }
            }
            return hasRows;
        }

        private void ReleaseRowsBuffer(ArrayList rows)
        {
        }

        /// <summary>
        /// Calls HandleReaderFailure on each group server that is a ProxyServerSql and leaves other
        /// servers alone.
        /// </summary>
        private void PrepareSqlProxies(Hashtable htPlaces)
        {
            foreach (long idUbicacion in htPlaces.Keys)
            {
                ProxyGroup group = (ProxyGroup)htPlaces[idUbicacion];
                ProxyServerSql proxySql = group.Server as ProxyServerSql;
                if (proxySql != null)
                {
                    proxySql.HandleReaderFailure();
                }
            }
        }

        /// <summary>
        /// Closes the connection of every group's server; each server must be a ProxyServerSql or
        /// the cast throws.
        /// </summary>
        private void EnlistSqlProxies(Hashtable htPlaces)
        {
            foreach (long idUbicacion in htPlaces.Keys)
            {
                ProxyGroup group = (ProxyGroup)htPlaces[idUbicacion];
                ((ProxyServerSql)group.Server).CloseConnection();
            }
        }

        /// <summary>
        /// Calls OpenTransaction on every group's server, each of which must be a ProxyServerSql.
        /// </summary>
        private void CompleteSqlProxies(Hashtable htPlaces)
        {
            foreach (long idUbicacion in htPlaces.Keys)
            {
                ProxyGroup group = (ProxyGroup)htPlaces[idUbicacion];
                ((ProxyServerSql)group.Server).OpenTransaction();
            }
        }

        /// <summary>
        /// Splits the current principal's identity name on the characters of a string table entry.
        /// If the first part is blank, the current Windows identity's name is split instead. A
        /// single part is returned whole; otherwise the second part is returned, so for two parts
        /// joined by one of those characters the text after it is the result.
        /// </summary>
        public string GetUser()
        {
            string user = "";
            string[] parts = null;
            parts = Thread.CurrentPrincipal.Identity.Name.Split(Internal.StringTable.GetString(7544).ToCharArray());
            if (parts[0].Trim() == "")
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                parts = identity.Name.Split(Internal.StringTable.GetString(7544).ToCharArray());
            }
            if (parts.Length == 1)
            {
                user = parts[0];
            }
            else
            {
                user = parts[1];
            }
            return user;
        }
	}
}
