/*
 * Acts as a client for a remote security server: it sends small binary requests over one TCP
 * socket and turns the permission masks it gets back into per-row permission values and edit
 * checks on ADO.NET DataTables. The constructor loads an optional IUserDefinedSecurity plug-in,
 * reads the accepted-domain parameter, resolves the current user and domain, and downloads the
 * object property list. Every request rewinds the shared MemoryStream, writes an integer request
 * code and its arguments through bw, calls sendReceive, and reads the reply from the same buffer.
 * Requests share that buffer and stream position, so each must finish before the next starts.
 * getPermission caches masks per user, object and scope pairs, while the layer methods AND the
 * masks of a layer's scopes together, using parent rows where the layer has a parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using Bratetia.Globalization;
namespace Bratetia.Data
{
	public class SecurityManager : ISecurityManagerUserDefinedSecurity, IDisposable
	{
		/// <summary>
		/// Set by setConnection; cnn becomes null after TerminateConnection, and sendReceive
		/// reconnects when it finds it null or disconnected.
		/// </summary>
		private IPHostEntry host;
		private IPEndPoint hostEndPoint;
		private Socket cnn;
		/// <summary>
		/// usuario and dominio are refreshed by RenewUserCredential from the account name split at
		/// the backslash; dominio is stored upper-cased and trimmed.
		/// </summary>
		private string usuario;
		private string dominio;
		private SecurityConfig config;
		/// <summary>
		/// Time of the last cache clear; getPermission clears the cache once
		/// config.intervaloLimpiezaCache minutes have passed since this value.
		/// </summary>
		private DateTime internalCacheTime;
		/// <summary>
		/// bw, br and mem all wrap mBuffer, so a request is written into the same bytes its reply
		/// is later read from; a MemoryStream over a fixed array cannot grow, so a request must fit
		/// in 1024 bytes.
		/// </summary>
		private BinaryWriter bw;
		private BinaryReader br;
		private MemoryStream mem;
		/// <summary>
		/// Rows of OBJECT, READONLY and TYPE strings, downloaded once in the constructor and
		/// returned as is by GetObjectsProperties.
		/// </summary>
		private DataTable objectsProperties;
		/// <summary>
		/// Used to fetch parent-layer rows by oid when they are not in the caller's DataSet.
		/// </summary>
		private ISecurityManagerDataDispatcher provider;
		/// <summary>
		/// Static and shared by all instances; once a plug-in is loaded, later constructors skip
		/// the search, and ObtenerMascara consults it before any server call.
		/// </summary>
		public static IUserDefinedSecurity userDefinedSecurity;
		/// <summary>
		/// Result of the most recent RenewUserCredential; permission methods return 0, false or
		/// null while it is false.
		/// </summary>
		private bool isDominioOk;
		/// <summary>
		/// Maps a padded key string built in getPermission to the int mask returned for it.
		/// </summary>
		private Hashtable internalCache = new Hashtable();
		private byte[] mBuffer = new byte[1024];
		/// <summary>
		/// Comma-separated list of accepted domains read from the server parameter
		/// DEFAULT_SECURITY_ADMINISTRATOR in ClassLoad.
		/// </summary>
		private string defaultSecurityDomain = "";
		/// <summary>
		/// The stream and writers are created before any request is sent. ClassLoad has to run
		/// before RenewUserCredential because isDominioOk is computed from defaultSecurityDomain.
		/// </summary>
		public SecurityManager(ISecurityManagerDataDispatcher iSec, string IPsecurityServer, ushort portConnectionServer, string objectType)
		{
			this.config = new SecurityConfig();
			this.config.IPsecurityServer = IPsecurityServer.Trim();
			this.config.portConnectionServer = portConnectionServer;
			this.config.objectType = objectType.Trim();
			this.mem = new MemoryStream(this.mBuffer);
			this.bw = new BinaryWriter(this.mem);
			this.br = new BinaryReader(this.mem);
			this.provider = iSec;
			this.internalCacheTime = DateTime.Now;
			this.loadUDSAssemblyFile();
			this.setConnection();
			this.ClassLoad();
			this.RenewUserCredential();
			try
			{
				// If downloading the property list fails, the error is logged and rethrown, so the
				// object is never constructed.
				this.objectsProperties = this.getObjectsProperties(this.config.objectType);
			}
			catch(Exception ex)
			{
				DataDispatcher.ErrorLogin(ex);
				throw;
			}
			finally
			{
				this.Close();
			}
			// Hands the downloaded table to config, which the permission methods later query
			// through GetObjectName and DameCapa.
			this.config.LoadObjectsProperties(this.objectsProperties);
		}
		public bool IsDominioOk
		{
			get
			{
				return this.isDominioOk;
			}
		}
		public void Dispose()
		{
			this.TerminateConnection();
		}
		/// <summary>
		/// Prefers the thread principal's name and falls back to the Windows process identity when
		/// the part before the first backslash is blank. "DOMAIN\ana" gives dominio "DOMAIN" and
		/// usuario "ana", while "ana" gives an empty dominio.
		/// </summary>
		public void RenewUserCredential()
		{
			string[] array = null;
			array = Thread.CurrentPrincipal.Identity.Name.Split('\\');
			if (array[0].Trim() == "")
			{
				WindowsIdentity current = WindowsIdentity.GetCurrent();
				array = current.Name.Split('\\');
			}
			if (array.Length == 1)
			{
				this.dominio = "";
				this.usuario = array[0];
			}
			else
			{
				this.dominio = array[0].ToUpper().Trim();
				this.usuario = array[1];
			}
			// With no configured domain list, only a name without a domain is accepted. With a
			// list, the domain must match one entry after upper-casing and trimming; for example,
			// "corp, lab" splits into "corp" and " lab", and " lab" becomes "LAB", which matches
			// the account "LAB\ana".
			if (this.defaultSecurityDomain == "")
			{
				if (this.dominio == "")
				{
					this.isDominioOk = true;
					return;
				}
				this.isDominioOk = false;
				return;
			}
			else
			{
				this.isDominioOk = false;
				string[] array2 = this.defaultSecurityDomain.Split(new char[]
				{
					','
				});
				string[] array3 = array2;
				for (int i = 0; i < array3.Length; i++)
				{
					string text = array3[i];
					if (text.ToUpper().Trim() == this.dominio)
					{
						this.isDominioOk = true;
						break;
					}
				}
				return;
			}
		}
		/// <summary>
		/// Runs only while the static plug-in is null, so it searches again on each construction
		/// until a plug-in is found.
		/// </summary>
		private void loadUDSAssemblyFile()
		{
			if (SecurityManager.userDefinedSecurity != null)
			{
				return;
			}
			try
			{
				string directoryName = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
				DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
				// Takes the first DLL matching the pattern in the application base directory and
				// creates the first type ObjAssembly reports for IUserDefinedSecurity;
				// Activator.CreateInstance needs a public parameterless constructor.
				FileInfo[] files = directoryInfo.GetFiles("geoforce_uds*.dll");
				if (files.Length == 0)
				{
					SecurityManager.userDefinedSecurity = null;
				}
				else
				{
					string fullName = files[0].FullName;
					if (!File.Exists(fullName))
					{
						SecurityManager.userDefinedSecurity = null;
					}
					else
					{
						ObjAssembly objAssembly = new ObjAssembly(fullName);
						ArrayList inheritesTypes = objAssembly.GetInheritesTypes(typeof(IUserDefinedSecurity), "UserDefinedSecurity");
						if (inheritesTypes.Count == 0)
						{
							SecurityManager.userDefinedSecurity = null;
						}
						else
						{
							SecurityManager.userDefinedSecurity = (IUserDefinedSecurity)Activator.CreateInstance(inheritesTypes[0] as Type);
						}
					}
				}
			}
			catch (Exception)
			{
				SecurityManager.userDefinedSecurity = null;
			}
		}
		private void ClassLoad()
		{
			// Sends request code 3 through GetValueParameter; the trimmed reply feeds the domain
			// check in RenewUserCredential.
			this.defaultSecurityDomain = this.GetValueParameter("DEFAULT_SECURITY_ADMINISTRATOR").Trim();
		}
		private void setConnection()
		{
			this.Close();
			// Connects to the first resolved address with an IPv4 TCP socket; Connect throws on
			// failure, and sendReceive retries in that case.
			this.host = Dns.Resolve(this.config.IPsecurityServer);
			this.hostEndPoint = new IPEndPoint(this.host.AddressList[0], this.config.portConnectionServer);
			this.cnn = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			this.cnn.Connect(hostEndPoint);
		}
		/// <summary>
		/// If still connected, it sends a lone Int32 0 as a closing request code before closing.
		/// Close errors are swallowed and cnn is set to null, so the next request opens a new
		/// socket.
		/// </summary>
		private void TerminateConnection()
		{
			try
			{
				if (this.cnn != null)
				{
					if (this.cnn.Connected)
					{
						byte[] array = new byte[1024];
						MemoryStream memoryStream = new MemoryStream(array);
						BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
						memoryStream.Position = 0L;
						// Writes 4 bytes, so memoryStream.Position is 4 and exactly those bytes
						// are sent.
						binaryWriter.Write(0);
						this.cnn.Send(array, 0, (int)memoryStream.Position, SocketFlags.None);
					}
				}
			}
			finally
			{
				if (this.cnn != null)
				{
					try
					{
						this.cnn.Close();
					}
					catch
					{}
					this.cnn = null;
					GC.Collect();
				}
			}
		}
		public void Open()
		{}
		public void Close()
		{}
		/// <summary>
		/// Sends mBuffer from byte 0 up to mem.Position, which is exactly what the caller wrote
		/// since rewinding. It makes up to three attempts: after the first and second failures it
		/// logs, waits 500 ms and reconnects, and the third failure is rethrown.
		/// </summary>
		private void sendReceive(bool receive)
		{
			int num = 1;
			do
			{
				try
				{
					if (this.cnn != null)
					{
						if (!this.cnn.Connected)
						{
							this.setConnection();
						}
					}
					else
					{
						this.setConnection();
					}
					int num2 = this.cnn.Send(this.mBuffer, 0, (int)this.mem.Position, SocketFlags.None);
					if (receive)
					{
						byte[] array = new byte[1024];
						// The reply has to arrive in a single Receive. The whole 1024-byte
						// temporary array is copied, so bytes past the received count are zero in
						// mBuffer.
						int num3 = this.cnn.Receive(array);
						Buffer.BlockCopy(array, 0, this.mBuffer, 0, 1024);
					}
					break;
				}
				catch (Exception ex)
				{
					DataDispatcher.ErrorLogin(ex);
					if (num >= 3)
					{
						throw;
					}
					num++;
					Thread.Sleep(500);
					// Each retry resends the same request, because mem.Position is not changed by
					// a failed attempt; an exception thrown by setConnection here leaves the
					// method at once.
					this.TerminateConnection();
					this.setConnection();
				}
			}
			while (true);
		}
		/// <summary>
		/// Request code 2 with no reply awaited; the local cache is then cleared so later
		/// getPermission calls go to the server again.
		/// </summary>
		public void DataRefresh()
		{
			int num = 2;
			this.mem.Position = 0L;
			this.bw.Seek(0, SeekOrigin.Begin);
			this.bw.Write(num);
			this.sendReceive(false);
			this.ClearInternalCache();
		}
		public bool PerteneceUsuarioGrupo(string user, string pathUser)
		{
			bool result = false;
			int num = 6;
			this.mem.Position = 0L;
			this.bw.Seek(0, SeekOrigin.Begin);
			this.bw.Write(num);
			// BinaryWriter writes strings with a 7-bit encoded length prefix followed by UTF-8
			// bytes; the reply's first byte is read as the boolean.
			this.bw.Write(user);
			this.bw.Write(pathUser);
			this.sendReceive(true);
			this.mem.Position = 0L;
			result = this.br.ReadBoolean();
			return result;
		}
		public string GetValueParameter(string keyParam)
		{	
			string result = "";
			int num = 3;
			this.mem.Position = 0L;
			this.bw.Seek(0, SeekOrigin.Begin);
			this.bw.Write(num);
			this.bw.Write(keyParam);
			this.sendReceive(true);
			this.mem.Position = 0L;
			// The reply is read from byte 0 as a length-prefixed string.
			result = this.br.ReadString();
			return result;
		}
		public void ClearInternalCache()
		{
			this.internalCache.Clear();
			// Resetting the timestamp restarts the expiry interval checked in getPermission.
			this.internalCacheTime = DateTime.Now;
		}
		public string GetOU()
		{
			// Request code 12 carries only the current usuario; the reply is a length-prefixed
			// string.
			int num = 12;
			this.mem.Position = 0L;
			this.bw.Seek(0, SeekOrigin.Begin);
			this.bw.Write(num);
			this.bw.Write(this.usuario);
			this.sendReceive(true);
			this.mem.Position = 0L;
			string result = this.br.ReadString();
			return result;
		}
		public long GetSecurityChecksum(long idLayer)
		{
			string objType = this.config.objectType;
			return this.GetSecurityChecksum(objType, idLayer);
		}
		public long GetSecurityChecksum(string objType, long idLayer)
		{
			return this.getSecurityChecksum(this.usuario, objType, idLayer);
		}
		/// <summary>
		/// An object with an empty name returns 0 without contacting the server. Otherwise request
		/// code 4 is sent, and the first 8 reply bytes are copied raw into a long in the machine's
		/// byte order.
		/// </summary>
		private long getSecurityChecksum(string login, string objType, long idLayer)
		{
			string objectName = this.config.GetObjectName(idLayer, false);
			if (objectName == "")
			{
				return 0L;
			}
			long[] array = new long[1];
			int num = 4;
			this.mem.Position = 0L;
			this.bw.Seek(0, SeekOrigin.Begin);
			this.bw.Write(num);
			this.bw.Write(login);
			this.bw.Write(objType);
			this.bw.Write(objectName);
			this.sendReceive(true);
			Buffer.BlockCopy(this.mBuffer, 0, array, 0, 8);
			return array[0];
		}
		public DataTable GetObjectsProperties()
		{
			return this.objectsProperties;
		}
		/// <summary>
		/// Uses request code 5. The reply starts with an Int32 row count n, then a handshake
		/// follows: the client sends a single byte 1, receives one row of three strings, and
		/// acknowledges again. For n = 2 that is request, count, ack, row, ack, row, ack.
		/// </summary>
		private DataTable getObjectsProperties(string objType)
		{
			DataTable dataTable = new DataTable("ObjectsProperties");
			dataTable.Columns.Add("OBJECT", typeof(string));
			dataTable.Columns.Add("READONLY", typeof(string));
			DataColumn dataColumn = dataTable.Columns.Add("TYPE", typeof(string));
			int num = 5;
			this.mem.Position = 0L;
			this.bw.Seek(0, SeekOrigin.Begin);
			this.bw.Write(num);
			this.bw.Write(objType);
			this.sendReceive(true);
			this.mem.Position = 0L;
			int num2 = this.br.ReadInt32();
			byte[] buffer = new byte[]
			{
				1
			};
			// Uses cnn directly without sendReceive's retries. Each row must come in one Receive
			// and fit in mBuffer, and it is read from position 0.
			int num3 = this.cnn.Send(buffer);
			for (int i = 0; i < num2; i++)
			{
				int num4 = this.cnn.Receive(this.mBuffer);
				this.mem.Position = 0L;
				string text = this.br.ReadString();
				string text2 = this.br.ReadString();
				string text3 = this.br.ReadString();
				DataRow row = dataTable.Rows.Add(new object[] { text, text2, text3 });
				int num5 = this.cnn.Send(buffer);
			}
			return dataTable;
		}
		public bool GetPermissionWrite(string obj, string[] scopeType, int[] scopeValues)
		{
			// Write permission here means Mask.AllowUpdate on the mask for the default objectType.
			return this.allowUpdateAndDelete(this.GetPermission(this.config.objectType, obj, scopeType, scopeValues));
		}
		public int GetPermission(string obj, string[] scopeType, int[] scopeValues)
		{
			return this.GetPermission(this.config.objectType, obj, scopeType, scopeValues);
		}
		public int GetPermission(string objType, string obj, string[] scopeType, int[] scopeValues)
		{
			// Checks the domain from the last renewal first; getPermission renews the credentials
			// again before querying.
			if (!this.isDominioOk)
			{
				return 0;
			}
			return this.getPermission(this.usuario, objType, obj, scopeType, scopeValues);
		}
		/// <summary>
		/// Renews the credentials on each call, so a change of principal is picked up. Masks are
		/// cached, and the cache is emptied once the configured number of minutes has passed since
		/// internalCacheTime.
		/// </summary>
		private int getPermission(string login, string objType, string obj, string[] scopeType, int[] scopeValues)
		{
			this.RenewUserCredential();
			if (!this.isDominioOk)
			{
				return 0;
			}
			int num = 0;
			string text = "";
			if ((DateTime.Now - this.internalCacheTime).TotalMinutes >= (double)this.config.intervaloLimpiezaCache)
			{
				this.ClearInternalCache();
			}
			// Each part is trimmed and right-padded with '*' to at least 20 characters; longer
			// parts are not cut. For example, "ana" becomes "ana" followed by 17 asterisks. Scope
			// pairs are appended in order, so the same pairs in another order produce a different
			// key.
			text = login.Trim().PadRight(20, '*') + objType.Trim().PadRight(20, '*') + obj.Trim().PadRight(20, '*');
			// Loops over scopeValues.Length, so scopeType needs at least that many entries.
			for (int i = 0; i < scopeValues.Length; i++)
			{
				text += scopeType[i].ToString().PadRight(20, '*');
				text += scopeValues[i].ToString().PadRight(20, '*');
			}
			if (this.internalCache.ContainsKey(text))
			{
				num = int.Parse(this.internalCache[text].ToString());
			}
			else
			{
				// Only a mask that ObtenerMascara actually returns is cached. If it throws on
				// empty scopes, nothing is stored, while a 0 from a plug-in denial is cached like
				// any other mask.
				num = this.ObtenerMascara(login, objType, obj, scopeType, scopeValues);
				this.internalCache.Add(text, num);
			}
			return num;
		}
		/// <summary>
		/// Uses the parent layer's object name when the layer has a parent. For each scope, it
		/// keeps the columns whose names match a key and ANDs each scope's mask into num5, which
		/// starts at 63. Masks 63 and 13 give 13, and Mask decides CanDelete from that value.
		/// </summary>
		public bool GetPermissionDeleteByAttributes(long idLayer, string[] keys, string[] values)
		{
			this.RenewUserCredential();
			int num2 = 0;
			int num3 = 0;
			int num4 = -1;
			int num5 = 63;
			if (!this.isDominioOk)
			{
				return false;
			}
			Layer layer = this.dameCapa(idLayer);
			if (layer == null)
			{
				return false;
			}
			string objType = this.config.objectType;
			long idLayer2 = 0L;
			if (layer.idLayerParent > 0L)
			{
				idLayer2 = layer.idLayerParent;
			}
			else
			{
				idLayer2 = layer.idLayer;
			}
			string objectName = this.config.GetObjectName(idLayer2, true);
			Scope scope = null;
			string[] array = null;
			int[] array2 = null;
			object obj = null;
			ArrayList arrayList = new ArrayList();
			ArrayList arrayList2 = new ArrayList();
			num3 = 0;
			while (num3 < layer.scopes.Length)
			{
				arrayList.Clear();
				arrayList2.Clear();
				scope = layer.scopes[num3];
				num2 = 0;
				while (num2 < scope.columns.Length)
				{
					// Key matching ignores case and surrounding spaces; matched values must parse
					// as int, or int.Parse throws.
					obj = this.dameValor(scope.columns[num2].Name, keys, values);
					if (obj != null)
					{
						arrayList.Add(scope.columns[num2].scopeType);
						arrayList2.Add(obj);
					}
					num2++;
				}
				// A scope with no matching key is skipped, so it does not narrow num5.
				if (arrayList.Count > 0)
				{
					array = new string[arrayList.Count];
					array2 = new int[arrayList.Count];
					for (int j = 0; j < arrayList.Count; j++)
					{
						array[j] = arrayList[j].ToString();
						array2[j] = int.Parse(arrayList2[j].ToString());
					}
					num4 = this.GetPermission(objType, objectName, array, array2);
					num5 &= num4;
				}
				num3++;
			}
			// num4 stays -1 only when no scope had any matching key, and in that case deletion is
			// refused.
			if (num4 == -1)
			{
				return false;
			}
			Mask mask = new Mask(num5);
			return mask.CanDelete;
		}
		/// <summary>
		/// Returns the value paired with the first matching key; a null value is treated the same
		/// as a missing key.
		/// </summary>
		private object dameValor(string campo, string[] keys, string[] values)
		{
			for (int i = 0; i < keys.Length; i++)
			{
				if (campo.ToUpper().Trim() == keys[i].ToUpper().Trim())
				{
					return values[i];
				}
			}
			return null;
		}
		public void GetPermissionLayers(DataSet dsLayers, DateTime date)
		{
			this.RenewUserCredential();
			// Each table name must parse as a layer id, because GetPermissionLayer calls
			// long.Parse on it.
			for (int i = 0; i < dsLayers.Tables.Count; i++)
			{
				this.GetPermissionLayer(dsLayers.Tables[i], date);
			}
		}
		public void GetPermissionRow(DataRow dr, DateTime date)
		{
			this.RenewUserCredential();
			// A denied domain or an unknown layer gives the row a 0 in the UtilidadesBD.fGId
			// column; ResetColumnValues runs first when that column is missing.
			if (!this.isDominioOk)
			{
				if (dr.Table.Columns[UtilidadesBD.fGId] == null)
				{
					UtilidadesBD.ResetColumnValues(dr.Table);
				}
				UtilidadesBD.SetRowValue(dr, 0);
				return;
			}
			DataSet dataSet = dr.Table.DataSet;
			long num = long.Parse(dr.Table.TableName);
			Layer layer = this.dameCapa(num);
			if (layer == null)
			{
				if (dr.Table.Columns[UtilidadesBD.fGId] == null)
				{
					UtilidadesBD.ResetColumnValues(dr.Table);
				}
				UtilidadesBD.SetRowValue(dr, 0);
				return;
			}
			DataTable pkTable = null;
			DataTable pTable = null;
			// For a child layer, pkTable is the parent's table in the same DataSet, matched by
			// name case-insensitively, and pTable holds parent rows fetched from the provider that
			// are not found there.
			if (layer.idLayerParent != 0L)
			{
				long num2 = layer.idLayerParent;
				if (dataSet != null)
				{
					pkTable = this.dameTabla(dataSet, num2.ToString());
				}
				pTable = this.comprobarExistePadre(dr, pkTable, num2);
			}
			// The computed value is written into the row's fGId column inside getScopePermissions.
			int scopePermissions = this.getScopePermissions(dr, pkTable, pTable, layer);
		}
		public void GetPermissionLayer(DataTable dtLayer, DateTime date)
		{
			this.RenewUserCredential();
			if (!this.isDominioOk)
			{
				// Denied or unknown layers get the default column set to 0 for the whole table.
				UtilidadesBD.AddDefaultColumn(dtLayer, 0);
				return;
			}
			DataSet dataSet = dtLayer.DataSet;
			long num = long.Parse(dtLayer.TableName);
			Layer layer = this.dameCapa(num);
			if (layer == null)
			{
				UtilidadesBD.AddDefaultColumn(dtLayer, 0);
				return;
			}
			DataTable pkTable = null;
			DataTable pTable = null;
			if (layer.idLayerParent != 0L)
			{
				long num2 = layer.idLayerParent;
				if (dataSet != null)
				{
					pkTable = this.dameTabla(dataSet, num2.ToString());
				}
				pTable = this.comprobarExistePadre(dtLayer, pkTable, num2);
			}
			int scopePermissions = this.getScopePermissions(dtLayer, pkTable, pTable, layer);
		}
		/// <summary>
		/// Returns null when the row's parent is already in pkTable. Otherwise it loads that parent
		/// by cod_subparcela from the provider for the parent layer at the current time, and
		/// returns the first table, or null if none came back.
		/// </summary>
		private DataTable comprobarExistePadre(DataRow dr, DataTable pkTable, long idLayerParent)
		{
			int num = 0;
			ArrayList arrayList = new ArrayList();
			if (pkTable == null)
			{
				arrayList.Add(dr["cod_subparcela"]);
			}
			else
			{
				// The value is concatenated into the Select filter as a numeric literal, so
				// cod_subparcela has to hold a number.
				DataRow[] array = pkTable.Select("COD_SUBPARCELA=" + dr["cod_subparcela"].ToString());
				if (array.GetLength(0) < 1)
				{
					arrayList.Add(dr["cod_subparcela"]);
				}
			}
			if (arrayList.Count < 1)
			{
				return null;
			}
			long[] array2 = new long[arrayList.Count];
			for (num = 0; num < arrayList.Count; num++)
			{
				array2[num] = long.Parse(arrayList[num].ToString());
			}
			DataSet dataSet = this.provider.DataByOid(new long[]
			{
				idLayerParent
			}, array2,DateTime.Now);
			if (dataSet == null || dataSet.Tables.Count < 1)
			{
				return null;
			}
			return dataSet.Tables[0];
		}
		/// <summary>
		/// Collects the cod_subparcela of each row whose parent is not already in pkTable, or of
		/// every row when pkTable is null, and fetches all of them in one provider call.
		/// </summary>
		private DataTable comprobarExistePadre(DataTable dtLayer, DataTable pkTable, long idLayerParent)
		{
			int num = 0;
			ArrayList arrayList = new ArrayList();
			for (num = 0; num < dtLayer.Rows.Count; num++)
			{
				if (pkTable == null)
				{
					arrayList.Add(dtLayer.Rows[num]["cod_subparcela"]);
				}
				else
				{
					DataRow[] array = pkTable.Select("COD_SUBPARCELA=" + dtLayer.Rows[num]["cod_subparcela"].ToString());
					if (array.GetLength(0) < 1)
					{
						arrayList.Add(dtLayer.Rows[num]["cod_subparcela"]);
					}
				}
			}
			if (arrayList.Count < 1)
			{
				return null;
			}
			long[] array2 = new long[arrayList.Count];
			for (num = 0; num < arrayList.Count; num++)
			{
				array2[num] = long.Parse(arrayList[num].ToString());
			}
			DataSet dataSet = this.provider.DataByOid(new long[]
			{
				idLayerParent
			}, array2,DateTime.Now);
			if (dataSet == null || dataSet.Tables.Count < 1)
			{
				return null;
			}
			return dataSet.Tables[0];
		}
		/// <summary>
		/// pTable is the local parent table and ppTable the fetched one; when both are null, the
		/// scope values come from the row itself. AddDefaultColumn with -1 marks rows whose
		/// permission is not set yet. The method returns 63 ANDed with every row's mask.
		/// </summary>
		private int getScopePermissions(DataTable dtLayer, DataTable pTable, DataTable ppTable, Layer layer)
		{
			string objType = this.config.objectType;
			string objectName = this.config.GetObjectName(long.Parse(dtLayer.TableName), true);
			string[] array = null;
			int[] array2 = null;
			DataRow[] array3 = null;
			int result = 63;
			UtilidadesBD.AddDefaultColumn(dtLayer, -1);
			int num = 0;
			while (num < dtLayer.Rows.Count)
			{
				int num2 = 0;
				int num3 = 0;
				while (num3 < layer.scopes.Length)
				{
					bool flag = false;
					Scope scope = layer.scopes[num3];
					if (pTable == null && ppTable == null)
					{
						array = new string[scope.columns.Length];
						array2 = new int[scope.columns.Length];
						int num4 = 0;
						while (num4 < scope.columns.Length)
						{
							array[num4] = scope.columns[num4].scopeType;
							array2[num4] = this.getMaskValue(dtLayer.Rows[num], scope.columns[num4].Name);
							num4++;
						}
						flag = true;
					}
					else
					{
						// The parent is looked up by cod_subparcela first in the local parent
						// table and then in the fetched one, and exactly one match is required.
						long num5 = long.Parse(dtLayer.Rows[num]["cod_subparcela"].ToString());
						flag = false;
						if (pTable != null)
						{
							array3 = pTable.Select("COD_SUBPARCELA=" + num5.ToString());
							if (array3.GetLength(0) == 1)
							{
								flag = true;
							}
						}
						if (!flag && ppTable != null)
						{
							array3 = ppTable.Select("COD_SUBPARCELA=" + num5.ToString());
							if (array3.GetLength(0) == 1)
							{
								flag = true;
							}
						}
						if (flag)
						{
							array = new string[scope.columns.Length];
							array2 = new int[scope.columns.Length];
							int num6 = 0;
							while (num6 < scope.columns.Length)
							{
								array[num6] = scope.columns[num6].scopeType;
								array2[num6] = this.getMaskValue(array3[0], scope.columns[num6].Name);
								num6++;
							}
						}
					}
					if (flag)
					{
						if (num3 == 0)
						{
							num2 = this.getPermission(this.usuario, objType, objectName, array, array2);
						}
						else
						{
							num2 &= this.getPermission(this.usuario, objType, objectName, array, array2);
						}
					}
					else
					{
						// A scope without a parent row sets the mask to 0; AND only clears bits,
						// so the row ends with 0.
						num2 = 0;
					}
					num3++;
				}
				int num7 = num2;
				result &= num7;
				// An existing value other than -1 is narrowed rather than replaced. For example, a
				// stored 5 and a new 7 give 5 & 7 = 5. A layer with no scopes leaves num2 at 0.
				if (Convert.ToInt32(dtLayer.Rows[num][UtilidadesBD.fGId]) != -1)
				{
					dtLayer.Rows[num][UtilidadesBD.fGId] = (int)dtLayer.Rows[num][UtilidadesBD.fGId] & num7;
				}
				else
				{
					dtLayer.Rows[num][UtilidadesBD.fGId] = num7;
				}
				num++;
			}
			return result;
		}
		/// <summary>
		/// Does the same for one row: the scope masks are ANDed, and the result is merged into the
		/// row's fGId value in the same way.
		/// </summary>
		private int getScopePermissions(DataRow dr, DataTable pTable, DataTable ppTable, Layer layer)
		{
			string objType = this.config.objectType;
			string objectName = this.config.GetObjectName(long.Parse(dr.Table.TableName), true);
			string[] array = null;
			int[] array2 = null;
			DataRow[] array3 = null;
			int result = 63;
			UtilidadesBD.AddDefaultColumn(dr.Table, -1);
			int num = 0;
			int num2 = 0;
			while (num2 < layer.scopes.Length)
			{
				bool flag = false;
				Scope scope = layer.scopes[num2];
				if (pTable == null && ppTable == null)
				{
					array = new string[scope.columns.Length];
					array2 = new int[scope.columns.Length];
					for (int i = 0; i < scope.columns.Length; i++)
					{
						array[i] = scope.columns[i].scopeType;
						array2[i] = this.getMaskValue(dr, scope.columns[i].Name);
					}
					flag = true;
				}
				else
				{
					long num3 = long.Parse(dr["cod_subparcela"].ToString());
					flag = false;
					if (pTable != null)
					{
						array3 = pTable.Select("COD_SUBPARCELA=" + num3.ToString());
						if (array3.GetLength(0) == 1)
						{
							flag = true;
						}
					}
					if (!flag && ppTable != null)
					{
						array3 = ppTable.Select("COD_SUBPARCELA=" + num3.ToString());
						if (array3.GetLength(0) == 1)
						{
							flag = true;
						}
					}
					if (flag)
					{
						array = new string[scope.columns.Length];
						array2 = new int[scope.columns.Length];
						for (int i = 0; i < scope.columns.Length; i++)
						{
							array[i] = scope.columns[i].scopeType;
							array2[i] = this.getMaskValue(array3[0], scope.columns[i].Name);
						}
					}
				}
				if (flag)
				{
					if (num2 == 0)
					{
						num = this.getPermission(this.usuario, objType, objectName, array, array2);
					}
					else
					{
						num &= this.getPermission(this.usuario, objType, objectName, array, array2);
					}
				}
				else
				{
					num = 0;
				}
				num2++;
			}
			int num4 = num;
			result &= num4;
			if (Convert.ToInt32(dr[UtilidadesBD.fGId]) != -1)
			{
				dr[UtilidadesBD.fGId] = (int)dr[UtilidadesBD.fGId] & num4;
			}
			else
			{
				dr[UtilidadesBD.fGId] = num4;
			}
			return result;
		}
		/// <summary>
		/// Checks the tables in order and stops at the first that fails. The generic message is
		/// added only when the table check left dtErrores empty, for example for an unknown layer.
		/// </summary>
		public bool GetPermissionChanges(DataSet dsLayers, DateTime date, DataTable dtErrores)
		{
			this.RenewUserCredential();
			if (!this.isDominioOk)
			{
				// Error rows hold the layer id, the change id, the value 2 and the message; -1 and
				// -1 are used when the error is not tied to a row.
				DataRow dataRow = dtErrores.Rows.Add(new object[]
				{
					-1,
					-1,
					2,
					Translator.T("No puede editar los datos por falta de permisos")
				});
				return false;
			}
			bool result = true;
			for (int i = 0; i < dsLayers.Tables.Count; i++)
			{
				result &= this.GetPermissionChanges(dsLayers.Tables[i], date, dtErrores);
				if (!result)
				{
					if (dtErrores.Rows.Count == 0)
					{
						DataRow dataRow2 = dtErrores.Rows.Add(new object[]
						{
							-1,
							-1,
							2,
							string.Format(Translator.T(this.usuario + ": No puede editar los datos de {0} por falta de permisos"), dsLayers.Tables[i].TableName)
						});
					}
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// An unknown layer returns false without adding an error row. For a child layer, parent
		/// rows come from the DataSet or the provider before the scopes are checked.
		/// </summary>
		public bool GetPermissionChanges(DataTable dtLayer, DateTime date, DataTable dtErrores)
		{
			this.RenewUserCredential();
			if (!this.isDominioOk)
			{
				DataRow dataRow = dtErrores.Rows.Add(new object[]
				{
					-1,
					-1,
					2,
					Translator.T("No puede editar los datos por falta de permisos")
				});
				return false;
			}
			this.Open();
			DataSet dataSet = dtLayer.DataSet;
			DataTable pkTable = null;
			DataTable pTable = null;
			bool result = true;
			long num = long.Parse(dtLayer.TableName);
			Layer layer = this.dameCapa(num);
			if (layer == null)
			{
				return false;
			}
			if (layer.idLayerParent != 0L)
			{
				long num2 = layer.idLayerParent;
				pkTable = this.dameTabla(dataSet, num2.ToString());
				pTable = this.comprobarExistePadreCambios(dtLayer, pkTable, num2);
			}
			result = this.getScopePermissions(dtLayer, pkTable, pTable, layer, dtErrores);
			return result;
		}
		/// <summary>
		/// Like comprobarExistePadre, but for Deleted rows it reads the key from the Original
		/// version, since Current values cannot be read on a deleted DataRow. Rows in every state,
		/// including Unchanged, are collected.
		/// </summary>
		private DataTable comprobarExistePadreCambios(DataTable dtLayer, DataTable pkTable, long idLayerParent)
		{
			int num = 0;
			ArrayList arrayList = new ArrayList();
			for (int i = 0; i < dtLayer.Rows.Count; i++)
			{
				DataRow dataRow = dtLayer.Rows[i];
				if (pkTable == null)
				{
					if (dataRow.RowState == DataRowState.Deleted)
					{
						arrayList.Add(dataRow["cod_subparcela",DataRowVersion.Original]);
					}
					else
					{
						arrayList.Add(dataRow["cod_subparcela", DataRowVersion.Current]);
					}
				}
				else
				{
					DataRow[] array = pkTable.Select("COD_SUBPARCELA=" + dataRow["cod_subparcela", (dataRow.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current].ToString());
					if (array.GetLength(0) < 1)
					{
						if (dataRow.RowState == DataRowState.Deleted)
						{
							arrayList.Add(dataRow["cod_subparcela", DataRowVersion.Original]);
						}
						else
						{
							arrayList.Add(dataRow["cod_subparcela", DataRowVersion.Current]);
						}
					}
				}
			}
			if (arrayList.Count < 1)
			{
				return null;
			}
			long[] array2 = new long[arrayList.Count];
			for (num = 0; num < arrayList.Count; num++)
			{
				array2[num] = long.Parse(arrayList[num].ToString());
			}
			DataSet dataSet = this.provider.DataByOid(new long[]
			{
				idLayerParent
			}, array2,DateTime.Now);
			if (dataSet == null || dataSet.Tables.Count < 1)
			{
				return null;
			}
			return dataSet.Tables[0];
		}
		/// <summary>
		/// Only Added, Modified and Deleted rows are checked. Every row is examined, so each
		/// failing row gets its own error entries, and the method returns false if any row fails.
		/// </summary>
		private bool getScopePermissions(DataTable dtLayer, DataTable pTable, DataTable ppTable, Layer layer, DataTable dtErrores)
		{
			if (!this.isDominioOk)
			{
				DataRow dataRow = dtErrores.Rows.Add(new object[]
				{
					-1,
					-1,
					2,
					Translator.T("No puede editar los datos por falta de permisos")
				});
				return false;
			}
			string objType = this.config.objectType;
			string objectName = this.config.GetObjectName(long.Parse(dtLayer.TableName), true);
			string[] array = null;
			int[] array2 = null;
			string[] array3 = null;
			int[] array4 = null;
			DataRow[] array5 = null;
			string text2 = "";
			bool flag = false;
			bool flag2 = true;
			for (int i = 0; i < dtLayer.Rows.Count; i++)
			{
				int num = 0;
				DataRow dataRow = dtLayer.Rows[i];
				if (dataRow.RowState == DataRowState.Added)
				{
					text2 = "Insertado";
				}
				else if (dataRow.RowState == DataRowState.Modified)
				{
					text2 = "Modificado";
				}
				else if (dataRow.RowState == DataRowState.Deleted)
				{
					text2 = "Eliminado";
				}
				else
				{
					continue;
				}
				for (int j = 0; j < layer.scopes.Length; j++)
				{
					flag = false;
					Scope scope = layer.scopes[j];
					if (pTable == null && ppTable == null)
					{
						array = new string[scope.columns.Length];
						array2 = new int[scope.columns.Length];
						// Deleted rows use Original values, and others use Current. Modified rows
						// also collect Original values, so moving a row from scope value 10 to 20
						// needs update permission for both 20 and 10.
						bool modificado = text2 == "Modificado";
						array3 = modificado ? new string[scope.columns.Length] : null;
						array4 = modificado ? new int[scope.columns.Length] : null;
						DataRowVersion version = (text2 == "Eliminado") ? DataRowVersion.Original : DataRowVersion.Current;
						for (int k = 0; k < scope.columns.Length; k++)
						{
							array[k] = scope.columns[k].scopeType;
							array2[k] = this.getMaskValue(dataRow, scope.columns[k].Name, version);
							if (modificado)
							{
								array3[k] = scope.columns[k].scopeType;
								array4[k] = this.getMaskValue(dataRow, scope.columns[k].Name, DataRowVersion.Original);
							}
						}
						flag = true;
					}
					else
					{
						DataRowVersion keyVersion = (text2 == "Eliminado") ? DataRowVersion.Original : DataRowVersion.Current;
						long num3 = long.Parse(dataRow["cod_subparcela", keyVersion].ToString());
						flag = false;
						if (pTable != null)
						{
							array5 = pTable.Select("COD_SUBPARCELA=" + num3.ToString());
							if (array5.GetLength(0) == 1)
							{
								flag = true;
							}
						}
						if (!flag && ppTable != null)
						{
							array5 = ppTable.Select("COD_SUBPARCELA=" + num3.ToString());
							if (array5.GetLength(0) == 1)
							{
								flag = true;
							}
						}
						if (flag)
						{
							DataRow parentRow = array5[0];
							array = new string[scope.columns.Length];
							array2 = new int[scope.columns.Length];
							// When the parent row itself is Modified, the parent's original values
							// must also pass.
							bool padreModificado = parentRow.RowState == DataRowState.Modified;
							array3 = padreModificado ? new string[scope.columns.Length] : null;
							array4 = padreModificado ? new int[scope.columns.Length] : null;
							DataRowVersion version = (parentRow.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current;
							for (int k = 0; k < scope.columns.Length; k++)
							{
								array[k] = scope.columns[k].scopeType;
								array2[k] = this.getMaskValue(parentRow, scope.columns[k].Name, version);
								if (padreModificado)
								{
									array3[k] = scope.columns[k].scopeType;
									array4[k] = this.getMaskValue(parentRow, scope.columns[k].Name, DataRowVersion.Original);
								}
							}
						}
					}
					if (flag)
					{
						int num2 = this.getPermission(this.usuario, objType, objectName, array, array2);
						if (j == 0)
						{
							num = num2;
						}
						else
						{
							num &= num2;
						}
						// A failing check records an error at once, so one row can get an error
						// for each scope that fails.
						bool flag3 = this.allowUpdateAndDelete(num);
						if (!flag3)
						{
							this.registrarErrorPermiso(dtLayer, dataRow, text2 == "Eliminado", objectName, array, array2, dtErrores);
						}
						if (flag3 && text2 == "Modificado" && array4 != null)
						{
							num2 = this.getPermission(this.usuario, objType, objectName, array3, array4);
							num &= num2;
							flag3 = this.allowUpdateAndDelete(num);
							if (!flag3)
							{
								this.registrarErrorPermiso(dtLayer, dataRow, false, objectName, array3, array4, dtErrores);
							}
						}
					}
					else
					{
						// A missing parent row sets num to 0 without an error entry; the check
						// after the loop then decides the row's outcome from num.
						num = 0;
					}
				}
				if (!this.allowUpdateAndDelete(num))
				{
					flag2 = false;
				}
			}
			return flag2;
		}
		/// <summary>
		/// Builds a message with one line per scope pair, such as "\n - TypeA = 10", and adds an
		/// error row keyed by layer id and CHANGE_ID. CHANGE_ID comes from the Original version for
		/// deleted rows. The same text is also set as the row's RowError.
		/// </summary>
		private void registrarErrorPermiso(DataTable dtLayer, DataRow dataRow, bool eliminado, string objectName, string[] scopeType, int[] scopeValues, DataTable dtErrores)
		{
			string text = string.Format(Translator.T(this.usuario + ": No puede editar los datos de {0} por falta de permisos"), objectName);
			for (int l = 0; l < scopeType.Length; l++)
			{
				text = string.Concat(new string[]
				{
					text,
					"\n - ",
					scopeType[l].ToString(),
					" = ",
					scopeValues[l].ToString()
				});
			}
			DataRowVersion version = eliminado ? DataRowVersion.Original : DataRowVersion.Current;
			DataRow dataRow2 = dtErrores.Rows.Add(new object[]
			{
				long.Parse(dtLayer.TableName),
				dataRow["CHANGE_ID", version],
				2,
				text
			});
			dataRow.RowError = text;
		}
		private bool allowUpdateAndDelete(int pMask)
		{
			Mask mask = new Mask(pMask);
			// Only Mask.AllowUpdate is consulted for both update and delete checks.
			return mask.AllowUpdate;
		}
		private Layer dameCapa(long idLayer)
		{
			return this.config.DameCapa(idLayer);
		}
		/// <summary>
		/// Returns the first table whose name matches case-insensitively, or null when none does.
		/// </summary>
		private DataTable dameTabla(DataSet ds, string nombreTabla)
		{
			for (int i = 0; i < ds.Tables.Count; i++)
			{
				if (ds.Tables[i].TableName.ToUpper() == nombreTabla.ToUpper())
				{
					return ds.Tables[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Returns null when the domain is not accepted, and an empty list when config has no lock
		/// entries for app. Each entry holds an object name and a byte code as strings.
		/// </summary>
		public List<byte> DameTiposDeBloqueoIgnorar(string app)
		{
			if (!this.isDominioOk)
			{
				return null;
			}
			List<byte> list = new List<byte>();
			ArrayList arrayList = this.config.DameObjetosBloqueos(app);
			if (arrayList == null)
			{
				return list;
			}
			for (int i = 0; i < arrayList.Count; i++)
			{
				string[] array = (string[])arrayList[i];
				string login = this.usuario;
				string objType = this.config.objectType;
				string text = array[0];
				string[] scopeType = new string[]
				{
					"Municipio"
				};
				int[] scopeValues = new int[1];
				// Calls ObtenerMascara directly, so the cache is bypassed; it asks with the single
				// pair "Municipio" = 0 and keeps the code only when the mask is exactly 63.
				int mask = this.ObtenerMascara(login, objType, text, scopeType, scopeValues);
				if (mask == 63)
				{
					list.Add(Convert.ToByte(array[1]));
				}
			}
			return list;
		}
		/// <summary>
		/// The plug-in check comes before the empty-scope check, so a plug-in denial returns 0 even
		/// for empty scopes. Request code 1 carries login, objType, obj, the pair count, then one
		/// string and one Int32 for each pair; for two pairs, the Int32 2 is followed by type1,
		/// value1, type2, value2.
		/// </summary>
		public int ObtenerMascara(string login, string objType, string obj, string[] scopeType, int[] scopeValues)
		{
			if (SecurityManager.userDefinedSecurity != null && SecurityManager.userDefinedSecurity.MunicipioDenegado(scopeType, scopeValues))
			{
				return 0;
			}
			if (scopeValues.Length == 0)
			{
				throw new Exception(Translator.T("Error al solicitar máscara del sistema de seguridad geoForce: el número de pares campo –valor están vacíos o no coinciden"));
			}
			if (!this.isDominioOk)
			{
				return 0;
			}
			int[] array = new int[1];
			int num = 1;
			this.mem.Position = 0L;
			this.bw.Seek(0, SeekOrigin.Begin);
			this.bw.Write(num);
			this.bw.Write(login);
			this.bw.Write(objType);
			this.bw.Write(obj);
			this.bw.Write(scopeValues.Length);
			for (int i = 0; i < scopeValues.Length; i++)
			{
				this.bw.Write(scopeType[i]);
				this.bw.Write(scopeValues[i]);
			}
			this.sendReceive(true);
			// The first 4 reply bytes are copied raw into the returned int.
			Buffer.BlockCopy(this.mBuffer, 0, array, 0, 4);
			return array[0];
		}
		private int getMaskValue(DataRow dr, string columnName)
		{
			return this.getMaskValue(dr, columnName, DataRowVersion.Current);
		}
		/// <summary>
		/// A "*" column yields 0 and DBNull yields int.MinValue; any other value must parse as int,
		/// or int.Parse throws.
		/// </summary>
		private int getMaskValue(DataRow dr, string columnName, DataRowVersion version)
		{
			if (columnName.Trim() == "*")
			{
				return 0;
			}
			if (dr[columnName, version] == DBNull.Value)
			{
				return int.MinValue;
			}
			return int.Parse(dr[columnName, version].ToString());
		}
	}
}
