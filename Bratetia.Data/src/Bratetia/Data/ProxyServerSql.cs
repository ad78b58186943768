/*
 * Answers layer reads for an SQL-backed proxy server. It checks whether layers can be read against
 * the catalog and a generated cache box, reads server versions from the DSERVER table, and
 * assembles modification-log (Dmod) datasets and version-filtered layer tables by concatenating
 * SQL text. Subclasses supply the provider-specific work through the abstract members: adapters,
 * commands, filling tables and formatting. The connection, catalog dataset, cached empty-table
 * structures, permission hashtable and generated box are shared state. ReleaseLocks clears that
 * state, and VerifyConnection reloads attribute structures and the codelist manager, which is why
 * several read paths call VerifyConnection first.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using System.IO;

using Bratetia.Globalization;
using Bratetia.Geometry;
using Bratetia.Spatial;
using StringTable = Bratetia.Data.Internal.StringTable;

namespace Bratetia.Data
{
	public abstract partial class ProxyServerSql:ProxyServer, ICacheManager
	{
		/// <summary>
		/// Stays null until LoadAttributeStructures builds it from the table-structure query;
		/// CatalogLoadAttempted limits that build to a single try.
		/// </summary>
		internal Internals.LockRowIndex AttributeSource = null; 
		/// <summary>
		/// Set to true before the load query runs. A failed or empty load is therefore not retried,
		/// and nothing here resets it, not even ReleaseLocks.
		/// </summary>
		internal bool CatalogLoadAttempted = false;
		internal DnCatalogBuilder CatalogBuilder;
		internal protected int commandTimeout = 60;
		
		/// <summary>
		/// Handed out unchanged by CreateConnection2, so every caller shares this one connection
		/// and its state; ReleaseLocks closes it and drops the reference.
		/// </summary>
		internal protected IDbConnection Connection = null;
				
		// Tabla con la estructura de todas las capas. Sin registros. Generada a partir del catalogo
		internal protected DataSet dsEmptyTables = null;
						
		// HashTable con las capas y permisos
		internal protected Hashtable hashPermisos = null;

		// Parámetros DN
		internal protected DataTable dtDnParameters = null;

		// Cajas generadas 
		internal protected int[] cajaGenerada = null;
		
		// Monitor
		IDataSaveMonitor saveMonitor = null;
		
		protected int TamBloquePeticionOids=5000;
		internal int fetchLimit = 1;

		// DNIX
		protected AlphanumericDnixManager dnIxManager = null;
		
		// Indica si la cache personal se puede utilizar
		bool personalCacheEnabled = true;

		// Transacciones
		internal IDbTransaction Transaction = null;
		
		// Indica si hay una transaccion abierta
		protected bool hayTransaccion = false;
		
		internal int BatchCounter = 0;
		private Hashtable tableCounts;
		private DateTime currentDate;
		private DateTime endTime;

		private bool isLoading = false;
		private bool MasiveImport = false;
		private bool Upload = false;
		private DataSet logDataSet;

		private bool hasPendingWrites = false;

		private long lastVersionStamp;

		private DataSet changeDataSet;

		private DataTable errorTable;

		private int batchSize = 1;
		private bool SupportsAudit = true;

		private bool hasErrors = false;
		private bool forceUpdate = false;
		private bool ignoreCache = true;
		private bool includeDeleted = false;
		
		private Hashtable changeCounts;
		private Hashtable keyRules;
		private Hashtable exclusionRules;

		private int lastKnownVersion = -1;

		private bool conflictDetected = false;

		private bool hasPendingChanges = false;
		private string LayerName;
		private string Period;

		private bool HookRequired=true;

		private short columnMode=-1;

		private bool countModified=false;
		private bool isClosed = false;

		public IDataSaveHook SaveHook = null;

		/// <summary>
		/// The queries in this class build their adapters and commands through CreateAdapter and
		/// CreateCommand and fill tables through FillTable, so each concrete subclass decides the
		/// provider behaviour.
		/// </summary>
		internal abstract DateTime GetServerDate();
		internal abstract void FillTable(IDataAdapter adapter, DataTable table);
		internal abstract string FormatDate(DateTime date);
		internal abstract IDataAdapter CreateAdapter(string sql);
		internal abstract IDbCommand GetSelectCommand(IDataAdapter adapter);
		internal abstract IDbCommand CreateCommand();
		internal abstract void AddCommandParameter(IDbCommand command, string name, string type, object value);
		internal abstract IDataParameter CreateParameter();
		internal abstract string GetCurrentTimestamp();
		internal abstract string GetParameterPrefix();
		internal abstract string FormatIdentifier(string name);
		internal abstract object ToOleDbType(string typeName);
		internal abstract bool CanExecuteQuery();
		internal abstract void HandleReaderFailure();
		internal abstract void ResetCommandState();
		internal abstract void CloseConnection();
		internal abstract int UpdateTable(DataTable table, IDataAdapter adapter);
		internal abstract int InsertTable(DataTable table, IDataAdapter adapter);

		/// <summary>
		/// Returns one flag per requested layer id, in the same order. A layer absent from the
		/// catalog table is false. Outside cache mode every catalogued layer is true. In cache mode
		/// the answer depends only on whether caja fits inside the generated box. An empty capas
		/// yields an empty array.
		/// </summary>
		public bool[] TryLayerBox(long[] capas, int[] caja)
		{
			// Devuelve un vector de booleanos con las capas posibles de leer.
			
			bool[] resultado = new bool[capas.Length];

			for(int i = 0; i<capas.Length; i++)
			{
				// Comprobamos que la capa existe en el catalogo
				DataRow[] dr = dsCatalogos.Tables[StringTable.di(195)].Select(StringTable.di(212) + capas[i].ToString());
				if (dr == null || dr.Length == 0)
					resultado[i] = false;
				else{
					// This needs cajaGenerada to be non-null, because ReleaseLocks sets it to null
					// and IsInsideGeneratedBox indexes it directly.
					if (isCache)
					{
						if (IsInsideGeneratedBox(caja))
							resultado[i] = true;
						else
							resultado[i] = false;
					}
					else
						resultado[i] = true;
				}
			}

			return resultado;
		}

		/// <summary>
		/// Containment test with edges allowed: the first two values of caja must be at or above
		/// those of cajaGenerada, and the last two at or below. Example: generated {0,0,100,100}
		/// and request {10,20,90,100} gives true; request {10,20,101,50} gives false.
		/// </summary>
		private bool IsInsideGeneratedBox(int[] caja)
		{
			if (caja[0] >= this.cajaGenerada[0])
				if (caja[1] >= this.cajaGenerada[1] && caja[2] <= this.cajaGenerada[2] && caja[3] <= this.cajaGenerada[3])
					return true;
			
			return false;
		}

		/// <summary>
		/// Takes the smallest value in minimos and the largest in maximos, then raises the maximum
		/// to versionMaxima if that is higher. minimos must be non-empty and maximos at least as
		/// long. Example: minimos {5,3}, maximos {8,12}, versionMaxima 10 gives 3 and 12; with
		/// versionMaxima 15 it gives 3 and 15.
		/// </summary>
		private void GetVersionRange(int[] minimos, int[] maximos, int versionMaxima, out int minimo, out int maximo)
		{
			minimo = minimos[0];
			maximo = maximos[0];
			
			for(int j = 1; j < minimos.Length; j++)
			{
				if (minimos[j] < minimo) minimo = minimos[j];
				if (maximos[j] > maximo) maximo = maximos[j];
			}
			
			if (versionMaxima > maximo)
				maximo = versionMaxima;
		}

		/// <summary>
		/// The minimum is the smallest entry of versiones, which must be non-empty. The maximum is
		/// always versionMaxima, whatever the array holds. Example: {7,4,9} with 20 gives 4 and 20.
		/// </summary>
		private void GetMinVersion(int[] versiones, int versionMaxima, out int minimo, out int maximo)
		{
			minimo = versiones[0];
			maximo = versionMaxima;

			for(int j = 1; j < versiones.Length; j++)
			{
				if (versiones[j] < minimo) {minimo = versiones[j];}
			}
		}

		/// <summary>
		/// Builds the bounding box of all boxes, starting from a copy of the first. Positions 0 and
		/// 1 keep the minimum and positions 2 and 3 keep the maximum. Every element must be an
		/// int[] of at most four values. Example: {1,2,5,6} and {0,3,4,9} give {0,2,5,9}.
		/// </summary>
		private int[] MergeBoxes(object[] cajas)
		{
			int[] c = new int[4];
			for (short j = 0; j < ((int[])cajas[0]).Length; j++)
				c[j] = ((int[])cajas[0])[j];
			
			for (int i = 0; i < cajas.Length; i++)
				for (int j = 0; j < ((int[])cajas[i]).Length; j++)
				{
					if (j == 0 || j == 1)
					{
						if (((int[])cajas[i])[j] < c[j]) c[j] = ((int[])cajas[i])[j];
					}
					else if (j == 2 || j == 3)
					{
						if (((int[])cajas[i])[j] > c[j]) c[j] = ((int[])cajas[i])[j];
					}
				}

			return c;
		}

		/// <summary>
		/// Works in place on caja. With reemplazar true, caja becomes a copy of otra's four values;
		/// otherwise caja only grows to cover otra. Example: caja {1,2,5,6} and otra {0,3,7,4} give
		/// {0,2,7,6}.
		/// </summary>
		private void ExpandBox(int[] caja, int[] otra, bool reemplazar)
		{
			if (reemplazar || (otra[0] < caja[0])) caja[0] = otra[0];
			if (reemplazar || (otra[1] < caja[1])) caja[1] = otra[1];
			if (reemplazar || (otra[2] > caja[2])) caja[2] = otra[2];
			if (reemplazar || (otra[3] > caja[3])) caja[3] = otra[3];

		}

		/// <summary>
		/// Reads versiones in groups of five: a version followed by four values, so the length must
		/// be a multiple of five or the j+4 access goes out of range. Each group whose version is
		/// non-zero and differs from versionActual adds one text fragment, laid out one way for
		/// tipo 1 and another way otherwise. A leading -3 or -4 produces empty text and leaves
		/// versionMinima at versionActual.
		/// </summary>
		private string DescribePublishedVersions(byte tipo, long[] versiones, int versionActual, ref int versionMinima)
		{
			string n = "";
			
			versionMinima = versionActual;
			if (versiones != null)
			{
				if (versiones[0] != -3 && versiones[0] != -4)
				{
					for(short j = 0; j < versiones.Length; j += 5)
					{
						if (versiones[j] != 0 && versiones[j] != versionActual)
						{
							// versionMinima falls to the lowest listed version. A non-positive
							// starting value is replaced by the first listed one. Example:
							// versionActual 10 with versions 8 and 6 gives 6; versionActual 0
							// takes 8 first, then 6. A version beyond int range makes
							// Convert.ToInt32 throw OverflowException.
							if ((versiones[j] < versionMinima) || (versionMinima <= 0))
								versionMinima = Convert.ToInt32(versiones[j]);
							
							n = n + StringTable.di(44025) + versiones[j] + StringTable.di(2014);
							if (tipo == 1)
								n = n + StringTable.di(2099) + versiones[j + 1] + StringTable.di(2110) + versiones[j + 2] + StringTable.di(2129) + versiones[j + 3] + StringTable.di(2148) + versiones[j + 4];
							else
								n = n + StringTable.di(2023) + versiones[j + 1] + StringTable.di(2036) + versiones[j + 2] + StringTable.di(2057) + versiones[j + 3] + StringTable.di(2078) + versiones[j + 4];
							n = n + StringTable.di(2167);
						}
					}
				}
			}

			return n;
		}

		/// <summary>
		/// Takes the largest entry, starting from 0, so an empty or all-negative array yields 0,
		/// then caps the result at limite. Example: {3,9,5} with limite 7 gives 7; {-2} with limite
		/// 7 gives 0.
		/// </summary>
		internal int GetHighestVersion(int[] versiones, int limite)
		{
			int e = 0;
			for(int i = 0; i < versiones.Length; i++)
				if (versiones[i] >= e) e = versiones[i];

			if (e > limite) return limite;
			return e;
		} 

		/// <summary>
		/// Returns the VSERVER of header row 0 minus one. A missing row or a null value leaves the
		/// starting 1, giving 0. Example: VSERVER 42 gives 41. The column is read with GetDecimal,
		/// so the provider must return a decimal there.
		/// </summary>
		internal long GetLastServerVersion()
		{
			long b = 1;
			IDataReader c = null;
			string e = "SELECT VSERVER FROM DSERVER WHERE HEADID = 0";
			IDbCommand i = this.CreateCommand();
			try
			{
				i.CommandText = e;
				c = i.ExecuteReader();
				if (c.Read())
				{
					if (c[0] != System.DBNull.Value)
						b = Int64.Parse(c.GetDecimal(0).ToString());
				}
			}
			finally
			{
				// The reader is closed before the command is disposed, and both happen even when
				// the read throws.
				if (c != null)
					c.Close();

				if (i != null)
					i.Dispose();
			}

			return b - 1;

		}
		
		/// <summary>
		/// Outside cache mode with considerarVersionConsolidada set, the working version is
		/// returned without a query. Otherwise, in cache mode the query takes the lowest positive
		/// VSERVER among headers whose DMOD rows link to idSource. The result is -1 for no row or a
		/// null value, the value itself when it is non-zero, and an ApplicationException when it is
		/// zero.
		/// </summary>
		override public int GetLastVersionBySource(long idSource, bool considerarVersionConsolidada)
		{
			if (considerarVersionConsolidada)
				if(!isCache)
				return GetWorkingVersion();

			string e = "";
			if (isCache)
				e = "SELECT MIN(VSERVER) FROM DSERVER WHERE (VSERVER>0) AND (HEADID>0) AND HEADID in (SELECT HEADID FROM DMOD WHERE HLINKID= " + idSource + " )";
			else
				e = StringTable.di(5378);
			
			DataTable i = new DataTable();
			IDataAdapter n = this.CreateAdapter(e);
			this.FillTable(n, i);

			if (i == null || i.Rows.Count == 0 || i.Rows[0][0] == System.DBNull.Value)
				return -1;
			else if (i.Rows.Count != 0)
				{
					int b = Convert.ToInt32(i.Rows[0][0]);
					if (b != 0)
						return b;

				}

			throw new ApplicationException(StringTable.di(44360));
		}

		/// <summary>
		/// Resolves the layer's source id from the catalog and throws for an unknown layer. It then
		/// looks for data between fromVersion and the working version and returns the first value,
		/// or -1 for no rows or a null value. Example: working version 12 with fromVersion 13
		/// returns -1 without a query, while fromVersion 12 still queries.
		/// </summary>
		override public int GetNextVersionWithDataInDmod(long idLayer, int fromVersion)
		{
			DataRow[] drCapaFuente = dsCatalogos.Tables[StringTable.di(2257)].Select(StringTable.di(5232) + idLayer.ToString());
			if (drCapaFuente.Length <= 0)	
				throw new Exception("Unknown layer ID: " + idLayer.ToString());	// No traducir-EXCEPCION
			
			int idSource = Convert.ToInt32(drCapaFuente[0][StringTable.di(785)]);
			int b = GetWorkingVersion();
			if (fromVersion > b)	// Si estamos en la ultima version da igual que este en la cache actualizada o no	
				return -1;

			string e = "";
			e = StringTable.di(44508) + fromVersion.ToString() +
				StringTable.di(44609) + b +
				StringTable.di(44642) + idSource.ToString();
			
			DataTable i = new DataTable();
			IDataAdapter n = this.CreateAdapter(e);
			this.FillTable(n, i);

			if (i == null || i.Rows.Count == 0)
				return -1;
			else if (i.Rows[0][0] == System.DBNull.Value)
				return -1;
			else
				return Convert.ToInt32(i.Rows[0][0]);
		}
		
		/// <summary>
		/// Builds a multi-table Dmod dataset. The first table holds log rows for the requested
		/// layers' sources within the version range and box. The log rows are then grouped by
		/// header id, and each header's layer table is read for its child ids. Finally, the related
		/// tables of requested origin layers are read for the keys found. Every table is filled
		/// through CreateAdapter and FillTable from concatenated SQL.
		/// </summary>
		override public DataSet GetD_Mod(long idSource, long[] idLayers, XBox box, int firstVersion, int maxVersion)
		{
			DataSet dsDmod = new DataSet();
			DataTable dtDmod = null;
			DataTable dtDmodInfo = null;

			DataRow[] drCapas = null;
			DataRow[] drOrigen = null;

			IDataAdapter da = null;

			string sql = "";
			string sqlIds = "";
			string sqlHijos = "";
			string SqlSubWhereBox = "";
			string sqlOids = "";
			int j, k;
			
			Index i = Bratetia.Spatial.Index.GetInstance();

			SqlSubWhereBox = i.Overlapping(box, 1);
			
			// The overlap filter is cut just before the first occurrence of the marker. A match at
			// position 0 is left whole because the test is greater than zero.
			int iIndex = SqlSubWhereBox.IndexOf(StringTable.di(44671));
			if(SqlSubWhereBox.IndexOf(StringTable.di(44671)) > 0)
				SqlSubWhereBox = SqlSubWhereBox.Substring(0, iIndex);

			SqlSubWhereBox = SqlSubWhereBox.Replace(StringTable.di(5864), StringTable.di(34507));

			sqlIds = StringTable.di(44688);
			// Writes each layer id with a separator between ids and different closing text after
			// the last. For {4,9} the result is the prefix, 4, the separator, 9 and the closing
			// text.
			for(j = 0; j < idLayers.Length; j++)
			{
				sqlIds = sqlIds + (idLayers[j]).ToString();

				if(j == idLayers.Length - 1)
					sqlIds = sqlIds + StringTable.di(6777);
				else
					sqlIds = sqlIds + StringTable.di(2330);
			}

			DataSet dsCatalog = this.GetCatalog();
			drCapas = dsCatalog.Tables[StringTable.di(195)].Select(sqlIds);

			sql = StringTable.di(44729);
			for(j = 0; j < drCapas.Length; j++)
			{
				sql = sql + drCapas[j][StringTable.di(785)].ToString();

				if(j == drCapas.Length - 1)
					sql = sql + StringTable.di(2167);
				else
					sql = sql + StringTable.di(2330);
			}
			// The version bounds and the trimmed box filter are concatenated after the source-id
			// list, so the info query covers all requested sources at once.
			sql = sql + StringTable.di(44822) + firstVersion.ToString();
			sql = sql + StringTable.di(44855) + maxVersion.ToString();
			sql = sql + StringTable.di(44888) + SqlSubWhereBox + StringTable.di(44959);

			dtDmodInfo = new DataTable(StringTable.di(1));
			da = this.CreateAdapter(sql);
			this.FillTable(da, dtDmodInfo);
			dsDmod.Tables.Add(dtDmodInfo);

			// With no log rows, or when the first row's action already equals the terminating
			// value, only the info table is returned.
			if(dtDmodInfo.Rows.Count == 0 || dtDmodInfo.Rows[0][StringTable.di(2170)].ToString() == StringTable.di(2201))
				return dsDmod;

			string action = "";
			string idHead = "";
			string idChild = "";
			ArrayList layersExtens = new ArrayList();
			Hashtable layers = new Hashtable();
			LayerGroup2 dm = null;

			for(j = 0; j < dtDmodInfo.Rows.Count; j++)
			{
				action = dtDmodInfo.Rows[j][StringTable.di(2170)].ToString().ToUpper();
				if(action == StringTable.di(2201))
					break;

				// Both action values register the child under its header group. Only the second
				// can also queue a key in lookup.
				if(action == StringTable.di(23071) || action == StringTable.di(23074))
				{
					idHead = dtDmodInfo.Rows[j][StringTable.di(8668)].ToString();
					// Groups are keyed by the header id as text. layersExtens keeps first-seen
					// order for the later loops, because Hashtable enumeration order is not
					// defined.
					if(layers.ContainsKey(idHead))
					{
						dm = (LayerGroup2)layers[idHead];
					}
					else
					{
						dm = new LayerGroup2();
						dm.ordinal = Int32.Parse(idHead);
						layers.Add(idHead, dm);
						layersExtens.Add(dm);
					}

					idChild = dtDmodInfo.Rows[j][StringTable.di(14833)].ToString();
					dm.items.Add(idChild);

					if(action == StringTable.di(23074))
					{
						// Only rows with a null value in that column queue their key. ContainsKey
						// stops a duplicate key from making Hashtable.Add throw.
						if(dtDmodInfo.Rows[j][StringTable.di(34507)] == System.DBNull.Value)
						{
							if(!dm.lookup.ContainsKey(dtDmodInfo.Rows[j][StringTable.di(34565)].ToString()))
								dm.lookup.Add(dtDmodInfo.Rows[j][StringTable.di(34565)].ToString(), null);
						}
					}
				}
			}

			// Averiguamos tipo, identificador y tabla de cada capa
			for(j = 0; j < layersExtens.Count; j++)
			{
				dm = (LayerGroup2)layersExtens[j];
				// A group with no catalog match keeps whatever rank, offset and label it was
				// created with.
				drCapas = dsCatalog.Tables[StringTable.di(195)].Select(StringTable.di(45002) + dm.ordinal.ToString());
				if(drCapas.Length != 0)
				{
					dm.rank = Int32.Parse(drCapas[0][StringTable.di(11550)].ToString());
					dm.offset = Int64.Parse(drCapas[0][StringTable.di(715)].ToString());
					dm.label = drCapas[0][StringTable.di(379)].ToString();
				}
			}

			for(j = 0; j < layersExtens.Count; j++)
			{
				dm = (LayerGroup2)layersExtens[j];
				if(dm.label == "")
					continue;

				// Ranks 1 to 3 get a spatial filter built for their own rank. Other ranks are read
				// without a box condition.
				if(dm.rank >= 1 && dm.rank <= 3)
					SqlSubWhereBox = StringTable.di(5134) + i.Overlapping(box, dm.rank) + StringTable.di(2167);
				else
					SqlSubWhereBox = "";

				// Writes each child id followed by a separator, adds one more separator, then
				// applies a Replace to finish the list before it is used in the filter.
				sqlHijos = StringTable.di(45033);
				for(k = 0; k < dm.items.Count; k++)
					sqlHijos = sqlHijos + dm.items[k].ToString() + StringTable.di(2330);
				sqlHijos = sqlHijos + StringTable.di(2330);
				sqlHijos = sqlHijos.Replace(StringTable.di(45056), StringTable.di(6777));

				sql = StringTable.di(6677) + dm.label + StringTable.di(2274) + sqlHijos;
				if(SqlSubWhereBox != "")
					sql = sql + StringTable.di(2732) + SqlSubWhereBox;

				// Tables are named by the group's offset. Adding a second table with the same name
				// to dsDmod throws DuplicateNameException.
				dtDmod = new DataTable(dm.offset.ToString());
				da = this.CreateAdapter(sql);
				this.FillTable(da, dtDmod);
				// A DataTable can belong to only one DataSet, so a table that FillTable left
				// attached elsewhere is detached first; otherwise Tables.Add throws
				// ArgumentException.
				if(dtDmod.DataSet != null)
					dtDmod.DataSet.Tables.Remove(dtDmod);
				dsDmod.Tables.Add(dtDmod);

				// For ranks 1 to 4, keys found in the fetched rows move from lookup to entries.
				// Keys never found stay in lookup and are not used again.
				if(dm.rank >= 1 && dm.rank <= 4)
				{
					for(k = 0; k < dtDmod.Rows.Count; k++)
					{
						if(dm.lookup.ContainsKey(dtDmod.Rows[k][StringTable.di(1702)].ToString()))
						{
							dm.entries.Add(dtDmod.Rows[k][StringTable.di(1702)].ToString());
							dm.lookup.Remove(dtDmod.Rows[k][StringTable.di(1702)].ToString());
						}
					}
				}
			}

			long idOrigen = -1;
			for(j = 0; j < layersExtens.Count; j++)
			{
				dm = (LayerGroup2)layersExtens[j];
				// Only groups that gathered entries, which happens only for ranks 1 to 4, reach
				// the related-table queries.
				if(dm.rank != 0 && dm.rank <= 4)
				{
					if(dm.entries.Count != 0)
					{
						sqlOids = StringTable.di(45061);
						for(k = 0; k < dm.entries.Count; k++)
							sqlOids = sqlOids + dm.entries[k].ToString() + StringTable.di(2330);
						sqlOids = sqlOids + StringTable.di(2330);
						sqlOids = sqlOids.Replace(StringTable.di(45056), StringTable.di(6777));

						drCapas = null;
						drCapas = dsCatalog.Tables[StringTable.di(9635)].Select(StringTable.di(19481) + dm.offset.ToString() + StringTable.di(19434));

						for(k = 0; k < drCapas.Length; k++)
						{
							idOrigen = Int64.Parse(drCapas[k][StringTable.di(9583)].ToString());
							// Only origins that are among the requested idLayers are queried. Each
							// result table is named by the offset, a separator and the origin id.
							if(this.isInArray(idOrigen, idLayers))
							{
								drOrigen = dsCatalog.Tables[StringTable.di(195)].Select(StringTable.di(5232) + idOrigen.ToString());
								if(drOrigen.Length != 0)
								{
									sql = StringTable.di(6677) + drOrigen[0][StringTable.di(379)].ToString() + StringTable.di(2274) + sqlOids;
									dtDmod = new DataTable(dm.offset.ToString() + StringTable.di(1648) + idOrigen);
									da = this.CreateAdapter(sql);
									this.FillTable(da, dtDmod);
									if(dtDmod.DataSet != null)
										dtDmod.DataSet.Tables.Remove(dtDmod);
									dsDmod.Tables.Add(dtDmod);
								}
							}
						}
					}
				}
			}

			return dsDmod;
		}

		/*
		 Job: Proporciona el Dmod de la capa indicada en un rango de versiones
		 Output: Dataset
		 Input:
			idLayer: Capa a leer de Dmod
			minVersion: primera version o -1
			maxVersion: última version o -1
			operation: Operación a leer o '' (nada)
		*/
		override public DataSet GetD_Mod_Upload(long idLayer, int minVersion, int maxVersion, string operation)
		{
			// drCapas[0] throws IndexOutOfRangeException when the layer is missing from the
			// catalog.
			DataSet capas = this.GetCatalog();
			DataRow[] drCapas = capas.Tables[StringTable.di(195)].Select(StringTable.di(45086) + idLayer.ToString());
			string sDB = drCapas[0][StringTable.di(3718)].ToString();
			string sql;

			// Both bounds at -1 means the query has no version bounds, and it needs HasAnyRow to
			// be true or an exception is thrown. If only one bound is -1, that value is used
			// literally in the range.
			if((minVersion == -1) && (maxVersion == -1))
			{
				if(!this.HasAnyRow())
					throw new Exception(StringTable.di(45119));	// No traducir-EXCEPCION

				sql = StringTable.di(45238) + sDB;
			}
			else
			{
				sql = StringTable.di(45309) + minVersion.ToString() + StringTable.di(44609) + maxVersion.ToString() + StringTable.di(44642) + sDB;
			}

			// An empty operation adds no condition. One specific value adds a fixed clause. Any
			// other value is written as a quoted literal with its single quotes doubled, so the
			// value cannot end the literal early.
			if(operation != "")
			{
				sql = sql + StringTable.di(45384);
				if(operation == StringTable.di(2195))
				{
					sql = sql + StringTable.di(45419);
				}
				else
				{
					sql = sql + StringTable.di(2724) + operation.Replace("'", "''") + StringTable.di(2729);
				}
			}

			sql = sql + StringTable.di(45462);

			DataTable dt = new DataTable(StringTable.di(1));
			IDataAdapter da = this.CreateAdapter(sql);
			this.FillTable(da, dt);

			DataSet dsRet = new DataSet();
			dsRet.Merge(dt);
			return dsRet;
		}

		/// <summary>
		/// Reads one page of a layer's rows between two versions, starting from firstPk. For two
		/// location types the row limit goes in the select prefix; for all others it is appended as
		/// a clause after the filter. The single result table is named by the layer id.
		/// </summary>
		override public DataSet GetDataByVersion(long idLayer, int minVersion, int maxVersion, long firstPk, int numMaxRows)
		{
			DataSet capas = this.GetCatalog();
			DataRow[] drCapas = capas.Tables[StringTable.di(195)].Select(StringTable.di(45086) + idLayer.ToString());
			string capa = drCapas[0][StringTable.di(379)].ToString();
			string tipo = this.GetTypeUbication();
			string sql = "";

			if(tipo == StringTable.di(45501) || tipo == StringTable.di(45508))
			{
				sql = StringTable.di(45519) + numMaxRows.ToString() + StringTable.di(45542);
			}
			else
			{
				sql = StringTable.di(45549);
			}

			sql = sql + StringTable.di(2333) + capa + StringTable.di(45568);
			sql = sql + StringTable.di(45593) + minVersion.ToString() +
				StringTable.di(45618) + maxVersion.ToString() +
				StringTable.di(45653) + capa + StringTable.di(45740) + firstPk.ToString();

			if(tipo != StringTable.di(45501) && tipo != StringTable.di(45508))
			{
				sql = sql + StringTable.di(45928) + numMaxRows.ToString();
			}

			sql = sql + StringTable.di(45955);

			DataTable dt = new DataTable(idLayer.ToString());
			IDataAdapter da = this.CreateAdapter(sql);
			this.FillTable(da, dt);

			DataSet dsRet = new DataSet();
			dsRet.Merge(dt);
			return dsRet;
		}

		/// <summary>
		/// Linear search; an empty array gives false.
		/// </summary>
		private bool isInArray(long n, long[] a)
		{
			for(int i = 0; i < a.Length; i++)
			{
				if(a[i] == n)
					return true;
			}

			return false;
		}

		/*
		 Job: Devuelve una tabla de una capa por caja y versión
		*/
		override public DataTable GetDataByLayerBoxVersion(long idSource, long idLayer, XBox box, int version, long firstPk, int numMaxRows)
		{
			string sql = "";
			string sqlWhere = "";
			string SqlSubWhereBox = "";
			string capa = "";
			short capaTipo = -1;
			Index i;
			i = Bratetia.Spatial.Index.GetInstance();
			DataSet capas = this.GetCatalog();
			DataTable dt = null;
			IDataAdapter da = null;

			// Pillamos el nombre de la tabla en funcion del id de la capa
			DataRow[] drCapas = capas.Tables[StringTable.di(195)].Select(StringTable.di(5232) + idLayer.ToString());
			if(drCapas == null || drCapas.Length == 0)
				return null;

			capa = drCapas[0][StringTable.di(379)].ToString();
			capaTipo = Int16.Parse(drCapas[0][StringTable.di(11550)].ToString());

			if((capaTipo >= 1 && capaTipo <= 3))
			{
				// PUNTO, LINEA, POLIGONO - tienen caja
				SqlSubWhereBox = StringTable.di(5134) + i.Overlapping(box, capaTipo) + StringTable.di(2167);
			}
			else
			{
				// ATRIBUTOS
				SqlSubWhereBox = "";
			}

			sqlWhere = StringTable.di(45986) + firstPk.ToString() + StringTable.di(46007) + version.ToString();
			sql = StringTable.di(6677) + capa + StringTable.di(2274) + sqlWhere;
			if(SqlSubWhereBox != "")
				sql = sql + StringTable.di(2732) + SqlSubWhereBox;

			sql = sql + StringTable.di(45955);

			dt = new DataTable(idLayer.ToString());
			da = this.CreateAdapter(sql);
			this.FillTable(da, dt);

			return dt;
		}

		#region "Operaciones con la base de datos"

		/// <summary>
		/// Always false here; when an override makes it true, permisoEnCapa returns 0 for every
		/// layer.
		/// </summary>
		virtual public bool _readOnly
		{
			get
			{
				return false;
			}
		}

		override internal IDbConnection CreateConnection2()
		{
			return Connection;
		}

		/// <summary>
		/// Connection is set to null only when it was open and Close succeeded. Close errors are
		/// swallowed, and an already-closed connection object is kept. The catalog, empty tables,
		/// parameters and generated box are cleared in every case.
		/// </summary>
		override internal void ReleaseLocks()
		{
			//se cierra la conexión.
			if (Connection != null)
			{
				if (Connection.State != ConnectionState.Closed)
				{
					try
					{
						Connection.Close();
						Connection = null;
					}
					catch
					{
					}
				}
			}

			dsCatalogos = null;
			dsEmptyTables = null;
			dtDnParameters = null;
			cajaGenerada = null;
		}

		override internal void VerifyConnection()
		{
			// Loads attribute structures before creating the codelist manager, which is created
			// only once per instance. The SRID is then set from the catalog dataset.
			this.LoadAttributeStructures();

			if (codelistManager == null)
			{
				codelistManager = new Bratetia.Data.CodelistManager(this);
			}

			// Establecer el srid según la peninsula
			DataDispatcher.EstablecerSRIDpeninsula(this.dsCatalogos);
		}

		/// <summary>
		/// For SqlConnection, the structure query runs only if CATALOGO has rows. An empty CATALOGO
		/// returns early with AttributeSource still null, and since the attempt flag is already
		/// set, no retry follows. The CATALOGO query is outside the try, so its errors propagate,
		/// while errors in the structure query are swallowed.
		/// </summary>
		private void LoadAttributeStructures()
		{
			if (this.AttributeSource == null && !this.CatalogLoadAttempted)
			{
				this.CatalogLoadAttempted = true;
				DataSet ds = new DataSet();
				if (this.Connection is System.Data.SqlClient.SqlConnection)
				{
					IDbDataAdapter da = (IDbDataAdapter)this.CreateAdapter("Select CO_NOME from CATALOGO");
					int a = da.Fill(ds);
					if (ds.Tables[0].Rows.Count == 0)
						return;
				}
				try
				{
					IDbDataAdapter da1 = (IDbDataAdapter)CreateAdapter("Select data_row_structure from catalogo_estructura_tabla");
					ds = new DataSet();
					int b = da1.Fill(ds);
					//creamos la estructura de tablas
					this.AttributeSource = new Internals.LockRowIndex(ds.Tables[0]);
				}
				catch
				{
				}
			}
		}

		override internal void ClearPendingState()
		{
			// Release must come first: it nulls the catalog and cached structures that the reload
			// path works from.
			ReleaseLocks();
			VerifyConnection();
		}

		public override bool CanUsePersonalCache
		{
			get
			{
				return personalCacheEnabled;
			}
		}

		/// <summary>
		/// The empty table structures are built lazily from dsCatalogos. GetCatalog is called only
		/// for its effect, and its return value is discarded. The caller gets a clone with
		/// structure but no rows, so filling it leaves the cache untouched; an unknown layer yields
		/// an empty table named by its id.
		/// </summary>
		public DataTable GetTableStructure(long idLayer)
		{
			// Verficamos si hem guardat la capa a memoria
			if (dsEmptyTables == null)
			{
				if (dsCatalogos == null)
				{
					DataSet dsCatalogo = this.GetCatalog();
				}

				dsEmptyTables = DataDispatcher.Catalog.ConvertCatalogToDatasetWithEmptyTables(dsCatalogos);
			}

			if (!dsEmptyTables.Tables.Contains(idLayer.ToString().Trim()))
			{
				return new DataTable(idLayer.ToString().Trim());
			}
			else
			{
				DataTable dtCapa = dsEmptyTables.Tables[idLayer.ToString().Trim()].Clone();

				// Si overhead se crea como una columna numerica tiene problemas con los valores nulos
				if (dtCapa.Columns[StringTable.di(1827)] != null)
					dtCapa.Columns [StringTable.di(1827)].DataType = System.Type.GetType(StringTable.di(5935));

				// Ahora las claves que no sean integer
				if (dtCapa.Columns[StringTable.di(1702)] != null)
					dtCapa.Columns [StringTable.di(1702)].DataType = System.Type.GetType(StringTable.di(5935));

				return dtCapa;
			}
		}

		/// <summary>
		/// Returns 0 in read-only mode; otherwise it returns the value stored for idLayer in the
		/// instance's permission table.
		/// </summary>
		public int permisoEnCapa(Hashtable hashPermisos, long idLayer)
		{
			// Comprobamos si nos hemos logado en modo consulta
			if (_readOnly)
			{
				return 0;
			}

			return UtilidadesBD.GetCountOrZero(this.hashPermisos, idLayer);
		}

		/// <summary>
		/// An empty cell takes the layer permission; otherwise the permission is combined with
		/// bitwise AND, so it can only narrow. Example: stored 7 and layer permission 5 give 5. A
		/// non-null cell must hold a boxed int.
		/// </summary>
		override public void SetSecurity(DataRow dr, long idLayer)
		{
			int permiso = permisoEnCapa(this.hashPermisos, idLayer);
			if (dr[StringTable.di(2207)] == DBNull.Value)
				dr[StringTable.di(2207)] = permiso;
			else
				dr[StringTable.di(2207)] = ((int)dr[StringTable.di(2207)] & permiso);
		}

		/// <summary>
		/// Adds one row per requested layer holding the id and its active codelist version, which
		/// is 0 when none is found.
		/// </summary>
		override public DataSet GetCodelistVersion(long [] idLayers)
		{
			DataTable dt = UtilidadesBD.DameEstructutaCodelistVersion();
			int i;
			long versionActiva;
			DataSet ds;

			for (i = 0; i < idLayers.Length; i++)
			{
				versionActiva = this.GetActiveCodelistVersion(idLayers[i]);
				dt.Rows.Add(new object[] {idLayers[i], versionActiva});
			}

			ds = new DataSet();
			ds.Tables.Add(dt);
			return ds;
		}

		/// <summary>
		/// Uses the first catalog row with a null HERENCIA as the layer to read changes from,
		/// filtered by idLayer. The result is 0 when there is no such row or no change row.
		/// </summary>
		private int GetActiveCodelistVersion(long idLayer)
		{
			DataRow[] c = this.dsCatalogos.Tables[StringTable.di(2257)].Select("HERENCIA is null");
			if (c.Length == 0)
				return 0;

			long e = System.Convert.ToInt64(c[0][StringTable.di(1859)]);
			DataSet i = this.GetChangesDataSet(new long[] {e}, new string[] {StringTable.di(35899)}, new string[] {StringTable.di(46304) + idLayer.ToString() + StringTable.di(2729)}, DateTime.Now, "", "", 0);
			if (i == null || i.Tables.Count == 0 || i.Tables[0].Rows.Count == 0)
				return 0;

			return System.Convert.ToInt32(i.Tables[0].Rows[0][StringTable.di(35912)]);
		}

		#region "GetData"

		#region "Operaciones internas"

		/// <summary>
		/// Returns a four-element box read from the first row of the built query. The box stays
		/// {0,0,0,0} when there is no row or the first value is null. On any failure
		/// HandleReaderFailure runs before the exception is rethrown, and the reader and command
		/// are always released.
		/// </summary>
		internal override int[] GetVersionsAtDate(long idLayer, string[] campos, string[] valores, DateTime actualizaPara)
		{
			int[] box = null;
			IDataReader oDataReader = null;
			this.VerifyConnection();
			IDbCommand oComm = null;

			try
			{
				oComm = this.CreateCommand();
				valores = this.MapKeyValues(campos, valores, idLayer);
				oComm.CommandText = this.ConstruyeSqlBox(idLayer, campos, valores, actualizaPara, this.Connection.GetType().ToString(), "");
				oDataReader = oComm.ExecuteReader();

				box = new int[4];
				if (oDataReader.Read())
					if (oDataReader[0] != DBNull.Value)
					{
						box[0] = int.Parse(oDataReader[0].ToString());
						box[1] = int.Parse(oDataReader[1].ToString());
						box[2] = int.Parse(oDataReader[2].ToString());
						box[3] = int.Parse(oDataReader[3].ToString());
					}
			}
			catch (System.Threading.ThreadAbortException oThreadAbortException)
			{
				DataDispatcher.ErrorLogin(oThreadAbortException);
				this.HandleReaderFailure();
				throw oThreadAbortException;
			}
			catch (Exception)
			{
				this.HandleReaderFailure();
				throw;
			}
			finally
			{
				if (oDataReader != null)
					oDataReader.Close();

				if (oComm != null)
					oComm.Dispose();
			}

			return box;
		}

		/// <summary>
		/// Reads each layer in turn. Without a callback, a structure table is filled; a non-zero
		/// limit that is exactly reached throws RowsLimitException, so 500 rows against a limit of
		/// 500 fail while 499 pass. With a callback, RecorreCursor streams the rows, getting -1
		/// instead of the permission in cache mode. BorraTabla runs per layer afterwards.
		/// </summary>
		internal override DataSet GetDataWithCallback(long[] idLayers, int[] box, DateTime actualizarPara, DataCallBack oDcb, Object oRetorno)
		{
			this.VerifyConnection();

			string sql;
			int permiso;
			DataSet ds = new DataSet();
			DataTable dt = null;
			int numMaxRows;
			IDataAdapter da;

			foreach (long layerId in idLayers)
			{
				permiso = permisoEnCapa(this.hashPermisos, layerId);
				sql = this.ConstruyeSqlData(out numMaxRows, layerId, box, this.Connection.GetType().ToString(), actualizarPara, "");

				if (oDcb == null)
				{
					da = this.CreateAdapter(sql);
					dt = this.GetTableStructure(layerId);
					this.FillTable(da, dt);

					if(numMaxRows != 0)
						if (numMaxRows == dt.Rows.Count)
						{
							throw new RowsLimitException();
						}

					ds.Tables.Add(dt);

					if (this.isCache)
						UtilidadesBD.ResetColumnValues(dt);
					else
						UtilidadesBD.AddDefaultColumn(dt, permiso);
				}
				else
				{
					if (this.isCache)
						this.RecorreCursor(ds, this.Connection, oDcb, oRetorno, layerId, sql, -1);
					else
						this.RecorreCursor(ds, this.Connection, oDcb, oRetorno, layerId, sql, permiso);
				}

				// Removemos de la hashtable los registros borrados
				this.BorraTabla(ds, layerId);
			}

			return ds;
		}

		internal override IDataReader OpenVersionReader(long idLayer, int[] box, DateTime actualizarPara, string filtro)
		{
			int numMaxRows = 0;
			string sql = ConstruyeSqlData(out numMaxRows, idLayer, box, this.Connection.GetType().ToString(), actualizarPara, "");

			// The extra filter is wrapped in parentheses and joined with AND, so an OR inside it
			// cannot widen the base query.
			if (!string.IsNullOrEmpty(filtro))
			{
				sql = sql + " AND " + "(" + filtro + ")";
			}

			IDataReader da = null;
			IDbCommand oComm = null;
			oComm = this.CreateCommand();
			oComm.CommandText = sql;
			// The open reader goes to the caller, who must close it.
			da = oComm.ExecuteReader();
			return da;
		}

		internal override IDataReader OpenDataReader(long idLayer, string[] campos, string[] valores, DateTime actualizarPara, string orderBy, string filtro)
		{
			int numMaxRows = 0;
			string sValoresCampos;
			string sCapa;

			// The guard applies only to an inactive record after a catalog change. When no cascade
			// dependency exists, it throws a translated message naming the key fields and the
			// layer table.
			if (!_UtilBD.IsActiveRecord(idLayer, this.dsCatalogos))
			{
				if (this.catalogChanged)
				{
					if (!_UtilBD.HasCascadeDependency(idLayer, campos, valores, this.dsCatalogos))
					{
						sValoresCampos = this.JoinKeys(campos);
						sCapa = GetLayerInfo(idLayer)[StringTable.di(379)].ToString();
						throw new Exception(Translator.T(string.Format(StringTable.di(46338), sValoresCampos, sCapa)));
					}
				}
			}

			string sql = this.ConstruyeSqlDataByAttributes(out numMaxRows, idLayer, campos, valores, actualizarPara, this.Connection.GetType().ToString(), "", orderBy, filtro, 0);

			IDataReader da = null;
			IDbCommand oComm = null;
			oComm = this.CreateCommand();
			oComm.CommandText = sql;
			da = oComm.ExecuteReader();
			return da;
		}

		/// <summary>
		/// Structural comparison: true only when both arrays have the same length and equal bytes
		/// at every position.
		/// </summary>
		private static bool BytesEqual(byte[] b, byte[] c)
		{
			IStructuralEquatable oTemp = b;
			return oTemp.Equals(c, StructuralComparisons.StructuralEqualityComparer);
		}

		/// <summary>
		/// Writes each char as its two UTF-16 bytes in BitConverter's platform byte order, so "AB"
		/// gives 41 00 42 00 on a little-endian machine. A surrogate pair contributes its two units
		/// separately.
		/// </summary>
		internal static byte[] ToUnicodeBytes(string b)
		{
			MemoryStream c = new MemoryStream();
			for (int i = 0; i < b.Length; i++)
				c.Write(BitConverter.GetBytes(b[i]), 0, 2);

			return c.ToArray();
		}

		#endregion

		#endregion

		#endregion
	}
}
