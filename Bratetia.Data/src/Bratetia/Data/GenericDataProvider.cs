/*
 * Base for providers that serve layer data from files held in memory; subclasses supply the
 * schemas and the file reading, closing and saving. The file list, the dn_oid ranges and the
 * active file are static, so every provider instance shares them. layerManager maps file names to
 * DataFileInfo objects and layer ids to files, dnOidManager issues dn_oid ranges per file and maps
 * an id back to its file, and activeFile picks the file new ids come from. Read methods clone the
 * layer's schema table, merge in the rows from each file holding the layer, then call
 * UtilidadesBD.AddDefaultColumn with a mask that depends on Editable. DataSave splits a change set
 * by the file each row's dn_oid belongs to and hands each part to SaveFile, while the catalog is
 * built once from HashTableSchemas and cached in dsCatalogos.
 */
using System;
using System.Data;
using System.Collections;
using System.ComponentModel;
using Bratetia.Globalization;
using Bratetia.Data.DataUtils;
using System.Windows.Forms;
using Bratetia.SimpleControls;

namespace Bratetia.Data
{
	public abstract partial class GenericDataProvider : ProxyServer, IGenericDataProviderMustImplement, IGenericDataProvider
	{
		/// <summary>
		/// Static, so all provider instances share one edit target; SetEditableFile sets it, and
		/// GetNextLayerId uses it as the file key when drawing new dn_oids.
		/// </summary>
		static protected string activeFile = "";
		public static LayerManager layerManager = new LayerManager();
		/// <summary>
		/// Issues dn_oid ranges per file. GetFileFromDnoid, and through it DataSave, can only place
		/// rows whose ids came from this manager.
		/// </summary>
		public static UniqueNumberManager dnOidManager = new UniqueNumberManager(DataUtils.Constantes.ColumnNames.DN_OID);
		public static UniqueNumberManager dnPkManager = new UniqueNumberManager(DataUtils.Constantes.ColumnNames.DN_PK);
		/// <summary>
		/// Backs Editable. DataSave throws while it is false, and read methods pass mask 63 instead
		/// of 0 when it is true.
		/// </summary>
		protected bool permisoEscritura;
		private string _AlternativeAlias;
		private string _Description = "";
		protected string _Name = "Proxy_Local_Datos";
		/// <summary>
		/// Drawn once per instance and written into the ProxyServidores row and into every layer
		/// row this provider adds to the catalog.
		/// </summary>
		protected long _dnSource = Utilidad.DameNumeroAleatorio();
		private bool _isCache;
		private bool _CanUsePersonalCache;
		private int _numMaximoPuntuales;
		private int _numMaximoOtros;
		protected int maxnumOid = 1;
		protected int sizeBuffer = 40960;

		protected GenericDataProvider()
		{
		}

		#region abstract members

		/// <summary>
		/// Each value must be a TableSchemasItem; GetCatalog and DevuelveSchema enumerate the
		/// values and never read the keys.
		/// </summary>
		public abstract Hashtable HashTableSchemas
		{
			get;
			set;
		}

		public abstract string[] GetDefaultExtensions();

		public abstract DataTable ReadFile(long idLayer, string filename, int sridOrigen);

		public abstract FileHeader GetFileHeader(string filename, int srid);

		public abstract void OpenFile();

		public abstract void CloseFile(string filename);

		public abstract void CloseAllFiles();

		public abstract bool SupportEdition();

		public abstract bool HasChanges(string filename);

		public abstract void SaveFile(string filename, DataSet ds);

		#endregion

		#region public overrides

		public string getName
		{
			get { return _Name; }
		}

		/// <summary>
		/// Hook method to prepare an edition over a file.
		/// </summary>
		/// <param name="existsServer"></param>
		public virtual bool OpenFileToInsertServer(bool existsServer)
		{
			return false;
		}

		/// <summary>
		/// The idLayer argument does not choose the range; the id comes from the active file's
		/// range in dnOidManager.
		/// </summary>
		public long GetDnOid(long idLayer)
		{
			return Convert.ToInt64(GetNextLayerId(idLayer, 1));
		}

		/// <summary>
		/// Marks as active only the open file whose NombreFichero equals filename, using a
		/// case-sensitive compare, and clears the flag on all others. activeFile changes even if no
		/// open file matches.
		/// </summary>
		public void SetEditableFile(string filename)
		{
			activeFile = filename;
			string[] filenames = layerManager.GetFilenames();

			for (int i = 0; i < filenames.Length; i++)
			{
				GenericDataProvider.DataFileInfo dfi = layerManager.GetDataFileInfo(filenames[i]);
				if (dfi.NombreFichero != filename)
				{
					dfi.ActiveFile = false;
				}
				else
					dfi.ActiveFile = true;
			}
		}

		/// <summary>
		/// The file must be open; an unknown name leaves dfi null and the call throws.
		/// </summary>
		internal void ReIndexFile(string filename)
		{
			GenericDataProvider.DataFileInfo dfi = layerManager.GetDataFileInfo(filename);
			dfi.ReIndex();
		}

		/// <summary>
		/// Subclasses close their files through CloseAllFiles, then a garbage collection is forced.
		/// </summary>
		internal override void ReleaseLocks()
		{
			CloseAllFiles();
			GC.Collect();
		}

		/// <summary>
		/// Building or reading the cached catalog serves as the connection check, so errors from
		/// the schemas surface here.
		/// </summary>
		internal override void VerifyConnection()
		{
			GetCatalog();
		}

		#endregion


		#region public methods usables out of the class

		public string[] GetOpenedFiles()
		{
			return layerManager.GetFilenames();
		}

		public Hashtable GetFilenamesWithLayer()
		{
			return layerManager.GetFilenamesWithLayer();
		}

		/// <summary>
		/// CajaFichero must hold at least four values, in the order x1, y1, x2, y2.
		/// </summary>
		public Bratetia.Geometry.XBox GetFileRange(string filename)
		{
			GenericDataProvider.DataFileInfo dfi = layerManager.GetDataFileInfo(filename);

			return new Bratetia.Geometry.XBox(dfi.CajaFichero[0], dfi.CajaFichero[1], dfi.CajaFichero[2], dfi.CajaFichero[3]);
		}

		#endregion

		#region datos

		/// <summary>
		/// Closes files and then calls GetCatalog. dsCatalogos is not reset, so an already built
		/// catalog comes back unchanged apart from the rewrite of its filtered rows.
		/// </summary>
		internal override void ClearPendingState()
		{
			ReleaseLocks();
			VerifyConnection();
		}

		public override bool PendingChanges(long idLayerGeographicCodelist, long oidGeographicCodelist)
		{
			return false;
		}

		/// <summary>
		/// The catalog is built only while dsCatalogos is null, so later changes to
		/// HashTableSchemas are not seen until it is cleared.
		/// </summary>
		public override DataSet GetCatalog()
		{
			DataSet dsCatalog = null;
			if (dsCatalogos == null)
			{
				dsCatalog = EmptyCatalogManager.GetEmptyCatalog();
				DataSetCambios(dsCatalog);
				Hashtable hashSchemas = HashTableSchemas;
				int layerOrder = 0;
				foreach (DictionaryEntry de in hashSchemas)
				{
					GenericDataProvider.TableSchemasItem esquemaCapa = (GenericDataProvider.TableSchemasItem)de.Value;
					// layerOrder++ runs for every schema, even when the layer row already exists,
					// so orders can skip numbers: schemas with ids 7, 7 and 9 give order 0 for 7
					// and order 2 for 9.
					if (provideSchemasTable(dsCatalog, esquemaCapa, layerOrder++))
					{
						AddLayerColumns(dsCatalog, esquemaCapa);
					}
				}
				// From now on, callers get this cached copy back.
				dsCatalogos = dsCatalog.Copy();
			}

			// The rows the filter picks are rewritten on every call, including the first, with
			// fixed values and the full long range.
			DataRow[] rows = dsCatalogos.Tables[Internal.StringTable.di(477)].Select(Internal.StringTable.di(9658));
			foreach (DataRow row in rows)
			{
				row[Internal.StringTable.di(6176)] = Internal.StringTable.di(5935);
				row[Internal.StringTable.di(9358)] = long.MinValue;
				row[Internal.StringTable.di(5348)] = long.MaxValue;
			}
			return dsCatalogos;
		}

		/// <summary>
		/// File data carries no versions, so each layer in idLayers gets one row with version 0.
		/// </summary>
		public override DataSet GetCodelistVersion(long[] idLayers)
		{
			DataTable dtVersion = UtilidadesBD.DameEstructutaCodelistVersion();
			for (int i = 0; i < idLayers.Length; i++)
			{
				dtVersion.Rows.Add(new object[] { idLayers[i], 0 });
			}
			DataSet dsVersion = new DataSet();
			dsVersion.Tables.Add(dtVersion);
			return dsVersion;
		}

		/// <summary>
		/// Every id in idLayers needs a schema, since DevuelveSchema returns null otherwise and the
		/// clone call throws. The schema's TableName must be the id as a string, because the table
		/// is looked up by that name below.
		/// </summary>
		internal override DataSet GetDataSetByLayers(long[] idLayers, long[] oids, DateTime date)
		{
			DataSet dataSet = new DataSet();
			for (int n = 0; n < idLayers.Length; n++)
			{
				string[] filenames = GetFilenamesByLayer(idLayers[n]);
				GenericDataProvider.TableSchemasItem esquemaCapa = DevuelveSchema(idLayers[n]);
				dataSet.Tables.Add(esquemaCapa.EsquemaCapa.Clone());
				if (filenames != null)
				{
					for (int i = 0; i < filenames.Length; i++)
					{
						GenericDataProvider.DataFileInfo dfi = GetDataFileInfoOver(filenames[i]);
						// A null oids array gives no rows from any file, not all rows.
						DataTable dt = dfi.GetDataRowsByOids(idLayers[n], oids, dataSet.Tables[idLayers[n].ToString()]);
						dataSet.Merge(dt);
					}
				}
				if (dataSet != null)
				{
					if (dataSet.Tables.Count != 0)
					{
						// The mask is 63 when Editable and 0 otherwise, the same rule SetSecurity
						// applies.
						int mask = 0;
						if (permisoEscritura)
							mask = 63;
						UtilidadesBD.AddDefaultColumn(dataSet.Tables[idLayers[n].ToString()], mask);
					}
				}
			}
			return dataSet;
		}

		/// <summary>
		/// Returns the combined box, as minX, minY, maxX, maxY, of the rows whose fields equal the
		/// given values, computed by buscarVersionBD. It throws when a field is not in the layer
		/// schema and returns null when no file holds the layer or no row matches. It gives four
		/// zeros if the merged set has no table named by the id.
		/// </summary>
		internal override int[] GetVersionsAtDate(long idLayer, string[] campos, string[] valores, DateTime date)
		{
			int[] versiones = new int[4];
			DataSet dataSet = new DataSet();
			string[] filenames = GetFilenamesByLayer(idLayer);
			GenericDataProvider.TableSchemasItem esquemaCapa = DevuelveSchema(idLayer);
			dataSet.Tables.Add(esquemaCapa.EsquemaCapa.Clone());
			if (!HaveColumns(dataSet.Tables[0], campos))
				throw new Exception(Internal.StringTable.di(37055));

			if (filenames != null)
			{
				for (int i = 0; i < filenames.Length; i++)
				{
					DataTable dt = GetDataTable(idLayer, filenames[i]);
					// This quotes the values in place for each file. Quoting strips the quotes
					// already there first, so a second pass leaves the values unchanged.
					valores = QuoteStringValues(campos, valores, idLayer);
					DataTable selected = buscarCampos(dt, campos, valores);
					dataSet.Merge(selected);
				}
			}
			else
				return null;

			if (dataSet.Tables[idLayer.ToString()] != null)
				versiones = buscarVersionBD(dataSet.Tables[idLayer.ToString()], esquemaCapa.Tipo);

			return versiones;
		}

		internal override IDataReader OpenDataReader(long idLayer, string[] campos, string[] valores, DateTime date, string filter, string order)
		{
			throw new NotSupportedException();
		}

		internal override IDataReader OpenVersionReader(long idLayer, int[] caja, DateTime date, string filter)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Delegates with flag set to true.
		/// </summary>
		internal override DataSet GetChangesDataSet(long[] idLayers, string[] campos, string[] valores, DateTime date, string filter, string order, int maxRows)
		{
			return GetChangesDataSet(idLayers, campos, valores, date, filter, order, maxRows, true);
		}

		/// <summary>
		/// campos and valores must both be non-null and of equal length, because buscarCampos reads
		/// them by index for every file; QuoteStringValues quotes string values first.
		/// </summary>
		internal override DataSet GetChangesDataSet(long[] idLayers, string[] campos, string[] valores, DateTime date, string filter, string order, int maxRows, bool flag)
		{
			DataSet dataSet = new DataSet();
			for (int n = 0; n < idLayers.Length; n++)
			{
				string[] filenames = GetFilenamesByLayer(idLayers[n]);
				GenericDataProvider.TableSchemasItem esquemaCapa = DevuelveSchema(idLayers[n]);
				dataSet.Tables.Add(esquemaCapa.EsquemaCapa.Clone());
				if (filenames != null)
				{
					for (int i = 0; i < filenames.Length; i++)
					{
						// Throws if the file is no longer open.
						DataTable dt = GetDataTable(idLayers[n], filenames[i]);
						valores = QuoteStringValues(campos, valores, idLayers[n]);
						dt = buscarCampos(dt, campos, valores);
						dataSet.Merge(dt);
					}
				}
				if (dataSet != null && dataSet.Tables.Count != 0)
				{
					int mask = 0;
					if (permisoEscritura)
						mask = 63;
					UtilidadesBD.AddDefaultColumn(dataSet.Tables[idLayers[n].ToString()], mask);
				}
			}
			return dataSet;
		}

		/// <summary>
		/// Fails before touching anything while Editable is false. The change tables are copied, so
		/// the caller's tables and their row states stay as they were. Each file named by the rows'
		/// dn_oids gets one SaveFile call with only its own rows.
		/// </summary>
		public override void DataSave(ArrayList lstLayersChanges, DateTime date, ref DataSet dsRespuesta, bool upload, bool masiveImport, bool romperTemporalidadEnUpdate, bool romperTemporalidadEnMasiveImport, string InstanceApplicationId)
		{
			defaultText = InstanceApplicationId;
			DataSet dsChanges = new DataSet();
			if (!permisoEscritura)
				throw new Exception(Internal.StringTable.di(37158));

			if (lstLayersChanges.Count > 0)
			{
				for (int i = 0; i < lstLayersChanges.Count; i++)
				{
					DataTable dt = (DataTable)lstLayersChanges[i];
					dsChanges.Tables.Add(dt.Copy());
				}
			}

			// Null means no table had rows, and nothing is saved.
			string[] filenames = GetFilesChanged(dsChanges);
			if (filenames == null)
				return;
			for (int n = 0; n < filenames.Length; n++)
			{
				DataSet dsFile = GetChangesForFile(filenames[n], dsChanges);
				SaveFile(filenames[n], dsFile);
			}
		}

		/// <summary>
		/// idLayer is not read; the result is the first of numItems consecutive ids from the range
		/// kept for activeFile.
		/// </summary>
		internal override long GetNextLayerId(long idLayer, int numItems)
		{
			return dnOidManager.GetNext(activeFile, numItems);
		}

		/// <summary>
		/// Returns the cached table itself, not a copy, and null if the file has no table for the
		/// layer. An unopened file throws with a translated message.
		/// </summary>
		internal DataTable GetDataTable(long idLayer, string filename)
		{
			GenericDataProvider.DataFileInfo dfi = layerManager.GetDataFileInfo(filename);
			if (dfi == null)
				throw new Exception(string.Format(Translator.T(Internal.StringTable.di(37265)), filename));
			return dfi.DatosFichero.Tables[idLayer.ToString()];
		}

		/// <summary>
		/// Rows come from each file's spatial index for caja. The callback, when given, sees each
		/// merged row of the layer before AddDefaultColumn runs.
		/// </summary>
		internal override DataSet GetDataWithCallback(long[] idLayers, int[] caja, DateTime date, DataCallBack callBackMethod, object data)
		{
			DataSet dataSet = new DataSet();
			for (int n = 0; n < idLayers.Length; n++)
			{
				string[] filenames = GetFilenamesByLayer(idLayers[n]);
				GenericDataProvider.TableSchemasItem esquemaCapa = DevuelveSchema(idLayers[n]);
				dataSet.Tables.Add(esquemaCapa.EsquemaCapa.Clone());
				if (filenames != null)
				{
					for (int i = 0; i < filenames.Length; i++)
					{
						GenericDataProvider.DataFileInfo dfi = GetDataFileInfoOver(filenames[i]);
						DataTable dt = dfi.GetDataRowsByBox(idLayers[n], caja, dataSet.Tables[idLayers[n].ToString()]);
						dataSet.Merge(dt);
					}
				}
				if (callBackMethod != null)
					IncrementDataSet(dataSet.Tables[idLayers[n].ToString()], callBackMethod, data);

				int mask = 0;
				if (permisoEscritura)
					mask = 63;
				UtilidadesBD.AddDefaultColumn(dataSet.Tables[idLayers[n].ToString()], mask);
			}
			return dataSet;
		}

		/// <summary>
		/// Only layers[0], which must be a boxed long, and boxes[0], which must be an int[], are
		/// read. The result is a plain box query at the current time, with versions from
		/// arrayVersion.createArray(1) and an empty deleted table.
		/// </summary>
		internal override DataSet GetCodelistChanges(long idSource, ArrayList layers, object[] boxes, arrayVersion[] minVersions, arrayVersion[] maxVersions, out arrayVersion[] versions, out DataTable dtDeleted, object[] campos, object[] valores)
		{
			DataSet dataSet = new DataSet();
			versions = arrayVersion.createArray(1);
			dtDeleted = new DataTable();
			VerifyConnection();
			long[] idLayers = new long[] { (long)layers[0] };
			int[] caja = (int[])boxes[0];
			dataSet = GetDataWithCallback(idLayers, caja, DateTime.Now, null, null);
			return dataSet;
		}

		/// <summary>
		/// Null when no open file holds the layer.
		/// </summary>
		internal string[] GetFilenamesByLayer(long idLayer)
		{
			return layerManager.GetFilenamesFromIdLayer(idLayer);
		}

		/// <summary>
		/// Null when the id lies in no range issued by dnOidManager.
		/// </summary>
		public string GetFileFromDnoid(long dn_oid)
		{
			return (string)dnOidManager.GetFileIdFromKey(dn_oid);
		}

		/// <summary>
		/// Returns the distinct file names in no fixed order, or null when no table has rows. A
		/// dn_oid outside every issued range gives a null file name, and using it as a Hashtable
		/// key throws.
		/// </summary>
		public string[] GetFilesChanged(DataSet dsChanges)
		{
			Hashtable files = new Hashtable();
			foreach (DataTable dt in dsChanges.Tables)
			{
				if (dt.Rows.Count == 0)
					continue;
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					// Deleted rows only have an Original version, so their dn_oid is read from it.
					long dnOid = Convert.ToInt64(dt.Rows[i][DataUtils.Constantes.ColumnNames.DN_OID, dt.Rows[i].RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default]);
					string filename = GetFileFromDnoid(dnOid);
					if (files[filename] == null)
						files.Add(filename, filename);
				}
			}

			if (files.Count == 0)
				return null;

			string[] filenames = new string[files.Count];
			int k = 0;
			foreach (string name in files.Keys)
				filenames[k++] = name;
			return filenames;
		}

		/// <summary>
		/// File names match without regard to case. Unchanged rows are skipped, and every other row
		/// is rebuilt in the clone with the same state. Added rows stay Added, and Deleted rows are
		/// accepted with their original values and then deleted. Modified rows are accepted with
		/// their original values and then given the current ones, so SaveFile sees both versions.
		/// </summary>
		internal DataSet GetChangesForFile(string filename, DataSet dsChanges)
		{
			filename = filename.ToUpper();
			DataSet dsFile = dsChanges.Clone();
			foreach (DataTable dt in dsChanges.Tables)
			{
				DataTable dtFile = dsFile.Tables[dt.TableName];
				for (int r = 0; r < dt.Rows.Count; r++)
				{
					DataRow row = dt.Rows[r];
					if (row.RowState == DataRowState.Unchanged)
						continue;

					long dnOid = Convert.ToInt64(row[DataUtils.Constantes.ColumnNames.DN_OID, row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default]);
					if (GetFileFromDnoid(dnOid).ToUpper() != filename)
						continue;

					DataRow newRow = dtFile.NewRow();
					for (int c = 0; c < dt.Columns.Count; c++)
						newRow[c] = row.HasVersion(DataRowVersion.Original) ? row[c, DataRowVersion.Original] : row[c, DataRowVersion.Current];
					dtFile.Rows.Add(newRow);

					switch (row.RowState)
					{
						case DataRowState.Deleted:
							newRow.AcceptChanges();
							newRow.Delete();
							break;
						case DataRowState.Modified:
							newRow.AcceptChanges();
							for (int c = 0; c < dt.Columns.Count; c++)
								newRow[c] = row[c, DataRowVersion.Current];
							break;
					}
				}
			}
			return dsFile;
		}

		internal override bool SupportsCodelistCache()
		{
			return true;
		}

		public override int Priority()
		{
			return 5;
		}

		public override int GetNextVersionWithDataInDmod(long idLayer, int fromVersion)
		{
			throw new Exception(Internal.StringTable.di(37439));
		}

		#endregion

		#region obtener los datos de la clase

		[Browsable(false)]
		[Category("General")]
		[DisplayName("Nombre Corto")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("Alias, o nombre breve y significativo con el que se desea nombrar a esta conexión.\nSi se define, será el nombre que se mostrará cuando el sistema le quiera informar sobre esta conexión")]
		public override string ServerAlias
		{
			get { return _AlternativeAlias; }
			set { _AlternativeAlias = value; }
		}

		[Description("Descripción abreviada de esta conexión y los datos que contiene")]
		[DisplayName("Descripción")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Browsable(false)]
		[Category("General")]
		public override string Description
		{
			get { return _Description; }
			set { _Description = value; }
		}

		/// <summary>
		/// Establece o indica si estos datos pueden ser modificados
		/// </summary>
		[DisplayName("Editable")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Description("Indique si estos datos pueden ser modificados")]
		[Browsable(true)]
		[Category("varios")]
		public bool Editable
		{
			get { return permisoEscritura; }
			set { permisoEscritura = value; }
		}

		[Browsable(false)]
		[Category("Internal")]
		public override string Category
		{
			get { return "local"; }
		}

		public override bool isCache
		{
			get { return _isCache; }
		}

		[Category("Internal")]
		[Browsable(false)]
		public override bool CanUsePersonalCache
		{
			get { return _CanUsePersonalCache; }
		}

		[Category("Internal")]
		[Browsable(false)]
		public override bool IsLocal
		{
			get { return true; }
		}

		/// <summary>
		/// Número maximo de registros de entidades puntuales que se leerán.
		/// Ponga 0 para que no exista límite
		/// </summary>		
		[Description("Número maximo de registros de entidades puntuales que se leerán.\nPonga 0 para que no exista límite")]
		[Category("Limitaciones")]
		[DisplayName("Máximo Elementos Puntuales")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public override int numMaximoPuntuales
		{
			get { return _numMaximoPuntuales; }
			set { _numMaximoPuntuales = value; }
		}

		/// <summary>
		/// Número maximo de registros de entidades no puntuales que se leerán.
		/// Ponga 0 para que no exista límite
		/// </summary>
		[DisplayName("Máximo Elementos No Puntuales")]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[Category("Limitaciones")]
		[Browsable(false)]
		[Description("Número maximo de registros de entidades no puntuales que se leerán.\nPonga 0 para que no exista límite")]
		public override int numMaximoOtros
		{
			get { return _numMaximoOtros; }
			set { _numMaximoOtros = value; }
		}

		#endregion public overrides

		#region rellenar el dataset de operaciones

		/// <summary>
		/// Adds the single ProxyServidores row that names this provider; the empty catalog must
		/// already contain that table.
		/// </summary>
		private void DataSetCambios(DataSet dataSet)
		{
			DataRow dataRow = dataSet.Tables[DataUtils.Constantes.TableNames.ProxyServidores].NewRow();

			dataRow[DataUtils.Constantes.ColumnNames.DN_SOURCE] = _dnSource;
			dataRow["difer_success"] = 1;
			dataRow[DataUtils.Constantes.ColumnNames.DESCRIPTION] = _Name;
			dataRow["nombre_cliente"] = this.ToString();

			dataSet.Tables[DataUtils.Constantes.TableNames.ProxyServidores].Rows.Add(dataRow);
		}

		/// <summary>
		/// Adds a layer row only when no row in the table has that layer id, and returns whether it
		/// did. GetCatalog adds the layer's columns only on true, so a layer id listed twice gets
		/// its columns once.
		/// </summary>
		private bool provideSchemasTable(DataSet dataSet, GenericDataProvider.TableSchemasItem esquemaCapa, int layerOrder)
		{
			bool addNewTable = false;
			DataRow[] datarow = dataSet.Tables[DataUtils.Constantes.TableNames.Selec].Select(DataUtils.Constantes.TableNames.Tables + " = " + esquemaCapa.IdLayer.ToString());
			if (datarow.Length == 0)
			{
				DataRow drConection = dataSet.Tables[DataUtils.Constantes.TableNames.Selec].NewRow();
				drConection[DataUtils.Constantes.ColumnNames.ID_LAYER] = esquemaCapa.IdLayer;
				drConection["catalog_capa_title"] = esquemaCapa.NombreCapa;
				drConection[DataUtils.Constantes.ColumnNames.ACTIVO] = 0;
				drConection[DataUtils.Constantes.Columnnames.Nombre_capa] = esquemaCapa.NombreCapa;
				drConection[DataUtils.Constantes.ColumnNames.TypeEnum.TYPE_NAME] = esquemaCapa.Tipo;
				drConection[DataUtils.Constantes.ColumnNames.DN_SOURCE] = _dnSource;
				drConection[DataUtils.Constantes.TableNames.Order] = Convert.ToInt16(layerOrder);

				drConection["orden_aplicacion"] = 0;
				drConection["visibility"] = 0;
				drConection["id_origen_ssc1"] = 0;
				drConection["id_capa_ssc2"] = 1;

				dataSet.Tables[DataUtils.Constantes.TableNames.Selec].Rows.Add(drConection);
				addNewTable = true;
			}

			return addNewTable;
		}

		/// <summary>
		/// For each Provider_squema row whose Tables value equals the layer id, adds one
		/// Provider_squema_dominios row per schema column, with the column's position as its order.
		/// </summary>
		internal void AddLayerColumns(DataSet dataSet, TableSchemasItem layerSchema)
		{
			if (dataSet == null) return;

			DataTable tablaselect = dataSet.Tables[DataUtils.Constantes.TableNames.Provider_squema];
			DataTable tablaproveedor = dataSet.Tables[DataUtils.Constantes.TableNames.Provider_squema_dominios];

			for (int i = 0; i < tablaselect.Rows.Count; i++)
			{
				if (tablaselect.Rows[i][DataUtils.Constantes.TableNames.Tables].ToString().Equals(layerSchema.IdLayer.ToString()))
				{
					DataTable columnSchemaTable = layerSchema.EsquemaCapa;

					for (int j = 0; j < columnSchemaTable.Columns.Count; j++)
					{
						string type = columnSchemaTable.Columns[j].DataType.ToString();
						bool allowdbnull = columnSchemaTable.Columns[j].AllowDBNull;
						object defaultValue = columnSchemaTable.Columns[j].DefaultValue;
						this.AddColumnSchemaWithDefault(tablaproveedor, tablaselect.Rows[i][DataUtils.Constantes.ColumnNames.ID_LAYER].ToString(), columnSchemaTable.Columns[j].ColumnName, type, j, allowdbnull, defaultValue);
					}
				}
			}
		}

		internal void AddColumnSchema(DataTable tableSchemasColumns, string tableName, string columnName, string type, int j)
		{
			DataRow drColumn = tableSchemasColumns.NewRow();

			// A random id per row; nothing here checks it against ids already in the table.
			drColumn[DataUtils.Constantes.ColumnNames.SelectId] = Utilidad.DameNumeroAleatorio32();

			drColumn[DataUtils.Constantes.ColumnNames.ID_LAYER] = tableName;
			drColumn[DataUtils.Constantes.Columnnames.Nombre_capa] = columnName;
			drColumn[DataUtils.Constantes.ColumnNames.TypeEnum.TYPE_NAME] = type;

			drColumn["Null"] = 1;

			drColumn["Order"] = j;

			tableSchemasColumns.Rows.Add(drColumn);
		}

		internal void AddColumnSchemaWithDefault(DataTable tableSchemasColumns, string tableName, string columnName, string type, int j, bool allowdbnull, object defaultValue)
		{
			DataRow drColumn = tableSchemasColumns.NewRow();

			drColumn[DataUtils.Constantes.ColumnNames.SelectId] = Utilidad.DameNumeroAleatorio32();

			drColumn[DataUtils.Constantes.ColumnNames.ID_LAYER] = tableName;
			drColumn[DataUtils.Constantes.Columnnames.Nombre_capa] = columnName;
			drColumn[DataUtils.Constantes.ColumnNames.TypeEnum.TYPE_NAME] = type;

			drColumn["Null"] = allowdbnull;
			// DataColumn.DefaultValue is DBNull when none was set, and DBNull prints as an empty
			// string, so such columns get no Default value.
			if (defaultValue != null)
			{
				if (defaultValue.ToString() != String.Empty)
					drColumn["Default"] = defaultValue;
			}

			drColumn["Order"] = j;

			tableSchemasColumns.Rows.Add(drColumn);

		}

		/// <summary>
		/// Returns the first schema whose IdLayer matches, found by a linear scan, or null when
		/// none does.
		/// </summary>
		protected GenericDataProvider.TableSchemasItem DevuelveSchema(long capa)
		{
			Hashtable hashSchemas = HashTableSchemas;
			foreach (DictionaryEntry de in hashSchemas)
			{
				GenericDataProvider.TableSchemasItem esquemaCapa = (GenericDataProvider.TableSchemasItem)de.Value;

				if (esquemaCapa.IdLayer == capa)
				{

					return esquemaCapa;
				}
			}
			return null;
		}

		private bool IsInFilter(GenericDataProvider.TableSchemasItem esquemaCapa, long[] filtroCapa)
		{
			for (int i = 0; i < filtroCapa.Length; i++)
			{
				if (esquemaCapa.IdLayer == filtroCapa[i])
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		private void MergeDataTables(DataSet dataSet, DataTable dataTable, ArrayList filtroPk)
		{
			for (int i = 0; i < filtroPk.Count; i++)
			{
				DataRow dataRow = dataTable.Rows[(int)filtroPk[i]];

				DataRow dRow = dataSet.Tables[dataTable.TableName].Rows.Add(dataRow.ItemArray);
			}
		}

		private GenericDataProvider.DataFileInfo GetDataFileInfoOver(string filename)
		{
			return layerManager.GetDataFileInfo(filename);
		}

		/// <summary>
		/// Calls the callback once per row, in table order, passing the caller's data object.
		/// </summary>
		private void IncrementDataSet(DataTable deltas, DataCallBack callBackMethod, object data)
		{
			for (int i = 0; i < deltas.Rows.Count; i++)
				callBackMethod(data, deltas.Rows[i]);
		}

		/// <summary>
		/// True for an empty array; the loop stops at the first missing column.
		/// </summary>
		private bool HaveColumns(DataTable selected, string[] filtroRF)
		{
			bool haveRF = true;
			for (int i = 0; i < filtroRF.Length; i++)
			{
				if (!selected.Columns.Contains(filtroRF[i]))
				{
					haveRF = false;
					break;
				}
			}
			return haveRF;
		}

		/// <summary>
		/// Returns the bounding box of all rows as minX, minY, maxX, maxY, or null for an empty
		/// table, and the first row replaces the starting values of plus and minus 2147483640. For
		/// example, boxes 10,20,30,40 and 5,25,35,38 give 5,20,35,40. A type of 1 reads the minX
		/// and minY columns; other values read the disjointBox columns.
		/// </summary>
		private int[] buscarVersionBD(DataTable dtmodBD, byte esquemaEsXY)
		{
			int index = 2147483640;
			int[] vmodBD = new int[] { index, index, -index, -index }; //valor max y min 

			int[] extentPartPreviousBD = new int[4];

			if (dtmodBD.Rows.Count == 0)
				return null;
			for (int i = 0; i < dtmodBD.Rows.Count; i++)
			{
				if (esquemaEsXY == 1)
				{
					extentPartPreviousBD[0] = Convert.ToInt32(dtmodBD.Rows[i]["minX"]);
					extentPartPreviousBD[1] = Convert.ToInt32(dtmodBD.Rows[i]["minY"]);
					extentPartPreviousBD[2] = Convert.ToInt32(dtmodBD.Rows[i]["minX"]);
					extentPartPreviousBD[3] = Convert.ToInt32(dtmodBD.Rows[i]["minY"]);
				}
				else
				{
					extentPartPreviousBD[0] = Convert.ToInt32(dtmodBD.Rows[i]["disjointBox_minX"]);
					extentPartPreviousBD[1] = Convert.ToInt32(dtmodBD.Rows[i]["disjointBox_minY"]);
					extentPartPreviousBD[2] = Convert.ToInt32(dtmodBD.Rows[i]["disjointBox_maxX"]);
					extentPartPreviousBD[3] = Convert.ToInt32(dtmodBD.Rows[i]["disjointBox_maxY"]);
				}

				vmodBD = VersionToReturn(vmodBD, extentPartPreviousBD);
			}

			return vmodBD;
		}

		/// <summary>
		/// Keeps the smaller of the first two values and the larger of the last two, in a new
		/// array.
		/// </summary>
		private int[] VersionToReturn(int[] extentPrevious, int[] extentPart)
		{
			int[] extentReturn = new int[4];

			if (extentPrevious[0] > extentPart[0])
				extentReturn[0] = extentPart[0];
			else
				extentReturn[0] = extentPrevious[0];

			if (extentPrevious[1] > extentPart[1])
				extentReturn[1] = extentPart[1];
			else
				extentReturn[1] = extentPrevious[1];

			if (extentPrevious[2] > extentPart[2])
				extentReturn[2] = extentPrevious[2];
			else
				extentReturn[2] = extentPart[2];

			if (extentPrevious[3] > extentPart[3])
				extentReturn[3] = extentPrevious[3];
			else
				extentReturn[3] = extentPart[3];

			return extentReturn;
		}

		/// <summary>
		/// Builds an equality filter joined by " and ": fields a and b with values 1 and 'x' give
		/// a=1 and b='x'. Values go in as given, so strings must already be quoted. Empty arrays
		/// give an empty filter, which selects every row, and matching rows are copied into a
		/// schema clone.
		/// </summary>
		private DataTable buscarCampos(DataTable dtmodBD, string[] nombresCampos, string[] valoresCampos)
		{
			DataTable dtcamposSavedAll = dtmodBD.Clone();
			string strOperatorCompletar = " and ";
			string strIsEqual = "=";

			string strComparar = "";
			string strEnvaseComprobar = "";
			for (int i = 0; i < nombresCampos.Length; i++)
			{
				strEnvaseComprobar = strEnvaseComprobar + strComparar + nombresCampos[i] + strIsEqual + valoresCampos[i];
				strComparar = strOperatorCompletar;
			}

			DataRow[] drScar = dtmodBD.Select(strEnvaseComprobar);
			foreach (DataRow dr in drScar)
			{
				dtcamposSavedAll.Rows.Add(CopyRowToTable(dtcamposSavedAll, dr));
			}

			return dtcamposSavedAll;
		}

		/// <summary>
		/// Copies only the columns both tables share, by name; a null source returns null.
		/// </summary>
		private static DataRow CopyRowToTable(DataTable dataTable, DataRow source)
		{
			DataRow newRow = dataTable.NewRow();
			if (source == null)
				return null;

			foreach (DataColumn dc in source.Table.Columns)
			{
				if (newRow.Table.Columns.Contains(dc.ColumnName))
					newRow[dc.ColumnName] = source[dc.ColumnName];
			}
			return newRow;
		}

		/// <summary>
		/// Only columns of the type read below are changed. The quote sign is stripped from both
		/// ends, doubled inside (a pair already doubled is first taken back to one), and then added
		/// around the value, which keeps a second pass from changing the result.
		/// </summary>
		private string[] QuoteStringValues(string[] campos, string[] valores, long idLayer)
		{
			if (campos == null || valores == null)
				return valores;

			// Column types come from the cached catalog, so an unknown layer yields a table with
			// no columns and nothing is quoted.
			DataTable dtStructure = GetTableStructure(idLayer);
			for (int n = 0; n < campos.Length; n++)
			{
				if (dtStructure.Columns.Contains(campos[n]))
				{
					if (dtStructure.Columns[campos[n]].DataType.ToString() == Internal.StringTable.di(5321))
					{
						if (valores[n].StartsWith(Internal.StringTable.di(2729)))
							valores[n] = valores[n].Remove(0, 1);
						if (valores[n].EndsWith(Internal.StringTable.di(2729)))
							valores[n] = valores[n].Remove(valores[n].Length - 1, 1);
						valores[n] = valores[n].Replace(Internal.StringTable.di(37725), Internal.StringTable.di(2729)).Replace(Internal.StringTable.di(2729), Internal.StringTable.di(37725));
						valores[n] = Internal.StringTable.di(2729) + valores[n] + Internal.StringTable.di(2729);
					}
				}
			}
			return valores;
		}

		/// <summary>
		/// Built from the cached catalog; an unknown layer yields an empty table named by the id.
		/// DN_PK and DN_OID are switched to the type named by a table string, which the clone
		/// allows since it has no rows.
		/// </summary>
		public DataTable GetTableStructure(long idLayer)
		{
			DataSet dsTables = DataDispatcher.Catalog.ConvertCatalogToDatasetWithEmptyTables(dsCatalogos);
			if (!dsTables.Tables.Contains(idLayer.ToString().Trim()))
				return new DataTable(idLayer.ToString().Trim());

			DataTable dt = dsTables.Tables[idLayer.ToString().Trim()].Clone();
			if (dt.Columns[DataUtils.Constantes.ColumnNames.DN_PK] != null)
				dt.Columns[DataUtils.Constantes.ColumnNames.DN_PK].DataType = Type.GetType(Internal.StringTable.di(5935));
			if (dt.Columns[DataUtils.Constantes.ColumnNames.DN_OID] != null)
				dt.Columns[DataUtils.Constantes.ColumnNames.DN_OID].DataType = Type.GetType(Internal.StringTable.di(5935));
			return dt;
		}

		#region TRANSACCIONES
		/// <summary>
		/// Abre una Transacción
		/// </summary>
		public override void OpenTransaction()
		{ throw new Exception("Metodo no implementado"); }

		/// <summary>
		/// Finaliza una Transacción
		/// </summary>
		public override void CommitTransaction()
		{ throw new Exception("Metodo no implementado"); }

		/// <summary>
		/// Finaliza una Transacción con deshacer cambios
		/// </summary>
		public override void RollbackTransaction()
		{ throw new Exception("Metodo no implementado"); }

		#endregion TRANSACCIONES

		#region operaciones no soportadas

		/// <summary>
		/// Every method in this region throws with a message from Internal.StringTable, except
		/// GetLayerCatalog, which returns null.
		/// </summary>
		public override DataTable VerifyConflict(DataSet ds)
		{
			throw new Exception(Internal.StringTable.di(38106));
		}

		internal override void SendChangesWithCallback(long[] idLayers, string[] campos, string[] valores, DateTime date, DataCallBack callBackMethod, object data, string filter, string order, int maxRows)
		{
			throw new Exception(Internal.StringTable.di(38225));
		}

		internal override DataTable GetLayerDataTable(long idLayer, string[] campos, string[] valores, string filter, DateTime date)
		{
			throw new Exception(Internal.StringTable.di(38365));
		}

		internal override DataSet GetDataByVersions(long[] idLayers, int[] caja, int[] versions, long[] oids, int[] flags)
		{
			throw new Exception(Internal.StringTable.di(38509));
		}

		public override DataTable ExecuteQuery(long idSource, string sql)
		{
			throw new Exception(Internal.StringTable.di(38689));
		}

		public override DataSet DataChangesByGeographicCodelist(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion, long maxVersion)
		{
			throw new Exception(Internal.StringTable.di(38804));
		}

		internal override string GetCodelistKey()
		{
			throw new Exception(Internal.StringTable.di(38958));
		}

		public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory)
		{
			throw new Exception(Internal.StringTable.di(39122));
		}

		internal override long GetRelationId(int relationType, string name, long idLayer)
		{
			throw new Exception(Internal.StringTable.di(39249));
		}

		public override DataSet GetD_Mod(long idSource, long[] idLayers, Bratetia.Geometry.XBox box, int firstVersion, int maxVersion)
		{
			throw new Exception(Internal.StringTable.di(39379));
		}

		public override DataTable GetDmodStatistic(DateTime initialDate, DateTime endDate, long idSource, string user, long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
		{
			throw new Exception(Internal.StringTable.di(39486));
		}

		internal override DataSet GetLayerCatalog(long idLayer)
		{
			return null;
		}

		public override int GetLastVersionBySource(long idSource, bool considerarVersionConsolidada)
		{
			throw new Exception(Internal.StringTable.di(39609));
		}

		public override DataTable GetDataByLayerBoxVersion(long idSource, long idLayer, Bratetia.Geometry.XBox box, int version, long firstPk, int numMaxRows)
		{
			throw new Exception(Internal.StringTable.di(39745));
		}

		internal override void SetCredentials(string user, string password)
		{
			throw new Exception(Internal.StringTable.di(39885));
		}

		public override void MasiveDeleteByGeographicCodelist(long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
		{
			throw new Exception(Internal.StringTable.di(39986));
		}

		#endregion

		/// <summary>
		/// The stored value must be a boxed int. With mask 63 only the low six bits survive, so 255
		/// becomes 63, while mask 0 clears every bit.
		/// </summary>
		public override void SetSecurity(DataRow dr, long idLayer)
		{
			int mask = 0;
			// si tiene permisos de escritura en la capa, activamos los permisos de lectura y escritura
			if (permisoEscritura)
				mask = 63;
			dr[Constantes.ColumnNames.DERPERM] = (int)dr[Constantes.ColumnNames.DERPERM] & mask;
		}

		public override DataSet GetD_Mod_Upload(long idLayer, int minVersion, int maxVersion, string operation)
		{
			throw new Exception(Internal.StringTable.di(40142));
		}

		public override DataSet GetDataByVersion(long idLayer, int minVersion, int maxVersion, long firstPk, int numMaxRows)
		{
			throw new Exception(Internal.StringTable.di(40263));
		}
	}
}
