/*
 * Stages the edited rows of each layer into per-layer change tables inside changeDataSet, writes
 * those tables to the database in a fixed order, and records every failure as a row in errorTable
 * while setting hasErrors or conflictDetected. CreateLayerTables and CreateSchema build the
 * tables, each found later by a name prefix plus the layer id. ApplyRowUpdate and StageRowDeletion
 * fill them from the original values of an edited row, and the edit date decides which table gets
 * the row. ReconcileLayers then saves everything through SaveTable and stops at the first failure.
 * When a save touches fewer rows than expected, FindPendingRow, GetErrorDetail and
 * BuildErrorMessage query the database to describe the conflicting edition.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using StringTable = Bratetia.Data.Internal.StringTable;

namespace Bratetia.Data
{
	public abstract partial class ProxyServerSql : ProxyServer, ICacheManager
	{
		#region Métodos privados

		/// <summary>
		/// Gestiona los atributos informados automáticamente por el sitema (Fecha edición, Operador)
		/// en el caso en el que la feha editada no coincida con la fecha actual o programada.
		/// </summary>
		/// <param name="p_modifiedRow">Fila editada</param>
		/// <param name="p_fieldOperatorControl">Campo de la capa que controla el operador</param>
		/// <param name="p_idLayer">Capa a la que pertenece el elemento editado</param>
		/// <param name="p_editionOrder">Orden de edición</param>
		/// <param name="p_tableOperatorName">Nombre de la tabla de operadores de esta capa</param>
		/// <param name="p_layerCounter">Contador de capas</param>
		/// <param name="p_deleted">Ha sido eliminado</param>
		/// <param name="p_controlOrderValue">Valor para el campo de control de edición</param>
		private void ApplyRowUpdate(DataRow p_modifiedRow, string p_fieldOperatorControl, long p_idLayer, int p_editionOrder, string p_tableOperatorName, int p_layerCounter, bool p_deleted, int p_controlOrderValue)
		{
			// Reads the Original version, so the row must have one: a Modified, Deleted or
			// Unchanged row works, but an Added row throws VersionNotFoundException. The value
			// goes through ToString before Convert.ToInt64, so any stored type with a numeric text
			// form is accepted.
			long order = Convert.ToInt64(p_modifiedRow[StringTable.di(1702), DataRowVersion.Original].ToString());
			long operatorCurrent = Convert.ToInt64(p_modifiedRow[StringTable.di(1827), DataRowVersion.Original]);
			bool existsOperator = false;

			// existsOperator is the negation of IdExistsInLayer and is only computed when
			// countModified is set. Otherwise it stays false, which sends a dated row to the
			// narrow table branch below.
			if (countModified)
			{
				existsOperator = !IdExistsInLayer(operatorCurrent, p_fieldOperatorControl);
			}

			System.DateTime dateEditionRecord = (System.DateTime)p_modifiedRow[StringTable.di(6877), DataRowVersion.Original];
			// Dropping the time of day makes the check below compare calendar days. A record
			// edited at 10:30 on the same day as currentDate becomes midnight of that day, which
			// is never later than currentDate on that day, so it passes.
			System.DateTime dateEditionRecordOnlyDays = new System.DateTime(dateEditionRecord.Year, dateEditionRecord.Month, dateEditionRecord.Day);

			DataRow row;
			DataRow rowDel;

			// Es posterior a la fecha del servidor
			if (dateEditionRecordOnlyDays > currentDate)
			{
				// A future edit date rejects the row: an error row goes into errorTable with code
				// 2, the code SaveTable also uses for non-concurrency exceptions, and the early
				// return skips both the change tables and the change log.
				this.hasErrors = true;

				// Error fecha de edicion posterior a la del sistema
				DataRowCollection rows = this.errorTable.Rows;
				rows.Add(new object[] {
					p_idLayer, 
					order, 
					2, 
					StringTable.di(56858)
				});
				return;
			}

			// flag3 is set when there are pending changes, or when the edit day differs from
			// currentDate's day. Future dates have already returned, so a different day here is an
			// earlier one. For example, an edit on the 3rd with currentDate on the 5th sets it. An
			// edit on the 5th with no pending changes leaves it false and falls through to
			// StageRowDeletion.
			bool flag3 = false;
			if (hasPendingChanges)
			{
				flag3 = true;
			}
			else if ((dateEditionRecordOnlyDays.Day != this.currentDate.Day) || (dateEditionRecordOnlyDays.Month != this.currentDate.Month) || (dateEditionRecordOnlyDays.Year != this.currentDate.Year))
			{
				flag3 = true;
			}

			if (flag3)
			{
				if (existsOperator)
				{
					// The prefix-56731 table is a constraint-free clone of the edition table, so
					// the whole original row can be copied in by column name. The row is added
					// first and its control and date columns are overwritten afterwards.
					row = this.changeDataSet.Tables[StringTable.di(56731) + p_idLayer.ToString()].NewRow();
					this.CopyRowValues(p_modifiedRow, row, DataRowVersion.Original);
					this.changeDataSet.Tables[StringTable.di(56731) + p_idLayer.ToString()].Rows.Add(row);
					// A negative p_controlOrderValue means that no explicit control value was
					// given, and p_editionOrder is used instead.
					if (p_controlOrderValue < 0)
					{
						row[StringTable.di(1838)] = p_editionOrder;
					}
					else
					{
						row[StringTable.di(1838)] = p_controlOrderValue;
					}
					// With pending changes the row is stamped with endTime; otherwise it gets
					// currentDate.
					if (hasPendingChanges)
					{
						row[StringTable.di(6906)] = this.endTime;
					}
					else
					{
						row[StringTable.di(6906)] = this.currentDate;
					}
				}
				else
				{
					// Builds a narrow row in the prefix-57015 table from three original values,
					// with the date column set to null.
					rowDel = this.changeDataSet.Tables[StringTable.di(57015) + p_idLayer.ToString()].NewRow();
					rowDel[StringTable.di(18109)] = p_modifiedRow[StringTable.di(18109), DataRowVersion.Original];
					rowDel[StringTable.di(6864)] = p_modifiedRow[StringTable.di(6864), DataRowVersion.Original];
					rowDel[StringTable.di(6927)] = p_modifiedRow[StringTable.di(6927), DataRowVersion.Original];
					rowDel[StringTable.di(6906)] = DBNull.Value;
					this.changeDataSet.Tables[StringTable.di(57015) + p_idLayer.ToString()].Rows.Add(rowDel);
					// AcceptChanges turns the just-added row Unchanged, making the copied values
					// its Original version. The assignments that follow then leave it Modified, so
					// saving it becomes an update keyed on those original values rather than an
					// insert.
					rowDel.AcceptChanges();

					if (p_controlOrderValue < 0)
					{
						rowDel[StringTable.di(6927)] = p_editionOrder;
					}
					else
					{
						rowDel[StringTable.di(6927)] = 0;
						rowDel[StringTable.di(6927)] = p_controlOrderValue;
					}
					if (hasPendingChanges)
					{
						rowDel[StringTable.di(6906)] = this.endTime;
					}
					else
					{
						rowDel[StringTable.di(6906)] = this.currentDate;
					}
				}

				// Both branches log the row under the StringTable.di(2198) entry, passing the
				// edited row twice and forwarding existsOperator.
				this.AppendChangeLog(StringTable.di(2198), p_editionOrder, p_idLayer, p_tableOperatorName, p_layerCounter, p_modifiedRow, p_modifiedRow, existsOperator);
				return;
			}

			// This is only reached when the record was edited on currentDate's day and there are
			// no pending changes.
			this.StageRowDeletion(p_modifiedRow, p_fieldOperatorControl, p_idLayer, p_editionOrder, p_tableOperatorName,
																					 p_layerCounter, p_deleted, p_controlOrderValue);
		}

		/// <summary>
		/// Registra la fila editada con sus valores originales para el control de concurrencia optimista.
		/// </summary>
		/// <param name="p_modifiedRow">Fila editada</param>
		/// <param name="p_fieldOperatorControl">Campo de la capa que controla el operador</param>
		/// <param name="p_idLayer">Capa a la que pertenece el elemento editado</param>
		/// <param name="p_editionOrder">Orden de edición</param>
		/// <param name="p_tableOperatorName">Nombre de la tabla de operadores de esta capa</param>
		/// <param name="p_layerCounter">Contador de capas</param>
		/// <param name="p_deleted">Ha sido eliminado</param>
		/// <param name="p_controlOrderValue">Valor para el campo de control de edición</param>
		private void StageRowDeletion(DataRow p_modifiedRow, string p_fieldOperatorControl, long p_idLayer, int p_editionOrder, string p_tableOperatorName, int p_layerCounter, bool p_deleted, int p_controlOrderValue)
		{
			// Repeats ApplyRowUpdate's operator test, so the same countModified and
			// IdExistsInLayer rules decide whether a row is staged.
			long operatorCurrent = Convert.ToInt64(p_modifiedRow[StringTable.di(1827), DataRowVersion.Original]);
			bool existsOperator = false;
			if (countModified)
			{
				existsOperator = !IdExistsInLayer(operatorCurrent, p_fieldOperatorControl);
			}
			// Rows are only staged when existsOperator is false. The change log is written either
			// way.
			if (!existsOperator)
			{
				// Optimistic concurrency
				DataRow rowDel = this.changeDataSet.Tables[StringTable.di(57028) + p_idLayer.ToString()].NewRow();
				rowDel[StringTable.di(18109)] = p_modifiedRow[StringTable.di(18109), DataRowVersion.Original];
				rowDel[StringTable.di(6864)] = p_modifiedRow[StringTable.di(6864), DataRowVersion.Original];
				rowDel[StringTable.di(6927)] = p_modifiedRow[StringTable.di(6927), DataRowVersion.Original];
				this.changeDataSet.Tables[StringTable.di(57028) + p_idLayer.ToString()].Rows.Add(rowDel);
				// AcceptChanges followed by Delete leaves the row in Deleted state, still counted
				// in Rows, with the three copied values as its Original version. A data adapter
				// turns such a row into a delete matched on those values, and ReconcileLayers
				// counts these rows per layer.
				rowDel.AcceptChanges();
				rowDel.Delete();
			}
			this.AppendChangeLog(StringTable.di(47632), p_editionOrder, p_idLayer, p_tableOperatorName, p_layerCounter, p_modifiedRow, p_modifiedRow, existsOperator);
		}

		/// <summary>
		/// Copia el contenido de una fila (DataRow) a otra de idéntica estructura (DataRow).
		/// </summary>
		private void CopyRowValues(DataRow p_modifiedRow, DataRow p_destinationRow, DataRowVersion editionVersion)
		{
			// Walks the source's columns and writes by name, so the destination must have a column
			// of every source name or the indexer throws. Reading editionVersion Original from an
			// Added row also throws.
			for (int i = 0; i < p_modifiedRow.Table.Columns.Count; i++)
			{
				string column = p_modifiedRow.Table.Columns[i].ColumnName;
				p_destinationRow[column] = p_modifiedRow[column, editionVersion];
			}
		}

		/// <summary>
		/// Añade todas las tablas que se encuentran relacionadas en la edición activa.
		/// </summary>
		/// <param name="p_dbg">Debug/Depuración</param>
		/// <param name="p_dataTable">Tabla de edición</param>
		/// <param name="p_idLayer">Capa</param>
		private void CreateLayerTables(string p_dbg, DataTable p_dataTable, long p_idLayer)
		{
			// Clone copies the schema, including keys, but no rows. Clearing the constraints lets
			// copies of original rows be added even when they repeat key values.
			DataTable dataTable = p_dataTable.Clone();
			dataTable.Constraints.Clear();
			// Every table name is a prefix plus the layer id, so each layer gets its own set.
			// Calling this twice for the same layer makes Tables.Add throw DuplicateNameException.
			dataTable.TableName = StringTable.di(56731) + p_idLayer.ToString();
			this.changeDataSet.Tables.Add(dataTable);
			dataTable = p_dataTable.Clone();
			dataTable.Constraints.Clear();
			dataTable.TableName = StringTable.di(56998) + p_idLayer.ToString();
			this.changeDataSet.Tables.Add(dataTable);
			// The two narrow tables are built by hand rather than cloned: the prefix-57015 table
			// has four columns and the prefix-57028 table has three. Both carry the layer id as
			// their Namespace.
			dataTable = new DataTable(StringTable.di(57015) + p_idLayer.ToString());
			dataTable.Columns.Add(StringTable.di(1827), System.Type.GetType(StringTable.di(5935)));
			dataTable.Columns.Add(StringTable.di(1702), System.Type.GetType(StringTable.di(5935)));
			dataTable.Columns.Add(StringTable.di(1838), System.Type.GetType(StringTable.di(6258)));
			dataTable.Columns.Add(StringTable.di(1806), System.Type.GetType(StringTable.di(7106)));
			dataTable.Namespace = p_idLayer.ToString();
			this.changeDataSet.Tables.Add(dataTable);
			dataTable = new DataTable(StringTable.di(57028) + p_idLayer.ToString());
			dataTable.Columns.Add(StringTable.di(1827), System.Type.GetType(StringTable.di(5935)));
			dataTable.Columns.Add(StringTable.di(1702), System.Type.GetType(StringTable.di(5935)));
			dataTable.Columns.Add(StringTable.di(1838), System.Type.GetType(StringTable.di(6258)));
			dataTable.Namespace = p_idLayer.ToString();
			this.changeDataSet.Tables.Add(dataTable);
		}

		/// <summary>
		/// Actualiza todas las tablas de la edición activa en la base de datos
		/// </summary>
		/// <param name="p_tsAndEditor"></param>
		/// <param name="p_listIdLayers"></param>
		/// <param name="p_controlOrderValue"></param>
		private void ReconcileLayers(ArrayList p_tsAndEditor, ArrayList p_listIdLayers, int p_controlOrderValue)
		{
			string idLayer, tableName;
			DataTable table;
			bool ok = true;
			var countChangesByLayer = new Hashtable();

			// The two tables created by CreateSchema are saved first, as layer 0 and with the
			// parallel flag on. A failure in either one stops the method before any layer table is
			// written.
			ok = SaveTable(changeDataSet.Tables[StringTable.di(1)], StringTable.di(1), 0, StringTable.di(49715), true);
			if (!ok)
			{
				hasErrors = true;
				return;
			}

			ok = SaveTable(changeDataSet.Tables[StringTable.di(34861)], StringTable.di(34861), 0, StringTable.di(49715), true);
			if (!ok)
			{
				hasErrors = true;
				return;
			}

			// First pass: the deletion table (prefix 57028) of every layer in p_listIdLayers is
			// saved, and its row count is stored under the layer id. The database name is a
			// catalog attribute of the layer plus the StringTable.di(31593) suffix.
			for (int i = 0; i < p_listIdLayers.Count; i++)
			{
				idLayer = p_listIdLayers[i].ToString();

				tableName = GetAttributeLayer(long.Parse(idLayer), StringTable.di(715), idLayer, StringTable.di(379)).ToString() + StringTable.di(31593);
				table = changeDataSet.Tables[StringTable.di(57028) + idLayer];
				countChangesByLayer.Add(idLayer, table.Rows.Count);
				ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(57045), false);
				if (!ok)
				{
					hasErrors = true;
					return;
				}
			}

			// Deletion tables of p_tsAndEditor layers are saved too, so all deletions go out
			// before any update or insert. Hashtable.Add throws if an id appears twice across the
			// two lists.
			for (int i = 0; i < p_tsAndEditor.Count; i++)
			{
				idLayer = p_tsAndEditor[i].ToString();

				tableName = GetAttributeLayer(long.Parse(idLayer), StringTable.di(715), idLayer, StringTable.di(379)).ToString() + StringTable.di(31593);
				table = changeDataSet.Tables[StringTable.di(57028) + idLayer];
				countChangesByLayer.Add(idLayer, table.Rows.Count);
				ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(57045), false);
				if (!ok)
				{
					hasErrors = true;
					return;
				}
			}

			for (int i = 0; i < p_tsAndEditor.Count; i++)
			{
				idLayer = p_tsAndEditor[i].ToString();

				tableName = GetAttributeLayer(long.Parse(idLayer), StringTable.di(715), idLayer, StringTable.di(379)).ToString() + StringTable.di(31593);
				// countChanges adds the layer's deletions to the rows of its 56998 and 57015
				// tables. If it is zero, the 56731 table is saved with the parallel flag on, which
				// can let SaveTable insert. For example, 0 deletions, 0 and 0 rows, and 3 copies
				// gives the flag true. A single deletion gives false, forcing UpdateTable.
				int countChanges = 0;
				if (countChangesByLayer.ContainsKey(idLayer))
				{
					countChanges += (int)countChangesByLayer[idLayer];
				}

				table = changeDataSet.Tables[StringTable.di(56998) + idLayer];
				countChanges += table.Rows.Count;
				// The rows are counted before saving. A non-empty table is detached from
				// changeDataSet by SaveTable, so it cannot be looked up by name afterwards.
				ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(57058), false);
				if (!ok)
				{
					hasErrors = true;
					return;
				}
				table = changeDataSet.Tables[StringTable.di(57015) + idLayer];
				countChanges += table.Rows.Count;
				ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(57071), false);
				if (!ok)
				{
					hasErrors = true;
					return;
				}

				table = changeDataSet.Tables[StringTable.di(56731) + idLayer];
				if (countChanges == 0)
				{
					ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(49715), true);
				}
				else
				{
					ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(49715), false);
				}

				if (!ok)
				{
					hasErrors = true;
					return;
				}
			}

			// Same per-layer sequence as the previous loop, run for p_listIdLayers after the
			// p_tsAndEditor layers, with countForemd in the role of countChanges.
			for (int i = 0; i < p_listIdLayers.Count; i++)
			{
				idLayer = p_listIdLayers[i].ToString();

				tableName = GetAttributeLayer(long.Parse(idLayer), StringTable.di(715), idLayer, StringTable.di(379)).ToString() + StringTable.di(31593);
				int countForemd = 0;
				if (countChangesByLayer.ContainsKey(idLayer))
				{
					countForemd += (int)countChangesByLayer[idLayer];
				}

				table = changeDataSet.Tables[StringTable.di(56998) + idLayer];
				countForemd += table.Rows.Count;
				ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(57058), false);
				if (!ok)
				{
					hasErrors = true;
					return;
				}
				table = changeDataSet.Tables[StringTable.di(57015) + idLayer];
				countForemd += table.Rows.Count;
				ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(57071), false);
				if (!ok)
				{
					hasErrors = true;
					return;
				}
				table = changeDataSet.Tables[StringTable.di(56731) + idLayer];
				if (countForemd == 0)
				{
					ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(49715), true);
				}
				else
				{
					ok = SaveTable(table, tableName, long.Parse(idLayer), StringTable.di(49715), false);
				}
				if (!ok)
				{
					hasErrors = true;
					return;
				}
			}
		}

		/// <summary>
		/// Obtiene si el registro del catálogo indicado tiene el indicador activo
		/// </summary>
		/// <param name="p_session_id">Identificador</param>
		/// <returns>bool</returns>
		private bool IsLayerActive(long p_session_id)
		{
			DataSet catalog = GetCatalog();

			// The id is concatenated into a DataTable.Select filter. With no matching row the
			// layer counts as inactive.
			DataRow[] rows = catalog.Tables[StringTable.di(2257)].Select(StringTable.di(5232) + p_session_id);
			if (rows.Length == 0)
			{
				return false;
			}
			// Only the first match is checked, and it is active when the field equals one string
			// exactly or when its upper-cased form equals another.
			if (rows[0][StringTable.di(22059)].ToString() == StringTable.di(14748) || rows[0][StringTable.di(22059)].ToString().ToUpper() == StringTable.di(14751))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Actualiza la tabla pasada como parámetro, ejecutando el adaptador de datos
		/// que corresponde al tipo de volcado. La tabla recibe como "TableName" el
		/// nombre pasado como parámetro.
		/// </summary>
		/// <param name="p_table">Tabla cuyos cambios serán volcados a la base de datos</param>
		/// <param name="p_tableName">Nombre de la tabla en la base de datos</param>
		/// <param name="p_layerIndex">Capa a la que pertenece la tabla</param>
		/// <param name="p_gdebug">Tipo de volcado</param>
		/// <param name="p_activeParallelProcess">Proceso paralelo activo</param>
		/// <returns></returns>
		private bool SaveTable(DataTable p_table, string p_tableName, long p_layerIndex, string p_gdebug, bool p_activeParallelProcess)
		{
			long idRowConflict = 0;
			try
			{
				string stringQuery = "";
				long rowCountBefore = p_table.Rows.Count;
				// An empty table succeeds at once and is neither detached nor renamed, so it stays
				// in its DataSet.
				if (rowCountBefore == 0)
				{
					return true;
				}
				// Several change tables of one layer are renamed to the same database name, which
				// a single DataSet would reject as a duplicate. Detaching the table first avoids
				// that, but it means the table leaves changeDataSet for good.
				if (p_table.DataSet != null)
				{
					p_table.DataSet.Tables.Remove(p_table);
				}
				p_table.TableName = p_tableName;
				rowCountBefore = p_table.Rows.Count;
				// The mode picks the query prefix: 49715 and 57058 share one, 57071 has its own,
				// and any other mode, such as 57045 for deletions, uses the last one.
				if (p_gdebug == StringTable.di(49715))
				{
					stringQuery = StringTable.di(46808) + p_tableName;
				}
				else if (p_gdebug == StringTable.di(57071))
				{
					stringQuery = StringTable.di(57080) + p_tableName;
				}
				else if (p_gdebug == StringTable.di(57058))
				{
					stringQuery = StringTable.di(46808) + p_tableName;
				}
				else
				{
					stringQuery = StringTable.di(57165) + p_tableName;
				}

				IDataAdapter queryToDataTable = CreateAdapter(stringQuery);
				// The StringTable.di(2207) column is removed before saving, so it never reaches
				// the adapter. ExecuteRowUpdates skips the same name.
				if (p_table.Columns[StringTable.di(2207)] != null)
				{
					p_table.Columns.Remove(StringTable.di(2207));
				}

				// forceUpdate turns the flag on, an active layer in the catalog turns it off, and
				// a positive layer turns it off while isClosed is set. IsLayerActive is only
				// queried when the flag is still true. For layer 0 the isClosed rule does not
				// apply.
				if (forceUpdate)
				{
					p_activeParallelProcess = true;
				}

				p_activeParallelProcess = p_activeParallelProcess && !IsLayerActive(p_layerIndex);

				if (p_layerIndex > 0 && isClosed)
				{
					p_activeParallelProcess = false;
				}

				// The insert path only runs for mode 49715 with the flag on, and its returned
				// count is not checked.
				if (p_gdebug == StringTable.di(49715) && p_activeParallelProcess)
				{
					int rowCountAfter = InsertTable(p_table, queryToDataTable);
				}
				else
				{
					int rowCountAfter = UpdateTable(p_table, queryToDataTable);
					// The count compared is every row in the table. For example, 4 rows and a
					// result of 3 records a conflict with code 1 and returns false. This branch
					// leaves hasErrors to the caller, and ReconcileLayers sets it.
					if (rowCountBefore != rowCountAfter)
					{
						this.conflictDetected = true;
						long order = 0;
						int editionOrder = 0;
						long idElement = this.FindPendingRow(p_table, ref order, ref editionOrder);
						string info = StringTable.di(19318);
						info += this.GetErrorDetail(order, idElement, editionOrder, p_tableName, p_layerIndex);
						DataRowCollection rows = this.errorTable.Rows;
						DataRow newRow = rows.Add(new object[] {
							p_layerIndex, 
							idElement, 
							1, 
							info
						});
						return false;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				// Every exception is logged. A DBConcurrencyException, which DataAdapter.Update
				// raises when a row's update or delete affects no record, is described like a
				// count mismatch. Any other exception is recorded with element -1, code 2 and its
				// message.
				DataDispatcher.ErrorLogin(ex);
				if (ex is System.Data.DBConcurrencyException)
				{ // Concurrencia optimista
					this.conflictDetected = true;
					long order = 0;
					int editionOrder = 0;
					idRowConflict = this.FindPendingRow(p_table, ref order, ref editionOrder);
					string da = StringTable.di(19318);
					da += this.GetErrorDetail(order, idRowConflict, editionOrder, p_tableName, p_layerIndex);
					DataRowCollection du = this.errorTable.Rows;
					DataRow dv = du.Add(new object[] {
						p_layerIndex, 
						idRowConflict, 
						1, 
						da
					});
				}
				else
				{
					DataRowCollection dw = this.errorTable.Rows;
					DataRow dx = dw.Add(new object[] {
						p_layerIndex, 
						-1, 
						2, 
						ex.Message
					});
				}
				hasErrors = true;
				return false;
			}
		}

		/// <summary>
		/// Devuelve la descripcion de edición de una capa
		/// </summary>
		/// <param name="p_nameView"></param>
		/// <param name="p_idEdition"></param>
		/// <returns></returns>
		internal string GetCatalogValue(string p_nameView, string p_idEdition)
		{
			// The suffix that ReconcileLayers appends to table names is stripped, so either form
			// of the view name works. The name goes into a quoted Select filter.
			string viewName = p_nameView.Replace(StringTable.di(31593), "");
			DataSet catalog = GetCatalog(false);
			DataRow[] rows = catalog.Tables[StringTable.di(195)].Select(StringTable.di(57226) + viewName + StringTable.di(2729));
			if (rows.Length == 0)
			{
				return "";
			}

			// A second lookup filters by the found layer id and p_idEdition. If either lookup
			// finds nothing, the method returns an empty string.
			string idLayer = rows[0][StringTable.di(715)].ToString();
			rows = catalog.Tables[StringTable.di(477)].Select(StringTable.di(5232) + idLayer + StringTable.di(57255) + p_idEdition + StringTable.di(2729));
			if (rows.Length == 0)
			{
				return "";
			}
			return rows[0][StringTable.di(5265)].ToString();
		}

		/// <summary>
		/// Obtiene el valor numérico de la consulta de control para la capa y el orden de edición indicados.
		/// </summary>
		/// <param name="p_idSession">Edición</param>
		/// <param name="p_idLayer">Capa</param>
		/// <param name="p_controlOrderValue">Valor para el campo de control de edición</param>
		/// <param name="p_tableName">Nombre de la tabla</param>
		/// <returns></returns>
		private int GetRecordCount(long p_idSession, long p_idLayer, int p_controlOrderValue, string p_tableName)
		{
			// The same suffix is stripped before the catalog lookup. Without a catalog row the
			// count is 0.
			p_tableName = p_tableName.Replace(StringTable.di(31593), "");
			DataSet catalog = GetCatalog();
			DataRow[] dt = catalog.Tables[StringTable.di(2257)].Select(StringTable.di(57226) + p_tableName + StringTable.di(2729));
			if (dt.Length == 0)
			{
				return 0;
			}
			// The overlap section value read here is the same catalog field that GetErrorDetail
			// passes to BuildErrorMessage.
			int id_solape = Convert.ToInt32(dt[0][StringTable.di(785)]);
			string query = "";
			DataTable tableAux;
			IDataAdapter dataAdapter;

			query = StringTable.di(57296) + p_idLayer.ToString() + StringTable.di(57389) + p_idSession.ToString() + StringTable.di(57412) +
									id_solape + StringTable.di(57441) + p_controlOrderValue.ToString();

			tableAux = new DataTable();
			dataAdapter = CreateAdapter(query);
			FillTable(dataAdapter, tableAux);
			// When the first query returns no rows, a second query with the same four values is
			// tried. An empty or null first cell in the result gives 0.
			if (tableAux.Rows.Count == 0)
			{
				query = StringTable.di(57472) + p_idLayer.ToString() + StringTable.di(57389) + p_idSession.ToString() + StringTable.di(57412) +
										id_solape + StringTable.di(57441) + p_controlOrderValue.ToString();

				tableAux = new DataTable();
				dataAdapter = CreateAdapter(query);
				FillTable(dataAdapter, tableAux);
			}
			if (tableAux.Rows.Count == 0 || tableAux.Rows[0][0] == DBNull.Value)
			{
				return 0;
			}
			return Convert.ToInt32(tableAux.Rows[0][0]);
		}

		/// <summary>
		/// Compone el texto que describe la edición que ha provocado el conflicto
		/// </summary>
		/// <param name="p_order">Orden del registro</param>
		/// <param name="p_idElement">Elemento en conflicto</param>
		/// <param name="p_editionOrder">Orden de edición</param>
		/// <param name="p_tableName">Nombre de la tabla</param>
		/// <param name="p_layerIndex">Capa</param>
		/// <param name="p_overlapSection">Sección de solape</param>
		/// <param name="p_extendError">Texto resultante</param>
		private void BuildErrorMessage(long p_order, long p_idElement, int p_editionOrder, string p_tableName, long p_layerIndex, int p_overlapSection, ref string p_extendError)
		{
			// The output is cleared first, so an empty string tells the caller that no description
			// was found.
			p_extendError = "";
			string query;
			DataTable tableEditions;
			IDataAdapter dataAdapter;

			query = StringTable.di(57575) + p_editionOrder.ToString() + StringTable.di(57700) + lastKnownVersion + StringTable.di(57412) +
									p_overlapSection.ToString() + StringTable.di(57731) + p_idElement.ToString() + StringTable.di(45462);
			tableEditions = new DataTable();
			dataAdapter = CreateAdapter(query);
			FillTable(dataAdapter, tableEditions);
			if (tableEditions.Rows.Count > 0)
			{
				// Two text columns are added and filled for each edition row from a lookup keyed
				// by that row's StringTable.di(57873) value. A row with no match gets empty
				// strings.
				tableEditions.Columns.Add(StringTable.di(18150), System.Type.GetType(StringTable.di(5321)));
				tableEditions.Columns.Add(StringTable.di(18212), System.Type.GetType(StringTable.di(5321)));
				for (int i = 0; i < tableEditions.Rows.Count; i++)
				{
					query = StringTable.di(57756) + tableEditions.Rows[i][StringTable.di(57873)].ToString();
					DataTable tableUser = new DataTable();
					IDataAdapter userAdapter = CreateAdapter(query);
					FillTable(userAdapter, tableUser);
					if (tableUser.Rows.Count > 0)
					{
						tableEditions.Rows[i][StringTable.di(18150)] = tableUser.Rows[0][StringTable.di(18150)];
						tableEditions.Rows[i][StringTable.di(18212)] = tableUser.Rows[0][StringTable.di(18212)];
					}
					else
					{
						tableEditions.Rows[i][StringTable.di(18150)] = "";
						tableEditions.Rows[i][StringTable.di(18212)] = "";
					}
				}

				// When the layer has exclusion rules, the first row whose upper-cased
				// StringTable.di(18212) value contains none of the rule strings is chosen. With
				// rules ["X"] and values "AX" and "B", row 1 is picked. Without rules, row 0 is
				// used.
				int selectedRow = 0;
				bool accepted = true;
				if (exclusionRules.ContainsKey(p_layerIndex.ToString()))
				{
					ArrayList rules = (ArrayList)exclusionRules[p_layerIndex.ToString()];
					if (rules.Count > 0)
					{
						for (int i = 0; i < tableEditions.Rows.Count; i++)
						{
							string value = tableEditions.Rows[i][StringTable.di(18212)].ToString().ToUpper();
							accepted = true;
							for (int j = 0; j < rules.Count; j++)
							{
								if (value.IndexOf(rules[j].ToString().ToUpper()) >= 0)
								{
									accepted = false;
									break;
								}
							}
							if (accepted)
							{
								selectedRow = i;
								break;
							}
						}
					}
				}
				// accepted can only end false when every row matched a rule, and then the first
				// row is used after all.
				if (!accepted)
				{
					selectedRow = 0;
				}

				p_extendError = StringTable.di(57892) + tableEditions.Rows[selectedRow][StringTable.di(57913)].ToString() +
								StringTable.di(57928) + tableEditions.Rows[selectedRow][StringTable.di(57947)].ToString() +
								StringTable.di(57962) + tableEditions.Rows[selectedRow][StringTable.di(18150)].ToString() +
								StringTable.di(57975) + tableEditions.Rows[selectedRow][StringTable.di(18212)].ToString() +
								StringTable.di(2167);
			}

			// With no edition rows, the record is read by p_order from p_tableName and its detail
			// is read by its StringTable.di(6927) value. The message takes the same shape, built
			// from other column names. If either query is empty, the result stays an empty string.
			if (p_extendError == "")
			{
				query = StringTable.di(58004) + p_tableName + StringTable.di(52914) + p_order.ToString();
				DataTable tableRecord = new DataTable();
				IDataAdapter recordAdapter = CreateAdapter(query);
				FillTable(recordAdapter, tableRecord);
				if (tableRecord.Rows.Count > 0)
				{
					query = StringTable.di(58051) + tableRecord.Rows[0][StringTable.di(6927)];
					DataTable tableDetail = new DataTable();
					IDataAdapter detailAdapter = CreateAdapter(query);
					FillTable(detailAdapter, tableDetail);
					if (tableDetail.Rows.Count > 0)
					{
						p_extendError = StringTable.di(57892) + tableDetail.Rows[0][StringTable.di(18135)].ToString() +
										StringTable.di(57928) + tableDetail.Rows[0][StringTable.di(18120)].ToString() +
										StringTable.di(57962) + tableDetail.Rows[0][StringTable.di(18150)].ToString() +
										StringTable.di(57975) + tableDetail.Rows[0][StringTable.di(18212)].ToString() +
										StringTable.di(2167);
					}
				}
			}
		}

		/// <summary>
		/// Obtiene el texto de detalle de un conflicto de edición
		/// </summary>
		private string GetErrorDetail(long p_order, long p_idElement, int p_editionOrder, string p_tableName, long p_layerIndex)
		{
			// The layer must have a catalog row, because rows[0] is read without a check and
			// throws IndexOutOfRangeException when none matches.
			conflictDetected = true;
			DataSet catalog = GetCatalog();
			DataRow[] rows = catalog.Tables[StringTable.di(2257)].Select(StringTable.di(5232) + p_layerIndex.ToString());
			int overlapSection = Convert.ToInt32(rows[0][StringTable.di(785)]);
			string detail = "";
			this.BuildErrorMessage(p_order, p_idElement, p_editionOrder, p_tableName, p_layerIndex, overlapSection, ref detail);
			return detail;
		}

		/// <summary>
		/// Busca la primera fila modificada o borrada que ya no existe en la base de datos
		/// </summary>
		/// <param name="p_table">Tabla de cambios</param>
		/// <param name="p_order">Orden del registro encontrado</param>
		/// <param name="p_editionOrder">Orden de edición del registro encontrado</param>
		/// <returns>Elemento del registro encontrado, o 0</returns>
		private long FindPendingRow(DataTable p_table, ref long p_order, ref int p_editionOrder)
		{
			DataRow row = null;
			long order = 0;
			long idElement = 0;
			int editionOrder = 0;
			string query = "";
			string queryBase = "";
			int count = 0;
			// The count query for each row is this base text plus the row's order and edition
			// order.
			queryBase = StringTable.di(52871) + p_table.TableName + StringTable.di(52914);
			for (int i = 0; i < p_table.Rows.Count; i++)
			{
				row = p_table.Rows[i];
				// Added and Unchanged rows are skipped. Only Modified and Deleted rows are
				// checked, and both expose an Original version.
				if (row.RowState != DataRowState.Modified && row.RowState != DataRowState.Deleted)
				{
					continue;
				}
				order = Convert.ToInt64(row[StringTable.di(18109), DataRowVersion.Original]);
				editionOrder = Convert.ToInt32(row[StringTable.di(6927), DataRowVersion.Original]);
				query = queryBase + order.ToString() + StringTable.di(52941) + editionOrder.ToString();
				count = this.ExecuteScalarInt(query);
				// The first row whose original order and edition order no longer match any stored
				// record is the conflict. Its element id and both orders are returned.
				if (count < 1)
				{
					idElement = Convert.ToInt64(row[StringTable.di(6864), DataRowVersion.Original]);
					p_order = order;
					p_editionOrder = editionOrder;
					return idElement;
				}
			}
			// When no row qualifies, everything comes back as 0, and callers still record the
			// error with element 0.
			p_order = 0;
			p_editionOrder = 0;
			return 0;
		}

		/// <summary>
		/// Ejecuta una actualización por cada fila de la tabla, comprobando que cada una afecta a algún registro
		/// </summary>
		/// <param name="p_table">Tabla de cambios</param>
		/// <param name="p_tableName">Nombre de la tabla en la base de datos</param>
		/// <param name="p_layerIndex">Capa</param>
		/// <param name="p_controlOrderValue">Valor para el campo de control de edición</param>
		/// <returns></returns>
		private bool ExecuteRowUpdates(DataTable p_table, string p_tableName, long p_layerIndex, int p_controlOrderValue)
		{
			string query = "";
			long idElement = 0;
			long order = 0;
			int editionOrder = 0;
			DataRow row;
			IDbCommand command;
			DataColumn column;
			int affected;
			string info;

			for (int x = 0; x < p_table.Rows.Count; x++)
			{
				row = p_table.Rows[x];
				query = StringTable.di(58134) + p_tableName + StringTable.di(58149);
				command = CreateCommand();
				// The Current version is read here, so a Deleted row throws. The Original version
				// is read next, so an Added row throws. Only Modified or Unchanged rows can be
				// passed.
				idElement = long.Parse(row[StringTable.di(1702), DataRowVersion.Current].ToString());
				order = long.Parse(row[StringTable.di(18109), DataRowVersion.Original].ToString());
				for (int i = 0; i < row.Table.Columns.Count; i++)
				{
					column = row.Table.Columns[i];
					string columnName = column.ColumnName.ToUpper();
					// Four columns are left out of the assignments. Names are compared in upper
					// case.
					if (columnName == StringTable.di(2207) || columnName == StringTable.di(1827) ||
						columnName == StringTable.di(1702) || columnName == StringTable.di(1777))
					{
						continue;
					}
					query = query + column.ColumnName + StringTable.di(21868) + GetCurrentTimestamp() + column.ColumnName + StringTable.di(2330);
					// Unless IsLinkedKey holds for the layer, the StringTable.di(1838) column gets
					// p_controlOrderValue instead of the row's value.
					if (columnName == StringTable.di(1838) && !IsLinkedKey(p_layerIndex))
					{
						AddCommandParameter(command, column.DataType.ToString(), column.ColumnName, p_controlOrderValue);
					}
					else
					{
						AddCommandParameter(command, column.DataType.ToString(), column.ColumnName, row[i, DataRowVersion.Current]);
					}
				}
				editionOrder = Convert.ToInt32(row[StringTable.di(6927), DataRowVersion.Original]);
				// The final character of the assignment list is dropped before the conditions are
				// appended. The conditions match the row's original order and edition order.
				query = query.Substring(0, query.Length - 1);
				query = query + StringTable.di(58160) + order.ToString();
				query = query + StringTable.di(58191) + editionOrder.ToString();
				command.CommandText = query;
				try
				{
					try
					{
						affected = command.ExecuteNonQuery();
						// While DataDispatcher.EnPruebas is set, each statement is followed by a
						// one-second pause.
						if (DataDispatcher.EnPruebas)
						{
							Thread.Sleep(1000);
						}
						// No affected record means the stored row no longer has those original
						// values. The method records a code 1 conflict and stops, and the
						// statements for earlier rows have already run.
						if (affected < 1)
						{
							conflictDetected = true;
							hasErrors = true;
							info = StringTable.di(19318);
							info += this.GetErrorDetail(order, idElement, editionOrder, p_tableName, p_layerIndex);
							DataRowCollection rows = errorTable.Rows;
							rows.Add(new object[] {
								p_layerIndex, 
								idElement, 
								1, 
								info
							});
							return false;
						}
					}
					catch (Exception ex)
					{
						// The failure is recorded with code 2 and then rethrown, so the caller
						// still receives the exception. The finally block disposes of each row's
						// command.
						DataDispatcher.ErrorLogin(ex);
						hasErrors = true;
						DataRowCollection rows = errorTable.Rows;
						rows.Add(new object[] {
							p_layerIndex, 
							idElement, 
							2, 
							ex.Message
						});
						throw;
					}
				}
				finally
				{
					if (command != null)
					{
						command.Dispose();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Añade al conjunto de datos las tablas de tipos y de mensajes
		/// </summary>
		/// <param name="p_ds">DataSet de la edición</param>
		private void CreateSchema(DataSet p_ds)
		{
			// ReconcileLayers saves tables under these two names first. Adding them twice to the
			// same DataSet throws DuplicateNameException.
			DataTable tableTypes = new DataTable(StringTable.di(1));
			DataTable tableMessages = new DataTable(StringTable.di(34861));

			tableTypes.Columns.Add(StringTable.di(34488), System.Type.GetType(StringTable.di(6258)));
			tableTypes.Columns.Add(StringTable.di(2170), System.Type.GetType(StringTable.di(5321)));
			tableTypes.Columns.Add(StringTable.di(8668), System.Type.GetType(StringTable.di(6123)));
			tableTypes.Columns.Add(StringTable.di(14833), System.Type.GetType(StringTable.di(5935)));
			tableTypes.Columns.Add(StringTable.di(2891), System.Type.GetType(StringTable.di(6123)));
			tableTypes.Columns.Add(StringTable.di(2910), System.Type.GetType(StringTable.di(6123)));
			tableTypes.Columns.Add(StringTable.di(34507), System.Type.GetType(StringTable.di(7137)));
			tableTypes.Columns.Add(StringTable.di(34518), System.Type.GetType(StringTable.di(7056)));
			tableTypes.Columns.Add(StringTable.di(34535), System.Type.GetType(StringTable.di(5321)));
			tableTypes.Columns.Add(StringTable.di(34550), System.Type.GetType(StringTable.di(7106)));
			tableTypes.Columns.Add(StringTable.di(34565), System.Type.GetType(StringTable.di(5935)));

			p_ds.Tables.Add(tableTypes);

			tableMessages.Columns.Add(StringTable.di(34878), System.Type.GetType(StringTable.di(6258)));
			tableMessages.Columns.Add(StringTable.di(34897), System.Type.GetType(StringTable.di(6123)));
			tableMessages.Columns.Add(StringTable.di(34914), System.Type.GetType(StringTable.di(5935)));
			tableMessages.Columns.Add(StringTable.di(34925), System.Type.GetType(StringTable.di(6258)));
			tableMessages.Columns.Add(StringTable.di(34954), System.Type.GetType(StringTable.di(6258)));
			p_ds.Tables.Add(tableMessages);
		}

		#endregion
	}
}
