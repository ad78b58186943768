/*
 * Records edits to the change-tracking tables and builds spatial index rows for this part of the
 * partial ProxyServerSql class. AppendChangeLog turns a current row and a new row into one
 * update-history row and one id-history row, both added to changeDataSet. The query helpers check
 * the state of the update-history, log and dynamic-column tables before preparing. Each one opens
 * a command from CreateCommand, reads at most one row, and closes the reader and command in a
 * finally block; most of them also report errors through DataDispatcher.ErrorLogin and rethrow.
 * SaveIndexRows depends on BuildZCodeList, which returns a flat list of value triples.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Windows.Forms;

using Bratetia.Globalization;

namespace Bratetia.Data
{
	#region Declarations
	/// <summary>
	/// Proxy del servidor de cálculo universal.
	/// Comunica las peticiones hechas desde las diferentes aplicaciones con la fuente de datos a través de la caché.
	/// </summary>
	public abstract partial class ProxyServerSql : ProxyServer,ICacheManager
	{
		#region "OTHER DECLARATIONS"
		public enum RelationType
		{
			Feature=1,
			Geometry=2,
			RelatedOid=5
		};

		private class LayerGroup2
		{
			public int ordinal;
			public int rank = -1;
			public long offset = -1L;
			public string label = "";
			public System.Collections.ArrayList items = new System.Collections.ArrayList();
			public System.Collections.Hashtable lookup = new System.Collections.Hashtable();
			public System.Collections.ArrayList entries = new System.Collections.ArrayList();
		};
		#endregion

		#region "FIELD UPDATE_HISTORY METHODS"
		private void AppendChangeLog(string operacion, int uOid, long layerId, string user, int idTrans, DataRow curRow, DataRow newRow, bool copyOperation)
		{
			// When Upload is set, nothing is logged: neither the update-history row nor the
			// id-history row is created.
			if (Upload)
				return;
            
			DataRow newRow2 = changeDataSet.Tables[Constants.TABLE_UPDATE_HISTORY].NewRow();
            
			newRow2[Constants.FIELD_UOID] = uOid;            
			// An add is stored in the history with the UH_UPDATE code, so only modify, delete and
			// update codes appear in FIELD_EDAT.
			if (operacion == Constants.UH_ADD)
				newRow2[Constants.FIELD_EDAT] = Constants.UH_UPDATE;
			else
				newRow2[Constants.FIELD_EDAT] = operacion;
            
			newRow2[Constants.FIELD_TRANS_ID] = idTrans;
			newRow2[Constants.FIELD_USER_NAME] = user;
			newRow2[Constants.FIELD_DATE] = DateTime.Now;
                        
			// This chooses which DataRow version supplies the identifying values. A modify reads
			// the Current version. A copy-update reads the default version. Every other case,
			// including add, delete and a plain update, reads the Original version.
			if (operacion == Constants.UH_MODIFY) {
				newRow2[Constants.FIELD_ENDOID] = curRow[Constants.FIELD_CODH_STR,DataRowVersion.Current];
				newRow2[Constants.FIELD_UH_HISTORICO] = curRow[Constants.FIELD_HISTORICO,DataRowVersion.Current];
				// MIGRATED_ID and CD_SEG are optional columns of the source table. When a column
				// is missing, the history row stores DBNull so that it still has a value for every
				// field.
				if (curRow.Table.Columns.Contains(Constants.FIELD_MIGRATED_ID))
					newRow2[Constants.FIELD_MIGRATED_ID] = curRow[Constants.FIELD_MIGRATED_ID,DataRowVersion.Current];
				else
					newRow2[Constants.FIELD_MIGRATED_ID] = System.DBNull.Value;
				if (curRow.Table.Columns.Contains(Constants.FIELD_CD_SEG))
					newRow2[Constants.FIELD_CD_SEG] = curRow[Constants.FIELD_CD_SEG,DataRowVersion.Current];
				else
					newRow2[Constants.FIELD_CD_SEG] = System.DBNull.Value;
			}
			else if (copyOperation && operacion == Constants.UH_UPDATE) {
				newRow2[Constants.FIELD_ENDOID] = curRow[Constants.FIELD_CODH_STR];
				newRow2[Constants.FIELD_UH_HISTORICO] = curRow[Constants.FIELD_HISTORICO];
				if (curRow.Table.Columns.Contains(Constants.FIELD_MIGRATED_ID))
					newRow2[Constants.FIELD_MIGRATED_ID] = curRow[Constants.FIELD_MIGRATED_ID];
				else
					newRow2[Constants.FIELD_MIGRATED_ID] = System.DBNull.Value;
				if (curRow.Table.Columns.Contains(Constants.FIELD_CD_SEG))
					newRow2[Constants.FIELD_CD_SEG] = curRow[Constants.FIELD_CD_SEG];
				else
					newRow2[Constants.FIELD_CD_SEG] = System.DBNull.Value;
			}
			else {
				newRow2[Constants.FIELD_ENDOID] = curRow[Constants.FIELD_CODH_STR,DataRowVersion.Original];
				newRow2[Constants.FIELD_UH_HISTORICO] = curRow[Constants.FIELD_HISTORICO,DataRowVersion.Original];
				if (curRow.Table.Columns.Contains(Constants.FIELD_MIGRATED_ID))
					newRow2[Constants.FIELD_MIGRATED_ID] = curRow[Constants.FIELD_MIGRATED_ID,DataRowVersion.Original];
				else
					newRow2[Constants.FIELD_MIGRATED_ID] = System.DBNull.Value;
				if (curRow.Table.Columns.Contains(Constants.FIELD_CD_SEG))
					newRow2[Constants.FIELD_CD_SEG] = curRow[Constants.FIELD_CD_SEG,DataRowVersion.Original];
				else
					newRow2[Constants.FIELD_CD_SEG] = System.DBNull.Value;
			}

			// pueden venir deniegos vacios
			// en este caso, la columna no existe así que pasamos de insertarla
			if (curRow.Table.Columns.Contains(Constants.FIELD_DENIEGO)) {
				// During a mass import, the edit type comes from changeCounts. The key is the
				// table name, a dash and the HISTORICO value; for example, table "1200" with
				// HISTORICO 57 gives "1200-57". If the key is absent, the type is 1.
				// Convert.ToByte throws OverflowException for counts above 255.
				if (MasiveImport
					&& (newRow.RowState == DataRowState.Added || newRow.RowState == DataRowState.Modified)) {
					string primarykey = curRow[Constants.FIELD_HISTORICO].ToString();
					String hash = newRow.Table.TableName+"-"+primarykey;
					if (changeCounts.ContainsKey(hash)) {
						newRow2[Constants.FIELD_EDAT_TYPE] = Convert.ToByte(changeCounts[hash]);
					} else
						newRow2[Constants.FIELD_EDAT_TYPE] = 1;
				} else {
					// Outside mass import, a Modified row gets type 2 when
					// Utils.HasOnlySmallChanges accepts it and type 1 otherwise. Rows in any other
					// state get type 1.
					if (newRow.RowState == DataRowState.Modified) {
						if (Utils.HasOnlySmallChanges(newRow))
							newRow2[Constants.FIELD_EDAT_TYPE] = 2;
						else
							newRow2[Constants.FIELD_EDAT_TYPE] = 1;
					} else
						newRow2[Constants.FIELD_EDAT_TYPE] = 1;
				}

				if (operacion == Constants.UH_MODIFY) 
					newRow2[Constants.FIELD_UH_DENIEGO] = curRow[Constants.FIELD_DENIEGO,DataRowVersion.Current];
				else if (operacion == Constants.UH_DELETE || operacion == Constants.UH_ADD) 
					newRow2[Constants.FIELD_UH_DENIEGO] = curRow[Constants.FIELD_DENIEGO,DataRowVersion.Original];
				else if (copyOperation) 
					newRow2[Constants.FIELD_UH_DENIEGO] = curRow[Constants.FIELD_DENIEGO];
				else { 
					// For a plain update, the stored value depends on both versions of DENIEGO. If
					// both are non-null and equal, that value is kept. If they differ, the spatial
					// index supplies the overlapping code of the old and new values. If either
					// version is null, DBNull is stored.
					if (curRow[Constants.FIELD_DENIEGO,DataRowVersion.Original] != System.DBNull.Value) {
						if (curRow[Constants.FIELD_DENIEGO,DataRowVersion.Current] != System.DBNull.Value) {
							double val_ant=Convert.ToDouble(curRow[Constants.FIELD_DENIEGO,DataRowVersion.Original]);
							double val_nue=Convert.ToDouble(curRow[Constants.FIELD_DENIEGO,DataRowVersion.Current]);
							if (val_ant==val_nue)
								newRow2[Constants.FIELD_UH_DENIEGO] = curRow[Constants.FIELD_DENIEGO];
							else {
								Bratetia.Spatial.Index index=Bratetia.Spatial.Index.GetInstance();
								newRow2[Constants.FIELD_UH_DENIEGO] = index.GetOverlappingZCode(val_ant,val_nue);
							}
						} else {
							newRow2[Constants.FIELD_UH_DENIEGO] = System.DBNull.Value;
						}
					} else {
						newRow2[Constants.FIELD_UH_DENIEGO] = System.DBNull.Value;
					}
				}
			} else {
				// Without a DENIEGO column, the edit type is 0 and no DENIEGO value is recorded.
				newRow2[Constants.FIELD_EDAT_TYPE] = 0;
				newRow2[Constants.FIELD_UH_DENIEGO] = System.DBNull.Value;
			}
			
			
			changeDataSet.Tables[Constants.TABLE_UPDATE_HISTORY].Rows.Add(newRow2);

			
			// Primero se registra y debe tener registro para poder
			// registrar en el historico de geometría
			DataRow drIH = changeDataSet.Tables[Constants.TABLE_UPDATE_ID_HISTORY_NEW].NewRow();

			drIH[Constants.FIELD_UH_UOID] = uOid;
			drIH[Constants.FIELD_UH_TRANS_ID] = idTrans;
			if (operacion == Constants.UH_MODIFY) {
				drIH[Constants.FIELD_TYPE] = curRow[Constants.FIELD_CODH_STR];
				drIH[Constants.FIELD_UH_CBNOID] = uOid;
			}
			else if (copyOperation && operacion == Constants.UH_UPDATE) {
				drIH[Constants.FIELD_TYPE] = curRow[Constants.FIELD_CODH_STR];
				// For a copy-update, CBNOID is read from the Original version of newRow rather
				// than from curRow, unlike the other branches.
				drIH[Constants.FIELD_UH_CBNOID] = newRow[Constants.FIELD_CBNOID, DataRowVersion.Original];
			}
			else {
				drIH[Constants.FIELD_TYPE] = curRow[Constants.FIELD_CODH_STR, DataRowVersion.Original];
				drIH[Constants.FIELD_UH_CBNOID] = curRow[Constants.FIELD_CBNOID, DataRowVersion.Original];
			}
			// The new OID is always left null when the id-history row is created.
			drIH[Constants.FIELD_UH_NEW_OID] = System.DBNull.Value;
												
			changeDataSet.Tables[Constants.TABLE_UPDATE_ID_HISTORY_NEW].Rows.Add(drIH);
			
		}
		#endregion

		#region "FIELD GEOM_UPDATE_HISTORY METHODS"
		private double ComputeRowValue(long layerId, DataRow row)
		{
			return 0.0;
		}
		#endregion

		#region "FIND LAYERID GIVEN ITS NAME METHOD"
		/// <summary>
		/// Given a layer name, it returns the layerid
		/// </summary>
		/// <param name="layer">Layer name to look for</param>
		private long GetCatalogEntryId(string layer)
		{
			DataSet baseCatalog = GetCatalog(false);
			// Single quotes in the name are doubled before it goes into the filter, so "O'Brien"
			// becomes 'O''Brien'. A null name concatenates as an empty string and is matched
			// against ''.
			DataRow[] rows = baseCatalog.Tables[Constants.TABLE_LAYER_PROPERTIES].Select(Constants.FIELD_TOP_LEV_DIR_STR + "='" + (layer == null ? null : layer.Replace("'", "''")) + "'");
			// -1 means no catalog entry has that name. If several rows match, only the first one's
			// layer id is returned.
			if (rows == null || rows.Length == 0)
				return -1;

			return Convert.ToInt64(rows[0][Constants.FIELD_LAYERID]);
		}
		#endregion

		#region "PREPARE ENVIRONMENT METHODS"
		private bool CheckUserFlag()
		{
			string query = "";
			IDataReader dr = null;
			IDbCommand cons = null;
			bool empty = true;

			try {
                // Returns true when the count is "0". It also returns true if the reader yields no
                // row, because empty starts as true.
                query = "SELECT COUNT(1) NUM FROM public." + Constants.TABLE_UPDATE_HISTORY_PG;
				cons = CreateCommand();
				cons.CommandText = query;
				dr = cons.ExecuteReader();

				if (dr.Read()) {
					if (dr[0].ToString().Trim() == "0") 
						empty = true;
					else
						empty = false;
				}
				return empty;

			} catch (Exception ex) {
				DataDispatcher.ErrorLogin(ex);
				throw;
			} finally {
				if (dr != null)
					dr.Close();
				if (cons != null)
					cons.Dispose();
			}
		}

		private int GetPendingCount()
		{
			string query = "";
			IDataReader dr = null;
			IDbCommand cons = null;
			int maxId = 1;
            
			try {
				// MAX over an empty table gives NULL; maxId stays 1 when the value is null or the
				// reader returns no row at all.
				query = "SELECT MAX(EDAT_ID) MAXID FROM " + Constants.TABLE_UPDATE_HISTORY_PG;
				cons = CreateCommand();
				cons.CommandText = query;
				dr = cons.ExecuteReader();

				if (dr.Read() && dr[0] != System.DBNull.Value) {
					maxId = Convert.ToInt32(dr[0]);
				}
				return maxId;

			} catch (Exception ex) {
				DataDispatcher.ErrorLogin(ex);
				throw;
			} finally {
				if (dr != null)
					dr.Close();
				if (cons != null)
					cons.Dispose();
			}
		}

		private bool HasRows()
		{
			string query = "";
			IDataReader dr = null;
			IDbCommand cons = null;
            
			try {
				// Only checks whether any row exists. The reader is closed after the first Read,
				// so the ORDER BY has no effect on the result.
				query = "SELECT 1 FROM public." + Constants.TABLE_UPDATE_HISTORY_PG + " ORDER BY EDAT_ID";
				cons = CreateCommand();
				cons.CommandText = query;
				dr = cons.ExecuteReader();

				if (dr.Read()) {
					return true;
				} else
					return false;

			} catch (Exception ex) {
				DataDispatcher.ErrorLogin(ex);
				throw;
			} finally {
				if (dr != null)
					dr.Close();
				if (cons != null)
					cons.Dispose();
			}
		}

		private bool IsLockedByUser()
		{
			string query = "";
			IDataReader dr = null;
			IDbCommand cons = null;
			string value = "";
                        
			try {
				// Reads the first matching value from the dynamic-columns table. The method
				// returns true only when that value, trimmed, is "0"; no row, or any other value,
				// gives false.
				query = "SELECT "+Constants.FIELD_COLUMN_NAME+" FROM public."+Constants.TABLE_DYNAMIC_COLUMNS_PG+
                        " WHERE "+Constants.FIELD_COLUMN_NAME+"='"+Constants.FIELD_NEW_OID+"'";
				cons = CreateCommand();
				cons.CommandText = query;
				dr = cons.ExecuteReader();

				if (dr.Read()) {
					value = dr[0].ToString().Trim();
				} 
				if (value == "0")
					return true;
				else
					return false;

			} catch (Exception ex) {
				DataDispatcher.ErrorLogin(ex);
				throw;
			} finally {
				if (dr != null)
					dr.Close();
				if (cons != null)
					cons.Dispose();
			}
		}

		private void CheckPendingChanges()
		{
			string query = "";
			IDataReader dr = null;
			IDbCommand cons = null;

            int maxCaracteristica = 0;

			try {
				// Negative ids in REVLOG are counted as unsolved conflicts; any such row stops the
				// preparation with an exception. That exception passes through this block's catch,
				// so it is also logged before it is rethrown.
				query = "SELECT COUNT(1) NUM FROM public.REVLOG WHERE IDREVLOG<0";
				cons = CreateCommand();
				cons.CommandText = query;
				dr = cons.ExecuteReader();

				if (dr.Read()) {
					if (dr[0] != System.DBNull.Value)
						maxCaracteristica = Convert.ToInt32(dr[0]);
				}
				if (maxCaracteristica > 0) 
					throw new Exception(Translator.T("This update_his table contains unsolved conflicts. Go to Update log tool and solve them before preparing again"));

			} catch (Exception ex) {
				DataDispatcher.ErrorLogin(ex);
				throw;
			} finally {
				if (dr != null)
					dr.Close();
				if (cons != null)
					cons.Dispose();
			}


			try {
				// The second check counts log rows with a negative TIPO. This block has no catch,
				// so its conflict exception and any query error propagate without being passed to
				// ErrorLogin. maxCaracteristica can only be 0 here, because any earlier count
				// above 0 already threw.
				query = "SELECT COUNT(1) NUM FROM public."+Constants.TABLE_LOG+" WHERE TIPO<0";
				cons = CreateCommand();
				cons.CommandText = query;
				dr = cons.ExecuteReader();

				if (dr.Read()) {
					if (dr[0] != System.DBNull.Value)
						maxCaracteristica = Convert.ToInt32(dr[0]);
				}
				if (maxCaracteristica > 0) 
                    throw new Exception(Translator.T("El log contiene conflictos sin resolver. Vaya a la herramienta de log de actualización y resuelva las inconsistencias antes de preparar de nuevo"));

			} finally {
				if (dr != null)
					dr.Close();
				if (cons != null)
					cons.Dispose();
			}
		}

		private void RefreshLockState()
		{
			string query = "";
			IDataReader dr = null;
			IDbCommand cons = null;

			try {
				// Sets hasPendingChanges from the first row's NIX: true only when it is greater
				// than 0. No row, or a null value, clears the flag. Errors are not logged here;
				// they propagate after cleanup.
				query = "SELECT NIX FROM public." + Constants.TABLE_LAYER_PROPERTIES + " WHERE LEV_DIR_CBN<0";
				cons = CreateCommand();
				cons.CommandText = query;
				dr = cons.ExecuteReader();

				int existManualPCO = 0;
				if (dr.Read() && dr[0] != System.DBNull.Value) {
					existManualPCO = Convert.ToInt32(dr[0]);
					if (existManualPCO > 0)
						hasPendingChanges = true;
					else
						hasPendingChanges = false;
				} else
					hasPendingChanges = false;

			} finally {
				if (dr != null)
					dr.Close();
				if (cons != null)
					cons.Dispose();
			}
		}

		#endregion

		#region "ASTON"
		private void SaveIndexRows(int layerId, DataTable dtPco)
		{
			// A table with no rows writes nothing.
			if (dtPco.Rows.Count == 0)
				return;

			// The table name must be a numeric layer id. Int64.Parse throws FormatException
			// otherwise.
			long lyrPol = Int64.Parse(dtPco.TableName.Trim());
			short decLyrPol = Int16.Parse(GetAttributeLayer(lyrPol, Constants.FIELD_LAYERID, lyrPol, Constants.FIELD_NUMERIC_DECI).ToString());
			short deciLev = Int16.Parse(GetAttributeLayer(lyrPol, Constants.FIELD_LAYERID, lyrPol, Constants.FIELD_DEC_CBN).ToString());

			DataSet data = new DataSet();
			CreateSchema(data);

			ArrayList Caract = BuildZCodeList(dtPco);
			int recCbn, recLine;
			double areaLine = 0.000;
			// BuildZCodeList returns values in groups of three: a CBN value, a line value and an
			// area code. The loop therefore steps by 3 and reads i, i+1 and i+2.
			for (int i = 0; i < Caract.Count; i+=3) {
				recCbn = Int32.Parse(Caract[i].ToString());
				recLine = Int32.Parse(Caract[i+1].ToString());
				areaLine = Double.Parse(Caract[i+2].ToString());
                    
                    // ADD to LOG table
				DataRow hLine = data.Tables[Constants.TRANSACTION_PREPARE_FOR_CENTER].NewRow();
				hLine[Constants.FIELD_UOID] = layerId;
				hLine[Constants.FIELD_EDAT]	= Constants.LOG_ADD;
				hLine[Constants.FIELD_TRANS_ID] = decLyrPol;
				// ENDOID is derived from the triple's position and is always negative. For
				// example, i = 0 gives -1, i = 3 gives -4, and i = 6 gives -7.
				hLine[Constants.FIELD_ENDOID]	= (i+1)* -1;
				hLine[Constants.FIELD_MIGRATED_ID] = recCbn;
				hLine[Constants.FIELD_CD_SEG] = recLine;
				hLine[Constants.FIELD_UH_DENIEGO] = areaLine;
				hLine[Constants.FIELD_EDAT_TYPE] = 1;
				hLine[Constants.FIELD_USER_NAME] = CurrentUserName();
				hLine[Constants.FIELD_DATE] = DateTime.Now;
				hLine[Constants.FIELD_UH_HISTORICO]	= -1;
				data.Tables[Constants.TRANSACTION_PREPARE_FOR_CENTER].Rows.Add(hLine);
			}
                    
			// The index manager processes the prepared rows first. The transaction table is then
			// saved with SaveTable.
			dnIxManager.UpdateDMod(data);                    
			bool result = SaveTable(data.Tables[Constants.TRANSACTION_PREPARE_FOR_CENTER], Constants.TRANSACTION_PREPARE_FOR_CENTER, 0, Constants.INITIALIZE_GEO_HISTORY, true);
		}

		private ArrayList BuildZCodeList(DataTable dtPco)
		{
			ArrayList Referencias = new ArrayList();

			// The four accumulators start at the opposite extreme of their comparison. MIN1 and
			// MIN2 take the smallest value seen, starting from Int32.MaxValue. MAX1 and MAX2 take
			// the largest value seen, starting from Int32.MinValue.
			int caracterMin = Int32.MaxValue;
		    int caracterMax = Int32.MaxValue;

			int caracterMinX = Int32.MinValue;
            int caracterMaxX = Int32.MinValue;

			double areaCaract = 0.000;

			// The bounding box is gathered only when all four geometry columns exist. Added rows
			// contribute their Current values, Deleted rows their Original values, and Modified
			// rows both, so the box covers each row's old and new extent. Null cells are skipped.
			if (dtPco.Columns[Constants.FIELD_GEOM_MIN1] != null)
				if (dtPco.Columns[Constants.FIELD_GEOM_MIN2] != null)
					if (dtPco.Columns[Constants.FIELD_GEOM_MAX1] != null && dtPco.Columns[Constants.FIELD_GEOM_MAX2] != null) {
						for ( int i = 0 ; i < dtPco.Rows.Count ; i++ ) {
							if (dtPco.Rows[i].RowState == DataRowState.Added) {
								if (dtPco.Rows[i][Constants.FIELD_GEOM_MIN1,DataRowVersion.Current] != System.DBNull.Value)
									caracterMin = Math.Min(caracterMin, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MIN1,DataRowVersion.Current]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MIN2,DataRowVersion.Current] != System.DBNull.Value)
									caracterMax = Math.Min(caracterMax, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MIN2,DataRowVersion.Current]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MAX1,DataRowVersion.Current] != System.DBNull.Value)
									caracterMinX = Math.Max(caracterMinX, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MAX1,DataRowVersion.Current]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MAX2,DataRowVersion.Current] != System.DBNull.Value)
									caracterMaxX = Math.Max(caracterMaxX, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MAX2,DataRowVersion.Current]);
							}
							else if (dtPco.Rows[i].RowState == DataRowState.Modified) {
								if (dtPco.Rows[i][Constants.FIELD_GEOM_MIN1,DataRowVersion.Current] != System.DBNull.Value)
									caracterMin = Math.Min(caracterMin, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MIN1,DataRowVersion.Current]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MIN2,DataRowVersion.Current] != System.DBNull.Value)
									caracterMax = Math.Min(caracterMax, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MIN2,DataRowVersion.Current]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MAX1,DataRowVersion.Current] != System.DBNull.Value)
									caracterMinX = Math.Max(caracterMinX, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MAX1,DataRowVersion.Current]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MAX2,DataRowVersion.Current] != System.DBNull.Value)
									caracterMaxX = Math.Max(caracterMaxX, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MAX2,DataRowVersion.Current]);
							    
								if (dtPco.Rows[i][Constants.FIELD_GEOM_MIN1,DataRowVersion.Original] != System.DBNull.Value)
									caracterMin = Math.Min(caracterMin, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MIN1,DataRowVersion.Original]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MIN2,DataRowVersion.Original] != System.DBNull.Value)
									caracterMax = Math.Min(caracterMax, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MIN2,DataRowVersion.Original]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MAX1,DataRowVersion.Original] != System.DBNull.Value)
									caracterMinX = Math.Max(caracterMinX, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MAX1,DataRowVersion.Original]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MAX2,DataRowVersion.Original] != System.DBNull.Value)
									caracterMaxX = Math.Max(caracterMaxX, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MAX2,DataRowVersion.Original]);
							}
							else if (dtPco.Rows[i].RowState == DataRowState.Deleted) {
								if (dtPco.Rows[i][Constants.FIELD_GEOM_MIN1,DataRowVersion.Original] != System.DBNull.Value)
									caracterMin = Math.Min(caracterMin, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MIN1,DataRowVersion.Original]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MIN2,DataRowVersion.Original] != System.DBNull.Value)
									caracterMax = Math.Min(caracterMax, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MIN2,DataRowVersion.Original]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MAX1,DataRowVersion.Original] != System.DBNull.Value)
									caracterMinX = Math.Max(caracterMinX, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MAX1,DataRowVersion.Original]);
							    if (dtPco.Rows[i][Constants.FIELD_GEOM_MAX2,DataRowVersion.Original] != System.DBNull.Value)
									caracterMaxX = Math.Max(caracterMaxX, (int) dtPco.Rows[i][Constants.FIELD_GEOM_MAX2,DataRowVersion.Original]);
							}
						}
					}
		    
			// The box is built only if at least one non-null MIN1 was found. Otherwise areaCaract
			// stays 0, which later selects the branch that queries the related layer.
			if (caracterMin < Int32.MaxValue) {
				Bratetia.Geometry.XBox polOrig = new Bratetia.Geometry.XBox(Convert.ToDouble(caracterMin), Convert.ToDouble(caracterMax), Convert.ToDouble(caracterMinX), Convert.ToDouble(caracterMaxX)); 
				Bratetia.Spatial.Index index = Bratetia.Spatial.Index.GetInstance();
				areaCaract = index.ZCode(polOrig);
			}

			string SQL = "";
			long LyrPol = Convert.ToInt64(dtPco.TableName);
            long lyrLev = -1;
			DataRow[] DRAux = null;
			// The related layer is the first catalog row with THE_GEOM = 1. It is used only if
			// TABLE_651 has a link from this table's layer (LAYERID_IN) to it (LAYERID_OUT).
			DRAux = dsCatalogos.Tables[Constants.TABLE_1253].Select(Constants.FIELD_THE_GEOM+"=1");
            if (DRAux != null && DRAux.Length > 0)
            {
                lyrLev = Convert.ToInt64(DRAux[0][Constants.FIELD_CAT_LAYERID]);
                DRAux = dsCatalogos.Tables[Constants.TABLE_651].Select("LAYERID_IN=" + LyrPol.ToString() + " AND LAYERID_OUT=" + lyrLev.ToString());
                if (DRAux == null || DRAux.Length == 0)
                    lyrLev = -1;
            }
            
            // When no related layer applies, the result is one triple: 0, 0 and the box's area
            // code.
            if (lyrLev == -1)
            {
				int cbn = Referencias.Add(0);
				int caract = Referencias.Add(0);
				int area = Referencias.Add(areaCaract);
				return Referencias;
			}

            string idPolNIX = GetAttributeLayer(lyrLev, Constants.FIELD_LAYERID, lyrLev, Constants.FIELD_NIX).ToString();
			ArrayString2 atriPol = GetRelationPair(LyrPol, lyrLev);
			// An empty first attribute name means no relation pair exists between the two layers.
			// The method then returns the same single triple.
			if (atriPol.string1 == "") {
				int cbn = Referencias.Add(0);
				int caract = Referencias.Add(0);
				int area = Referencias.Add(areaCaract);
				return Referencias;
			}
				
			Hashtable ht = new Hashtable();

			ArrayString2 valores;
			// Collects the distinct key pairs of the edited rows. Deleted rows are read through
			// their Original version, because their Current version cannot be read. ArrayString2
			// compares both strings for equality, so repeated pairs are kept once.
			for ( int i = 0 ; i < dtPco.Rows.Count ; i++) {
				valores = new ArrayString2();

				if (dtPco.Rows[i].RowState == DataRowState.Deleted) {
					valores.string1 = dtPco.Rows[i][atriPol.string1,DataRowVersion.Original].ToString();
                    if (atriPol.string2 != "")
						valores.string2 = dtPco.Rows[i][atriPol.string2,DataRowVersion.Original].ToString();
                }
				else {
					valores.string1 = dtPco.Rows[i][atriPol.string1,DataRowVersion.Current].ToString();
                    if (atriPol.string2 != "")
						valores.string2 = dtPco.Rows[i][atriPol.string2,DataRowVersion.Current].ToString();
                }
				
				if (!ht.ContainsKey(valores))
					ht.Add(valores, valores);
			}

			double areaGralNIX = 0.0;

			// If no box was computed from the edited rows, the related layer is queried for every
			// row whose key matches one of the collected pairs. Each returned row gets its own
			// area code from its own bounding box.
			if (areaCaract == 0) {
				areaGralNIX = 0;
				SQL = "SELECT "+idPolNIX+", "+Constants.FIELD_GEOM_MIN1+", "+Constants.FIELD_GEOM_MIN2+", "+Constants.FIELD_GEOM_MAX1+", "+Constants.FIELD_GEOM_MAX2+", "+atriPol.string1;
				if (atriPol.string2 != "")
					SQL += ", "+atriPol.string2;
				SQL += " FROM "+GetAttributeLayer(lyrLev, Internal.StringTable.di(715), lyrLev, Internal.StringTable.di(379)).ToString()+" WHERE (";

				bool uno = true;
				foreach (ArrayString2 val in ht.Keys) {
					if (!uno)
						SQL += " OR ";
					// Key values are passed through NumericLiteral, so each comparison in the
					// WHERE clause is an invariant-culture numeric literal.
					SQL += "(" + atriPol.string1 + "=" + NumericLiteral(val.string1);
                    if (atriPol.string2 != "")
						SQL += " AND " + atriPol.string2 + "=" + NumericLiteral(val.string2);
                    SQL += ")";
                    uno = false;
				}
				SQL += ")";

				DataTable dtAreaTr = new DataTable();

				IDataAdapter dbdaArea = CreateAdapter(SQL);
				FillTable(dbdaArea, dtAreaTr);

				for (int i = 0 ; i < dtAreaTr.Rows.Count ; i ++) {
					Bratetia.Geometry.XBox polOrig = new Bratetia.Geometry.XBox(Convert.ToDouble(dtAreaTr.Rows[i][Constants.FIELD_GEOM_MIN1]), Convert.ToDouble(dtAreaTr.Rows[i][Constants.FIELD_GEOM_MIN2]), Convert.ToDouble(dtAreaTr.Rows[i][Constants.FIELD_GEOM_MAX1]), Convert.ToDouble(dtAreaTr.Rows[i][Constants.FIELD_GEOM_MAX2])); 
					Bratetia.Spatial.Index index = Bratetia.Spatial.Index.GetInstance();
					areaGralNIX = index.ZCode(polOrig);
							
					// Each triple is stored in the order second key, first key, area code. This
					// matches how SaveIndexRows reads CBN, line and area.
					int cbn = Referencias.Add(dtAreaTr.Rows[i][atriPol.string2]);
					int caract = Referencias.Add(dtAreaTr.Rows[i][atriPol.string1]);
					int area = Referencias.Add(areaGralNIX);
				}
			} else {
				// If a box was computed, each distinct key pair gets a triple that shares the same
				// area code from the edited rows' box.
				foreach (ArrayString2 val in ht.Keys) {
					int cbn = Referencias.Add(val.string2);
					int caract = Referencias.Add(val.string1);
					int area = Referencias.Add(areaCaract);
				}
			}
			return Referencias;
		}

		private static string NumericLiteral(string value)
		{
			long l;
			// The value is parsed in the current culture, first as an integer and then as a float,
			// and rewritten in invariant culture. For example, "42" gives "42"; "1e3" fails the
			// integer parse and gives "1000"; and "3,5" under a comma-decimal culture gives "3.5".
			if (Int64.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out l))
				return l.ToString(CultureInfo.InvariantCulture);
			double d;
			if (Double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out d) && !Double.IsNaN(d) && !Double.IsInfinity(d))
				return d.ToString("R", CultureInfo.InvariantCulture);
			// Non-numeric text, NaN and infinities raise FormatException, so the SQL is never
			// built from them.
			throw new FormatException("Value is not a number: " + value);
		}
        #endregion

		#region "LOG METHODS"
		private void AddLogRow(long layerId)
		{
			// Adds at most one layer-changed row while hasPendingWrites is false. The row holds
			// lastVersionStamp, LOG_LAYER_CHANGED and the layer id as text. Setting the flag makes
			// later calls add nothing while it stays true. Nothing is added if the sync-log table
			// is absent.
			if (!hasPendingWrites && logDataSet.Tables[Constants.TABLE_SYNC_LOG] != null) {
				DataRowCollection rows = logDataSet.Tables[Constants.TABLE_SYNC_LOG].Rows;
				object[] values = new object[3];
				values[0] = lastVersionStamp;
				values[1] = Constants.LOG_LAYER_CHANGED;
				values[2] = layerId.ToString();
				DataRow row = rows.Add(values);
				hasPendingWrites = true;
			}
		}
		#endregion

		#region INTERNAL
        /// <summary>
        /// Executes a given SQL Non Query statement
        /// </summary>
        /// <param name="sql">SQL to execute</param>
        /// <returns>Affected rows of the statement</returns>
        protected internal int ExecuteSql(string sql)
        {
            IDbCommand sqlCommand = CreateCommand();
            sqlCommand.CommandText = sql;

            try
            {
				// Returns the affected-row count reported by the provider. A failure is logged
				// through ErrorLogin and rethrown, and the command is disposed in every case.
				return sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                DataDispatcher.ErrorLogin(ex);
                throw;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
            }
        }
		#endregion
	}
	#endregion
}
