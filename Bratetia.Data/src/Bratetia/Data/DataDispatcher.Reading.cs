/*
 * Reads layer data for the partial DataDispatcher class, either as DataSets or by pushing rows
 * through callbacks. The public Data, DataByGBox, GeoRead and DataByAttributes overloads funnel
 * into ExtractLayers, ExtractAreaWithChildren or the nine-argument DataByAttributes. When any
 * requested id belongs to a distribution, those methods expand the ids through the catalog, narrow
 * them with checkGeoAlias, recurse with the real ids and merge the tables by group. Otherwise they
 * wrap the callback (security manager first, catalog.InvokeDataCallback outermost) and fetch from
 * the personal cache or the proxy servers. They then apply LoadPermissionLayers and
 * PrefixAllTables. Changes gathers versioned changes and deleted rows per proxy-server group, and
 * the methods that set the accessCheck thread id release it in a finally block.
 */
using System;
using System.Collections;
using System.Data;
using Bratetia.Geometry;
using Bratetia.Globalization;

namespace Bratetia.Data
{
    public partial class DataDispatcher : ISecurityManagerDataDispatcher, IDisposable
	{
        #region Metodos de Lectura a Datos
		#region Metodos Data

		/// <summary>
		/// Los valores de lyrBox que no están en LayerAlias no se consiguen.
		/// </summary>
		/// <param name="lyrBox">SortedList de clave long (capa) y valor XBox (caja adonde se quiere mandar).</param>
		/// <returns>DataSet que contiene todas las tablas pedidas.</returns>
		[Obsolete]
		public DataSet Data(SortedList lyrBox) {
            // Each entry is requested on its own at the current time, using the box converted by
            // ToIntBounds, and one table per entry is collected into the result.
            DataSet datos = new DataSet();
            // This one-element array is reused on every iteration, and its single slot is
            // overwritten before each call.
            long[] layerAliases = new long[1];
            int[] cajaEntera;

            for (int i = 0; i < lyrBox.Count; i++) {
                long keyLayer = (long)lyrBox.GetKey(i);
                XBox cajaLayer = (XBox)lyrBox.GetByIndex(i);

                layerAliases[0] = keyLayer;

				cajaEntera = ToIntBounds(cajaLayer);
				
				DataSet nodataset = Data(layerAliases, cajaEntera, DateTime.Now);

				// Only the first returned table is kept, and it is renamed to the layer key so
				// callers can find it under that key.
				System.Data.DataTable dt = nodataset.Tables[0];
                dt.TableName = keyLayer.ToString();

                // The table has to leave its source DataSet before Add, because a DataTable that
                // already belongs to another DataSet makes Tables.Add throw an ArgumentException.
                nodataset.Tables.Remove(nodataset.Tables[0]);
                datos.Tables.Add(dt);
            }

            return datos;
		}

		/// <summary>
		/// The overload with no callback passes null for both the callback and its parameters.
		/// </summary>
		public DataSet Data (long[] idlayersForExtracting, int[] box, DateTime date) {
			return Data(idlayersForExtracting, box, date, null, null);
		}

        public DataSet Data(long[] idlayersForExtracting, int[] box, DateTime date, DataCallBack dcb, object parameters)
        {
			// Request code 0 is passed through to ExtractLayers and on to LoadCells.
			return ExtractLayers(idlayersForExtracting, box, date, dcb, parameters, 0);
        }

		internal DataSet ExtractLayers(long[] idlayersForExtracting, int[] box, DateTime date, DataCallBack dcb, object parameters, short request)
        {
            // The thread id is set here and released in finally, even when an exception is thrown.
            // The distribution branch recurses and sets it again inside the inner call.
            try {
				accessCheck.SetThreadId();
				// The XBox is built from box[0..3], so box must hold at least four values. If
				// checkGeoAlias returns null or nothing, only the first expanded id is read. For
				// example, an expansion to {101,102} with an empty check result reads just 101.
				if (catalog.AnyExistsInDistribution(idlayersForExtracting)) {
					long[] idlayersForExtractingReal = catalog.ExpandIds(idlayersForExtracting);

					XBox cajaQuery = new XBox(box[0], box[1], box[2], box[3]);
					long[] idLayersForExtractingReal2 = activeCatalogEntry.checkGeoAlias(idlayersForExtractingReal, cajaQuery);

					if (idLayersForExtractingReal2 == null || idLayersForExtractingReal2.Length == 0)
						idLayersForExtractingReal2 = new long[] {idlayersForExtractingReal[0]};

					DataSet ds = ExtractLayers(idLayersForExtractingReal2, box, date, dcb, parameters, request);
					
					catalog.MergeTablesByGroup(ds);
					return ds;
				}

				long idLayerMasterAlias;
				// AllLayersValid reports through its out parameter the id that failed the check,
				// and the error message uses that id.
				if (!AllLayersValid(idlayersForExtracting, out idLayerMasterAlias))
					throw new Exception(String.Format(Translator.T("La capa {0} no es master, si desea usar una capa hija compruebe que exite en el despachador de datos"), idLayerMasterAlias.ToString()));

#region Comprueba SecurityManager
				// Open and Close bracket the wrapping. When a callback exists, it is replaced by
				// InvokeRowCallback2, and the parameters become {original parameters, original
				// callback, date}. Any exception is logged by ErrorLogin and rethrown, and Close
				// still runs.
				if (securityManager != null)
				{
					securityManager.Open();
					try
					{
						if (dcb != null)
						{
							object[] parametrosSecurityManagerTake = {parameters, dcb, date};
							dcb = new DataCallBack(InvokeRowCallback2);
							parameters = parametrosSecurityManagerTake;
						}
					}
					catch(Exception e)
					{
						ErrorLogin(e);
						throw;
					}
					finally
					{
						securityManager.Close();
					}
				}
#endregion Comprueba SecurityManager
			
#region Comprueba Tiempo
				// The callback that may already be wrapped is packed with its parameters as
				// {parameters, dcb} and routed through catalog.InvokeDataCallback. This makes the
				// catalog wrapper the outermost one, holding the security wrapper (when present)
				// as its inner callback.
				if (dcb != null)
				{
					object[] parametrosDespachadorGenericoTake = {parameters, dcb};
					dcb = new DataCallBack(catalog.InvokeDataCallback);
					parameters = parametrosDespachadorGenericoTake;
				}

#endregion Comprueba Tiempo

				DataSet datosReturn;
				// The personal cache is consulted only when a PathPersonalCache is configured and
				// UsePersonalCache is true. Otherwise every layer is read from the proxies.
				if (configuration.PathPersonalCache != null)
				{

					if (configuration.PathPersonalCache.UsePersonalCache)
					{
						ArrayList personalCacheArrayList= new ArrayList();
						ArrayList noPersonialCacheArrayList = new ArrayList();

						int i;
						for (i = 0; i<idlayersForExtracting.Length;i++)
						{
							// A layer goes to the remote list if IsLayerEnabled returns true or
							// the personal cache cannot be used for it. All other layers are
							// served from the cache.
							if (this.IsLayerEnabled(idlayersForExtracting[i]) || (! this.CanUsePersonalCacheForLayer(idlayersForExtracting[i])))
							{							
								//este lo tiene que conseguir en remoto primero.
								noPersonialCacheArrayList.Add(idlayersForExtracting[i]);
							}
							else
							{
								personalCacheArrayList.Add(idlayersForExtracting[i]);			  
							}
						}
						
						long[] layerCacheArrayList = null;
						long[] layerNoInCacheArrayList = null;
						
						// Each ArrayList is copied into a long[], and the array stays null when
						// its list is empty.
						if (personalCacheArrayList.Count>0)
						{
							layerCacheArrayList = new long[personalCacheArrayList.Count];
							//Construyo un array con los valores
							i = 0;
							while (i< personalCacheArrayList.Count)
							{
								layerCacheArrayList[i] = (long)personalCacheArrayList[i];
								i++;
							}
						}
						if (noPersonialCacheArrayList.Count > 0)
						{
							layerNoInCacheArrayList = new long[noPersonialCacheArrayList.Count];
							
							i = 0;
							while (i< noPersonialCacheArrayList.Count)
							{
								layerNoInCacheArrayList[i] = (long)noPersonialCacheArrayList[i];
								i++;
							}
						}
					
						//Consigo los datos que tengo en cache
						DataSet dsCache = null;
						DataSet dsRemote = null;
						// LoadCells reports its outcome through step. A value of 1 triggers one
						// retry, and a retry that still returns a nonzero step is forced to 2. A
						// value of 2 falls back to the proxies. For example, 1 followed by 1 ends
						// at 2 and reads from the proxies, while 0 keeps the cached set.
						int step = 0;

						if (layerCacheArrayList!=null)
						{
							step = 0;
							dsCache = LoadCells(layerCacheArrayList, box, date, dcb, parameters, request, ref step);
							if (step==1)
							{
								step = 0;
								dsCache = LoadCells(layerCacheArrayList, box, date, dcb, parameters, request, ref step);
								if (step!=0)
									step = 2;
							}
							if (step==2)
								dsCache = ExtractLayersFromProxies(layerCacheArrayList, box, date, dcb, parameters);
						}
						// The cache set is made non-null here so that the merge below and the
						// return always have a DataSet to work with.
						if (dsCache == null)
							dsCache = new DataSet();

						//Consigo los datos que no tengo en cache
						if (noPersonialCacheArrayList.Count>0)
							dsRemote = ExtractLayersFromProxies(layerNoInCacheArrayList,box, date, dcb, parameters);

						//Si hay datos remotos los meto en el cache
						if (dsRemote!=null)
						{
							// Remote tables are merged into the cache set, so both branches return
							// dsCache.
							MergeAllTables(dsCache, dsRemote);
							datosReturn = dsCache;
						}
						else
							datosReturn = dsCache;

					}
					else
						datosReturn = ExtractLayersFromProxies(idlayersForExtracting, box, date, dcb, parameters);
				}
				else
					datosReturn = ExtractLayersFromProxies(idlayersForExtracting, box, date, dcb, parameters);

				// Permissions and table prefixes are applied to the final set on every
				// non-distribution path, after the cache and proxy results are combined.
				LoadPermissionLayers(datosReturn, date);

				catalog.PrefixAllTables(datosReturn);

				return datosReturn;
            } finally {
				accessCheck.ReleaseThreadId();
            }
        }

        internal DataSet ExtractLayersFromProxies(long[] idlayersForExtracting, int[] box, DateTime date, DataCallBack dcb, object parameters)
        {
			// Every layer gets the same box, a freshly initialised version, and a seed of {-3,
			// date ticks}. LoadDataSets uses these to return the loaded tables, the cell tables in
			// alCelldas, and the related tables.
			ArrayList relatedTables = null;
			SortedList sortedVersions;
			ArrayList idlayersForExtractingBx = new ArrayList();

			object[] oboxes = new object[idlayersForExtracting.Length];
			arrayVersion []versiones = arrayVersion.createArray(idlayersForExtracting.Length);
			object[] newSeedoids = new object[idlayersForExtracting.Length];
			for (short i = 0; i < oboxes.Length; i++)
			{
				oboxes[i] = box;
				versiones[i].init();
				
				idlayersForExtractingBx.Add(idlayersForExtracting[i]);

				newSeedoids[i] = new long[2]{-3, date.Ticks};
			}

			ArrayList alCelldas;
			DataSet dataSetLoaded = LoadDataSets(idlayersForExtractingBx, oboxes, versiones, out relatedTables, out sortedVersions, newSeedoids, null, out alCelldas, null, 0);
			DataSet dataSetReturn = new DataSet();

			for (short j = 0; j < idlayersForExtracting.Length; j++)
			{
				// The cell table found for a layer drives the deletion of related rows and the
				// merge by date. When no cell table is found, the related-row cleanup is skipped.
				DataTable schds = FindTableByName(alCelldas, idlayersForExtracting[j]);

				if (schds != null)
				{
					foreach (DataTable relatedTable in relatedTables)
					{
						DeleteRelatedRows(idlayersForExtracting[j], schds, relatedTable, idlayersForExtracting.Length);
					}

				}
				
				// Loaded tables are keyed by the layer id as a string, so layer 42 is looked up as
				// "42".
				DataTable dt = dataSetLoaded.Tables[idlayersForExtracting[j].ToString()];
				DataTable dtadata = MergeRowsByDate(schds, dt, date);

				// AcceptChanges marks every row Unchanged before the callback sees it and before
				// the table is moved.
				dtadata.AcceptChanges();

				try 
				{
					if (dcb != null) 
					{
						foreach (DataRow dr in dtadata.Rows)
							dcb(parameters, dr);
					}

					// The table is detached from whatever DataSet owns it, because a table can be
					// added to only one DataSet.
					if (dtadata.DataSet != null )
						dtadata.DataSet.Tables.Remove(dtadata);
					dataSetReturn.Tables.Add(dtadata);				

				}
				catch(Exception e) 
				{
					// The original exception is logged first. The new message carries the first
					// requested id, the box length, whether a callback was used, and the inner
					// message and stack trace.
					ErrorLogin(e);

					throw new Exception(
						string.Format(
							Translator.T("Error al procesar la capa con el alias {0}, el dataset generado, el callback utilizado y el stack-trace son {1} {2} {3} {4}"), 
							idlayersForExtracting[0],
							box != null?"coordenadas: " + box.Length.ToString():"coordenadas: ND",
							dcb !=null?"CallBack: SI":"CallBack: NO",
							e.Message,
							e.StackTrace));
				}

			}
			return dataSetReturn;
        }

		internal DataSet ExtractFromProxyServers(long[] idlayersForExtracting, int[] box, DateTime date, DataCallBack dcb, object parameters)
		{
			try 
			{
 				// The cache server is asked first, and every other layer is grouped by proxy
 				// server, with each group read in one call. All results are merged into
 				// dataSetReturn.
 				accessCheck.SetThreadId();

				DataSet dataSetReturn = new DataSet();
				DataSet ds = null;

				ArrayList layersToDataTable = new ArrayList();
				ProxyServer ps = GetFirstCacheServer();
				if (ps != null)
				{
					// TryLayerBox returns one flag per requested id in the same order. A true flag
					// sends the layer to the cache server, and a false flag sends it to the
					// grouped servers.
					bool[] trylayerbox = ((ICacheManager)ps).TryLayerBox(idlayersForExtracting, box);

					ArrayList idLayersInBox = new ArrayList();

					for (int i = 0; i < trylayerbox.Length; i++)
					{
						if (trylayerbox[i])
							idLayersInBox.Add(idlayersForExtracting[i]);
						else
							layersToDataTable.Add(idlayersForExtracting[i]);
					}

					long[] idlayersForExtractingRecive = new long[idLayersInBox.Count];
					int j = 0;
					while (j < idLayersInBox.Count)
					{
						idlayersForExtractingRecive[j] = (long)idLayersInBox[j];
						j++;
					}
					// The cache server is called even when no layer fell inside its box, in which
					// case it receives an empty id array.
					ds = ps.GetDataWithCallback(idlayersForExtractingRecive, box, date, dcb, parameters);
				} 
				else
				{
					for (int i = 0; i < idlayersForExtracting.Length; i++)
					{
						layersToDataTable.Add(idlayersForExtracting[i]);
					}
				}

				if (ds != null)
					MergeAllTables(dataSetReturn, ds);
				// GroupServers returns a Hashtable that maps each ProxyServer to an ArrayList of
				// layer ids, and each server is then queried once with its ids.
				Hashtable htproxy = GroupServers(layersToDataTable);

				IDictionaryEnumerator ht = htproxy.GetEnumerator();
            
				int proxySource = 0;

				while (ht.MoveNext())
				{
					ProxyServer proxyServerRemote = (ProxyServer)ht.Key;
					ArrayList idlayersForExtracting2 = (ArrayList)ht.Value;
					long[] idLayersFinal = new long[idlayersForExtracting2.Count];
					int iii = 0;
					while (iii < idlayersForExtracting2.Count)
					{
						idLayersFinal[iii] = (long)idlayersForExtracting2[iii];
						iii++;
					}
					ds = proxyServerRemote.GetDataWithCallback(idLayersFinal, box, date, dcb, parameters);
					if (ds != null)
						MergeAllTables(dataSetReturn, ds);
					proxySource++;
				}

				return dataSetReturn;
			} 
			finally
			{
				accessCheck.ReleaseThreadId();
			} 
		}

		public DataTable Data(long idLayer, XBox box) {
            // The read uses the current time as its date.
            DateTime time = DateTime.Now;
            return Data(idLayer, box, time);
        }

		public DataTable Data(long idLayer, XBox box, DateTime date) {
            long[] arrlong = {idLayer};
			// Only the first table is returned, and the method returns null when the set is null
			// or empty.
			DataSet ds = Data(arrlong, ToIntBounds(box), date);
            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    return ds.Tables[0];
                }
            }
            return null;
        }

		private ArrayList SplitVersionedLayers(ArrayList idlayersForExtracting, object[] oboxes, arrayVersion[] version, arrayVersion[] maxVersion, object[] celldas, object[] obversions, out object[] boxes, out arrayVersion[] boxesVersion, out arrayVersion[] boxesMaxVersion, out object[] outCellDas, out object[] outObVersions)
		{
			// Each input entry j is expanded and narrowed by checkGeoAlias using its own box,
			// falling back to the first expanded id. Entry j's box, version, maxVersion, celldas
			// and obversions are then repeated for every resulting id, so all outputs stay
			// index-aligned. For example, inputs [A,B] where A gives [A1,A2] and B gives [B1]
			// produce [A1,A2,B1] with boxes [boxA,boxA,boxB].
			ArrayList idlayersForExtractingBx = new ArrayList();
			ArrayList Boxes = new ArrayList();
			ArrayList BoxesVersion = new ArrayList();
			ArrayList BoxesMaxVersion = new ArrayList();
			ArrayList AlCellDas = new ArrayList();
			ArrayList AlObVersions = new ArrayList();

			int i = 0;
			for (short j = 0; j < idlayersForExtracting.Count; j++)
			{
				long[] layersforencode = catalog.ExpandIds(new long[] {(long)idlayersForExtracting[j]});
				// Each oboxes entry must be an int[] with at least four values.
				int[] box = (int[])oboxes[j];
				XBox cajaQuery = new XBox(box[0],box[1],box[2],box[3]);

				long[] idLayersForExtractingReal2 = activeCatalogEntry.checkGeoAlias(layersforencode, cajaQuery);

				if (idLayersForExtractingReal2 == null || idLayersForExtractingReal2.Length == 0)
					idLayersForExtractingReal2 = new long[] {layersforencode[0]};

				for (short k = 0; k < idLayersForExtractingReal2.Length; k++)
				{
					idlayersForExtractingBx.Add(idLayersForExtractingReal2[k]);
					Boxes.Add(oboxes[j]);
					BoxesVersion.Add(version[j]);
					BoxesMaxVersion.Add(maxVersion[j]);
					AlCellDas.Add(celldas[j]);
					AlObVersions.Add(obversions[j]);
					i++;
				}
			}


			// The counter i equals the number of ids collected, and it sizes every output array.
			boxes = new object[i];
			boxesVersion = new arrayVersion[i];
			boxesMaxVersion = new arrayVersion[i];
			outCellDas = new object[i];
			outObVersions = new object[i];
			for (short j = 0; j < i; j++)
			{
				boxes[j] = Boxes[j];
				boxesVersion[j] = (arrayVersion)BoxesVersion[j];
				boxesMaxVersion[j] = (arrayVersion)BoxesMaxVersion[j];
				outCellDas[j] = AlCellDas[j];
				outObVersions[j] = AlObVersions[j];			
			}
			return idlayersForExtractingBx;
		}

		public DataSet Changes(ArrayList capas, object[] box, arrayVersion[] version, arrayVersion[] maxVersion, out arrayVersion[] lastVersion, out DataTable deleted, object[] celldas, object[] obversions)
		{
			try 
			{
 				accessCheck.SetThreadId();

				// For distributed ids, the versioned inputs are split per real layer and the
				// method recurses, after which the tables are merged by group.
				if (catalog.AnyInDistribution(capas))
				{
					object[] boxes;
					arrayVersion[] outversion;
					arrayVersion[] outmaxVersion;
					object[] outCellDas;
					object[] outObVersions;

					ArrayList idLayersAlias = SplitVersionedLayers(capas, box, version, maxVersion, celldas, obversions, out boxes, out outversion, out outmaxVersion, out outCellDas, out outObVersions);

					DataSet ds = Changes(idLayersAlias, boxes, outversion, outmaxVersion, out lastVersion, out deleted, outCellDas, outObVersions);
					catalog.MergeTablesByGroup(ds);
					return ds;
				}

				// lastVersion has one slot per requested layer. With no layers, an empty set is
				// returned together with an empty "borrados" table that has no columns.
				lastVersion = arrayVersion.createArray(capas.Count);
				DataSet dataSetReturn = new DataSet();
				DataSet ds2 = null;
				deleted = new DataTable("borrados");
				if (capas.Count == 0)
					return dataSetReturn;

				Hashtable htproxy = GroupServersWithOptions(capas, true);

				// Each server is queried with its own subset of layers. SplitVersions selects the
				// matching versions, while box, celldas and obversions are passed in full.
				ProxyServer[] pss = new ProxyServer[htproxy.Count];

				IDictionaryEnumerator ht = htproxy.GetEnumerator();
            
				int proxySource = 0;
				arrayVersion[] boxesVersion;
				arrayVersion[] boxesMaxVersion;
				arrayVersion[] lastVersionDataset;
				DataTable deletedDataSet;
				
				while (ht.MoveNext())
				{
					pss[proxySource] = (ProxyServer)ht.Key;
					ArrayList capasremote = (ArrayList)ht.Value;
					SplitVersions(capas, capasremote, version, maxVersion, out boxesVersion, out boxesMaxVersion);
					ds2 = pss[proxySource].GetCodelistChanges(-1, capasremote, box, boxesVersion, boxesMaxVersion, out lastVersionDataset, out deletedDataSet, celldas, obversions);
					// A deleted table with no columns means no server has answered yet. In that
					// case the first server's deleted table is copied to set the schema, and later
					// servers have their rows copied in with ImportRow.
					if (deleted.Columns.Count == 0)
					{
						deleted = deletedDataSet.Copy();
						deleted.TableName = "borrados";
					}
					else
					{
						int j = 0;
						while (j < deletedDataSet.Rows.Count)
						{
							DataRow deleteddatatable = deleted.NewRow();
							deleteddatatable = deletedDataSet.Rows[j];
							deleted.ImportRow(deleteddatatable);
							j++;
						}
					}
					MergeAllTables(dataSetReturn, ds2);
					// UpdateVersionsByMatch writes the versions returned by this server into the
					// slots of lastVersion that belong to its layers.
					UpdateVersionsByMatch(capas, capasremote, ref lastVersion, lastVersionDataset);
					proxySource++;
				}

				// Permissions here are evaluated at the current time, not at a requested date.
				LoadPermissionLayers(dataSetReturn, DateTime.Now);
				
				catalog.PrefixAllTables(dataSetReturn);
		
				return dataSetReturn;
			} 
			finally 
			{
				accessCheck.ReleaseThreadId();
			}
		}
		
        /// <summary>
        /// This callback expects parameters of the form {user parameters, DataSetCallBack, DataSet
        /// or null}, and it does nothing for null or for fewer than three elements. When the third
        /// slot is null, a new DataSet is built for every row, because the new set is not stored
        /// back into the array. Each call delivers a one-row DataSet.
        /// </summary>
        private void InvokeRowCallback(object parameters, DataRow dr) {
            object[] os = (object[])parameters;

            if (os != null) {
                if (os.Length > 2) {
                    DataSet dt = (DataSet)os[2];
                    if (dt == null) {
                        dt = new DataSet();
                        dt.Tables.Add(dr.Table.Clone());
                    } else {
                        dt.Tables[0].Clear();
                    }
                    dt.Tables[0].ImportRow(dr);

                    DataSetCallBack dsLoad = (DataSetCallBack)os[1];
                    dsLoad(os[0], dt);
                }
            }
        }

		/// <param name="idLayerChilds">IdLayers de las capas hijas que se quieren leer asociadas con la capa pedida</param>
		public void GeoReadOld(AreaOfInterest area, long[] idLayerChilds, DataSetCallBack dcb, object parameters) {
			// Without child layers, the read goes through GeoData and each row is wrapped into a
			// one-row DataSet. With child layers, child rows are loaded and delivered only when a
			// callback is given.
			DataCallBack c;
			if (idLayerChilds == null || idLayerChilds.Length == 0) {
				if (dcb != null) {
					c = new DataCallBack(this.InvokeRowCallback);
					GeoData(area, c, new object[] {parameters, dcb, null}, false);
				} else {
					GeoData(area, null, null, false);
				}
			}
			else
			{
				long[] idlayersForExtracting = {area.idLayer};
				DataSet dsB = new DataSet();
				DataSet dsP = new DataSet();
				// The master table is moved into dsB, and its schema-only clone in dsP serves as
				// the template for each delivered set.
				DataSet ds0 = Data(idlayersForExtracting, ToIntBounds(area.gb), area.date);
				DataTable dtA;
				if ((dtA = ds0.Tables[0]) == null)	
					return;			
				
				ds0.Tables.Remove(dtA);
				dsP .Tables.Add(dtA.Clone());
				dsB .Tables.Add(dtA);
			
				if (dcb != null) {
					DataTable dtH;
					foreach (long idlayerchild in idLayerChilds) {
						// DataByOid fetches the child rows linked to the master table. Each child
						// is joined by a relation from the master's oid column to the child's
						// oidma column, and the false argument creates no constraints.
						dtH = DataByOid(idlayerchild, dtA, area.date);
						if (dtH != null) {
							if (dtH.DataSet != null) dtH.DataSet.Tables.Remove(dtH);
							dsB.Tables.Add(dtH);
							if (dcb != null)	
								dsB .Relations.Add(dtH .TableName, 
									dtA .Columns["oid"], 
									dtH .Columns["oidma"],
									false);
							dsP.Tables.Add(dtH .Clone());
						}
					}

					DataSet dsC;
					foreach (DataRow drA in dtA.Rows) {
						// Clone copies only the schema, so each callback receives a new set
						// holding one master row and its child rows.
						dsC = dsP.Clone();
						dsC .Tables[dtA .TableName].Rows.Add(drA.ItemArray);
						
						foreach (DataRelation dr in dsB.Relations) {
                            foreach (DataRow crow in drA.GetChildRows(dr))
                            {
                                dsC.Tables[dr.ChildTable.TableName].Rows.Add(crow.ItemArray);
                            }
						}
						dcb(parameters, dsC);
					}
				}
			}
		}

		public DataSet DataByGBox(long idLayer, long[] idLayerChilds, DateTime time, XBox gb) {
			DataSet ds = null;
			// A plain read is used when there are no children or the only child is the layer
			// itself. This method never returns null, because a null result is replaced by an
			// empty DataSet.
			if (idLayerChilds == null || idLayerChilds.Length == 0 || (idLayerChilds.Length == 1 && idLayerChilds[0]==idLayer))
			{
				long[] arrlong = {idLayer};
				ds = Data(arrlong, ToIntBounds(gb), time);
			}
			else
				ds = ExtractAreaWithChildren(new AreaOfInterest(idLayer, gb, time), idLayerChilds, null, null);

			if (ds == null)
				ds = new DataSet();

			return ds;
		}

		public DataSet DataByGBox(long idLayer, long[] idLayerChilds, DateTime time, XBox gb, long oid) {
			// A recent set from GetRecentDataSet is preferred when available, and otherwise the
			// box read is used.
			DataSet ds2 = GetRecentDataSet(idLayer, idLayerChilds, time, gb, oid);
			if (ds2 != null)
				return ds2;
			return DataByGBox(idLayer, idLayerChilds, time, gb);
		}

		public void GeoRead(AreaOfInterest area, long[] idLayerChilds, DataSetCallBack dcb, object parameters) {
			// The returned set is discarded, so this method only delivers data through the
			// callback.
			DataSet dsB = ExtractAreaWithChildren(area, idLayerChilds, dcb, parameters);
		}

		internal DataSet ExtractAreaWithChildren(AreaOfInterest area, long[] idLayerChilds, DataSetCallBack dcb, object parameters) {
			DataSet dsResult = null;
			// Without children, the result stays null, because rows are delivered through GeoData
			// and the callback. With children, request code 1 is passed to ExtractLayers, and a
			// child id equal to the master id is skipped.
			bool t = false;
			if (idLayerChilds == null || idLayerChilds.Length == 0) {
				if (dcb != null) {				
					DataCallBack c = new DataCallBack(this.InvokeRowCallback);					
					GeoData(area, c, new object[] {parameters, dcb, null}, t);
				} else {
					GeoData(area, null, null, t);
				}
			}
			else
			{
				long[] idlayersForExtracting = {area.idLayer};
				DataSet dsB = new DataSet();
				DataSet dsP = new DataSet();

				DataSet ds0 = ExtractLayers(idlayersForExtracting, ToIntBounds(area.gb), area.date, null, null, 1);
				DataTable dtA;
				if (ds0.Tables.Count == 0 || (dtA = ds0.Tables[0]) == null)
					return null;

				ds0.Tables.Remove(dtA);
				dsP .Tables.Add(dtA.Clone());

				dsB .Tables.Add(dtA);
	
				foreach (long idlayerchild in idLayerChilds)
				{
					if (idlayerchild == idlayersForExtracting[0])
						continue;
					DataTable dtH = DataByOid(idlayerchild, dtA, area.date);
					if (dtH != null) 
					{
						if (dtH.DataSet != null) dtH.DataSet.Tables.Remove(dtH);
						dsB.Tables.Add(dtH);
						// This Relations.Add overload creates constraints. That requires oid
						// values to be unique in the master table and every oidma value to have a
						// parent row.
						if (dcb != null)	
							dsB .Relations.Add(dtH .TableName, 
								dtA .Columns["oid"], 
								dtH .Columns["oidma"]);
						dsP.Tables.Add(dtH .Clone());
					}
				}

				if (dcb != null) {
					// The same dsP object is cleared and refilled for each master row. A callback
					// must therefore copy anything it keeps, because the next row overwrites the
					// contents.
					foreach (DataRow drA in dtA.Rows) 
					{
						foreach (DataTable dtC in dsP.Tables)
							dtC.Clear();
						dsP .Tables[dtA .TableName].Rows.Add(drA.ItemArray);
						foreach (DataRelation dds in dsB.Relations)
						{
							foreach (DataRow crow in drA.GetChildRows(dds))
							{
								dsP.Tables[dds.ChildTable.TableName].Rows.Add(crow.ItemArray);
							}
						}
						dcb(parameters, dsP);
					}
				}
				else
					dsResult = dsB;
			}
			return dsResult;
		}

		public void GeoData(AreaOfInterest area, DataCallBack dcb, object parameters, bool lastVersion) {
			long idLayerpaquete = area.idLayer;
			XBox gb = area.gb;
			DateTime date = area.date;
			long[] idlayersForExtracting = {idLayerpaquete};

			// freshLoad is cleared before the read. Results arrive through dcb, and the DataSet
			// returned by Data is ignored.
			this.freshLoad = false;
			Data(idlayersForExtracting, ToIntBounds(gb), date, dcb, parameters);
		}

		public IDataReader DataReaderDataByAttributes(long idLayer, string[] keys,string[] values, DateTime date, string columns, string condition) {
			// Only layers that are not in a distribution are accepted.
			if (catalog.AnyExistsInDistribution(new long[] {idLayer}))
				throw new Exception( Translator.T("Para funcionar correctamente la capa debe estar en el maestro"));
			// A non-blank columns or condition value is reduced to its first token by
			// GetFirstToken.
			if (columns != null)
				if (columns.Trim() != "")
					columns = GetFirstToken(columns);
			if (condition != null)
				if (condition.Trim() != "")
					condition = GetFirstToken(condition);
			// A null keys value replaces both keys and values with empty arrays, even when values
			// was supplied.
			if (keys == null) {
				keys = new string[0];
				values = new string[0];
			}
			ProxyServer[] pss = GetServersForLayer(idLayer);

			if (pss == null || pss.Length == 0)
				throw new Exception(Translator.T(String.Format("La capa {0} no existe o no tiene permisos de acceso", idLayer.ToString())));

			// The reader is opened on the first server returned for the layer.
			return pss[0].OpenDataReader(idLayer, keys, values, date, columns, condition);
		}

		public SortedList DataByAttributes(long idLayer, SortedList valueskey) {
			DateTime date = DateTime.Now;
			return DataByAttributes(idLayer, valueskey, date);
		}

		public SortedList DataByAttributes(long idlayer, SortedList valueskey, DateTime date) {
            SortedList sl = new SortedList();

            // Keys are converted to strings, and each value is read back by the key's string form
            // and cast to string. The result maps the layer id to the rows of the first table.
            string[] keys = new String[valueskey.Count];
            string[] vals = new String[valueskey.Count];
            long[] arrl = {idlayer};

            int j=0;
            while(j<valueskey.Count) {
                keys[j] = valueskey.GetKey(j).ToString();
                vals[j] = (string)valueskey[keys[j]];
                j++;
            }
            DataSet ds = DataByAttributes(arrl, keys, vals, date);

            sl.Add(idlayer, ds.Tables[0].Rows);

			return sl;
		}

		public DataSet DataByAttributes(long[] layerAlias, DateTime date) {
			return DataByAttributes(layerAlias, null, null, date);
		}

		public DataSet DataByAttributes(long[] layerAlias, string[] keys, string[] values, DateTime date) {
			return DataByAttributes(layerAlias, keys, values, date, null, null);
		}

		public DataSet DataByAttributes(long[] layerAlias, string[] keys, string[] values, DateTime date, DataCallBack dcb, object parameters) {
			// This overload passes no columns or condition and a maximum row count of 0 to the
			// full overload.
			return DataByAttributes(layerAlias, keys, values, date, dcb, parameters, null, null, 0);
		}

		public DataSet DataByAttributes(long[] layerAlias, string[] keys, string[] values, DateTime date, DataCallBack dcb, object parameters, string columns, string condition, int maxnumrows) {
			try 
			{
				accessCheck.SetThreadId();

				if (catalog.AnyExistsInDistribution(layerAlias))
				{
					// The loop keeps the last key that matches activeCatalogEntry.Label, ignoring
					// case, and its value must parse as an int. For example, keys {"x","LABEL"}
					// with values {"a","7"} narrow the ids with checkGeoAlias(idlayers, 7).
					long[] idlayers = catalog.ExpandAllToDistributedIds(layerAlias, true);

					// Si hay key cabeza de lista se levanta solo la caja que tenga asociada.
					if (keys != null && keys.Length > 0)
					{
						int keyPos = -1;
						for (int i = 0; i < keys.Length; i++)
							if (keys[i].ToUpper() == activeCatalogEntry.Label.ToUpper())
								keyPos = i;

						if (keyPos > -1)
							idlayers = activeCatalogEntry.checkGeoAlias(idlayers, Convert.ToInt32(values[keyPos]));
					}

					DataSet ds2 = DataByAttributes(idlayers, keys, values, date, dcb, parameters, columns, condition, maxnumrows);
					catalog.MergeTablesByGroup(ds2);
					return ds2;
				}

				DataSet disTotCache = new DataSet();
				DataSet disTot = null;
				ProxyServer[] thinClients;
				long[] vdaux = null;

				if (keys == null) 
				{
					keys = new string[0];
					values = new string[0];
				} 

				UtilidadesBD utilBD = new UtilidadesBD();
				vdaux = layerAlias;

				if (columns != null)
					if (columns.Trim() != "")
						columns = GetFirstToken(columns);
				if (condition != null)
					if (condition.Trim() != "")
						condition = GetFirstToken(condition);


				// The callback is wrapped in the same order as in ExtractLayers, with the security
				// wrapper inside the catalog wrapper.
				if (securityManager!=null)
				{
					securityManager.Open();
					try
					{
						if (dcb != null)
						{
							object[] parametrosSecurityManagerTake = {parameters, dcb, date};
							dcb = new DataCallBack(InvokeRowCallback2);
							parameters = parametrosSecurityManagerTake;
						}
					}
					catch(Exception e)
					{
						ErrorLogin(e);
						throw;
					}
					finally
					{
						securityManager.Close();
					}
				}

				if (dcb != null)
				{
					object[] parametros2 = { parameters, dcb };
					dcb = new DataCallBack(catalog.InvokeDataCallback);
					parameters = parametros2;
				}

				// Levantamos las cajas que residan en disco.
				for (int i = 0; i < vdaux.Length; i++)//Para cada capa
				{
					// A layer whose only server is local, read with a callback, streams its rows
					// directly. Those rows never enter disTotCache, so they are not delivered a
					// second time below.
					thinClients = GetServersForLayer(vdaux[i]);
					
					if (thinClients != null)
					{
						// Esto significa que la capa es solo local.
						if (thinClients.Length == 1 && thinClients[0].IsLocal && dcb != null)
						{
							long[] capaProxy = {vdaux[i]};
							thinClients[0].SendChangesWithCallback(capaProxy, keys, values, date, dcb, parameters, columns, condition, maxnumrows);
							continue;
						}

						// Servers are tried in order, and the first one that returns a non-null
						// set is used before the loop breaks. A cache server is used only when the
						// layer has exactly one proxy server. The first result becomes disTotCache
						// itself, and later results merge their first table into it.
						for (int j=0;j<thinClients.Length;j++)
							if (thinClients[j].isCache)
							{
								int numOfProxyServers = GetNumProxyServers(vdaux[i]);
								if (numOfProxyServers!=1)
									continue;
								long[] lclax = {vdaux[i]};

								disTot = thinClients[j].GetChangesDataSet(lclax, keys, values, date, columns, condition, maxnumrows);
								if (disTot == null)
									continue;
								if (disTotCache.Tables.Count == 0)
									disTotCache = disTot;
								else
								{
									DataTable dtaux = disTot.Tables[0];
									disTotCache.Merge(dtaux);
								}
								disTot = null;
								break;
								
							}
							else
							{
								long[] lclax = {vdaux[i]};
								disTot = thinClients[j].GetChangesDataSet(lclax, keys, values, date, columns, condition, maxnumrows);
								if (disTot == null)
									continue;
								if (disTotCache.Tables.Count == 0)
									disTotCache = disTot;
								else
								{
									DataTable dtaux = disTot.Tables[0];
									disTotCache.Merge(dtaux);
								}
								disTot = null;
								break;
							}
					}
				}


				// Without a callback, permissions are applied to the collected set. With a
				// callback, each layer's table, named by its id, is fed row by row to dcb, and
				// layers with no table are skipped.
				if (dcb == null)
				{
					LoadPermissionLayers(disTotCache, date);
				}
				else 
				{
					if (vdaux != null) 
					{
						foreach (long idlayeraux in vdaux)
						{
							if (!disTotCache.Tables.Contains(idlayeraux.ToString()))
								continue;
							foreach (DataRow dr in disTotCache .Tables[idlayeraux.ToString()].Rows) 
							{
								dcb(parameters, dr);
							}
						}
					} 
					else
					{
						foreach (long idlayeraux in layerAlias)
						{
							foreach (DataRow dr in disTotCache .Tables[idlayeraux.ToString()].Rows) 
							{
								dcb(parameters, dr);
							}
						}
					}
				}
				// AcceptChanges runs before the tables are prefixed, so the returned rows carry no
				// pending changes.
				disTotCache .AcceptChanges();
				catalog.PrefixAllTables(disTotCache);

				return disTotCache;
			} 
			finally 
			{
				accessCheck.ReleaseThreadId();
			}
		}

		/// <param name="idLayer">Capa del entorno</param>
		/// <param name="idLayerChildren">Capas hijas de la capa del entorno</param>
		/// <param name="keys">Clave para las cajas del entorno</param>
		/// <param name="values">valores para la clave del entorno</param>
		/// <param name="date">Fecha a la que se pide la consulta</param>
		/// <returns>DataSet con las tablas relacionadas con los hijos en relacion uno a muchos.</returns>
		public DataSet DataByAttributesChildren (long idLayer, long[] idLayerChildren, string[] keys,string[] values, DateTime date) {
			// A null or empty master result returns null. The master table is renamed to the layer
			// id, and each child table found by DataByOid is detached, renamed to its id and
			// related from oid to oidma with constraints. A child id listed twice makes Tables.Add
			// throw DuplicateNameException.
			DataTable dt = null;
			long[] a_idLayer = {idLayer};
			DataSet ds = DataByAttributes(a_idLayer, keys, values, date);

			if (ds == null || ds.Tables.Count == 0)
				return null;

			ds.Tables[0].TableName = idLayer.ToString();

			for (int i = 0; i < idLayerChildren.Length; i++) {
				dt = DataByOid(idLayerChildren[i], ds.Tables[0], date);
				
				if (dt != null) {
					if(dt.DataSet!=null)
						dt.DataSet.Tables.Remove(dt);
				}
				if (dt == null)
					continue;
				dt.TableName = idLayerChildren[i].ToString();
				ds.Tables.Add(dt);
				DataRelation dr = ds.Relations.Add(dt.TableName, ds.Tables[0].Columns["oid"], dt.Columns["oidma"]);
			}
			ds.AcceptChanges();
			return ds;
		}

		#endregion Metodos Data
		#endregion Metodos de Lectura a Datos
	}
}
