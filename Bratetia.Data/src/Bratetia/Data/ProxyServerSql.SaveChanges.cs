/*
 * Saves a list of DataTables to the SQL store inside one transaction, where each table's TableName
 * is a numeric layer id. SaveChanges validates the tables and loads column rules, and assigns new
 * ids. It then copies the added, modified and deleted rows of each layer into a change DataSet,
 * either as fresh history rows or as updates, and hands that DataSet to ReconcileLayers. The work
 * commits only when no error was flagged and the error table stayed empty; otherwise it rolls back
 * and may retry once. The helpers share instance state that SaveChanges sets first, such as
 * changeDataSet, errorTable, currentDate, endTime and the import flags. LoadKeyRules must run
 * before NullifyExcludedColumns and IsLinkedKey, and CreateLayerTables before any row helper for
 * that layer.
 */
namespace Bratetia.Data
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows.Forms;

    public abstract partial class ProxyServerSql : ProxyServer, ICacheManager
    {
        /// <summary>
        /// Each entry in tables must be a DataTable whose TableName parses as a long, or long.Parse
        /// throws and the catch block turns the failure into an error row. result is the log
        /// DataSet, and errors reach the caller through its error table. saveDate is replaced by
        /// the server date before use. isRetry is true only on the single recursive call this
        /// method makes after a conflict.
        /// </summary>
        private void SaveChanges(ArrayList tables, DateTime saveDate, ref DataSet result, bool masiveImport, bool upload, bool ignoreCache, bool isRetry, bool includeDeleted)
        {
            int index;
            int rowIndex;
            long errorOid;
            int layerCode = 0;
            // Stays -1 until GetRelationId runs, so the finally block can see -1 if an exception
            // happens earlier.
            int transactionId = -1;
            string userName = "";
            DataTable table;
            DataRow row = null;
            ArrayList plainLayers = new ArrayList();
            ArrayList relatedLayers = new ArrayList();
            // Starts true so that, if an exception occurs before CheckUserFlag runs, the finally
            // block does not call ExecuteTransactionSql.
            bool userFlag = true;
            // AssignNewIds fills this map. The finally block reads it to rewrite error rows that
            // refer to ids replaced during the save.
            Hashtable newOids = new Hashtable();
            try
            {
                bool breakTemporality;
                Hashtable modifiedOids;
                Hashtable deletedOids;
                long layerId;
                string historyTable;
                bool useRowVersion;
                // On the retry pass, the tables go through ResolveSmallChanges before any other
                // check runs.
                if (isRetry)
                {
                    this.ResolveSmallChanges(tables, false);
                }
                // countModified is also read later by QueueModifiedRow to decide whether it must
                // ask if a row is already stored. When it is set, a massive import or upload is
                // refused outright.
                this.countModified = this.HasAnyRow();
                if (this.countModified && (masiveImport || upload))
                {
                    throw new Exception(Internal.StringTable.di(54828));
                }
                this.conflictDetected = false;
                // A null or empty list returns before any instance state is set. Only
                // conflictDetected has been reset at this point.
                if ((tables == null) || (tables.Count == 0))
                {
                    return;
                }
                this.MasiveImport = masiveImport;
                this.Upload = upload;
                // The error table is taken from the caller's result set, so every row added to
                // errorTable below lands in result.
                this.logDataSet = result;
                this.hasErrors = false;
                this.ignoreCache = ignoreCache;
                this.includeDeleted = includeDeleted;
                this.errorTable = this.logDataSet.Tables[Internal.StringTable.di(17584)];
                // Any existing error row stops the save before anything is written. The retry path
                // clears this table before it recurses, so that the retry is not stopped here.
                if (this.errorTable.Rows.Count > 0)
                {
                    return;
                }
                this.ValidateStoredFlags(tables);
                this.hasPendingWrites = false;
                // The version stamp comes from the first table's layer, so tables[0] must name a
                // valid layer.
                this.lastVersionStamp = this.GetLayerId(long.Parse(((DataTable) tables[0]).TableName));
                // The server date overrides the caller's value. The retry call receives this
                // server date.
                saveDate = this.GetServerDate();
                if (upload)
                {
                    this.ValidateTables(tables);
                }
                this.CheckVersionCompatibility();
                if (this.saveMonitor == null)
                {
                    this.ClearState();
                }
                // These two catalog tables do not count as data. If every table is one of them,
                // the conflict checks below are skipped.
                long catalogTableId = this.GetCatalogEntryId(Internal.StringTable.di(18985));
                long keyTableId = this.GetCatalogEntryId(Internal.StringTable.di(17803));
                bool hasDataTables = false;
                index = 0;
                while (index < tables.Count)
                {
                    table = (DataTable) tables[index];
                    if (this.MasiveImport)
                    {
                        // In massive import, each table gets an upload structure added to the log
                        // set before anything else happens.
                        UtilidadesBD.AddEstructuraUpload(ref this.logDataSet, Convert.ToInt64(table.TableName));
                    }
                    if ((table.TableName != catalogTableId.ToString()) && (table.TableName != keyTableId.ToString()))
                    {
                        hasDataTables = true;
                    }
                    index++;
                }
                if (this.MasiveImport)
                {
                    this.DetectSmallChanges(tables);
                }
                if (hasDataTables)
                {
                    this.CheckPendingChanges();
                    // When a conflict check fails, the method returns before any transaction is
                    // opened, and nothing is committed or rolled back.
                    if (!this.CheckProxyConflicts(tables, this.errorTable))
                    {
                        return;
                    }
                }
                if (this.isCache)
                {
                    // The added row stays in errorTable. The check made before commit looks at
                    // errorTable, so this save ends in the rollback branch.
                    DataRow cacheRow = this.errorTable.Rows.Add(new object[] { -1, -1, 2, Internal.StringTable.di(55000) });
                }
                this.ValidateDefaultQuery();
                long priorityLayerId = this.GetCatalogEntryId(Internal.StringTable.di(19000));
                // In massive import, if CheckRecordExists finds the priority layer's record
                // already in the database, the whole save returns without adding an error row.
                if (this.MasiveImport && (priorityLayerId > 0L))
                {
                    if (this.CheckRecordExists(priorityLayerId, tables))
                    {
                        return;
                    }
                }
                // The rules are loaded at most once per instance. NullifyExcludedColumns and
                // IsLinkedKey both read the tables it builds.
                this.LoadKeyRules();
                string transactionKey = this.GetTransactionKey(tables);
                // Every table gets the column rules applied before any row is copied, so the
                // copies below already hold nulled or reverted values.
                index = 0;
                while (index < tables.Count)
                {
                    table = (DataTable) tables[index];
                    this.NullifyExcludedColumns(table, transactionKey);
                    index++;
                }
                // AppendAddedRow reads currentDate and endTime when it stamps start dates, and
                // RouteModifiedRow compares against currentDate.
                this.currentDate = saveDate;
                this.endTime = DateTime.Now;
                userFlag = this.CheckUserFlag();
                this.fetchLimit = this.GetPendingCount();
                this.forceUpdate = this.IsLockedByUser();
                this.isClosed = this.HasRows();
                this.VerifyLockedTables(tables);
                this.RunPreSaveHook(tables);
                this.AlignFeatureIds(tables);
                // The last argument is true for both massive import and upload, so AssignNewIds
                // treats those two modes alike.
                this.AssignNewIds(tables, newOids, this.MasiveImport || upload);
                this.RefreshLockState();
                // When userFlag is false, the audit record and the relation id are taken before
                // OpenTransaction, and the finally block later runs ExecuteTransactionSql. When it
                // is true, the transaction opens first.
                if (!userFlag)
                {
                    this.CountPendingRows(tables);
                    transactionId = Convert.ToInt32(this.GetRelationId(1, Internal.StringTable.di(1838), -1L));
                    this.WriteAuditRecord(transactionId);
                    this.OpenTransaction();
                }
                else
                {
                    this.OpenTransaction();
                    this.CountPendingRows(tables);
                    transactionId = Convert.ToInt32(this.GetRelationId(1, Internal.StringTable.di(1838), -1L));
                }
                this.lastKnownVersion = transactionId;
                // The transaction log table is optional. The row is added only when the log set
                // contains that table.
                if (this.logDataSet.Tables[Internal.StringTable.di(17693)] != null)
                {
                    DataRow transactionRow = this.logDataSet.Tables[Internal.StringTable.di(17693)].Rows.Add(new object[] { this.lastVersionStamp, Internal.StringTable.di(10212), transactionId.ToString() });
                }
                userName = this.CurrentUserName();
                // The priority layer is saved in its own pass, using its own change DataSet and
                // its own ReconcileLayers call, before the other layers. Only its added rows are
                // handled, and they always go through AppendAddedRowIfSupported.
                if (priorityLayerId > 0L)
                {
                    this.changeDataSet = new DataSet();
                    this.CreateSchema(this.changeDataSet);
                    index = 0;
                    while (index < tables.Count)
                    {
                        table = (DataTable) tables[index];
                        if (table.Rows.Count != 0)
                        {
                            if (table.TableName == priorityLayerId.ToString())
                            {
                                layerId = long.Parse(table.TableName);
                                breakTemporality = this.IsLayerVisible(layerId);
                                historyTable = this.GetAttributeLayer(layerId, Internal.StringTable.di(715), layerId, Internal.StringTable.di(379)).ToString() + Internal.StringTable.di(31593);
                                // The layer's change tables must exist before the row helpers look
                                // them up by prefix plus layer id.
                                this.CreateLayerTables(historyTable, table, layerId);
                                int plainPosition = plainLayers.Add(layerId);
                                breakTemporality = false;
                                layerCode = int.Parse(this.GetAttributeLayer(layerId, Internal.StringTable.di(715), layerId, Internal.StringTable.di(785)).ToString());
                                rowIndex = 0;
                                while (rowIndex < table.Rows.Count)
                                {
                                    row = table.Rows[rowIndex];
                                    if (table.Rows[rowIndex].RowState == DataRowState.Added)
                                    {
                                        this.AppendAddedRowIfSupported(row, historyTable, layerId, transactionId, userName, layerCode, -1);
                                    }
                                    rowIndex++;
                                }
                            }
                        }
                        index++;
                    }
                    this.ReconcileLayers(plainLayers, relatedLayers, transactionId);
                }
                // Fresh lists and a fresh change set keep the priority layer's rows out of the
                // second ReconcileLayers call.
                plainLayers = new ArrayList();
                relatedLayers = new ArrayList();
                this.changeDataSet = new DataSet();
                this.CreateSchema(this.changeDataSet);
                // These maps are cleared for each table, so an id may repeat across layers. If an
                // id appears twice as modified, or twice as deleted, within one layer, the method
                // throws and the whole save is rolled back.
                modifiedOids = new Hashtable();
                deletedOids = new Hashtable();
                long rowOid = 0L;
                int originalVersion = -1;
                index = 0;
                while (index < tables.Count)
                {
                    table = (DataTable) tables[index];
                    if (table.Rows.Count != 0)
                    {
                        // The priority layer was already handled in the first pass, so it is
                        // skipped here.
                        if ((priorityLayerId > 0L) && (table.TableName == priorityLayerId.ToString()))
                        {
                            index++;
                            continue;
                        }
                        layerId = long.Parse(table.TableName);
                        breakTemporality = this.IsLayerVisible(layerId);
                        historyTable = this.GetAttributeLayer(layerId, Internal.StringTable.di(715), layerId, Internal.StringTable.di(379)).ToString() + Internal.StringTable.di(31593);
                        // With ignoreCache set, versions are never read. Otherwise IsLinkedKey
                        // decides, and a true result makes the original version column mandatory
                        // on modified and deleted rows.
                        useRowVersion = this.ignoreCache ? false : this.IsLinkedKey(layerId);
                        this.CreateLayerTables(historyTable, table, layerId);
                        // Layers that LayerExists reports, or that HasChildRelation finds, go to
                        // relatedLayers. All others go to plainLayers, and ReconcileLayers
                        // receives both lists.
                        bool isRelated = (this.LayerExists(layerId) || this.HasChildRelation(table)) ? true : false;
                        if (isRelated)
                        {
                            relatedLayers.Add(layerId);
                        }
                        else
                        {
                            int plainPosition = plainLayers.Add(layerId);
                        }
                        // Massive import never breaks history, whatever IsLayerVisible returned.
                        breakTemporality = breakTemporality && !this.MasiveImport;
                        layerCode = int.Parse(this.GetAttributeLayer(layerId, Internal.StringTable.di(715), layerId, Internal.StringTable.di(785)).ToString());
                        modifiedOids.Clear();
                        deletedOids.Clear();
                        rowIndex = 0;
                        while (rowIndex < table.Rows.Count)
                        {
                            row = table.Rows[rowIndex];
                            // The save monitor is asked only while the flag is still true. Once it
                            // answers false, the flag stays false for every later row of this
                            // table. For example, if row 3 gets false, rows 4 onward are treated
                            // as non-breaking without asking again.
                            if (breakTemporality && (this.saveMonitor != null))
                            {
                                breakTemporality = this.saveMonitor.BreakTemporality(layerId, table.Rows[rowIndex]);
                            }
                            // Breaking rows use AppendAddedRow, which always writes the start and
                            // end columns. The other path writes them only when the columns exist
                            // and the save is neither an import nor an upload.
                            if (table.Rows[rowIndex].RowState == DataRowState.Added)
                            {
                                if (breakTemporality)
                                {
                                    this.AppendAddedRow(row, historyTable, layerId, transactionId, userName, layerCode, -1);
                                }
                                else
                                {
                                    this.AppendAddedRowIfSupported(row, historyTable, layerId, transactionId, userName, layerCode, -1);
                                }
                            }
                            else if (table.Rows[rowIndex].RowState == DataRowState.Modified)
                            {
                                if (useRowVersion)
                                {
                                    originalVersion = Convert.ToInt32(row[Internal.StringTable.di(6927), DataRowVersion.Original]);
                                }
                                else
                                {
                                    originalVersion = -1;
                                }
                                // The id is read from the Original version, so a row whose id
                                // column was edited is still keyed by its stored id.
                                rowOid = Convert.ToInt64(table.Rows[rowIndex][Internal.StringTable.di(18109), DataRowVersion.Original]);
                                if (modifiedOids.ContainsKey(rowOid))
                                {
                                    throw new Exception(Internal.StringTable.di(55037) + table.TableName + Internal.StringTable.di(55162) + rowOid.ToString());
                                }
                                modifiedOids.Add(rowOid, null);
                                // An original end date turns history off for this row only.
                                bool rowBreakTemporality = breakTemporality;
                                if (table.Columns[Internal.StringTable.di(1806)] != null)
                                {
                                    if (table.Rows[rowIndex][Internal.StringTable.di(1806), DataRowVersion.Original] != DBNull.Value)
                                    {
                                        rowBreakTemporality = false;
                                    }
                                }
                                // RouteModifiedRow can still fall back to QueueModifiedRow, or it
                                // can record an error row instead of saving.
                                if (rowBreakTemporality)
                                {
                                    this.RouteModifiedRow(row, historyTable, layerId, transactionId, userName, layerCode, isRetry, originalVersion);
                                }
                                else
                                {
                                    this.QueueModifiedRow(row, historyTable, layerId, transactionId, userName, layerCode, isRetry, originalVersion);
                                }
                            }
                            else if (table.Rows[rowIndex].RowState == DataRowState.Deleted)
                            {
                                if (useRowVersion)
                                {
                                    originalVersion = Convert.ToInt32(row[Internal.StringTable.di(6927), DataRowVersion.Original]);
                                }
                                else
                                {
                                    originalVersion = -1;
                                }
                                rowOid = Convert.ToInt64(table.Rows[rowIndex][Internal.StringTable.di(18109), DataRowVersion.Original]);
                                if (deletedOids.ContainsKey(rowOid))
                                {
                                    throw new Exception(Internal.StringTable.di(55173) + table.TableName + Internal.StringTable.di(55162) + rowOid.ToString());
                                }
                                deletedOids.Add(rowOid, null);
                                // Deleted rows never pass an override transaction; -1 makes the
                                // helpers use transactionId.
                                if (breakTemporality)
                                {
                                    this.ApplyRowUpdate(row, historyTable, layerId, transactionId, userName, layerCode, isRetry, -1);
                                }
                                else
                                {
                                    this.StageRowDeletion(row, historyTable, layerId, transactionId, userName, layerCode, isRetry, -1);
                                }
                            }
                            rowIndex++;
                        }
                    }
                    index++;
                }
                // The whole change set for the non-priority layers goes to dnIxManager before
                // those layers are reconciled.
                this.dnIxManager.UpdateDMod(this.changeDataSet);
                this.ReconcileLayers(plainLayers, relatedLayers, transactionId);
                // Index rows are saved only for uploads, one call per table, after all layers have
                // been reconciled.
                if (this.Upload)
                {
                    index = 0;
                    while (index < tables.Count)
                    {
                        table = (DataTable) tables[index];
                        this.SaveIndexRows(transactionId, table);
                        index++;
                    }
                }
                // Either flag causes a rollback. If a conflict was detected on the first pass, the
                // error table is cleared, because otherwise the entry check would return at once,
                // and the save is run again with isRetry true. The retry therefore happens at most
                // once.
                if (this.hasErrors || (this.errorTable.Rows.Count > 0))
                {
                    this.RollbackTransaction();
                    if (this.conflictDetected && !isRetry)
                    {
                        this.errorTable.Clear();
                        this.SaveChanges(tables, saveDate, ref result, masiveImport, upload, ignoreCache, true, includeDeleted);
                    }
                }
                else
                {
                    this.CommitTransaction();
                }
            }
            catch (Exception exception)
            {
                // Any exception is logged and rolls back the transaction. It is then recorded as a
                // row with -1 for both ids, 2 as the third value and the exception message, in the
                // same error table the caller reads.
                DataDispatcher.ErrorLogin(exception);
                this.RollbackTransaction();
                DataRow exceptionRow = result.Tables[Internal.StringTable.di(17584)].Rows.Add(new object[] { -1, -1, 2, exception.Message });
            }
            finally
            {
                DataTable errors;
                // This runs even when the save failed, using whatever transactionId was reached,
                // which can still be -1.
                if (!userFlag)
                {
                    this.ExecuteTransactionSql(transactionId);
                }
                errors = result.Tables[Internal.StringTable.di(17584)];
                rowIndex = 0;
                // Each error row whose id is a key in newOids gets the number after the '%' in the
                // mapped string. For example, a value of "7%1500" sets the id to 1500.
                while (rowIndex < errors.Rows.Count)
                {
                    errorOid = long.Parse(errors.Rows[rowIndex][Internal.StringTable.di(55290)].ToString());
                    if (newOids.ContainsKey(errorOid))
                    {
                        string newOidText = newOids[errorOid].ToString();
                        errors.Rows[rowIndex][Internal.StringTable.di(55290)] = long.Parse(newOidText.Split(new char[] { '%' })[1]);
                    }
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Runs only when DbStoragePrecision is Normal. For each added or modified row in a table
        /// that has the checked column, it decodes the first integer of the byte buffer starting at
        /// offset 0. Any count above zero throws, which stops the save before a transaction opens.
        /// </summary>
        private void ValidateStoredFlags(ArrayList tables)
        {
            if (this.DbStoragePrecision == GeometryStoragePrecision.Normal)
            {
                int index = 0;
                while (index < tables.Count)
                {
                    DataTable table = (DataTable) tables[index];
                    if (table.Columns[Internal.StringTable.di(20948)] != null)
                    {
                        int rowIndex = 0;
                        while (rowIndex < table.Rows.Count)
                        {
                            DataRow row = table.Rows[rowIndex];
                            if ((row.RowState == DataRowState.Added) || (row.RowState == DataRowState.Modified))
                            {
                                byte[] buffer = (byte[]) row[Internal.StringTable.di(20948)];
                                int startIndex = 0;
                                int flagCount = Utils.DecodeInt(buffer, ref startIndex);
                                if (flagCount > 0)
                                {
                                    throw new Exception(Internal.StringTable.di(55297));
                                }
                            }
                            rowIndex++;
                        }
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Runs only when both catalog entries exist, meaning neither lookup returns -1. Each row
        /// of the matching table has its id checked by EnsureNotLocked, and the first locked id
        /// throws and aborts the whole save.
        /// </summary>
        private void VerifyLockedTables(ArrayList tables)
        {
            long lockCatalogId = this.GetCatalogEntryId(Internal.StringTable.di(55427));
            if (lockCatalogId != -1L)
            {
                long lockTableId = this.GetCatalogEntryId(Internal.StringTable.di(55456));
                if (lockTableId != -1L)
                {
                    for (int i = 0; i < tables.Count; i++)
                    {
                        DataTable table = (DataTable) tables[i];
                        if (table.TableName == lockTableId.ToString())
                        {
                            int rowIndex = 0;
                            while (rowIndex < table.Rows.Count)
                            {
                                this.EnsureNotLocked(Convert.ToInt32(table.Rows[rowIndex][Internal.StringTable.di(18161)]));
                                rowIndex++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// columnMode caches a one-time probe, where -1 means not yet probed. The probe query runs
        /// once, and the mode becomes 1 if the result has the probed column and 0 if not. In mode 1
        /// an extra clause is appended to every later lock query. The first cell of the first
        /// result row is compared with a fixed string, and a match throws with the id in the
        /// message. The query must return at least one row.
        /// </summary>
        private void EnsureNotLocked(int id)
        {
            if (this.columnMode == -1)
            {
                string sqlstr = Internal.StringTable.di(55475);
                DataTable table = new DataTable();
                IDataAdapter adapter = this.CreateAdapter(sqlstr);
                this.FillTable(adapter, table);
                if (table.Columns[Internal.StringTable.di(55562)] == null)
                {
                    this.columnMode = 0;
                }
                else
                {
                    this.columnMode = 1;
                }
            }
            string query = Internal.StringTable.di(55583) + id.ToString() + Internal.StringTable.di(54680);
            if (this.columnMode == 1)
            {
                query = query + Internal.StringTable.di(55690);
            }
            DataTable resultTable = new DataTable();
            IDataAdapter resultAdapter = this.CreateAdapter(query);
            this.FillTable(resultAdapter, resultTable);
            if (resultTable.Rows[0][0].ToString() == Internal.StringTable.di(7376))
            {
                throw new Exception(Internal.StringTable.di(55725) + id.ToString() + Internal.StringTable.di(55766));
            }
        }

        /// <summary>
        /// Returns the first row's key value from the key table. The fixed fallback is returned
        /// when the catalog has no entry (id of zero or less), no table has that name, or the table
        /// is empty.
        /// </summary>
        private string GetTransactionKey(ArrayList tables)
        {
            long keyTableId = this.GetCatalogEntryId(Internal.StringTable.di(17803));
            if (keyTableId > 0L)
            {
                for (int i = 0; i < tables.Count; i++)
                {
                    DataTable table = (DataTable) tables[i];
                    if (table.TableName == keyTableId.ToString())
                    {
                        if (table.Rows.Count > 0)
                        {
                            return table.Rows[0][Internal.StringTable.di(36062)].ToString();
                        }
                    }
                }
            }
            return Internal.StringTable.di(55787);
        }

        /// <summary>
        /// exclusionRules maps a layer id string to names that LoadKeyRules trimmed and uppercased.
        /// The match against LayerName is exact string equality, so the lookup returns true only
        /// for a LayerName written in that same form.
        /// </summary>
        private bool IsLinkedKey(long layerId)
        {
            if (this.exclusionRules.ContainsKey(layerId.ToString()))
            {
                ArrayList names = (ArrayList) this.exclusionRules[layerId.ToString()];
                for (int i = 0; i < names.Count; i++)
                {
                    if (names[i].ToString() == this.LayerName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies only when keyRules has an entry for this table's name. The upper-cased key must
        /// split into exactly two parts on ':', or the method throws. The trimmed part before the
        /// colon is the prefix. Each rule is laid out as key, column, then allowed prefixes from
        /// index 2 on. If the prefix is not listed, the rule's column is reset on every row of the
        /// table. For example, rule {"15","PRICE","A"} with key "B:X" resets PRICE.
        /// </summary>
        private void NullifyExcludedColumns(DataTable table, string transactionKey)
        {
            string tableName = table.TableName;
            if (this.keyRules.ContainsKey(tableName))
            {
                string upperKey = transactionKey.ToUpper();
                string[] parts = upperKey.Split(new char[] { ':' });
                if (parts.Length != 2)
                {
                    throw new Exception(Internal.StringTable.di(18919) + transactionKey + Internal.StringTable.di(18964));
                }
                string keyPrefix = parts[0].ToUpper().Trim();
                ArrayList rules = (ArrayList) this.keyRules[tableName];
                for (int i = 0; i < rules.Count; i++)
                {
                    string[] rule = (string[]) rules[i];
                    bool allowed = false;
                    for (int j = 2; j < rule.Length; j++)
                    {
                        if (rule[j] == keyPrefix)
                        {
                            allowed = true;
                        }
                    }
                    if (!allowed)
                    {
                        string column = rule[1];
                        if (table.Columns[column] != null)
                        {
                            for (int k = 0; k < table.Rows.Count; k++)
                            {
                                DataRow row = table.Rows[k];
                                // Added rows lose the value, or in massive import take it from
                                // FillColumnFromLookup. Modified rows are put back to their
                                // original value, so the rule's column cannot change for a key
                                // without permission.
                                if (row.RowState == DataRowState.Added)
                                {
                                    if (this.MasiveImport)
                                    {
                                        this.FillColumnFromLookup(row, column);
                                    }
                                    else
                                    {
                                        row[column] = DBNull.Value;
                                    }
                                }
                                else if (row.RowState == DataRowState.Modified)
                                {
                                    row[column] = row[column, DataRowVersion.Original];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the column's stored value for the row's id from the layer's table. The first cell
        /// of the first result row is used, and DBNull is used when no row comes back.
        /// </summary>
        private void FillColumnFromLookup(DataRow row, string column)
        {
            long layerId = Convert.ToInt64(row.Table.TableName);
            string tableName = this.GetAttributeLayer(layerId, Internal.StringTable.di(715), layerId, Internal.StringTable.di(379)).ToString();
            string sqlstr = Internal.StringTable.di(2676) + column + Internal.StringTable.di(2333) + tableName + Internal.StringTable.di(7347) + row[Internal.StringTable.di(6864)].ToString() + Internal.StringTable.di(54680);
            DataTable table = new DataTable();
            IDataAdapter adapter = this.CreateAdapter(sqlstr);
            this.FillTable(adapter, table);
            if (table.Rows.Count > 0)
            {
                row[column] = table.Rows[0][0];
            }
            else
            {
                row[column] = DBNull.Value;
            }
        }

        /// <summary>
        /// Builds both rule maps once per instance, guarded by keyRules being null. In each value,
        /// ';' is treated as ',' and the text is trimmed and uppercased. Key rules need at least
        /// three parts and are grouped under part 0. Exclusions need exactly two parts, stored as a
        /// name under the layer key. For example, "15;PRICE;A" becomes keyRules["15"] +=
        /// {"15","PRICE","A"}, and "NAME,15" becomes exclusionRules["15"] += "NAME". Any other part
        /// count throws.
        /// </summary>
        private void LoadKeyRules()
        {
            if (this.keyRules == null)
            {
                this.keyRules = new Hashtable();
                this.exclusionRules = new Hashtable();
                string sqlstr = Internal.StringTable.di(55852);
                DataTable table = new DataTable();
                IDataAdapter adapter = this.CreateAdapter(sqlstr);
                this.FillTable(adapter, table);
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    string ruleType = table.Rows[i][Internal.StringTable.di(21359)].ToString().Trim().ToUpper();
                    // The first two rule types match by substring, so a type containing the first
                    // text never reaches the second test. The third type must match exactly and
                    // only sets HookRequired.
                    if (ruleType.IndexOf(Internal.StringTable.di(55935)) >= 0)
                    {
                        string ruleValue = table.Rows[i][Internal.StringTable.di(13629)].ToString().Trim().ToUpper();
                        ruleValue = ruleValue.Replace(';', ',');
                        string[] ruleParts = ruleValue.Split(new char[] { ',' });
                        if (ruleParts.Length < 3)
                        {
                            throw new Exception(Internal.StringTable.di(55972) + ruleType + Internal.StringTable.di(55989));
                        }
                        string key = ruleParts[0].Trim();
                        if (this.keyRules.ContainsKey(key))
                        {
                            ArrayList existingRules = (ArrayList) this.keyRules[key];
                            int rulePosition = existingRules.Add(ruleParts);
                        }
                        else
                        {
                            ArrayList newRules = new ArrayList();
                            newRules.Add(ruleParts);
                            this.keyRules.Add(key, newRules);
                        }
                    }
                    else if (ruleType.IndexOf(Internal.StringTable.di(56038)) >= 0)
                    {
                        string exclusionValue = table.Rows[i][Internal.StringTable.di(13629)].ToString().Trim().ToUpper();
                        exclusionValue = exclusionValue.Replace(';', ',');
                        string[] exclusionParts = exclusionValue.Split(new char[] { ',' });
                        if (exclusionParts.Length != 2)
                        {
                            throw new Exception(Internal.StringTable.di(55972) + ruleType + Internal.StringTable.di(55989));
                        }
                        string excludedName = exclusionParts[0].Trim();
                        string layerKey = exclusionParts[1].Trim();
                        if (this.exclusionRules.ContainsKey(layerKey))
                        {
                            ArrayList existingNames = (ArrayList) this.exclusionRules[layerKey];
                            int namePosition = existingNames.Add(excludedName);
                        }
                        else
                        {
                            ArrayList newNames = new ArrayList();
                            int newPosition = newNames.Add(excludedName);
                            this.exclusionRules.Add(layerKey, newNames);
                        }
                    }
                    else if (ruleType == Internal.StringTable.di(56075))
                    {
                        this.HookRequired = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only tables with the checked column take part. Modified rows are indexed by table name
        /// plus separator plus original id, and the first one wins. An added row with the same key
        /// is compared with that modified row. Only small changes stores 2 if the key has no entry
        /// yet, and any other difference stores 1 and overwrites. So a 2 can drop to 1, but a 1
        /// never rises back to 2.
        /// </summary>
        private void DetectSmallChanges(ArrayList tables)
        {
            Hashtable modifiedRows = new Hashtable();
            this.changeCounts = new Hashtable();
            for (int i = 0; i < tables.Count; i++)
            {
                DataTable table = (DataTable) tables[i];
                if (table.Columns[Internal.StringTable.di(5864)] != null)
                {
                    string tableName = table.TableName;
                    int index = 0;
                    while (index < table.Rows.Count)
                    {
                        DataRow row = table.Rows[index];
                        if (row.RowState == DataRowState.Modified)
                        {
                            string oid = row[Internal.StringTable.di(6864), DataRowVersion.Original].ToString();
                            string key = tableName + Internal.StringTable.di(1648) + oid;
                            if (!modifiedRows.ContainsKey(key))
                            {
                                modifiedRows.Add(key, row);
                            }
                        }
                        index++;
                    }
                    for (int j = 0; j < table.Rows.Count; j++)
                    {
                        DataRow addedRow = table.Rows[j];
                        if (addedRow.RowState == DataRowState.Added)
                        {
                            string addedOid = addedRow[Internal.StringTable.di(6864), DataRowVersion.Current].ToString();
                            string addedKey = tableName + Internal.StringTable.di(1648) + addedOid;
                            if (modifiedRows.ContainsKey(addedKey))
                            {
                                DataRow modifiedRow = (DataRow) modifiedRows[addedKey];
                                if (Utils.HasOnlySmallChanges(modifiedRow, addedRow))
                                {
                                    if (!this.changeCounts.ContainsKey(addedKey))
                                    {
                                        this.changeCounts.Add(addedKey, 2);
                                    }
                                }
                                else if (this.changeCounts.ContainsKey(addedKey))
                                {
                                    this.changeCounts[addedKey] = 1;
                                }
                                else
                                {
                                    this.changeCounts.Add(addedKey, 1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first table whose name equals the layer id. It returns false when there is no
        /// such table or it has no rows. Otherwise it builds a count query from two values of the
        /// first row and returns true when the count is above zero.
        /// </summary>
        private bool CheckRecordExists(long layerId, ArrayList tables)
        {
            DataTable table = null;
            for (int i = 0; i < tables.Count; i++)
            {
                if (((DataTable) tables[i]).TableName == layerId.ToString())
                {
                    table = (DataTable) tables[i];
                    break;
                }
            }
            if (table == null)
            {
                return false;
            }
            if (table.Rows.Count == 0)
            {
                return false;
            }
            string sqlstr = Internal.StringTable.di(56116) + table.Rows[0][Internal.StringTable.di(56248)].ToString() + Internal.StringTable.di(56277) + table.Rows[0][Internal.StringTable.di(56320)].ToString();
            DataTable countTable = new DataTable();
            IDataAdapter adapter = this.CreateAdapter(sqlstr);
            this.FillTable(adapter, countTable);
            return ((Convert.ToInt32(countTable.Rows[0][0]) > 0) ? true : false);
        }

        /// <summary>
        /// Runs two commands in turn. The first gets a timestamp one hour before now, and the
        /// second gets transactionId and the current time. A failure in either logs the error, sets
        /// hasErrors and rethrows, so SaveChanges ends in its catch block. The finally blocks
        /// dispose each command. SaveChanges calls this before OpenTransaction.
        /// </summary>
        private void WriteAuditRecord(int transactionId)
        {
            string cmdText = Internal.StringTable.di(56351) + this.GetCurrentTimestamp() + Internal.StringTable.di(18120);
            IDbCommand command = this.CreateCommand();
            TimeSpan span = new TimeSpan(1, 0, 0);
            this.AddCommandParameter(command, Internal.StringTable.di(7106), Internal.StringTable.di(18120), DateTime.Now.Subtract(span));
            command.CommandText = cmdText;
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception exception)
            {
                DataDispatcher.ErrorLogin(exception);
                this.hasErrors = true;
                throw;
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                }
            }
            string[] parts = new string[5];
            parts[0] = Internal.StringTable.di(56452);
            parts[1] = this.GetCurrentTimestamp();
            parts[2] = Internal.StringTable.di(56584);
            parts[3] = this.GetCurrentTimestamp();
            parts[4] = Internal.StringTable.di(56609);
            string insertSql = string.Concat(parts);
            IDbCommand insertCommand = this.CreateCommand();
            this.AddCommandParameter(insertCommand, Internal.StringTable.di(6258), Internal.StringTable.di(6927), transactionId);
            this.AddCommandParameter(insertCommand, Internal.StringTable.di(7106), Internal.StringTable.di(18120), DateTime.Now);
            insertCommand.CommandText = insertSql;
            try
            {
                insertCommand.ExecuteNonQuery();
            }
            catch (Exception insertException)
            {
                DataDispatcher.ErrorLogin(insertException);
                this.hasErrors = true;
                throw;
            }
            finally
            {
                if (insertCommand != null)
                {
                    insertCommand.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends the transaction id to a fixed statement prefix and runs it. SaveChanges reaches
        /// this from its finally block whenever userFlag is false.
        /// </summary>
        private void ExecuteTransactionSql(int transactionId)
        {
            string sql = Internal.StringTable.di(56626) + transactionId.ToString();
            this.ExecuteSql(sql);
        }

        /// <summary>
        /// Copies the source row position by position into the layer's change table, so that
        /// table's columns must line up with the source table's. The copy gets a new row number
        /// from NextRowNumber. Its transaction is overrideTransaction when that is zero or more,
        /// otherwise transactionId. Its start value is endTime when there are pending changes,
        /// otherwise currentDate. Its end value is cleared. Both of those columns are written
        /// without a check, so the change table must have them.
        /// </summary>
        private void AppendAddedRow(DataRow source, string historyTable, long layerId, int transactionId, string userName, int layerCode, int overrideTransaction)
        {
            DataRow row = null;
            object[] itemArray = source.ItemArray;
            row = this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].NewRow();
            row.ItemArray = itemArray;
            this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].Rows.Add(row);
            row[Internal.StringTable.di(1827)] = this.NextRowNumber(historyTable);
            if (overrideTransaction < 0)
            {
                row[Internal.StringTable.di(1838)] = transactionId;
            }
            else
            {
                row[Internal.StringTable.di(1838)] = overrideTransaction;
            }
            if (this.hasPendingChanges)
            {
                row[Internal.StringTable.di(1777)] = this.endTime;
            }
            else
            {
                row[Internal.StringTable.di(1777)] = this.currentDate;
            }
            row[Internal.StringTable.di(1806)] = DBNull.Value;
            if (row.Table.Columns[Internal.StringTable.di(35597)] != null)
            {
                row[Internal.StringTable.di(35597)] = DateTime.Now;
            }
            if (row.Table.Columns[Internal.StringTable.di(56748)] != null)
            {
                row[Internal.StringTable.di(56748)] = userName;
            }
            this.AppendChangeLog(Internal.StringTable.di(23071), transactionId, layerId, userName, layerCode, row, source, false);
        }

        /// <summary>
        /// Same copy as AppendAddedRow, except the start and end columns are written only when they
        /// exist and the save is neither a massive import nor an upload. In those modes the values
        /// copied from the source row are kept.
        /// </summary>
        private void AppendAddedRowIfSupported(DataRow source, string historyTable, long layerId, int transactionId, string userName, int layerCode, int overrideTransaction)
        {
            DataRow row = null;
            object[] itemArray = source.ItemArray;
            row = this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].NewRow();
            row.ItemArray = itemArray;
            this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].Rows.Add(row);
            row[Internal.StringTable.di(1827)] = this.NextRowNumber(historyTable);
            if (overrideTransaction < 0)
            {
                row[Internal.StringTable.di(1838)] = transactionId;
            }
            else
            {
                row[Internal.StringTable.di(1838)] = overrideTransaction;
            }
            if ((this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].Columns[Internal.StringTable.di(1777)] != null) && (!this.MasiveImport && !this.Upload))
            {
                if (this.hasPendingChanges)
                {
                    row[Internal.StringTable.di(1777)] = this.endTime;
                }
                else
                {
                    row[Internal.StringTable.di(1777)] = this.currentDate;
                }
            }
            if ((this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].Columns[Internal.StringTable.di(1806)] != null) && (!this.MasiveImport && !this.Upload))
            {
                row[Internal.StringTable.di(1806)] = DBNull.Value;
            }
            if (row.Table.Columns[Internal.StringTable.di(35597)] != null)
            {
                row[Internal.StringTable.di(35597)] = DateTime.Now;
            }
            if (row.Table.Columns[Internal.StringTable.di(56748)] != null)
            {
                row[Internal.StringTable.di(56748)] = userName;
            }
            this.AppendChangeLog(Internal.StringTable.di(23071), transactionId, layerId, userName, layerCode, row, source, false);
        }

        /// <summary>
        /// Rejects the row with an error row and hasErrors when its original closing column is set,
        /// or when its original start day falls after currentDate. Otherwise history breaks when
        /// there are pending changes or the start day is not the current day. For example, a row
        /// that started yesterday breaks history, while one that started today does not. With the
        /// small-changes setting at 0, rows with only small changes do not break. A break with
        /// ignoreCache closes the old row and appends a new one, and every other case goes to
        /// QueueModifiedRow.
        /// </summary>
        private void RouteModifiedRow(DataRow row, string historyTable, long layerId, int transactionId, string userName, int layerCode, bool isRetry, int overrideTransaction)
        {
            long objectId = Convert.ToInt64(row[Internal.StringTable.di(1702), DataRowVersion.Original].ToString());
            if (row[Internal.StringTable.di(6906), DataRowVersion.Original] != DBNull.Value)
            {
                this.hasErrors = true;
                DataRow closedRow = this.errorTable.Rows.Add(new object[] { layerId, objectId, 2, Internal.StringTable.di(56763) });
            }
            else
            {
                DateTime startDate = (DateTime) row[Internal.StringTable.di(6877), DataRowVersion.Original];
                DateTime startDay = new DateTime(startDate.Year, startDate.Month, startDate.Day);
                // startDay is midnight, so this is true only when the start lies on a later
                // calendar day than currentDate. A time earlier in the same day passes.
                if (startDay > this.currentDate)
                {
                    this.hasErrors = true;
                    DataRow futureRow = this.errorTable.Rows.Add(new object[] { layerId, objectId, 2, Internal.StringTable.di(56858) });
                }
                else
                {
                    bool breakTemporality;
                    if (this.hasPendingChanges)
                    {
                        breakTemporality = true;
                    }
                    else if ((startDay.Day != this.currentDate.Day) || ((startDay.Month != this.currentDate.Month) || (startDay.Year != this.currentDate.Year)))
                    {
                        breakTemporality = true;
                    }
                    else
                    {
                        breakTemporality = false;
                    }
                    if (breakTemporality && (DataDispatcher.RomperTemporalidadCambiosPequeños == 0))
                    {
                        if (Utils.HasOnlySmallChangesGeoAndAtrib(row))
                        {
                            breakTemporality = false;
                        }
                    }
                    if (breakTemporality && this.ignoreCache)
                    {
                        this.ApplyRowUpdate(row, historyTable, layerId, transactionId, userName, layerCode, isRetry, overrideTransaction);
                        this.AppendAddedRow(row, historyTable, layerId, transactionId, userName, layerCode, overrideTransaction);
                    }
                    else
                    {
                        this.QueueModifiedRow(row, historyTable, layerId, transactionId, userName, layerCode, isRetry, overrideTransaction);
                    }
                }
            }
        }

        /// <summary>
        /// When countModified is set and the row number is not found in the history table, the row
        /// is copied as a new row into the same change table used for added rows. It keeps its
        /// original row number, object id and start value. Otherwise a row is built in the second
        /// change table with the source's Original values, and AcceptChanges makes those its
        /// original version. Current values are then set, which leaves the row Modified. Either way
        /// AppendChangeLog receives the notStored flag.
        /// </summary>
        private void QueueModifiedRow(DataRow source, string historyTable, long layerId, int transactionId, string userName, int layerCode, bool isRetry, int overrideTransaction)
        {
            DataRow row = null;
            long rowNumber = Convert.ToInt64(source[Internal.StringTable.di(1827), DataRowVersion.Original]);
            bool notStored = false;
            if (this.countModified)
            {
                notStored = !this.IdExistsInLayer(rowNumber, historyTable);
            }
            if (notStored)
            {
                object[] itemArray = source.ItemArray;
                row = this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].NewRow();
                row.ItemArray = itemArray;
                this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].Rows.Add(row);
                row[Internal.StringTable.di(1827)] = source[Internal.StringTable.di(1827), DataRowVersion.Original];
                row[Internal.StringTable.di(1702)] = source[Internal.StringTable.di(1702), DataRowVersion.Original];
                if (overrideTransaction < 0)
                {
                    row[Internal.StringTable.di(1838)] = transactionId;
                }
                else
                {
                    row[Internal.StringTable.di(1838)] = overrideTransaction;
                }
                if (this.changeDataSet.Tables[Internal.StringTable.di(56731) + layerId.ToString()].Columns[Internal.StringTable.di(1777)] != null)
                {
                    row[Internal.StringTable.di(1777)] = source[Internal.StringTable.di(1777), DataRowVersion.Original];
                }
            }
            else
            {
                row = this.changeDataSet.Tables[Internal.StringTable.di(56998) + layerId.ToString()].NewRow();
                for (int j = 0; j < this.changeDataSet.Tables[Internal.StringTable.di(56998) + layerId.ToString()].Columns.Count; j++)
                {
                    row[j] = source[j, DataRowVersion.Original];
                }
                this.changeDataSet.Tables[Internal.StringTable.di(56998) + layerId.ToString()].Rows.Add(row);
                row.AcceptChanges();
                // Both column loops index the source by position, so the second change table's
                // columns must match the source's first columns in order.
                for (int k = 0; k < this.changeDataSet.Tables[Internal.StringTable.di(56998) + layerId.ToString()].Columns.Count; k++)
                {
                    row[k] = source[k, DataRowVersion.Current];
                }
                // Row number, object id and start value go back to their originals, so an update
                // never changes the stored row's identity or start.
                row[Internal.StringTable.di(1827)] = row[Internal.StringTable.di(1827), DataRowVersion.Original];
                row[Internal.StringTable.di(1702)] = row[Internal.StringTable.di(1702), DataRowVersion.Original];
                if (this.changeDataSet.Tables[Internal.StringTable.di(56998) + layerId.ToString()].Columns[Internal.StringTable.di(1777)] != null)
                {
                    row[Internal.StringTable.di(1777)] = row[Internal.StringTable.di(1777), DataRowVersion.Original];
                }
                if (overrideTransaction < 0)
                {
                    row[Internal.StringTable.di(1838)] = transactionId;
                }
                else
                {
                    row[Internal.StringTable.di(1838)] = 0;
                    row[Internal.StringTable.di(1838)] = overrideTransaction;
                }
            }
            this.AppendChangeLog(Internal.StringTable.di(23074), transactionId, layerId, userName, layerCode, row, source, notStored);
        }
    }
}
