/*
 * Reads geographic layer data from cache files (.cdy) found in a configurable list of directories,
 * and exposes it through the ProxyServer interface as a local data source that cannot be edited.
 * Every data method first calls VerifyConnection, which creates the ManCache manager the first
 * time it is needed and loads the catalog through GetCatalog. After that, reads are handed to that
 * manager and the returned tables are reshaped: filtered, projected, trimmed, renamed or rebuilt
 * as empty structures on cancellation. Most reads are wrapped in
 * TrackRequest(true)/TrackRequest(false) inside try/finally, which keeps a static counter shared
 * by all instances and raises static begin/end events. Writes, queries, transactions and
 * change-log members either do nothing, return null or an empty result, or throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Forms;
using Bratetia.Globalization;
using Bratetia.Data.Server;
using System.Windows.Forms.Design;
using Internals;

namespace Bratetia.Data
{
    /// <summary>
    /// Read-only access to the cache files. Its settings (directories, row limits, alias,
    /// description) are edited through a property grid and a dialog, and are copied into the
    /// manager only when the manager is created.
    /// </summary>
    public class AccesoCache: ProxyServer, ICacheManager, ICancelable
    {
        /// <summary>
        /// Event data carrying the value of the shared active-request counter as it was read just
        /// after TrackRequest changed it.
        /// </summary>
        public class AccesoCacheEventArgs : EventArgs
        {
            private int numeroLlamados;

            public AccesoCacheEventArgs(int counter)
            {
                this.numeroLlamados = counter;
            }

            public int Counter
            {
                get
                {
                    return numeroLlamados;
                }
                set
                {
                    this.numeroLlamados = value;
                }
            }
        }

        /// <summary>
        /// Signature of the static begin/end events; as raised in this class, sender is always null
        /// because the events belong to no instance.
        /// </summary>
        public delegate void AccesoCacheEventHandler(object sender, AccesoCacheEventArgs e);

        /// <summary>
        /// Gives serverAlias a non-empty default. SupportsCodelistCache reads its Length when it
        /// builds an error title.
        /// </summary>
        public AccesoCache()
        {
            this.ServerAlias = "Cache";
        }

        /// <summary>
        /// Directory paths searched for .cdy files. Each path is passed through Translator.T before
        /// it is listed. GetCatalogHashCode loops over this array directly, so it must be set
        /// before that method runs; ToString accepts null or empty.
        /// </summary>
        private string[] directories;
        private string serverAlias;
        /// <summary>
        /// Created by VerifyConnection and set back to null by ReleaseLocks. OpenDataReader,
        /// OpenVersionReader, GetLastVersionBySource and CancelCurrentRequest use it without
        /// calling VerifyConnection first, so they need an earlier call that has already created
        /// it.
        /// </summary>
        internal ManCache cacheManager = null;
        private string description;
        /// <summary>
        /// Row limits are copied into the manager only when VerifyConnection creates it. A later
        /// change takes effect only after ReleaseLocks followed by VerifyConnection.
        /// </summary>
        private int maxPointRows;
        private int maxOtherRows;

        /// <summary>
        /// Número de peticiones sobre la cache que están activas cuando empezamos la toma de datos
        /// </summary>
        static int activeRequests = 0;

        /// <summary>
        /// Evento que indica que se inicia una lectura de datos sobre la cache
        /// </summary>
        public static event AccesoCacheEventHandler AccesoCacheBegin;

        /// <summary>
        /// Raises the static begin event with a null sender; nothing happens when no handler is
        /// attached.
        /// </summary>
        static void OnAccesoCacheBegin(AccesoCacheEventArgs e)
        {
            if (AccesoCacheBegin != null)
                AccesoCacheBegin(null, e);
        }

        /// <summary>
        /// Evento que indica que ha terminado una lectura de datos sobre la cache
        /// </summary>
        public static event AccesoCacheEventHandler AccesoCacheEnd;

        static void OnAccesoCacheEnd(AccesoCacheEventArgs e)
        {
            if (AccesoCacheEnd != null)
                AccesoCacheEnd(null, e);
        }

        /// <summary>
        /// Adjusts the static counter with Interlocked and raises begin or end. Calls nest, so the
        /// counter measures depth rather than distinct reads: GetVersionsAtDate goes to 1, its
        /// VerifyConnection raises it to 2 and drops it back to 1, and the outer finally returns it
        /// to 0. Every true must be matched by a false in a finally block, or the count drifts.
        /// </summary>
        internal void TrackRequest(bool starting)
        {
            if (starting)
            {
                System.Threading.Interlocked.Increment(ref activeRequests);
                OnAccesoCacheBegin(new AccesoCacheEventArgs(activeRequests));
            }
            else
            {
                System.Threading.Interlocked.Decrement(ref activeRequests);
                OnAccesoCacheEnd(new AccesoCacheEventArgs(activeRequests));
            }
        }



        /// <summary>
        /// Always false; nothing in this class sets it.
        /// </summary>
        bool isCacheValue = false;
        public override bool isCache
        {
            get
            {
                return isCacheValue;
            }
        }

        /// <summary>
        /// Always true here.
        /// </summary>
        bool canUsePersonalCache = true;
        [System.ComponentModel.Category("Internal"), Browsable(false)]
        public override bool CanUsePersonalCache
        {
            get { return canUsePersonalCache; }
        }


        /// <summary>
        /// Cleared by GetCatalog once a catalog has been read from the manager.
        /// </summary>
        bool catalogNotLoaded = true;
        [Description("Descripcion de este acceso"), Browsable(false)]
        [EditorBrowsable()]
        [Category("Behavior")]
        public override string AccessDescription
        {
            get
            {
                return "En disco duro";
            }
        }

        /// <summary>
        /// There is no database connection behind this access; every read goes through
        /// cacheManager.
        /// </summary>
        internal override System.Data.IDbConnection CreateConnection2()
        {
            throw new NotSupportedException();
        }

        #region Distribucion
        /// <summary>
        /// Indica si esta base de datos está lista para poder distribuir datos o no
        /// </summary>
        /// <returns></returns>
        public override bool IsReadyToDistribute()
        {
            // Ready only when the catalog lists at least one layer and the source of every layer
            // has rows. An empty Capa table gives false, and the loop stops at the first layer
            // without data.
            long[] layerIds = GetLayerIds();

            if (layerIds.Length == 0)
                return false;

            foreach (long layerId in layerIds)
            {
                if (!SourceHasData(layerId))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the layer id as the Oid to look up the Fuente row, then reads IdFuenteOrigen from
        /// it. It asks for that source's rows with no filters, the current date and maxRows 0, so
        /// GetChangesDataSet returns the manager's tables without reshaping them. A layer with no
        /// Fuente row counts as having no data.
        /// </summary>
        private bool SourceHasData(long layerId)
        {
            DataRow[] rows = dsCatalogos.Tables["Fuente"].Select("Oid=" + layerId.ToString());
            if (rows.Length == 0)
                return false;

            long idSource = Convert.ToInt64(rows[0]["IdFuenteOrigen"]);

            DataSet data = GetChangesDataSet(new long[] { idSource },
                new string[] { },
                new string[] { },
                DateTime.Now,
                null,
                null,
                0);

            // The result tables are looked up by the id written as a string.
            return data.Tables[idSource.ToString()].Rows.Count > 0;
        }

        /// <summary>
        /// VerifyConnection comes first so that dsCatalogos is loaded before its Capa table is
        /// read.
        /// </summary>
        private long[] GetLayerIds()
        {
            VerifyConnection();

            List<long> foundOids = new List<long>();

            foreach (DataRow row in dsCatalogos.Tables["Capa"].Rows)
            {
                foundOids.Add(Convert.ToInt64(row["IdCapa"]));
            }
            return foundOids.ToArray();
        }
        #endregion

        #region ICacheManager Members
        /// <summary>
        /// Built without touching the manager: each requested layer gets a row holding its id and
        /// version 0. For example, {5, 7} gives the rows (5, 0) and (7, 0).
        /// </summary>
        public override System.Data.DataSet GetCodelistVersion(long[] idLayers)
        {
            DataTable table = UtilidadesBD.DameEstructutaCodelistVersion();

            for (int i = 0; i < idLayers.Length; i++)
            {
                table.Rows.Add(idLayers[i], 0);
            }

            DataSet dsR = new DataSet();
            dsR.Tables.Add(table);
            return dsR;
        }

        /// <summary>
        /// Hands the lookup to cacheManager.Box. The catch rethrows, so the finally is what keeps
        /// the request counter balanced when an error occurs.
        /// </summary>
        internal override int[] GetVersionsAtDate(long idLayer, string[] fields, string[] values, System.DateTime date)
        {
            try
            {
                TrackRequest(true);
                VerifyConnection();
                return cacheManager.Box(idLayer, fields, values, date);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                TrackRequest(false);
            }
        }

        /// <summary>
        /// Edits are never allowed on cache data.
        /// </summary>
        internal override bool CanEditLayers()
        {
            return false;
        }

        /// <summary>
        /// With no edits there is never anything pending, whatever the codelist.
        /// </summary>
        public override bool PendingChanges(long idLayerGeographicCodelist, long oidGeographicCodelist)
        {
            return false;
        }

        /// <summary>
        /// Marks every row as not unrestricted, whatever the layer.
        /// </summary>
        public override void SetSecurity(DataRow dr, long idLayer)
        {
            dr["Unrestricted"] = 0;
            return;
        }

        internal override string GetCodelistKey()
        {
            return "C";
        }

        /// <summary>
        /// Reads rows for the requested features through the callback. On
        /// OperationCanceledException, any rows already read are discarded and each requested layer
        /// gets an empty table with its structure, named by its id. Callers therefore see the same
        /// table names as on success. Other exceptions propagate after the counter is decremented.
        /// </summary>
        internal override System.Data.DataSet GetDataWithCallback(long[] idLayers, int[] idFeatures, DateTime date, DataCallBack callBack, object customData)
        {
            DataSet dsResultado = null;
            try
            {
                TrackRequest(true);
                VerifyConnection();
                dsResultado = cacheManager.Data(idLayers, idFeatures, date, callBack, customData);
                // Every returned table goes through ResetColumnValues before the data set reaches
                // the caller.
                for (int i = 0; i < dsResultado.Tables.Count; i++)
                {
                    UtilidadesBD.ResetColumnValues(dsResultado.Tables[i]);
                }
                return dsResultado;
            }
            catch (OperationCanceledException)
            {
                // Limpiar tablas
                if (dsResultado == null)
                    dsResultado = new DataSet();
                else
                    dsResultado.Tables.Clear();

                // Mete estructura de tablas vacías en el dataset
                foreach (long idLayer in idLayers)
                {
                    // The structure comes from the manager and is renamed to the layer id to match
                    // the naming used on success.
                    DataTable tableStruct = cacheManager.GetTableStructure(idLayer);
                    tableStruct.TableName = idLayer.ToString();
                    dsResultado.Tables.Add(tableStruct);
                }
                return dsResultado;
            }
            finally
            {
                TrackRequest(false);
            }
        }

        /// <summary>
        /// Forwards with the extra flag set to true.
        /// </summary>
        internal override System.Data.DataSet GetChangesDataSet(long[] idLayers, string[] values, string[] fields, DateTime date, string selectClause, string whereClause, int maxRows)
        {
            return GetChangesDataSet(idLayers, values, fields, date, selectClause, whereClause, maxRows, true);
        }

        /// <summary>
        /// Fetches every row matching the attribute pairs without a callback. It then rebuilds each
        /// table through a DataView when a select list, a filter or a row limit was given.
        /// </summary>
        internal override System.Data.DataSet GetChangesDataSet(long[] idLayers, string[] values, string[] fields, DateTime date, string selectClause, string whereClause, int maxRows, bool option)
        {
            try
            {
                TrackRequest(true);
                VerifyConnection();
                DataSet data = cacheManager.DataByAttributes(idLayers, values, fields, date, null, null);
                for (int i = 0; i < data.Tables.Count; i++)
                {
                    UtilidadesBD.ResetColumnValues(data.Tables[i]);
                }

                // When all three are blank or zero, the manager's data set is returned as it came
                // back.
                if ((selectClause != null && selectClause.Trim() != "") || ((whereClause != null && whereClause.Trim() != "") || maxRows > 0))
                {
                    DataSet dsResultado = new DataSet();

                    // Tratar sort y where
                    for (int i = 0; i < data.Tables.Count; i++)
                    {
                        DataView dv = new DataView(data.Tables[i]);

                        if (whereClause != null)
                        {
                            if (whereClause.Trim() != "")
                            {
                                string sortt = null;
                                // Splits off a sort clause, searching case-insensitively. For
                                // "Tipo = 3 ORDER BY Nombre DESC", po is 8, the sort becomes "
                                // Nombre DESC" and the filter becomes "Tipo = 3". A clause that
                                // begins with " ORDER BY " (po 0) is not split, and nothing after
                                // the keyword leaves the sort unset.
                                int po = whereClause.ToUpper().IndexOf(" ORDER BY ");

                                if (po > 0)
                                {
                                    if (whereClause.Length > (po + 9))
                                    {
                                        sortt = whereClause.Substring(po + 9);
                                    }
                                    // The filter keeps only the text before the ORDER BY.
                                    whereClause = whereClause.Substring(0, po);
                                }

                                dv.RowFilter = whereClause;
                                if (sortt != null)
                                {
                                    dv.Sort = sortt;
                                }
                            }
                        }

                        char[] sep = { ',' };

                        string campos;
                        // An explicit column list gets rowId and Deleted added so those two
                        // columns survive the projection. A blank list, or one starting with "*",
                        // takes every column of the table.
                        if (selectClause != null && selectClause.Trim() != "" && !selectClause.Trim().StartsWith("*"))
                        {
                            campos = selectClause + ", rowId,Deleted";
                        }
                        else
                        {
                            campos = GetColumnList(data.Tables[i]);
                        }

                        // Removes the text ", pk" from the column list, so "Id, pk, Nombre" from
                        // GetColumnList becomes "Id, Nombre". Names are trimmed after splitting on
                        // commas.
                        campos = campos.Replace(", pk", "");
                        string[] columnNames = campos.Split(sep);
                        for (int c = 0; c < columnNames.Length; c++)
                            columnNames[c] = columnNames[c].Trim();

                        // ToTable keeps the view's filtered and sorted order and only the named
                        // columns. A name that is not a column makes it throw.
                        DataTable table = dv.ToTable(data.Tables[i].TableName, false, columnNames);

                        // Removes the last row until only maxRows remain. With 10 rows and maxRows
                        // 3, indices 9 down to 3 are removed, because the loop update re-reads the
                        // new last index each time.
                        if (maxRows > 0 && maxRows < table.Rows.Count)
                        {
                            for (int i3 = table.Rows.Count - 1; i3 >= maxRows; i3 = table.Rows.Count - 1)
                            {
                                table.Rows.RemoveAt(i3);
                            }
                        }

                        // The first table is added as is; each later table is merged into the
                        // result by table name.
                        if (dsResultado.Tables.Count == 0)
                        {
                            dsResultado.Tables.Add(table);
                        }
                        else
                        {
                            dsResultado.Merge(table);
                        }
                    }
                    return dsResultado;
                }
                return data;
            }
            finally
            {
                TrackRequest(false);
            }
        }

        /// <summary>
        /// Returns a streaming reader instead of a data set. The layer's structure is narrowed to
        /// the parsed select list when one is given, and DataRequestPump pulls rows from
        /// DataByAttributes as the reader advances. No TrackRequest or VerifyConnection happens
        /// here.
        /// </summary>
        internal override IDataReader OpenDataReader(long idLayer, string[] fields, string[] values, DateTime date, string selectClause, string whereClause)
        {
            DataTable tableStruct = cacheManager.GetTableStructure(idLayer);

            Dictionary<string, string> colToAliasMapping = null;
            if (selectClause != null)
            {
                if (selectClause.Trim() != "")
                {
                    object[] parsed = ParseSelectClause(selectClause, tableStruct);
                    tableStruct = (DataTable)parsed[0];
                    colToAliasMapping = (Dictionary<string, string>)parsed[1];
                }
            }

            // The column-to-alias map and the filter go to the pump, which shapes each row to
            // tableStruct.
            DataRequestPump generator = new DataRequestPump(new AttributesExtractionHandler(cacheManager.DataByAttributes));
            IEnumerable<System.Collections.IList> oEnumData= generator.GetRows(new long[1] { idLayer }, 
                fields, values, date, 
                tableStruct, colToAliasMapping, whereClause);
            return new Bratetia.Data.CustomDataReader(oEnumData, tableStruct);
        }

        /// <summary>
        /// Same streaming approach, but selecting by feature ids, with SecondaryRequestPump pulling
        /// rows from cacheManager.Data and the full layer structure.
        /// </summary>
        internal override IDataReader OpenVersionReader(long idLayer, int[] idFeatures, DateTime date, string whereClause)
        {
            DataTable tableStruct = cacheManager.GetTableStructure(idLayer);

            SecondaryRequestPump generator = new SecondaryRequestPump(new BoxExtractionHandler(cacheManager.Data));
            IEnumerable<System.Collections.IList> oEnumData = generator.GetRows(new long[1] { idLayer },
                idFeatures, date, whereClause);
            return new Bratetia.Data.CustomDataReader(oEnumData, tableStruct);
        }

        /// <summary>
        /// Analiza el select y informa que campos aparecerán y con que alias, según las funciones utilizadas.
        /// </summary>
        /// <param name="selectFields">Solicitud select del usuario</param>
        /// <param name="existingStruct">Estructura de la tabla original</param>
        /// <returns></returns>
        private object[] ParseSelectClause(string selectFields, DataTable existingStruct)
        {
            // A name is letters, #, $ or _ followed by those characters, digits or dots. The
            // pattern is anchored at the start of the text. An alias is either double-quoted
            // (alias1) or bare (alias2); the bare form also captures the same text as field.
            string fieldName = "[a-z#$_]+[0-9\\.a-z#$_]*";
            string anyField = "(?<field>" + fieldName + ")";
            string aliasedField = "(\\s*, *|( +as +|\\s+|\\)+)((\"(?<alias1>" + fieldName + ")\")|(?<alias2>" + anyField + ")))";
            string pattern = "^ *\\(*" + aliasedField;

            MatchCollection matches = Regex.Matches(selectFields, 
                pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

            DataTable resultStruct = new DataTable();
            Dictionary<string, string> aliasToField = new Dictionary<string, string>();
            for (int i2 = 0; i2 < matches.Count; i2++)
            {
                Group g2;
                string alias;
                Type columnType;

                // A quoted alias takes priority; otherwise the bare name is used; otherwise the
                // alias is empty.
                g2 = matches[i2].Groups["alias1"];
                if (g2.Success)
                    alias = g2.Value;
                else
                {
                    g2 = matches[i2].Groups["alias2"];
                    if (g2.Success)
                        alias = g2.Value;
                    else
                        alias = "";
                }

                g2 = matches[i2].Groups["field"];
                // Because alias2 contains the field group, this branch runs whenever a bare name
                // matched. A known column maps the alias to it and keeps its type. An unknown name
                // is mapped with its first and last characters removed, typed as object; for
                // example "xTipox" maps to "Tipo".
                if (g2.Success)
                {
                    if (existingStruct.Columns.Contains(g2.Value))
                    {
                        AddAlias(aliasToField, alias, g2.Value);
                        columnType = existingStruct.Columns[g2.Value].DataType;
                    }
                    else
                    {
                        AddAlias(aliasToField, alias, g2.Value.Substring(1, g2.Value.Length - 2));
                        columnType = typeof(object);
                    }
                }
                else if (string.IsNullOrEmpty(alias) || !existingStruct.Columns.Contains(alias))
                {
                    columnType = typeof(object);
                }
                else
                {
                    AddAlias(aliasToField, alias, alias);
                    columnType = existingStruct.Columns[alias].DataType;
                }
                resultStruct.Columns.Add(new DataColumn(alias, columnType));
            }
            // Returns the result structure and the alias map in an array that callers read by
            // position, as OpenDataReader does.
            return new object[] { resultStruct, aliasToField };

        }

        /// <summary>
        /// When an alias repeats, the first mapping is kept and later ones are ignored.
        /// </summary>
        private void AddAlias(Dictionary<string, string> aliasToField, string alias, string field)
        {
            if (!aliasToField.ContainsKey(alias))
                aliasToField.Add(alias, field);
        }

        /// <summary>
        /// Joins the column names with ", ". For example, columns Id, pk and Nombre give "Id, pk,
        /// Nombre", and a table with no columns gives "".
        /// </summary>
        private string GetColumnList(DataTable table)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(200);
            string separator = "";
            foreach (DataColumn column in table.Columns)
            {
                builder.Append(separator + column.ColumnName);
                separator = ", ";
            }
            return builder.ToString();
        }

        /// <summary>
        /// Rows are delivered only through callBack. The select list, filter and row limit are not
        /// passed to the manager.
        /// </summary>
        internal override void SendChangesWithCallback(long[] idLayers, string[] values, string[] fields, DateTime date, DataCallBack callBack, object customData, string selectClause, string whereClause, int maxRows)
        {
            try
            {
                TrackRequest(true);
                VerifyConnection();
                cacheManager.DataByAttributes(idLayers, values, fields, date, callBack, customData);
            }
            finally
            {
                TrackRequest(false);
            }
        }

        /// <summary>
        /// Reads rows by object id and passes each table through ResetColumnValues, like the other
        /// reads.
        /// </summary>
        internal override System.Data.DataSet GetDataSetByLayers(long[] idLayers, long[] oids, DateTime date)
        {
            try
            {
                TrackRequest(true);
                VerifyConnection();
                DataSet data = cacheManager.DataByOid(idLayers, oids, date);
                for (int i = 0; i < data.Tables.Count; i++)
                {
                    UtilidadesBD.ResetColumnValues(data.Tables[i]);
                }
                return data;
            }
            finally
            {
                TrackRequest(false);
            }
        }

        /// <summary>
        /// Version ranges are not served this way here; the result is always an empty data set.
        /// </summary>
        internal override System.Data.DataSet GetDataByVersions(long[] idLayers, int[] discards, int[] syncFrom, long[] oids, int[] syncTo)
        {
            return new DataSet();
        }

        public override System.Data.DataSet GetCatalog()
        {
            // Reloads only when CatalogNeedsRefresh says so. Inside VerifyConnection's first call,
            // the manager is assigned before this runs, so the VerifyConnection call below finds
            // it set and does not recurse again.
            if (CatalogNeedsRefresh())
            {
                VerifyConnection();
                DataSet catalog = cacheManager.GetCatalog();
                catalogNotLoaded = false;
                cachedCatalogHash = catalogHash;
                // Expects at least one row in the catalog's Tabla table; its IdFuenteLocal forms
                // the ObjectCache key "CatalogoCache_<id>".
                long idSource = Convert.ToInt64(catalog.Tables["Tabla"].Rows[0]["IdFuenteLocal"]);
                ObjectCache.Set("CatalogoCache_" + idSource.ToString(), catalog);
                dsCatalogos = (DataSet)ObjectCache.Get("CatalogoCache_" + idSource.ToString());
                SaveCatalogCache();
                ValidateLayerRows(catalog);
                UtilidadesBD.AddCampoDc_Type(catalog);
                // dsCatalogos ends up referring to the catalog instance that ValidateLayerRows and
                // AddCampoDc_Type were run on, whatever ObjectCache.Get returned above.
                dsCatalogos = catalog;
            }
            return dsCatalogos;
        }

        /// <summary>
        /// Fingerprints the cache files: starting from 1, XORs the length and the creation ticks of
        /// every .cdy file in each directory. For one file of 100 bytes created at ticks T, the
        /// result is 1 ^ 100 ^ T. Only the top level of each directory is searched, and a missing
        /// directory makes GetFiles throw.
        /// </summary>
        public override long GetCatalogHashCode()
        {
            long hash = 1L;
            foreach (string directory in directories)
            {
                string path = Translator.T(directory);
                DirectoryInfo info = new DirectoryInfo(path);
                foreach (FileInfo file in info.GetFiles("*.cdy"))
                {
                    hash ^= file.Length;
                    hash ^= file.CreationTime.Ticks;
                }
            }
            return hash;
        }

        /// <summary>
        /// Success means the catalog could be read; any exception gives false.
        /// </summary>
        public override bool TestConnection()
        {
            try
            {
                GetCatalog();
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal override long GetRelationId(int relationType, string name, long idLayer)
        {
            return -1L;
        }

        internal override long GetNextLayerId(long idSource, int count)
        {
            return -1000000L;
        }

        /// <summary>
        /// SQL is never run against the cache, so this always throws.
        /// </summary>
        public override System.Data.DataTable ExecuteQuery(long idSource, string sql)
        {
            throw new Exception(Translator.T("Consultas no disponibles en la caché"));
        }

        /// <summary>
        /// The select clause is passed to DataBySelect as a one-element array.
        /// </summary>
        internal override System.Data.DataTable GetLayerDataTable(long idLayer, string[] fields, string[] values, string selectClause, DateTime date)
        {
            DataTable result;
            try
            {
                TrackRequest(true);
                VerifyConnection();
                result = cacheManager.DataBySelect(idLayer, fields, values, date, new string[] { selectClause });
            }
            finally
            {
                TrackRequest(false);
            }
            return result;
        }

        internal sealed override System.Data.DataSet GetCodelistChanges(long idLayer, System.Collections.ArrayList layers, object[] discards,
            arrayVersion[] saiSyncVersion, arrayVersion[] msiSyncVersion, out arrayVersion[] newVersion, 
            out System.Data.DataTable info, object[] oids, object[] extra)
        {
            // Converts the per-layer version objects to plain integers for the cache's own source
            // id, taken from IdFuente in the first Tabla row. It reads dsCatalogos directly, so
            // the catalog must already be loaded. saiSyncVersion and msiSyncVersion need at least
            // one entry per layer.
            int[] syncFrom = new int[layers.Count];
            int[] syncTo = new int[layers.Count];

            // Obtenemos el SourceId de la cache
            long idsrc = Convert.ToInt64(dsCatalogos.Tables["Tabla"].Rows[0]["IdFuente"]);
            for (short i = 0; i < layers.Count; i++)
            {
                syncFrom[i] = saiSyncVersion[i].versionServ(idsrc);
                syncTo[i] = msiSyncVersion[i].versionServ(idsrc);
            }

            int[] newSync;
            DataSet dsR = LoadVersionedData(idLayer, layers, discards, syncFrom, syncTo, out newSync, out info, oids);

            // Wraps each new sync number back into an arrayVersion under the same source id.
            newVersion = arrayVersion.createArray(layers.Count);
            for (short i = 0; i < layers.Count; i++)
            {
                newVersion[i].add(idsrc, newSync[i]);
            }

            return dsR;
        }

        /// <param name="newSync">Array con las nuevas sincronizaciones para las capas</param>
        internal DataSet LoadVersionedData(long idLayer, System.Collections.ArrayList layers, object[] discards, int[] syncFrom, int[] syncTo, out int[] newSync,
             out System.Data.DataTable info, object[] oids)
        {

            // Builds one table per layer, named by the layer id, in the same order as layers.
            DataSet dsRespuesta = new DataSet();

            newSync = new int[layers.Count];
            info = new DataTable();


            #region Tratamiento del resto de catálogos 

            // A syncTo of -1 means no upper bound and is replaced by int.MaxValue in the caller's
            // own array. For example, {-1, 40} becomes {int.MaxValue, 40}.
            int defaultSyncTo = int.MaxValue;
            VerifyConnection();


            long[] currentLayer = new long[1];

            try
            {
                TrackRequest(true);

                for (int i = 0; i < layers.Count; i++)
                {
                    currentLayer[0] = (long)layers[i];

                    if (syncTo[i] == -1)
                        syncTo[i] = defaultSyncTo;

                    DataSet layerData = null;
                    int minSinchro = syncFrom[i];
                    // A first oid of -4 selects by oid with a default date, then marks as deleted
                    // the rows whose sincro is below syncFrom. With minSinchro 10, a row with
                    // sincro 7 is deleted and one with 12 is kept. Any other first oid reads the
                    // sync range with the discards and oids.
                    if (((long[])oids[i])[0] == -4)
                    {
                        layerData = cacheManager.DataByOid(currentLayer, (long[])oids[i], new DateTime());
                        if (minSinchro > 0)
                        {
                            // Quita los registros con "sincro" menor que la sincronización mínima
                            if (layerData != null)
                            {
                                foreach (DataTable dt2 in layerData.Tables)
                                {
                                    if (dt2.Columns["sincro"] != null)
                                    {
                                        foreach (DataRow dr2 in dt2.Rows)
                                        {
                                            if (((int)(dr2["sincro"])) < minSinchro)
                                                dr2.Delete();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        layerData = cacheManager.Data(currentLayer, (int[])discards[i], syncFrom[i], syncTo[i], (long[])oids[i]);
                    }

                    // Only the first table is used. It is removed from its own data set before
                    // being added here, because a DataTable can belong to only one DataSet.
                    DataTable layerTable = layerData.Tables[0];
                    layerTable.TableName = currentLayer[0].ToString();
                    layerData.Tables.Remove(layerTable);

                    dsRespuesta.Tables.Add(layerTable);

                    UtilidadesBD.ResetColumnValues(layerTable);
                }

                // Gets idLayer and sql columns; this method adds no rows to it.
                DataColumn colCapas = info.Columns.Add("idLayer");

                DataColumn colSQl = info.Columns.Add("sql");


                int maxSycnro = MaxValueOf(syncTo);

                // New sync numbers come from the manager's current version for each layer.
                for (int pri = 0; pri < layers.Count; pri++)
                {
                    newSync[pri] = cacheManager.DameVersion((long)layers[pri]);
                }

            }
            catch (OperationCanceledException)
            {
                // Limpiar tablas
                dsRespuesta.Tables.Clear();

                // Mete estructura de tablas vacías en el dataset
                foreach (long layer in layers)
                {
                    DataTable tableStruct = cacheManager.GetTableStructure(layer);
                    tableStruct.TableName = layer.ToString();
                    dsRespuesta.Tables.Add(tableStruct);
                }

                return dsRespuesta;
            }
            finally
            {
                TrackRequest(false);
            }
            #endregion


            return dsRespuesta;
        }

        /// <summary>
        /// Starts at 0, so an empty array or one with only negative values gives 0. For example,
        /// {3, 9, 5} gives 9.
        /// </summary>
        internal int MaxValueOf(int[] sincrosHasta)
        {
            int maxSycnro = 0;
            for (int i = 0; i < sincrosHasta.Length; i++)
            {
                if (sincrosHasta[i] >= maxSycnro)
                    maxSycnro = sincrosHasta[i];
            }
            return maxSycnro;
        }
        #endregion


        /// <summary>
        /// Shows only the first directory.
        /// </summary>
        public override string ToString()
        {
            if (directories == null || directories.Length == 0)
                return "Cache sin directorios";

            return "Cache de " + directories[0];
        }

        #region IServerAccess Members
        [System.ComponentModel.Category("Internal"), Browsable(false)]
        public override string Category
        {
            get { return "Local"; }
        }

        /// <summary>
        /// Setting this does not affect a manager that already exists; ReleaseLocks and
        /// VerifyConnection are needed to open the new directories.
        /// </summary>
        [EditorBrowsable()]
        [Description("Contiene una lista de directorios en donde están los ficheros Caché, con extensión .CDY\n")]
        [Browsable(true)]
        [DisplayName("Directorios")]
        [Category("General")]
        public string[] Directorios
        {
            get
            {
                return directories;
            }
            set
            {
                directories = value;
            }
        }

        [DisplayName("Máximo Elementos Puntuales"), EditorBrowsable()]
        [Browsable(true)]
        [Description("Número maximo de registros de entidades puntuales que se leerán.\n" +
            "Ponga 0 para que no exista límite")]
        [Category("Limitaciones")]
        public override int numMaximoPuntuales
        {
            get
            {
                return maxPointRows;
            }
            set
            {
                maxPointRows = value;
            }
        }

        [DisplayName("Máximo Elementos No Puntuales"), EditorBrowsable()]
        [Browsable(true)]
        [Description("Número maximo de registros de entidades no puntuales que se leerán.\n" +
            "Ponga 0 para que no exista límite")]
        [Category("Limitaciones")]
        public override int numMaximoOtros
        {
            get
            {
                return maxOtherRows;
            }
            set
            {
                maxOtherRows = value;
            }
        }

        [Browsable(true), EditorBrowsable()]
        [Category("General")]
        [Description("Descripción abreviada de esta conexión y los datos que contiene")]
        [DisplayName("Descripción")]
        public override string Description
        {
            get { return description; }
            set
            {
                description = value;
            }
        }

        [DisplayName("Nombre Corto"),
        Description("Alias, o nombre breve y significativo con el que se desea nombrar a esta conexión.\n" +
        "Si se define, será el nombre que se mostrará cuando el sistema le quiera informar sobre esta " +
        "conexión"),
        Browsable(true), EditorBrowsable(), Category("General")]
        public override string ServerAlias
        {
            get { return serverAlias; }
            set
            {
                serverAlias = value;
            }
        }

        [Browsable(false)]
        [Category("Internal")]
        public override bool Singleton
        {
            get { return false; }
        }

        [System.ComponentModel.Category("Internal"), Browsable(false)]
        public override bool IsLocal
        {
            get { return true; }
        }

        /// <summary>
        /// Reopens from scratch and reports success as a boolean.
        /// </summary>
        internal override bool SupportsCodelistCache()
        {
            try
            {
                // The manager and catalog are cleared first, so opening them is tested again. A
                // failure is shown to the user instead of being thrown.
                ReleaseLocks();
                VerifyConnection();
            }

            catch (Exception ex)
            {
                // The dialog title uses the alias when there is one, and the message shows the
                // first directory and the error text.
                string title;
                if (serverAlias.Length > 0)
                    title = "Error en " + serverAlias;
                else
                    title = "Error abriendo la Base";
                DialogResult dr = MessageBox.Show(string.Format(Translator.T("No se puede abrir está base de datos\n\n{0}\n\nDetalles:\n\n{1}"),
                    (Directorios != null && Directorios.Length > 0 ? Directorios[0] : ""), ex.Message), title);
                return false;
            }
            return true;
        }
        #endregion

        #region IAcceso Members

        /// <summary>
        /// Opens the modal editor for this object and returns the form's result.
        /// </summary>
        public override DialogResult EditarAtributos()
        {
            FormAccesoCache form1 =
                new FormAccesoCache(this);
            DialogResult dr1 = form1.ShowDialog();
            return form1.DialogResult;
        }

        public override string GetTypeUbication()
        {
            return "Local";
        }
        /// <summary>
        /// Creates the manager once, copying the current directories and row limits, then loads the
        /// catalog. The manager must be assigned before GetCatalog runs, because GetCatalog calls
        /// back into this method. EstablecerSRIDpeninsula runs on every call with the current
        /// catalog.
        /// </summary>
        internal override void VerifyConnection()
        {
            try
            {
                TrackRequest(true);
                if (cacheManager == null)
                {
                    cacheManager = new ManCache(Directorios, true);
                    cacheManager.maxRowSelGen = this.numMaximoOtros;
                    cacheManager.maxRowsSelPoint = this.numMaximoPuntuales;
                    // Guarda estos resultados
                    dsCatalogos = this.GetCatalog();
                }
                DataDispatcher.EstablecerSRIDpeninsula(dsCatalogos);
            }
            finally
            {
                TrackRequest(false);
            }
        }

        /// <summary>
        /// The path and password are ignored; this only makes sure the cache is open.
        /// </summary>
        internal override void SetCredentials(string path, string pwd)
        {
            VerifyConnection();
        }

        /// <summary>
        /// Drops both the manager and the catalog, so the next VerifyConnection rebuilds them from
        /// the current settings.
        /// </summary>
        internal override void ReleaseLocks()
        {
            if (cacheManager != null)
            {
                cacheManager = null;
            }
            dsCatalogos = null;
        }

        /// <summary>
        /// Reopens the cache, picking up any changed settings.
        /// </summary>
        internal override void ClearPendingState()
        {
            ReleaseLocks();
            VerifyConnection();
        }

        public override int Priority()
        {
            return 1;
        }


        public override object GetAttributeLayer(long nLayer, string campoBusqueda, object clave, string nombreColumna)
        {
            return base.GetAttributeLayer(nLayer, campoBusqueda, clave, nombreColumna);
        }

        public override DataRow GetLayerInfo(long numLayer)
        {
            return base.GetLayerInfo(numLayer);
        }

        /// <summary>
        /// The manager fills one flag per layer into an array sized from capas.
        /// </summary>
        public bool[] TryLayerBox(long[] capas, int[] caja)
        {
            bool[] resultado = new bool[capas.Length];
            VerifyConnection();
            this.cacheManager.tryLayerBox(capas, caja, resultado);
            return resultado;
        }
        #endregion
        #region IServer Members

        /// <summary>
        /// Change-log and version-range queries return null here rather than throwing, so callers
        /// must handle null.
        /// </summary>
        public override DataTable GetDmodStatistic(DateTime initialDate, DateTime endDate, long idSource, string user, long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
        {
            return null;
        }

        public override DataSet GetD_Mod(long idSource, long[] idLayers, Bratetia.Geometry.XBox box, int firstVersion, int maxVersion)
        {
            return null;
        }

        public override DataSet GetD_Mod_Upload(long idLayer, int minVersion, int maxVersion, string operation)
        {
            return null;
        }

        public override DataSet GetDataByVersion(long idLayer, int minVersion, int maxVersion, long firstPk, int numMaxRows)
        {
            return null;
        }

        internal override System.Data.DataSet GetLayerCatalog(long idSource)
        {
            // Calls GetLastVersionBySource before GetCatalog, so the manager must already exist.
            int lastVersion = GetLastVersionBySource(idSource, false);

            DataTable dsCodelistVersion = EmptyCatalogManager.GetEmptyDBCatalog().Tables["CodelistVersion"].Clone();

            List<string> codelistsAdded = new List<string>();
            // Adds one row per distinct codelist table name with a fixed version. For example,
            // Tipos, Tipos, Usos give Codelist_Tipos and Codelist_Usos; GroupCodelist and
            // OrphanRowLog are then appended.
            foreach (DataRow drCodelist in GetCatalog().Tables["Codelist"].Rows)
            {
                string sNameCodelist = drCodelist["TableName"].ToString();
                if (!codelistsAdded.Contains("Codelist_" + sNameCodelist))
                {
                    codelistsAdded.Add("Codelist_" + sNameCodelist);
                    dsCodelistVersion.Rows.Add("Codelist_" + sNameCodelist, 250000000);
                }
            }
            dsCodelistVersion.Rows.Add("GroupCodelist", 250000000);

            dsCodelistVersion.Rows.Add("OrphanRowLog", lastVersion);
            DataSet dsR = new DataSet();
            dsR.Tables.Add(dsCodelistVersion);
            return dsR;
        }

        /// <summary>
        /// Passes the source id to the manager's per-layer version lookup and ignores the flag.
        /// </summary>
        public override int GetLastVersionBySource(long idSource, bool considerarVersionConsolidada)
        {
            return cacheManager.GetVersionForLayer(idSource);
        }

        public override int GetNextVersionWithDataInDmod(long idLayer, int fromVersion)
        {
            throw new Exception("Funcionalidad no disponible");
        }

        public override DataTable GetDataByLayerBoxVersion(long idSource, long idLayer, Bratetia.Geometry.XBox box, int version, long firstPk, int numMaxRows)
        {
            return null;
        }

        /// <summary>
        /// Transactions do nothing because nothing is written.
        /// </summary>
        public override void OpenTransaction()
        {
        }

        public override void CommitTransaction()
        {
        }

        public override void RollbackTransaction()
        {
        }

        /// <summary>
        /// Writes and conflict checks always throw.
        /// </summary>
        public override void MasiveDeleteByGeographicCodelist(long[] layers, long idGeographicCodelist, long oidGeographicCodelist)
        {
            throw new Exception(Translator.T("Método no implementado"));
        }

        public override String DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory)
        {
            throw new Exception(Translator.T("Método no implementado"));
        }

        public override String DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory, DateTime enddate)
        {
            throw new Exception(Translator.T("Método no implementado"));
        }

        public override DataSet DataChangesByGeographicCodelist(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion, long maxVersion)
        {
            return null;
        }

        public override DataTable VerifyConflict(DataSet ds)
        {
            throw new Exception(Translator.T("Método no implementado"));
        }

        public override void DataSave(System.Collections.ArrayList lstLayersChanges, DateTime date, ref System.Data.DataSet dsRespuesta, bool upload, bool masiveImport, bool romperTemporalidadEnUpdate, bool romperTemporalidadEnMasiveImport, string InstanceApplicationId)
        {
            throw new Exception(Translator.T("Método no implementado"));
        }
        #endregion

        #region ICancelable Members

        /// <summary>
        /// Calls MarkDirty on the manager, which must already exist. GetDataWithCallback and
        /// LoadVersionedData catch OperationCanceledException and return empty structures.
        /// </summary>
        public void CancelCurrentRequest()
        {
            cacheManager.MarkDirty();
        }

        #endregion
    }
}
