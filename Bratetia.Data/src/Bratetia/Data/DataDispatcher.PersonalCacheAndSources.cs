/*
 * Loads and tracks version information for data layers across proxy servers, cache servers and a
 * local personal cache. It also exposes the dispatcher's configuration switches, catalog lookups
 * and error logging. GetVersionUbicaciones gathers layer ids, sets up a version-only request for
 * each layer and hands it to LoadDataSets. LoadDataSets groups the layers by server, asks each
 * server for codelist changes and records the returned versions through UpdateLayerVersion.
 * CollectResultTables, FetchLayerData and FetchVersionFromServer pull data from the cache server
 * chosen by FindCacheServer, and method calls on the personalCache field happen inside a lock on
 * countpersonalCache.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using Bratetia.Globalization;
using System.Collections;
using Bratetia.Geometry;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.ComponentModel;
using Bratetia.Network;
using Bratetia.SimpleControls;

using Bratetia.AliasManager;

namespace Bratetia.Data {
	#region class DataDispatcher
	public partial class DataDispatcher:ISecurityManagerDataDispatcher,IDisposable {
		/// <summary>
		/// Refreshes the stored versions of the given layers, or of every layer in the external
		/// catalog's sygParametroValor table when the argument is null. Layers that exist in the
		/// distribution are replaced by their expanded ids, and the method recurses with those. The
		/// remaining work runs only when the configuration enables a personal cache. Any exception
		/// is written through ErrorLogin and then rethrown unchanged.
		/// </summary>
		public void GetVersionUbicaciones(long[] layerAliasForExtractingArg) { 
			try {
				GetFirstCacheServer();
				System.Data.DataSet tabla=new System.Data.DataSet();
				ArrayList layerAliasForExtracting=new ArrayList();
				long[] layerAliasForExtractingT=layerAliasForExtractingArg;
				if (layerAliasForExtractingT==null) {
					layerAliasForExtractingT=new long[catalog.DsExternalCatalog.Tables["sygParametroValor"].Rows.Count];
					// indice is a short, so this fill expects the table to hold no more than 32767
					// rows.
					short indice=0;
					foreach (DataRow dr in catalog.DsExternalCatalog.Tables["sygParametroValor"].Rows) {
						layerAliasForExtractingT[indice++]=this.ToDataInfo(dr).Id;
					}
				}
				if (layerAliasForExtractingT!=null && catalog.AnyExistsInDistribution(layerAliasForExtractingT))
				{
					// The expanded ids carry on in the recursive call, and returning here stops
					// the personal-cache pass below from also running for the unexpanded request.
					long[] layerIdArg=catalog.ExpandIds(layerAliasForExtractingT);
					GetVersionUbicaciones(layerIdArg);
					return;
				}
				if (configuration.PathPersonalCache!=null) {
					if (configuration.PathPersonalCache.UsePersonalCache) {
						// The same lock guards personal cache use in GetRecentDataSet and
						// UpdateLayerVersion. C# locks are re-entrant on one thread, so the nested
						// call below can take it again.
						lock (countpersonalCache) {
							int i;
							if (personalCache==null) {
								// On first use the local cache is created and then filled by a
								// nested call with null, which covers all catalog layers. Because
								// personalCache is no longer null by then, that nested call skips
								// this branch.
								personalCache=new manLocal(configuration.PathPersonalCache.Path+Internal.StringTable.di(12766),catalog.DsExternalCatalog,this);
								GetVersionUbicaciones(null);
							}
							if (catalog.DsExternalCatalog==null) {
								GetCatalog(951753);
							}
							if (layerAliasForExtractingT==null) {
								layerAliasForExtractingT=new long[catalog.DsExternalCatalog.Tables["sygParametroValor"].Rows.Count];
								short indice=0;
								foreach (DataRow dr in catalog.DsExternalCatalog.Tables["sygParametroValor"].Rows) {
									layerAliasForExtractingT[indice++]=this.ToDataInfo(dr).Id;
								}
								layerAliasForExtractingT=catalog.ExpandIds(layerAliasForExtractingT);
							}
							// freshLoad is the value read and written by the GetLatestVersion
							// property.
							freshLoad=true;
							for (i=0;i<layerAliasForExtractingT.Length;i++) {
								layerAliasForExtracting.Add(layerAliasForExtractingT[i]);
							}
							// Each layer gets a version-only arrayVersion, a four-element int
							// array passed as chfVersions, and a five-element long array whose
							// first slot is 1. LoadDataSets sizes each layer's version array as
							// that length divided by five, which gives one slot per layer.
							object[] configuracion=new object[layerAliasForExtractingT.Length];
							object[] chfVersions=new object[layerAliasForExtractingT.Length];
							arrayVersion[] versions=new arrayVersion[layerAliasForExtractingT.Length];
							// Runs before LoadDataSets, so the reset comes before any version is
							// applied through UpdateLayerVersion.
							personalCache.resetRecent();
							for (short j=0;j<layerAliasForExtractingT.Length;j++) {
								versions[j]=new arrayVersion();
								versions[j].setOnlyVersion();
								chfVersions[j]=new int[4];
								configuracion[j]=new long[1+4];
								long[] aux=(long[])configuracion[j];
								aux[0]=1;
							}
							ArrayList a;
							SortedList noCacheLayers;
							ArrayList cambiadoas;
							// firsttime is 0 and unstableLayers is null. Because every version is
							// version-only, LoadDataSets skips CollectResultTables and only
							// records the returned versions, so the out values and the returned
							// DataSet are left unused here.
							LoadDataSets(layerAliasForExtracting,chfVersions,versions,out a,out noCacheLayers,configuracion,null,out cambiadoas,null,0);
						}
					}
				}
			} catch (Exception ex) {
				DataDispatcher.ErrorLogin(ex);
				throw;
			}
		}
		/// <summary>
		/// Maps a layer id to the id the given server uses for it, read from one column of the
		/// server's layer info row.
		/// </summary>
		internal long GetLayerId(long idLayerArg, ProxyServer server) {
			System.Data.DataRow dr=server.GetLayerInfo(idLayerArg);
			return System.Convert.ToInt64(dr[Internal.StringTable.di(9522)]);
		}
		/// <summary>
		/// Searches only when cacheTable holds more than one entry for the layer. Entries are
		/// walked in SortedList key order, and the first enabled server that is a cache or has the
		/// given category, and whose TryLayerBox accepts the layer with chfVersions, is returned
		/// with onlineIdLayer set to its id for the layer. Otherwise it returns null and
		/// onlineIdLayer stays 0.
		/// </summary>
		internal ProxyServer FindCacheServer(long LayerAlias,int[] chfVersions,out long onlineIdLayer) {
			onlineIdLayer=0;
			SortedList onLineLAyers=(SortedList)cacheTable[LayerAlias];
			if (onLineLAyers.Count>1) {
				IDictionaryEnumerator enume=onLineLAyers.GetEnumerator();
				while (enume.MoveNext()) {
					DictionaryEntry de=(DictionaryEntry)enume.Current;
					ArrayList al=(ArrayList)de.Value;
					foreach (ProxyServer item in al) {
						if (item.Enabled) {
							if (item.isCache || item.Category==Internal.StringTable.di(12807)) {
								ICacheManager cache=(ICacheManager)item;
								if (cache.TryLayerBox(new long[]{LayerAlias},chfVersions)[0]) {
									onlineIdLayer=GetLayerId(LayerAlias,item);
									return item;
								}
							}
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Disables the server FindCacheServer picks for each layer. Since FindCacheServer skips
		/// disabled servers, a server switched off for one layer is not picked again for later
		/// layers in the same array.
		/// </summary>
		internal void DisableServersForLayers(long[] LayerAlias,int[] chfVersions) {
			long onlineIdLayer;
			foreach (long item in LayerAlias) {
				ProxyServer ps=this.FindCacheServer(item,chfVersions,out onlineIdLayer);
				if (ps!=null) {
					ps.Enabled=false;
				}
			}
		}
		/// <summary>
		/// Removes from the given personal cache each cacheTable layer that has a server of the
		/// given category. A layer with several such servers is deleted once per server.
		/// </summary>
		internal void DeleteLocalLayers(manLocal personalCache) {
			foreach (DictionaryEntry de in cacheTable) {
				foreach (DictionaryEntry item in (SortedList)de.Value) {
					foreach (ProxyServer prServer in (ArrayList)item.Value) {
						if (prServer.Category==Internal.StringTable.di(12807))
						{
							personalCache.deleteSingeLayerLocal((long)de.Key);
						}
					}
				}
			}
		}
		/// <summary>
		/// Reads the layer's latest version from the server into a one-element array. It then
		/// fetches the dataset for the server-side id with no lower time bound, since new
		/// DateTime(0) equals DateTime.MinValue. It always returns true, so CollectResultTables
		/// treats this path as a success.
		/// </summary>
		internal bool FetchVersionFromServer(long Layer,long onLineDi,long[] idLayer,out arrayVersion[] newVersion,ProxyServer server,out DataSet ds) {
			newVersion=arrayVersion.createArray(1);
			newVersion[0].add(Layer,server.GetLastVersionBySource(Layer,false));
			ds=server.GetDataSetByLayers(new long[]{onLineDi},idLayer,new DateTime(0));
			return true;
		}
		internal bool FetchLayerData(long[] Layer,arrayVersion[] lastVersion,out arrayVersion[] newVersions,out DataTable dtProcessedComandsEvents,object parameters,out DataSet dsWithoutLogins,ProxyServer server,long onLineDi,long LayerAlias,arrayVersion inVersion,arrayVersion BadVersion,ref bool alreadyTreated) {
			// Servers of this category start with res false and only query once the loop below
			// reaches index 0, which happens only when Layer is non-empty; other servers always
			// query. Example: an empty Layer on such a server returns false with all out values
			// null.
			bool res=server.Category==Internal.StringTable.di(12807)?false:true;
			long[] LayerAlias2=new long[Layer.Length];
			ArrayList onLineId=new ArrayList(1);
			onLineId.Add(LayerAlias);
			dtProcessedComandsEvents=null;
			dsWithoutLogins=null;
			newVersions=null;
			for (short i=0;i<LayerAlias2.Length;i++) {
				LayerAlias2[i]=Layer[i];
				if (server.Category==Internal.StringTable.di(12807) && i%5==0) res=true;
			}
			if (res) {
				// Queries the server for this single layer, wrapping each argument in a
				// one-element array.
				dsWithoutLogins=server.GetCodelistChanges(onLineDi,onLineId,new object[]{parameters},new arrayVersion[]{inVersion},new arrayVersion[]{BadVersion},out newVersions,out dtProcessedComandsEvents,new object[]{LayerAlias2},new object[]{lastVersion});
				// For servers of that category, indices 0, 5, 10 and so on that still have no
				// version take the first returned version.
				for (short i=0;i<LayerAlias2.Length;i++) {
					if(server.Category==Internal.StringTable.di(12807) && i%5==0) {
						if(!lastVersion[i].withVersion()) {
							lastVersion[i].copy(newVersions[0]);
						}
					}
				}
			}
			return res;
		}
		/// <summary>
		/// Gathers data tables from cache servers for each layer whose recovered version is flagged
		/// against its bad version; layers without a cache server are skipped. Codelist layers go
		/// through FetchLayerData and other layers through FetchVersionFromServer. On success
		/// versionsRecover[i] is overwritten in the caller's array, the first table is kept when it
		/// has rows, and a non-empty events table is renamed and kept too.
		/// </summary>
		internal ArrayList CollectResultTables(ArrayList Layer2,object[] parameters2,arrayVersion[] versionsRecover,arrayVersion[] BadVersion,object[] LayerAlias2,object[] lastVersion) {
			System.Data.DataSet result=null;
			long onLineDi;
			bool s;
			ProxyServer server;
			ArrayList ret=new ArrayList();
			for (short i=0;i<Layer2.Count;i++) {
				if (versionsRecover[i].minusorbadVersion(BadVersion[i])) {
					server=this.FindCacheServer((long)Layer2[i],(int[])parameters2[i],out onLineDi);
					if (server!=null) {
						arrayVersion[] newVersion;
						DataTable dtProcessedComandsEvents;
						bool alreadyTreated=false;
						if (IsCodelistLayer((long)Layer2[i])) {
							s=this.FetchLayerData((long[])LayerAlias2[i],(arrayVersion[])lastVersion[i],out newVersion,out dtProcessedComandsEvents,parameters2[i],out result,server,onLineDi,(long)Layer2[i],versionsRecover[i],BadVersion[i],ref alreadyTreated);
						} else {
							s=this.FetchVersionFromServer((long)Layer2[i],onLineDi,(long[])LayerAlias2[i],out newVersion,server,out result);
							dtProcessedComandsEvents=null;
						}
						if (s) {
							if (!alreadyTreated) {
								versionsRecover[i]=newVersion[0];
							}
							if(result!=null) {
								if (result.Tables[0]!=null) {
									if (result.Tables[0].Rows.Count>0) {
										ret.Add(result.Tables[0]);
									}
								}
							}
							if(dtProcessedComandsEvents!=null) {
								if (dtProcessedComandsEvents.Rows.Count>0) {
									// Events tables get a fixed name, unlike the data tables added
									// above, which keep their own names.
									dtProcessedComandsEvents.TableName=Internal.StringTable.di(12818);
									ret.Add(dtProcessedComandsEvents);
								}
							}
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// Builds a DataSet from the personal cache's recent tables, first for LayerAlias and then
		/// for each id in idLayer. Returns null when there is no personal cache, when the main
		/// layer has no recent table, or when an id has no recent table and getRecent reports
		/// LayerEqual false. With LayerEqual true, a missing table is replaced by an empty
		/// structure from GetTableStructure.
		/// </summary>
		private DataSet GetRecentDataSet(long LayerAlias,long[] idLayer,DateTime DateFrom,XBox box,long AliasMDI) {
            try
            {
                // The thread id is released in finally, so every return path, including the early
                // nulls, ends the access check.
                accessCheck.SetThreadId();
                DataSet ds = null;
                DataTable Analisis;
                bool LayerEqual;
                short i;
                if (personalCache != null)
                {
                    lock (countpersonalCache)
                    {
                        if ((Analisis = personalCache.getRecent(out LayerEqual, LayerAlias, AliasMDI, DateFrom)) == null)
                        {
                            return null;
                        }
                        else
                        {
                            if (ds == null) ds = new DataSet();
                            // Adding a copy leaves the cache's own table untouched and keeps to
                            // the rule that a DataTable belongs to at most one DataSet.
                            ds.Tables.Add(Analisis.Copy());
                            for (i = 0; i < idLayer.Length; i++)
                            {
                                if ((Analisis = personalCache.getRecent(out LayerEqual, idLayer[i], AliasMDI, DateFrom)) == null)
                                {
                                    if (!LayerEqual)
                                    {
                                        return null;
                                    }
                                }
                                if (Analisis == null)
                                {
                                    Analisis = GetTableStructure(idLayer[i]);
                                    UtilidadesBD.ResetColumnValues(Analisis);
                                }
                                if (ds == null) ds = new DataSet();
                                if (Analisis != null) ds.Tables.Add(Analisis.Copy());
                            }
                        }
                    }
                }
                return ds;
            }
            finally
            {
                accessCheck.ReleaseThreadId();
            }
		}
		/// <summary>
		/// Groups the layers by server through GroupServersWithOptions, and for each server
		/// resolves last and bad versions. It asks that server for codelist changes when any
		/// layer's version differs from its bad version. In version-only mode the returned versions
		/// are only recorded through UpdateLayerVersion and Result stays empty. Otherwise the
		/// tables are merged into Result, the events are added to dtProcessedComandsEvents and the
		/// versions to NoCacheLayers.
		/// </summary>
		private DataSet LoadDataSets(ArrayList layerAliasForExtracting,object[] chfVersions,arrayVersion[] versions,
			out ArrayList dtProcessedComandsEvents,out SortedList NoCacheLayers,
			object[] parameters,object[] LayerAlias,
			out ArrayList dsWithoutLogins,System.Collections.Hashtable unstableLayers,int firsttime) 
		{
			System.Data.DataSet Result=new System.Data.DataSet();
			System.Data.DataSet ds=null;
			dtProcessedComandsEvents=new ArrayList();
			NoCacheLayers=new SortedList();
			dsWithoutLogins=new ArrayList();
			Hashtable Tipos=this.GroupServersWithOptions(layerAliasForExtracting,true);
			ProxyServer[] servidores=new ProxyServer[Tipos.Count];
			IDictionaryEnumerator key_alias=Tipos.GetEnumerator();
			int indiceTipo=0;
			if (unstableLayers!=null) {
				// An empty unstableLayers table ends the call with null, leaving the out lists
				// empty.
				if (unstableLayers.Count==0) {
					return null;
				}
				// The layers to recover are passed in parameters[0] as -4 followed by the table's
				// keys; for keys 7 and 9 that is {-4, 7, 9}.
				long[] recoveredLayers=new long[unstableLayers.Count+1];
				recoveredLayers[0]=-4;
				int po=1;
				foreach (long des in unstableLayers.Keys) {
					recoveredLayers[po]=des;
					++po;
				}
				parameters[0]=recoveredLayers;
			}
			while (key_alias.MoveNext()) {
				servidores[indiceTipo]=(ProxyServer)key_alias.Key;
				ArrayList aliases=(ArrayList)key_alias.Value;
				arrayVersion[] resultVersions=arrayVersion.createArray(aliases.Count);
				arrayVersion[] lastVersions;
				arrayVersion[] badVersions;
				// LayerAlias is built only once, during the first server group, with arrays of
				// length parameters[p].Length / 5. A five-element entry from GetVersionUbicaciones
				// gives one slot.
				if (LayerAlias==null && parameters!=null) {
					LayerAlias=new object[aliases.Count];
					for (short p=0;p<aliases.Count;p++) {
						long[] aux=(long[])parameters[p];
						LayerAlias[p]=arrayVersion.createArray(aux.Length/5);
					}
				}
				this.ResolveVersions(aliases,layerAliasForExtracting,versions,out lastVersions,out badVersions);
				// Cache tables are collected only outside version-only mode and when firsttime is
				// not 1.
				if (!versions[0].onlyVersion() && firsttime!=1) {
					System.Collections.ArrayList userServEventsDt=this.CollectResultTables(aliases,chfVersions,lastVersions,badVersions,parameters,LayerAlias);
					foreach (object item2 in userServEventsDt) {
						dsWithoutLogins.Add(item2);
					}
					for (short i=0;i<aliases.Count;i++)	{
						if (IsCodelistLayer((long)aliases[i])) {
							versions[i].sumVersion(lastVersions[i]);
							resultVersions[i].copy(lastVersions[i]);
							long[] aux=(long[])parameters[i];
							arrayVersion[] laysAux=(arrayVersion[])LayerAlias[i];
							if (i==0) {
								laysAux[i].sumVersion(versions[i]);
							}
							NoCacheLayers.Add(aliases[i],lastVersions[i]);
						}
					}
					for (short i=0;i<aliases.Count;i++) {
						this.UpdateLayerVersion((long)aliases[i],lastVersions[i]);
					}
				}
				bool newVersions=false;
				// newVersions turns true at the first layer whose bad version is empty or differs
				// from versions[k]. Layers that match their bad version are passed over.
				for (int k=0;!newVersions && k<lastVersions.Length;k++) {
					if (badVersions[k].withVersion()) {
						if (versions[k].equal(badVersions[k])) continue;
					}
					newVersions=true;
				}
				if (newVersions) 
				{
					// Removal comes first because SortedList.Add throws on an existing key, and
					// the codelist loop above may already have added these aliases.
					if (!versions[0].onlyVersion()) {
						for (int k=0;k<aliases.Count;k++) {
							NoCacheLayers.Remove(aliases[k]);
						}
					}
					DataTable dtEvents;
					// One request per server covers all aliases of its group.
					ds=servidores[indiceTipo].GetCodelistChanges(-1,
						aliases,
						chfVersions,
						lastVersions,
						badVersions,
						out resultVersions,
						out dtEvents,
						parameters,
						LayerAlias);
					if (versions[0].onlyVersion()) {
						for (short counter=0;counter<aliases.Count;counter++) {
							// Each alias of the group is given the first returned version.
							this.UpdateLayerVersion((long)aliases[counter],resultVersions[0]);
						}
					}
					if (!versions[0].onlyVersion()) {
						for (int k=0;k<aliases.Count;k++) {
							NoCacheLayers.Add(aliases[k],resultVersions[k]);
						}
						MergeAllTables(Result,ds);
						dtProcessedComandsEvents.Add(dtEvents);
					}
				}
				indiceTipo++;
			}
			return Result;
		}
		/// <summary>
		/// Adds version to the base version of every source layer behind idLayer, using the layer's
		/// first server unless that one is local and a second exists. A new source id stores
		/// version as given, while an existing one accumulates it with sumVersion. When a personal
		/// cache exists, the version is also applied there under the lock.
		/// </summary>
		internal void UpdateLayerVersion(long idLayer,arrayVersion version) {
			ProxyServer[] servers=GetServersForLayer(idLayer);
			// servers must be non-empty, since index 0 of an empty array throws.
			ProxyServer us=servers[0];
			if (us.IsLocal && servers.Length>1) {
				us=servers[1];
			}
			ArrayList idLayers=GetSourceLayerIds(us,idLayer);
			for (int i=0;i<idLayers.Count;i++) {
				if (baseVersions[idLayers[i]]!=null) {
					((arrayVersion)baseVersions[idLayers[i]]).sumVersion(version);
				} else {
					baseVersions.Add(idLayers[i],version);
				}
				if (personalCache!=null) {
					lock(countpersonalCache) {
						personalCache.applyVersion((long)idLayers[i],version);
					}
				}
			}
		}
		/// <summary>
		/// Returns a new empty DataSet whatever the arguments.
		/// </summary>
		private DataSet CreateEmptyDataSet(bool flag,long[] Layer,int[] firstValues,int[] secondValues,long[] ids,byte[] types) {
			return new DataSet();
		}
		public static event AspCommErrorRecoveryHandler OnAspCommErrorRecovery {
			add {
				aspCommErrorRecoveryHandler+=value;
			}
			remove {
				aspCommErrorRecoveryHandler-=value;
			}
		}
		public static bool UsePreferencesMdb {
			get {
				return Bratetia.Preferences.PreferencesConfig.UseMdb;
			}
			set {
				Bratetia.Preferences.PreferencesConfig.UseMdb=value;
			}
		}
		public bool CloneCatalogAndCodelistTables {
			get {
				return cloneCatalogFlag;
			}
			set {
				cloneCatalogFlag=value;
			}
		}
		/// <summary>
		/// The lock covers only reading and replacing the list reference; the list returned by the
		/// getter is the same object other callers receive.
		/// </summary>
		public static List<int> ListaSegundosReintento {
			get {
				lock (retryLockTable) {
					return batchSizes;
				}
			}
			set {
				lock (retryLockTable) {
					batchSizes=value;
				}
			}
		}
		/// <summary>
		/// Throws when no server is found for the layer, with the layer id appended to the message;
		/// otherwise it returns a new connection from that server.
		/// </summary>
		public System.Data.IDbConnection getConnection(long idlayer) {
			ProxyServer server=GetOnLineIfpossibleProxyServerFromIdLayer(idlayer);
			if (server==null) {
				throw new Exception(Internal.StringTable.di(12833)+idlayer);
			}
			return server.CreateConnection2();
		}
		public bool ActivateSimultaneusAccessCheck {
			get {
				return accessCheck.CheckActivate;
			}
			set {
				accessCheck.CheckActivate=value;
			}
		}
		public static event DataDispatcher.CloseFileRequested OnCloseFileRequest {
			add {
				closeFileRequest+=value;
			}
			remove {
				closeFileRequest-=value;
			}
		}
		[Browsable(false)]
		public static string pathErrorLogin {
			get {
				return errorLoginPath;
			}
			set {
				errorLoginPath=value;
			}
		}
		[Browsable(false)]
		public static string ApplicationId {
			get {
				// Computed while the cached value is blank: the AppDomain friendly name, or, if
				// that exceeds 30 characters, a fixed prefix plus its last 20 characters. Example:
				// a 45-character name keeps characters 25 to 44. Setting a blank value makes the
				// next read compute it again.
				if (applicationIdCache.Trim().Length==0) {
					applicationIdCache=AppDomain.CurrentDomain.FriendlyName;
					if (applicationIdCache.Length>30) {
						applicationIdCache=Internal.StringTable.di(12908)+applicationIdCache.Substring(applicationIdCache.Length-20,20);
					}
				}
				return applicationIdCache;
			}
			set {
				applicationIdCache=value;
			}
		}
		[Browsable(false)]
		public static byte RomperTemporalidadCambiosPequeños {
			get {
				return defaultTypeCode;
			}
			set {
				defaultTypeCode=value;
			}
		}
		public string InstanceApplicationId {
			get {
				// A blank instance id falls back to the static ApplicationId.
				if (instanceAppId.Trim().Length==0) {
					return ApplicationId;
				}
				return instanceAppId;
			}
			set {
				// Values over 50 characters are rejected with an exception before being stored.
				if (value.Length>50) {
					throw new Exception(Internal.StringTable.di(12915));
				}
				instanceAppId=value;
			}
		}
		[Browsable(false)]
		public LockManager lockManager {
			get {
				return lockManager2;
			}
		}
		[Browsable(false)]
		public TimeSpan CodelistExpireGap {
			get {
				return CodelistManager.DefaultExpireGap;
			}
			set {
				CodelistManager.DefaultExpireGap=value;
			}
		}
		public bool allowUpdateFieldRequired {
			get {
				return securityEnabled;
			}
			set {
				// Without a security manager the value is stored as given; once one exists, any
				// assignment sets the flag to true.
				if (securityManager==null) {
					securityEnabled=value;
					return;
				}
				securityEnabled=true;
			}
		}
		public DataConfiguration GetInternalDataConfiguration(int id) {
			// Returns the configuration only for the same constant passed to GetCatalog elsewhere
			// in this file; any other id yields null.
			if (id!=951753) {
				return null;
			}
			return configuration;
		}
		/// <summary>
		/// Appends one entry per exception to a daily file built from errorLoginPath, and does
		/// nothing when that path is empty. Each call opens the file in Append mode and writes the
		/// time, message and stack trace. For a SqlException it also writes the class, error code,
		/// line, number, procedure, server, source and state. It ends with a closing line and
		/// closes the file.
		/// </summary>
		public static void ErrorLogin(Exception ex) {
			if (errorLoginPath=="") {
				return;
			}
			DateTime now=DateTime.Now;
			string path=errorLoginPath;
			path+=Internal.StringTable.di(13016);
			// Month and day are padded to two digits, so the fifth of March gives 03 and 05; the
			// padding leaves a four-digit year unchanged.
			path=path+now.Year.ToString().PadLeft(2,'0')+now.Month.ToString().PadLeft(2,'0')+now.Day.ToString().PadLeft(2,'0')+Internal.StringTable.di(13039);
			path=path.Replace(Internal.StringTable.di(13048),Internal.StringTable.di(7544));
			// The type-wide lock serializes writers, because the stream and writer fields are
			// static and shared by all instances.
			lock (typeof(DataDispatcher)) {
				errorLogStream=new FileStream(path,FileMode.Append,FileAccess.Write);
				errorLogWriter=new StreamWriter(errorLogStream);
				errorLogWriter.WriteLine(Internal.StringTable.di(13053)+now.Hour.ToString()+Internal.StringTable.di(13064)+now.Minute.ToString().PadLeft(2,'0')+Internal.StringTable.di(13064)+now.Second.ToString().PadLeft(2,'0'));
				errorLogWriter.WriteLine(Internal.StringTable.di(13067)+ex.Message);
				errorLogWriter.WriteLine(Internal.StringTable.di(13084)+ex.StackTrace);
				if (ex is SqlException) {
					SqlException sqlEx=(SqlException)ex;
					errorLogWriter.WriteLine(Internal.StringTable.di(13107)+sqlEx.Class.ToString());
					errorLogWriter.WriteLine(Internal.StringTable.di(13120)+sqlEx.ErrorCode.ToString());
					errorLogWriter.WriteLine(Internal.StringTable.di(13141)+sqlEx.LineNumber.ToString());
					errorLogWriter.WriteLine(Internal.StringTable.di(13067)+sqlEx.Message.ToString());
					errorLogWriter.WriteLine(Internal.StringTable.di(13164)+sqlEx.Number.ToString());
					errorLogWriter.WriteLine(Internal.StringTable.di(13179)+sqlEx.Procedure);
					errorLogWriter.WriteLine(Internal.StringTable.di(13200)+sqlEx.Server);
					errorLogWriter.WriteLine(Internal.StringTable.di(13215)+sqlEx.Source);
					errorLogWriter.WriteLine(Internal.StringTable.di(13230)+sqlEx.State.ToString());
				}
				errorLogWriter.WriteLine(Internal.StringTable.di(13243));
				errorLogWriter.Close();
				errorLogStream.Close();
			}
		}
		internal static string GetDefaultLabel() {
			return Internal.StringTable.di(13248);
		}
		public ArrayList GetIndexesInfo(long layer) {
			return GetIndexesInfo(layer,false);
		}
		/// <summary>
		/// Returns one Hashtable per catalog index of the layer, mapping each field name to whether
		/// its column position is within the index's last column. Some layers take their answer
		/// from the server's cache manager instead. This happens when the layer is outside the
		/// distribution, has exactly one server and no catalog indexes, and that server's ubication
		/// type matches the given category.
		/// </summary>
		public ArrayList GetIndexesInfo(long layer,bool excludeIndexesWithBadLastColumn) {
			ArrayList result=new ArrayList();
			if (catalog.DsExternalCatalog==null) {
				GetCatalog();
			}
			DataRow[] indexes=catalog.DsExternalCatalog.Tables[Internal.StringTable.di(6380)].Select(Internal.StringTable.di(13273)+layer.ToString());
			if (!catalog.ExistsInDistribution(layer)) {
				ProxyServer[] servers=GetServersForLayer(layer);
				if (servers.Length==1 && indexes.Length<1) {
					if (servers[0].GetTypeUbication()==Internal.StringTable.di(12807)) {
						return ((AccesoCache)servers[0]).cacheManager.GetIndexesInfo(layer);
					}
				}
			}
			for (int i=0;i<indexes.Length;i++) {
				DataRow[] columns=catalog.DsExternalCatalog.Tables[Internal.StringTable.di(6441)].Select(Internal.StringTable.di(13310)+indexes[i][Internal.StringTable.di(6430)].ToString(),Internal.StringTable.di(13339));
				byte lastColumn;
				if (indexes[i][Internal.StringTable.di(13382)]==DBNull.Value) {
					// A null last column becomes 255, the byte maximum, so every column counts as
					// included.
					lastColumn=255;
				} else {
					lastColumn=Convert.ToByte(indexes[i][Internal.StringTable.di(13382)]);
					// With exclusion on, an index whose last column exceeds its column count is
					// dropped. Example: lastColumn 4 with 3 columns is skipped.
					if (excludeIndexesWithBadLastColumn && lastColumn>columns.Length) {
						continue;
					}
				}
				Hashtable fields=new Hashtable();
				for (int j=0;j<columns.Length;j++) {
					DataRow[] fieldRows=catalog.DsExternalCatalog.Tables[Internal.StringTable.di(477)].Select(Internal.StringTable.di(13429)+columns[j][Internal.StringTable.di(5833)]);
					if (fieldRows.Length>0) {
						string fieldName=(string)fieldRows[0][Internal.StringTable.di(5265)];
						bool included;
						// Example: lastColumn 2 over column positions 1, 2 and 3 gives true, true
						// and false.
						if (Convert.ToByte(columns[j][Internal.StringTable.di(2798)])<=lastColumn) {
							included=true;
						} else {
							included=false;
						}
						// Hashtable.Add throws if two columns of one index map to the same field
						// name.
						fields.Add(fieldName,included);
					}
				}
				result.Add(fields);
			}
			return result;
		}
		/// <summary>
		/// Returns an empty, schema-only copy of the layer's table from a DataSet built once from
		/// the catalog. The catalog is reloaded first if it is missing or its sygParametroValor
		/// table is empty. When no table carries the id, the merged id from ResolveMergedId is used
		/// and the clone is renamed to the requested id. If neither table exists, it throws.
		/// </summary>
		public DataTable GetTableStructure(long idLayer) {
			if (dataSetCache==null) {
				if (catalog.DsExternalCatalog==null || catalog.DsExternalCatalog.Tables["sygParametroValor"].Rows.Count==0) {
					GetCatalog(951753);
				}
				dataSetCache=DataDispatcher.Catalog.ConvertCatalogToDatasetWithEmptyTables(catalog.DsExternalCatalog);
			}
			if (!dataSetCache.Tables.Contains(idLayer.ToString().Trim())) {
				long mergedId=catalog.ResolveMergedId(idLayer);
				if (!dataSetCache.Tables.Contains(mergedId.ToString().Trim())) {
					throw new Exception(string.Format(Translator.T(Internal.StringTable.di(13446)),idLayer.ToString()));
				}
				// Clone copies the schema without rows, so changes to the returned table do not
				// reach dataSetCache.
				DataTable table=dataSetCache.Tables[mergedId.ToString().Trim()].Clone();
				table.TableName=idLayer.ToString().Trim();
				UtilidadesBD.ResetColumnValues(table);
				return table;
			}
			DataTable structure=dataSetCache.Tables[idLayer.ToString().Trim()].Clone();
			UtilidadesBD.ResetColumnValues(structure);
			return structure;
		}
		public bool GetLatestVersion {
			get {
				return freshLoad;
			}
			set {
				freshLoad=value;
			}
		}
		public bool MapTableNameToInternalNumber {
			get {
				return mapTableNameFlag;
			}
			set {
				mapTableNameFlag=value;
			}
		}
		public void AllowRemoteAccess(string guid) {
			if (guid==projectGuid) {
				// Only a matching guid enables the cache, and nothing here turns it off again.
				cacheEnabled=true;
			}
		}
		public int GetNumberDataSourcesEnabled {
			get {
				int count=0;
				for (int i=0;i<configuration.ServerList.Count;i++) {
					if (((ProxyServer)configuration.ServerList[i]).Enabled) {
						count++;
					}
				}
				return count;
			}
		}
		public int GetNumProxyServers(long layer) {
			int count=0;
			for (int i=0;i<configuration.ServerList.Count;i++) {
				if (((ProxyServer)configuration.ServerList[i]).Enabled) {
					if (((ProxyServer)configuration.ServerList[i]).GetLayerInfo(layer)!=null) {
						count++;
					}
				}
			}
			return count;
		}
		/// <summary>
		/// Checks each server in ServerList order, optionally only the enabled ones. A first pass
		/// counts matches so the result array is sized exactly; for example, three servers with two
		/// enabled and checkOnlyEnabledSources true give two entries. A failing VerifyConnection is
		/// caught and its message stored with ok false, so one bad source does not stop the rest.
		/// </summary>
		public static DataSourceStatus[] CheckDataSources(DataConfiguration source,bool checkOnlyEnabledSources) {
			int count;
			if (checkOnlyEnabledSources) {
				count=0;
				for (int i=0;i<source.ServerList.Count;i++) {
					if (((ProxyServer)source.ServerList[i]).Enabled) {
						count++;
					}
				}
			} else {
				count=source.ServerList.Count;
			}
			DataSourceStatus[] result=new DataSourceStatus[count];
			int index=0;
			for (int i=0;i<source.ServerList.Count;i++) {
				ProxyServer server=(ProxyServer)source.ServerList[i];
				if (!checkOnlyEnabledSources || server.Enabled) {
					string message=Internal.StringTable.di(13573);
					bool ok=true;
					try {
						server.VerifyConnection();
					} catch (Exception ex) {
						message=ex.Message;
						ok=false;
					}
					result[index++]=new DataSourceStatus(server,ok,message);
				}
			}
			return result;
		}
		/// <summary>
		/// Sets activeCatalogEntry for the current configuration id. It builds the entry from the
		/// internal catalog and runs MergeVersionedTables and PushCatalogChanges only the first
		/// time that id is seen; later calls reuse the cached entry. All of this runs under the
		/// lock on catalogEntryCache, so concurrent first calls build the entry only once.
		/// </summary>
		private void EnsureCatalogEntry() {
			lock (catalogEntryCache) {
				if (catalogEntryCache[configuration.DataConfigurationId]==null) {
					activeCatalogEntry=new CatalogTableEntry(catalog.DsInternalCatalog.Tables[Internal.StringTable.di(2257)]);
					MergeVersionedTables();
					PushCatalogChanges();
					catalogEntryCache.Add(configuration.DataConfigurationId,activeCatalogEntry);
				} else {
					activeCatalogEntry=(CatalogTableEntry)catalogEntryCache[configuration.DataConfigurationId];
				}
			}
		}
	}
	#endregion
}
