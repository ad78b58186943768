/*
 * Removes rows from a layer's data table by attribute equality while copying the affected rows
 * into history tables first, and answers questions about history: whether a geographic codelist
 * entity has pending changes, which history versions and rows touch given codelist entities, and
 * whether edited rows conflict with stored ones. DeleteByAttributes builds a condition from paired
 * keys and values, opens a transaction and passes each statement to WriteHistoryCommand, which
 * calls InsertHistoryRows (real rows, or one placeholder from AddUnmatchedHistoryRow), then
 * InsertLayerRecord when any row was recorded, and only then runs the statement on the shared
 * Transaction. DataChangesByGeographicCodelist relies on CollectLayerKeys both for its returned
 * version list and for the layer order numbers it writes into a caller-supplied Hashtable.
 * VerifyConflict checks row by row through ExecuteScalarInt and, on a first-pass conflict,
 * restarts once with small-change resolution enabled.
 */
using System;
using System.Collections;
using System.Data ;
using Bratetia.Preferences;
using Bratetia.Data.DataUtils;
using Bratetia.Globalization;
using Bratetia.Geometry ;
using Bratetia.Spatial ;


namespace Bratetia.Data
{
    /// <summary>
    /// clase de acceso a datos basado en SQL
    /// </summary>
    public abstract partial class ProxyServerSql : ProxyServer, ICacheManager
    {
        #region DeleteByAttributes(idLayer, keys, values, dropHistory, endDate)
        /// <summary>
        /// borra de la capa de la BD indicada los registros que tengan los valores indicados en los atributos indicados
        /// </summary>
        /// <param name="idLayer">capa en la que se desean eliminar los registros</param>
        /// <param name="keys">nombres de los atributos que se van a utilizar para realizar el filtrado para eliminar los registros</param>
        /// <param name="values">valores de los atributos indicados para realizar el filtrado para eliminar los registros</param>
        /// <param name="dropHistory">indica si se deben eliminar los registros de la capa histórica</param>
        /// <param name="endDate">indica la fecha fin que se desea aplicar a la eliminación de registros</param>
        /// <returns>cadena vacía si todo es correcto; en otro caso el mensaje de error</returns>
        public override string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory, DateTime endDate)
        {
            // When this check returns false, the method stops before any transaction is opened and
            // nothing is written; the returned text is formatted from the joined key names and a
            // value read from the layer's info row.
            if (!_UtilBD.HasCascadeDependency(idLayer, keys, values, dsCatalogos))
            {
                // The joined key list is used only to build the message returned on this early
                // exit.
                string keys_string =this.JoinKeys(keys);
                string capa = GetLayerInfo(idLayer)[Internal.StringTable.di(379)].ToString();
                return Translator.T(string.Format(Internal.StringTable.di(49728), keys_string, capa));
            }
            // A single transaction id is taken before any work, and every statement and history
            // row written by this call carries it, which keeps them grouped under one transaction.
            long idTransaccion = GetRelationId(1, Internal.StringTable.di(1838), -1);
            // The table name read here gets a fixed suffix further down, and that suffixed name is
            // used in every statement and history query of this call.
            string tablaCapa = GetAttributeLayer(idLayer, Internal.StringTable.di(715), idLayer, Internal.StringTable.di(379)).ToString();
            bool esCapaTemporal = IsTemporal(idLayer);
            string sqlDelete = "";
            bool deletePrincipal = false;
            DateTime endDateEjec;
            // definimos la fecha fin a aplicar en la eliminación
            if (endDate.Ticks == 0)
            {
                DateTime before = DateTime.Now;
                endDateEjec = new DateTime(before.Year, before.Month, before.Day);
            }
            else
            {
                endDateEjec = endDate;
            }
            // The date text has no zero padding, so month 3 and day 7 appear as "3" and "7", not
            // "03" and "07"; the same text goes into both end-date statements below.
            string endDateEjecStr = endDateEjec.Year.ToString() + Internal.StringTable.di(49888) + endDateEjec.Month.ToString() + Internal.StringTable.di(49888) + endDateEjec.Day.ToString();
            tablaCapa += Internal.StringTable.di(31593);
            #region Montamos la condicion de los atributos a partir de los key y values
            string condicionAtributos = "";
            // Three cases: a non-temporal layer takes the direct path; a temporal layer takes it
            // only when dropHistory is set and HasTemporalCatalogEntry returns true; every other
            // temporal case takes the two-statement end-date path.
            if (esCapaTemporal)
            {
                if (dropHistory)
                {
                    if (this.HasTemporalCatalogEntry())
                    {
                        deletePrincipal = true;
                    }
                }
            }
            else
            {
                deletePrincipal = true;	//es una capa no temporal por lo que se realiza delete directo		
            }

            // Each keys[i] is paired with values[i], and the values are inserted verbatim, so
            // callers must pass them already written as SQL literals. values must be at least as
            // long as keys or an IndexOutOfRangeException is thrown; extra values are ignored, and
            // an empty keys array leaves the condition empty.
            condicionAtributos = "";
            for (int i = 0; i < keys.Length; i++)
            {
                condicionAtributos = condicionAtributos + Internal.StringTable.di(2289) + keys[i] + Internal.StringTable.di(6850) + values[i];
                if (i < keys.Length - 1)
                {
                    // The joining fragment goes only between pairs, so three keys produce two
                    // joins and no trailing fragment.
                    condicionAtributos = condicionAtributos + Internal.StringTable.di(30091);
                }
            }
            #endregion

            // All statements below run inside one transaction, so either every statement and its
            // history rows commit together or the catch rolls them all back.
            try
            {
                OpenTransaction();

                // On the direct path there is one statement, and its history rows are written with
                // the transaction type passed as the fourth argument.
                if (deletePrincipal)
                {
                    sqlDelete = Internal.StringTable.di(49665) + tablaCapa + Internal.StringTable.di(48539) + condicionAtributos ;
                    WriteHistoryCommand(idLayer, idTransaccion, sqlDelete, Internal.StringTable.di(47632), tablaCapa, condicionAtributos);
                }
                else
                {
                    // On the end-date path two statements run in order, each through
                    // WriteHistoryCommand so each records its own history rows under its own
                    // transaction type; both conditions carry the date text, and the history query
                    // of each uses the same condition as its statement so the copied rows match
                    // the rows it affects.
                    string sqlUpdateEndDate = Internal.StringTable.di(50058) + tablaCapa + Internal.StringTable.di(50073) + idTransaccion.ToString() + Internal.StringTable.di(50106) + endDateEjecStr + Internal.StringTable.di(50169) + condicionAtributos + Internal.StringTable.di(50196) + endDateEjecStr + Internal.StringTable.di(50045);
                    WriteHistoryCommand(idLayer, idTransaccion, sqlUpdateEndDate, Internal.StringTable.di(23074), tablaCapa, condicionAtributos + Internal.StringTable.di(50196) + endDateEjecStr + Internal.StringTable.di(50045));
                    sqlDelete = Internal.StringTable.di(49665) + tablaCapa + Internal.StringTable.di(48539) + condicionAtributos + Internal.StringTable.di(50444) + endDateEjecStr + Internal.StringTable.di(50045);
                    WriteHistoryCommand(idLayer, idTransaccion, sqlDelete, Internal.StringTable.di(47632), tablaCapa, condicionAtributos + Internal.StringTable.di(50444) + endDateEjecStr + Internal.StringTable.di(50045));
                }

                // The empty string is the success result; callers tell success from failure by
                // whether the returned text is empty.
                CommitTransaction();
                return "";
            }
            catch (Exception e)
            {
                // The error is logged, a rollback is attempted, and a failure during rollback is
                // swallowed so the caller still receives the original exception's message.
                DataDispatcher.ErrorLogin(e);
                try
                {
                    RollbackTransaction();
                }
                catch { }
                return e.Message;
            }
        }// fin DeleteByAttributes(idLayer, keys, values, dropHistory, endDate)
        #endregion // DeleteByAttributes(idLayer, keys, values, dropHistory, endDate)
        #region WriteHistoryCommand(idLayer, idTransaccion, sqlDelete, tipoTransaccion, tablaCapa, condicionAtributos)
        /// <summary>
        /// copia los registros afectados a la capa histórica y ejecuta la sentencia indicada sobre la capa
        /// </summary>
        void WriteHistoryCommand(long idLayer, long idTransaccion, string sqlDelete, string tipoTransaccion, string tablaCapa, string condicionAtributos)
        {
            // History rows are written before the statement executes, so they capture the rows as
            // they stood before it ran; callers must have opened the transaction first, since the
            // command is bound to Transaction.
            IDbCommand m_Cmd = null;
            try
            {
                int generateCalendar = this.InsertHistoryRows(idLayer, idTransaccion, tipoTransaccion, tablaCapa, condicionAtributos);
                // InsertHistoryRows returns 1 for the placeholder case, so the layer record is
                // written both when real rows were copied and when the layer is in the catalog
                // list; only a match of zero rows skips it.
                if (generateCalendar > 0)
                {
                    InsertLayerRecord(idTransaccion);
                }
                m_Cmd = CreateCommand();
                m_Cmd.CommandText = sqlDelete;
                // Binding to the shared Transaction puts this statement under the commit or
                // rollback done by DeleteByAttributes.
                m_Cmd.Transaction = Transaction;
                int aux = m_Cmd.ExecuteNonQuery();
                return ;
            }
            catch
            {
                // Exceptions go back up to DeleteByAttributes, which rolls back; the finally block
                // disposes the command on both paths.
                throw;
            }
            finally
            {
                if (m_Cmd != null)
                {
                    m_Cmd.Dispose();
                }
            }
        }// fin WriteHistoryCommand(idLayer, idTransaccion, sqlDelete, tipoTransaccion, tablaCapa, condicionAtributos)
        #endregion // WriteHistoryCommand
        #region InsertHistoryRows(idLayer, idTransaccion, tipoTransaccion, tablaCapa, condicionAtributos)
        /// <summary>
        /// realiza la inserción en la capa histórica de la información por eliminar
        /// </summary>
        /// <returns>número de registros tratados</returns>
        int InsertHistoryRows(long idLayer, long idTransaccion, string tipoTransaccion, string tablaCapa, string condicionAtributos)
        {
            // Builds two tables of history rows in a fresh DataSet prepared by CreateSchema and
            // saves both; the returned count is the number of matched rows, or 1 when the
            // placeholder path is taken.
            int contRows;
            DataSet dsCapa = new DataSet();
            CreateSchema(dsCapa);

            // HasLayerRelation returns true when the layer id is absent from the catalog list, so
            // absent layers get their affected rows copied one by one and listed layers get a
            // single placeholder row.
            if (HasLayerRelation(idLayer))
            {
                // inserción en la capa histórica de los registros afectados. se indica el tipo de transacción y la versión
                DataTable dtbl = GetTableStructure(idLayer);
                // The select list starts from a fixed text and is extended only with the optional
                // columns the layer's structure actually has, so the query never names a missing
                // column.
                string sqlSelect = Internal.StringTable.di(50567);
                if (dtbl.Columns.Contains(Internal.StringTable.di(5864)))
                {
                    sqlSelect = sqlSelect + Internal.StringTable.di(50614);
                }
                if (dtbl.Columns.Contains(Internal.StringTable.di(2891)))
                {
                    sqlSelect = sqlSelect + Internal.StringTable.di(50627);
                }
                if (dtbl.Columns.Contains(Internal.StringTable.di(2910)))
                {
                    sqlSelect = sqlSelect + Internal.StringTable.di(50648);
                }
                DataTable dt = new DataTable();
                // The filter here is the same condition the statement will use, so the rows read
                // match the rows the statement affects.
                IDataAdapter sda = this.CreateAdapter(string.Format(Internal.StringTable.di(50669), sqlSelect, tablaCapa, condicionAtributos));
                FillTable(sda, dt);
                string autor = CurrentUserName();
                // The layer's catalog value is parsed as a short; text outside -32768..32767
                // throws OverflowException and non-numeric text throws FormatException, aborting
                // the whole transaction.
                short nCod = short.Parse(GetAttributeLayer(idLayer, Internal.StringTable.di(715), idLayer, Internal.StringTable.di(785)).ToString());
                contRows = dt.Rows.Count;
                // Every matched row yields two new rows, one in each history table, both stamped
                // with the same transaction id and nCod.
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    DataRow newRow = dsCapa.Tables[Internal.StringTable.di(1)].NewRow();
                    newRow[Internal.StringTable.di(34488)] = idTransaccion;
                    newRow[Internal.StringTable.di(2170)] = tipoTransaccion;
                    newRow[Internal.StringTable.di(8668)] = nCod;
                    newRow[Internal.StringTable.di(14833)] = dt.Rows[i][Internal.StringTable.di(18109)];
                    // Optional columns missing from the query result are filled with 0, or DBNull
                    // for the third one, so the history row is complete whatever the layer schema.
                    if (dt.Columns[Internal.StringTable.di(2891)] != null)
                    {
                        newRow[Internal.StringTable.di(2891)] = dt.Rows[i][Internal.StringTable.di(2891)];
                    }
                    else
                    {
                        newRow[Internal.StringTable.di(2891)] = 0;
                    }
                    if (dt.Columns[Internal.StringTable.di(2910)] != null)
                    {
                        newRow[Internal.StringTable.di(2910)] = dt.Rows[i][Internal.StringTable.di(2910)];
                    }
                    else
                    {
                        newRow[Internal.StringTable.di(2910)] = 0;
                    }
                    if (dt.Columns[Internal.StringTable.di(5864)] != null)
                    {
                        newRow[Internal.StringTable.di(34507)] = dt.Rows[i][Internal.StringTable.di(5864)];
                    }
                    else
                    {
                        newRow[Internal.StringTable.di(34507)] = DBNull.Value;
                    }
                    // The author and the timestamp are taken once per row from the current user
                    // and clock, so rows of one call may differ by milliseconds.
                    newRow[Internal.StringTable.di(34518)] = 1;
                    newRow[Internal.StringTable.di(34535)] = autor;
                    newRow[Internal.StringTable.di(34550)] = DateTime.Now;
                    newRow[Internal.StringTable.di(34565)] = dt.Rows[i][Internal.StringTable.di(6864)];
                    dsCapa.Tables[Internal.StringTable.di(1)].Rows.Add(newRow);

                    DataRow drowT = dsCapa.Tables[Internal.StringTable.di(34861)].NewRow();
                    drowT[Internal.StringTable.di(34878)] = idTransaccion;
                    drowT[Internal.StringTable.di(34897)] = nCod;
                    drowT[Internal.StringTable.di(34914)] = dt.Rows[i][Internal.StringTable.di(18109)];
                    drowT[Internal.StringTable.di(34925)] = dt.Rows[i][Internal.StringTable.di(6927)];
                    drowT[Internal.StringTable.di(34954)] = 0;
                    dsCapa.Tables[Internal.StringTable.di(34861)].Rows.Add(drowT);
                }
            }
            else
            {
                // The placeholder counts as one row so WriteHistoryCommand still writes the layer
                // record for this transaction.
                contRows = 1;
                AddUnmatchedHistoryRow(dsCapa, idTransaccion, idLayer);
            }

			// actualizar en la BD
            dnIxManager.UpdateDMod(dsCapa);

			// The first history table is saved before the second; both go through SaveTable with
			// the same fixed arguments.
			bool actualizacionCorrecta = this.SaveTable(dsCapa.Tables[Internal.StringTable.di(1)], Internal.StringTable.di(1), 0, Internal.StringTable.di(49715), true);
            this.SaveTable(dsCapa.Tables[Internal.StringTable.di(34861)], Internal.StringTable.di(34861), 0, Internal.StringTable.di(49715), true);
            // After batches of more than 100000 rows a full collection is forced and finalizers
            // awaited to release the large DataTables before continuing; smaller batches skip
            // this.
            if (contRows > 100000)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

			return contRows;
        }//fin InsertHistoryRows(idLayer, idTransaccion, tipoTransaccion, tablaCapa, condicionAtributos)
        #endregion //InsertHistoryRows(idLayer, idTransaccion, tipoTransaccion, tablaCapa, condicionAtributos)
        #region AddUnmatchedHistoryRow(old_ds, idTransaccion, idcapa)
        /// <summary>
        /// Adds one row to the first history table only, with -1 in both identifier fields, zeros
        /// and DBNull in the optional fields, and a fixed transaction type instead of one passed by
        /// the caller.
        /// </summary>
        void AddUnmatchedHistoryRow(DataSet old_ds, long idTransaccion, long idcapa)
        {
            // rellenar estructura para los datos funcionales de transacción

            short nCod = short.Parse(GetAttributeLayer(idcapa, Internal.StringTable.di(715), idcapa, Internal.StringTable.di(785)).ToString());
            DataRow drow = old_ds.Tables[Internal.StringTable.di(1)].NewRow();
            drow[Internal.StringTable.di(34488)] = idTransaccion;
            drow[Internal.StringTable.di(2170)] = Internal.StringTable.di(2198);
            drow[Internal.StringTable.di(8668)] = nCod;
            drow[Internal.StringTable.di(14833)] = -1;
            drow[Internal.StringTable.di(34565)] = -1;
            drow[Internal.StringTable.di(2891)] = 0;
            drow[Internal.StringTable.di(2910)] = 0;
            drow[Internal.StringTable.di(34507)] = DBNull.Value;
            drow[Internal.StringTable.di(34518)] = 1;
            drow[Internal.StringTable.di(34535)] = CurrentUserName();
            drow[Internal.StringTable.di(34550)] = DateTime.Now;
            old_ds.Tables[Internal.StringTable.di(1)].Rows.Add(drow);
        }//fin AddUnmatchedHistoryRow(old_ds, idTransaccion, idcapa)
        #endregion // AddUnmatchedHistoryRow
        #region HasLayerRelation(idCapa)
        /// <summary>
        /// comprueba si la capa no figura en la lista del catálogo
        /// </summary>
        /// <param name="idCapa">capa en la que hay que realizar el drop</param>
        /// <returns>false si la capa aparece en la lista; true en otro caso</returns>
        bool HasLayerRelation(long idCapa)
        {
            // obtenemos los metadatos de estructura de la BD
            DataSet st_box = GetCatalog();
            // A missing catalog row means no layer is listed, so every layer is treated as absent
            // and gets real history rows.
            DataRow[] fila = st_box.Tables[Internal.StringTable.di(92)].Select(Internal.StringTable.di(50728));
            if (fila == null || fila.Length == 0)
            {
                return true;
            }
            // The stored list is upper-cased, trimmed and split on four separators, at most 500
            // pieces, dropping empty pieces; each piece is compared with the decimal text of the
            // id, so id 12 matches "12" but not "012".
            string HistoricLayers = fila[0][Internal.StringTable.di(178)].ToString().ToUpper().Trim();
            foreach (string hist_layer in HistoricLayers.Split(new string[] { Internal.StringTable.di(2330), Internal.StringTable.di(21707), Internal.StringTable.di(2289), Internal.StringTable.di(50809) }, 500, StringSplitOptions.RemoveEmptyEntries))
            {
                if (hist_layer.ToUpper().Equals(idCapa.ToString().ToUpper()))
                {
                    return false;
                }
            }
            return true;
        }//fin HasLayerRelation(idCapa)
        #endregion // HasLayerRelation
        #region JoinKeys(lista)
        // analiza el array de strings pasado (lista) y lo convierte en un string que contiene los elementos del array
        // separados por el separador
        string JoinKeys(string[] lista)
        {

            // An empty array returns "", and a single element is returned without any separator.
            String retorno = "";
            bool primero = true;
            foreach (string elemento in lista)
            {
                if (!primero)
                {
                    retorno += Internal.StringTable.di(48521);
                }
                primero = false;
                retorno += elemento;
            }
            return retorno;
        }//fin JoinKeys(lista)
        #endregion // JoinKeys
        #region HasTemporalCatalogEntry()
        bool HasTemporalCatalogEntry()
        {
            // cargamos los metadatos
            DataSet st_box = GetCatalog();
            // Returns true only when the catalog row exists and its value, upper-cased and
            // trimmed, equals one of two fixed texts; a missing row gives false.
            DataRow[] fila = st_box.Tables[Internal.StringTable.di(92)].Select(Internal.StringTable.di(50812));
            if (fila == null || fila.Length == 0)
            {
                return false;
            }
            string tipoProvincia = fila[0][Internal.StringTable.di(178)].ToString().ToUpper().Trim();
            if (tipoProvincia == Internal.StringTable.di(14748) || tipoProvincia == Internal.StringTable.di(14751))
            {
                return true;
            }
            return false;
        }// fin HasTemporalCatalogEntry()
        #endregion // HasTemporalCatalogEntry
        #region InsertLayerRecord(version)
        /// <summary>
        /// guarda la información de la transacción y su entrada en el histórico
        /// </summary>
        /// <param name="version">código de la transacción</param>
        void InsertLayerRecord(long version)
        {
            // cargamos los metadatos
            long idLayerTransac = GetCatalogEntryId(Internal.StringTable.di(17803));
            // A missing or non-positive catalog id makes the method return without writing
            // anything, and the caller is not told.
            if (idLayerTransac <= 0)
            {
                return;
            }
            // The lock check runs before any row is built, so a locked state stops the method
            // before either save; the same constant 7 is also written into a field of the record
            // below.
            this.EnsureNotLocked(7);
            DataTable dtblTran;
            dtblTran = dtblTran = GetTableStructure(idLayerTransac);
            // Two fresh ids are taken: one for the record's own id field and one for its oid
            // field; the history row below reuses both, tying it to this record.
            long idGenerador = GetRelationId(1, Internal.StringTable.di(50871), -1);
            long oidTransaccion = GetRelationId(1, Internal.StringTable.di(1702), -1);
            DataRow drowT = dtblTran.NewRow();
            drowT[Internal.StringTable.di(18109)] = idGenerador;
            drowT[Internal.StringTable.di(6864)] = oidTransaccion;
            drowT[Internal.StringTable.di(6927)] = version;
            drowT[Internal.StringTable.di(18120)] = DateTime.Now;			// fecha de la transacción
            drowT[Internal.StringTable.di(18135)] = CurrentUserName();		// autor de la transacción
            drowT[Internal.StringTable.di(18150)] = "";
            drowT[Internal.StringTable.di(18161)] = 7;
            drowT[Internal.StringTable.di(18182)] = "";
            drowT[Internal.StringTable.di(18201)] = 0;
            // The application field falls back to defaultText when ApplicationUpload is empty.
            if (DataDispatcher.ApplicationUpload != "")
            {
                drowT[Internal.StringTable.di(18212)] = DataDispatcher.ApplicationUpload;
            }
            else
            {
                drowT[Internal.StringTable.di(18212)] = defaultText;		// aplicación que ha realizado la transacción
            }
            dtblTran.Rows.Add(drowT);
            // The transaction record is saved at once, before its history row is built.
            this.SaveTable(dtblTran, Internal.StringTable.di(50902), idLayerTransac, Internal.StringTable.di(49715), true);

            // creamos las inserciones en las tablas de histórico
            short nCod = System.Convert.ToInt16(GetAttributeLayer(idLayerTransac, Internal.StringTable.di(715), idLayerTransac, Internal.StringTable.di(785)));
            DataSet dsCapa = new DataSet();
            CreateSchema(dsCapa);
            // The history row carries the transaction code passed in as version, a fixed
            // transaction type, and the two ids generated above.
            DataRow drow = dsCapa.Tables[Internal.StringTable.di(50931)].NewRow();
            drow[Internal.StringTable.di(34488)] = version;
            drow[Internal.StringTable.di(2170)] = Internal.StringTable.di(23071);
            drow[Internal.StringTable.di(8668)] = nCod;
            drow[Internal.StringTable.di(14833)] = idGenerador;
            drow[Internal.StringTable.di(2891)] = 0;
            drow[Internal.StringTable.di(2910)] = 0;
            drow[Internal.StringTable.di(34507)] = DBNull.Value;
            drow[Internal.StringTable.di(34518)] = 1;
            drow[Internal.StringTable.di(34535)] = CurrentUserName();
            drow[Internal.StringTable.di(34550)] = DateTime.Now;
            drow[Internal.StringTable.di(34565)] = oidTransaccion;
            dsCapa.Tables[Internal.StringTable.di(50931)].Rows.Add(drow);

            // actualizamos la BBDD en local
            bool actualizacionCorrecta = this.SaveTable(dsCapa.Tables[Internal.StringTable.di(1)], Internal.StringTable.di(1), 0, Internal.StringTable.di(49715), true);
        }//fin InsertLayerRecord(version)
        #endregion // InsertLayerRecord
        #region PendingChanges(idLayerGeographicCodelist, oidGeographicCodelist)
        /// <summary>
        /// Checks run in order: the first lookup must return a row whose id matches the argument,
        /// or an exception is thrown; the layer list and the last version must be readable and
        /// non-empty, or false is returned; the entity must exist now, or an exception is thrown;
        /// finally a count query decides the result.
        /// </summary>
        public override bool PendingChanges(long idLayerGeographicCodelist, long oidGeographicCodelist)
        {
            int ultimaVersionMC = 0;
            string strSql = Internal.StringTable.di(50942);
            DataTable dtblDatos = new DataTable();
            DataTable dtblLayer = new DataTable();
            string listaCapasHST = "";
            IDataAdapter Dap = this.CreateAdapter(strSql);
            this.FillTable(Dap, dtblDatos);
            if (dtblDatos.Rows.Count == 0)
            {
                throw new Exception(Internal.StringTable.di(51082));
            }
            // The argument must name the same layer the first lookup reports; a different id
            // throws instead of returning false.
            long id_capa_geographic_code = Convert.ToInt64(dtblDatos.Rows[0][Internal.StringTable.di(13629)]);
            if (id_capa_geographic_code != idLayerGeographicCodelist)
            {
                throw new Exception(Internal.StringTable.di(19202) + idLayerGeographicCodelist.ToString() + Internal.StringTable.di(51179));
            }
            // Failures in this lookup and the next become false instead of exceptions, unlike the
            // checks before and after them.
            try
            {
                strSql = Internal.StringTable.di(51222);
                dtblLayer = new DataTable();
                Dap = this.CreateAdapter(strSql);
                this.FillTable(Dap, dtblLayer);
                if (dtblLayer.Rows.Count == 0)
                {
                    return false;
                }
                listaCapasHST = "";
                // Layer ids from the first column are joined with a separator, so rows 4, 7 and 9
                // give "4", separator, "7", separator, "9".
                for (int i = 0; i < dtblLayer.Rows.Count; i++)
                {
                    if (i > 0)
                    {
                        listaCapasHST = listaCapasHST + Internal.StringTable.di(2330);
                    }
                    listaCapasHST = listaCapasHST + dtblLayer.Rows[i][0].ToString();
                }
            }
            catch
            {
                return false;
            }
            try
            {
                strSql = Internal.StringTable.di(51414);
                dtblDatos = new DataTable();
                Dap = this.CreateAdapter(strSql);
                this.FillTable(Dap, dtblDatos);
                if (dtblDatos.Rows.Count == 0)
                {
                    return false;
                }
                // The first cell is read as the version and goes into the final count query.
                ultimaVersionMC = Convert.ToInt32(dtblDatos.Rows[0][0]);
            }
            catch
            {
                return false;
            }
            // The entity is read as of the current time, and only its first row is used for the
            // key values below.
            DataSet dsActual = this.GetDataSetByLayers(new long[]{idLayerGeographicCodelist}, new long[]{oidGeographicCodelist}, DateTime.Now);
            if (dsActual.Tables[0].Rows.Count == 0)
            {
                throw new Exception(Internal.StringTable.di(51560) + oidGeographicCodelist + Internal.StringTable.di(51575) + idLayerGeographicCodelist);
            }

            // The second key column is optional; an empty name leaves it out of the filter, so the
            // count then matches on the first key alone.
            string columnName1 = RelationUtils.GetCodelistKey(dsCatalogos, idLayerGeographicCodelist);
            string columnName2 = RelationUtils.GetParentKey(dsCatalogos, idLayerGeographicCodelist);
            strSql = Internal.StringTable.di(51624) + ultimaVersionMC.ToString() + Internal.StringTable.di(2732) + columnName1 + Internal.StringTable.di(6850) + dsActual.Tables[0].Rows[0][columnName1];
            if (columnName2 != "")
            {
                strSql = strSql + Internal.StringTable.di(2732) + columnName2 + Internal.StringTable.di(6850) + dsActual.Tables[0].Rows[0][columnName2];
            }
            strSql = strSql + Internal.StringTable.di(51711) + listaCapasHST + Internal.StringTable.di(2167);
            dtblDatos = new DataTable();
            Dap = this.CreateAdapter(strSql);
            this.FillTable(Dap, dtblDatos);
            // The first cell of the count result decides the answer: zero gives false and any
            // other value gives true.
            int result = Convert.ToInt32(dtblDatos.Rows[0][0]);
            if (result == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }//fin PendingChanges(idLayerGeographicCodelist, oidGeographicCodelist)
        #endregion // PendingChanges
        #region m_DataChangesByGeographicCodelist
        /// <summary>
        /// obtiene los registros de histórico que afectan a los entes geográficos indicados para el rango de versiones indicados
        /// </summary>
        /// <param name="idLayer">capa(s) para las que se desea obtener los datos</param>
        /// <param name="idLayerGeographicCodelist">capa de entes geográficos a obtener</param>
        /// <param name="oidsGeographicCodelist">ids de entes geográficos a obtener</param>
        /// <param name="minVersion">versión a partir de la que se desean tiene en cuenta para obtener aquellos registros que hayan estado afectados por el ente geográfico</param>
        /// <param name="maxVersion">versión hasta la que se desean tiene en cuenta para obtener aquellos registros que hayan estado afectados por el ente geográfico</param>
        /// <returns>dataset con la lista de registros que han estado afectados</returns>
        public override DataSet DataChangesByGeographicCodelist(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion, long maxVersion)
        {
            // This local catalog hides the class field of the same name for the rest of the
            // method.
            DataSet dsCatalogos = GetCatalog();
            ArrayList hstGeographicCodelistVersions = null;
            string oidVersions = "";
            string listLayerCodelist = "";
            DataRow[] layerRows = null;
            string strSql = "";
            DataSet dsResultado = new DataSet();
            int[] layerEnteGeograficoNumOrder = new int[idLayer.Length];
            string[] idTablaDatos = new string[idLayer.Length];
            Hashtable hshIdCapaColumnaEnteGeo = new Hashtable();

			#region Control acceso a historicos
			strSql=Internal.StringTable.di(5378);       
            DataTable dtLastVersionHst = new DataTable();
            IDataAdapter da = this.CreateAdapter(strSql);
            this.FillTable(da, dtLastVersionHst);
			// The highest version allowed is the query result minus one: a result of 120 allows
			// versions up to 119, and maxVersion 120 throws.
			long ultimaVersionEnHst = Convert.ToInt64(dtLastVersionHst.Rows[0][0])-1;
			
			// Comprobamos que el rango de consulta se encuentra dentro de las versiones en el histórico 
			if (minVersion>ultimaVersionEnHst || maxVersion >ultimaVersionEnHst)
			{
                throw new Exception(Translator.T(Internal.StringTable.di(51806)));
			}

			// When the proxy is writable a second bound is checked too; it is skipped if the query
			// returns no rows or a null first cell.
			if (!_readOnly)
			{
				strSql=Internal.StringTable.di(51938); 
				dtLastVersionHst = new DataTable();
				da = this.CreateAdapter(strSql);
				this.FillTable(da, dtLastVersionHst);

				if (dtLastVersionHst!=null && dtLastVersionHst.Rows.Count>0)
				{
					if (dtLastVersionHst.Rows[0][0]!=DBNull.Value)
					{
						long ultimaVersionHst = Convert.ToInt64(dtLastVersionHst.Rows[0][0])-1;
						// Comprobamos que el rango de consulta se encuentra dentro de las versiones en el histórico 
						if (minVersion>ultimaVersionHst || maxVersion >ultimaVersionHst)
						{
	                        throw new Exception(Translator.T(Internal.StringTable.di(51806)));
						}
					}
				}
			}
			#endregion Control acceso a históricos
           
            // primero obtenemos las distintas versiones que existirán en el histórico para ese ente
            hstGeographicCodelistVersions = CollectLayerKeys(idLayer, idLayerGeographicCodelist, oidsGeographicCodelist, minVersion, maxVersion, ref hshIdCapaColumnaEnteGeo);
            // When no versions are found the returned DataSet has no tables at all, so callers
            // must not assume table 0 exists.
            if (hstGeographicCodelistVersions.Count == 0)
            {
                return dsResultado;
            }
            // The versions are joined with a separator into one list used in both the summary
            // query and every per-layer query.
            for (int i = 0; i < hstGeographicCodelistVersions.Count; i++)
            {
                if (oidVersions == "")
                {
                    oidVersions = hstGeographicCodelistVersions[i].ToString();
                }
                else
                {
                    oidVersions = oidVersions + Internal.StringTable.di(2330) + hstGeographicCodelistVersions[i].ToString();
                }
            }
            // ahora obtenemos la lista de capas que podrían estar afectadas por el ente geográfico
            for (int i = 0; i < idLayer.Length; i++)
            {
                // Each requested layer must have a catalog row; a missing row throws
                // IndexOutOfRangeException at index 0.
                layerRows = dsCatalogos.Tables[Internal.StringTable.di(195)].Select(Internal.StringTable.di(5232) + idLayer[i].ToString());
                layerEnteGeograficoNumOrder[i] = int.Parse(layerRows[0][Internal.StringTable.di(785)].ToString());
                idTablaDatos[i] = layerRows[0][Internal.StringTable.di(379)].ToString();

                // Only layers whose order number CollectLayerKeys put into the hashtable are
                // included in the list.
                if (hshIdCapaColumnaEnteGeo.ContainsKey(layerEnteGeograficoNumOrder[i]) == true)
                {
                    if (listLayerCodelist == "")
                    {
                        listLayerCodelist = layerEnteGeograficoNumOrder[i].ToString();
                    }
                    else
                    {
                        listLayerCodelist = listLayerCodelist + Internal.StringTable.di(2330) + layerEnteGeograficoNumOrder[i].ToString();
                    }
                }
            }

            // The first result table holds the summary query and is added first, so the DataSet
            // holds it followed by one table per matching layer, named by the layer id.
            strSql = Internal.StringTable.di(52039) + oidVersions + Internal.StringTable.di(52120) + listLayerCodelist + Internal.StringTable.di(2167);
            strSql = strSql + Internal.StringTable.di(52159);

            DataTable dtLayer = new DataTable(Internal.StringTable.di(1));
            da = this.CreateAdapter(strSql);
            this.FillTable(da, dtLayer);
            dsResultado.Tables.Add(dtLayer);

            for (int i = 0; i < idLayer.Length; i++)
            {
                if (hshIdCapaColumnaEnteGeo.ContainsKey(layerEnteGeograficoNumOrder[i]) == true)
                {
                    // Each per-layer query reads the layer's own data table, filtered by the
                    // joined versions and the layer's order number.
                    strSql = Internal.StringTable.di(46808) + idTablaDatos[i] + Internal.StringTable.di(52216) + this.BuildAttributeFilter(Internal.StringTable.di(52229), idTablaDatos[i]) + Internal.StringTable.di(52260);
                    strSql = strSql + Internal.StringTable.di(52295) + oidVersions + Internal.StringTable.di(52384) + layerEnteGeograficoNumOrder[i].ToString();
                    strSql = strSql + Internal.StringTable.di(52415);
                    DataTable dtLH = new DataTable(idLayer[i].ToString());
                    da = this.CreateAdapter(strSql);
                    this.FillTable(da, dtLH);
                    dsResultado.Tables.Add(dtLH);					
				}
            }
            return dsResultado;
        }//fin m_DataChangesByGeographicCodelist
        // obtiene la lista de versiones que existen en el historico para ese ente geografico
        // hshIdCapaColumnaEnteGeo se rellena con los números de orden de las capas afectadas
        ArrayList CollectLayerKeys(long[] idLayer, long idLayerGeographicCodelist, long[] oidsGeographicCodelist, long minVersion, long maxVersion, ref Hashtable hshIdCapaColumnaEnteGeo)
        {
            // Returns the distinct history versions, parsed as long, found for the given entities
            // within minVersion..maxVersion, and records in hshIdCapaColumnaEnteGeo the order
            // number of every layer those queries report.
            string strSql;
            DataRow[] fLayer = null;
            int layerEnteGeoNumOrd = -1;
            int i;
            DataSet dsCatalogos = GetCatalog();
            ArrayList hstGeographicCodelistVersions = new ArrayList();
            ArrayString2 idColumnasTablaEnte = null;
            Hashtable columnasTablaEnteGeo = new Hashtable();
            Hashtable rellenado = new Hashtable();
            ArrayList layersEnteGeo = null;
            DataTable dtLayerCodelist = null;
            IDataAdapter da = null;
            string versionActual = "";

            // Clearing the caller's table first means it reflects only this call, including the
            // early empty returns below.
            hshIdCapaColumnaEnteGeo.Clear();

            // Obtenemos los registros que tiene la entidad
            DataSet current_ds = this.GetDataSetByLayers(new long[] { idLayerGeographicCodelist }, oidsGeographicCodelist, DateTime.Now);
            // No entity rows means an empty version list and an empty hashtable, which makes the
            // caller return an empty DataSet.
            if (current_ds == null || current_ds.Tables.Count == 0)
            {
                return hstGeographicCodelistVersions;
            }
            DataTable hstRows = current_ds.Tables[0];
            if (hstRows == null || hstRows.Rows.Count == 0)
            {
                return hstGeographicCodelistVersions;
            }



            // cargamos las capas en un hash en función de las columnas que tiene la tabla de ente geográfico
            for (i = 0; i < idLayer.Length; i++)
            {
                // Layers sharing a relation pair are grouped into one list, so one pair of queries
                // runs per group; grouping of equal pairs depends on how ArrayString2 behaves as a
                // Hashtable key.
                idColumnasTablaEnte = GetRelationPair(idLayer[i], idLayerGeographicCodelist);
                if (columnasTablaEnteGeo.ContainsKey(idColumnasTablaEnte))
                {
                    layersEnteGeo = (ArrayList)columnasTablaEnteGeo[idColumnasTablaEnte];
                    layersEnteGeo.Add(idLayer[i]);
                }
                else
                {
                    layersEnteGeo = new ArrayList();
                    layersEnteGeo.Add(idLayer[i]);
                    columnasTablaEnteGeo.Add(idColumnasTablaEnte, layersEnteGeo);
                }
            }

            // obtenemos las columns names de la tabla de entes geográficos
            string columnName1;
            string columnName2;
            string columnNameDestino;
            string columnName2Destino;
            // The destination column names returned here are the ones read from the entity rows in
            // the code-filter branch.
            Bratetia.Data.DataUtils.ExtracUtils.GetCodeColumns(dsCatalogos, idLayerGeographicCodelist, out columnName1, out columnName2, out columnNameDestino, out columnName2Destino);

            // Buscamos las versiones del Histórico en las capas afectadas por ese ente geográfico
            var iter2 = columnasTablaEnteGeo.Keys.GetEnumerator();
            while (iter2.MoveNext())
            {
                idColumnasTablaEnte = (ArrayString2)iter2.Current;
                layersEnteGeo = (ArrayList)columnasTablaEnteGeo[idColumnasTablaEnte];
                // The query starts with the version range and then lists the group's order
                // numbers, joined by a separator.
                strSql = Internal.StringTable.di(52448) + minVersion.ToString() + Internal.StringTable.di(44855) + maxVersion.ToString() + Internal.StringTable.di(52557);
                for (i = 0; i < layersEnteGeo.Count; i++)
                {
                    fLayer = dsCatalogos.Tables[Internal.StringTable.di(195)].Select(Internal.StringTable.di(5232) + layersEnteGeo[i].ToString());
                    layerEnteGeoNumOrd = int.Parse(fLayer[0][Internal.StringTable.di(785)].ToString());
                    if (i > 0)
                    {
                        strSql = strSql + Internal.StringTable.di(2330);
                    }
                    strSql = strSql + layerEnteGeoNumOrd.ToString();
                }
                strSql = strSql + Internal.StringTable.di(2167);

                // An empty first column in the pair selects the spatial branch; otherwise the
                // entities' code values filter the history.
                if (idColumnasTablaEnte.string1 == "")
                {
                    // buscamos el bbox de los entes geográficos para ver que capas de datos son afectadas
                    int minPtoX = int.MaxValue;
                    int maxPtoX = int.MinValue;
                    int minPtoY = int.MaxValue;
                    int maxPtoY = int.MinValue;
                    // The union box spans all entity rows: x ranges 10..50 and 40..90 give 10..90.
                    // The values are parsed from their text as int, so non-integer text throws
                    // FormatException.
                    for (i = 0; i < hstRows.Rows.Count; i++)
                    {
                        minPtoX = System.Math.Min(minPtoX, int.Parse(hstRows.Rows[i][Internal.StringTable.di(1733)].ToString()));
                        maxPtoX = System.Math.Max(maxPtoX, int.Parse(hstRows.Rows[i][Internal.StringTable.di(1744)].ToString()));
                        minPtoY = System.Math.Min(minPtoY, int.Parse(hstRows.Rows[i][Internal.StringTable.di(1755)].ToString()));
                        maxPtoY = System.Math.Max(maxPtoY, int.Parse(hstRows.Rows[i][Internal.StringTable.di(1766)].ToString()));
                    }
                    // XBox takes min X, max X, min Y, max Y in that order, converted from the int
                    // bounds.
                    XBox bxUnion = new XBox(double.Parse(minPtoX.ToString()), double.Parse(maxPtoX.ToString()), double.Parse(minPtoY.ToString()), double.Parse(maxPtoY.ToString()));
                    Index spatialIndex = Index.GetInstance();
                    // The index result is cut at a marker only when the marker appears after
                    // position 0; a marker at the very start leaves the text uncut.
                    string layerIds = spatialIndex.Overlapping(bxUnion, 1);
                    int idClassSystemLocation = layerIds.IndexOf(Internal.StringTable.di(44671));
                    if (layerIds.IndexOf(Internal.StringTable.di(44671)) > 0)
                    {
                        layerIds = layerIds.Substring(0, idClassSystemLocation);
                    }
                    layerIds = layerIds.Replace(Internal.StringTable.di(5864), Internal.StringTable.di(34507));
                    strSql = strSql + Internal.StringTable.di(46325);
                    strSql = strSql + Internal.StringTable.di(5134) + layerIds + Internal.StringTable.di(52594);
                    strSql = strSql + Internal.StringTable.di(2167);
                }
                else
                {
                    // filtramos por los códigos de los entes geográficos
                    strSql = strSql + Internal.StringTable.di(52653);
                    // One clause per entity row is joined in, adding the second destination column
                    // only when the pair has a second column.
                    for (i = 0; i < hstRows.Rows.Count; i++)
                    {
                        if (i > 0)
                        {
                            strSql = strSql + Internal.StringTable.di(2014);
                        }
                        strSql = strSql + Internal.StringTable.di(5134) + columnNameDestino + Internal.StringTable.di(6850) + hstRows.Rows[i][columnNameDestino].ToString();

                        if (idColumnasTablaEnte.string2 != "")
                        {
                            strSql = strSql + Internal.StringTable.di(2732) + columnName2Destino + Internal.StringTable.di(6850) + hstRows.Rows[i][columnName2Destino].ToString();
                        }
                        strSql = strSql + Internal.StringTable.di(2167);
                    }
                    strSql = strSql + Internal.StringTable.di(2167);
                    // The closing part names one or two destination columns depending on whether
                    // the pair has a second column.
                    if (idColumnasTablaEnte.string2 == "")
                    {
                        strSql = strSql + Internal.StringTable.di(6834);
                        strSql = strSql + columnNameDestino + Internal.StringTable.di(52668);
                        strSql = strSql + Internal.StringTable.di(52685);
                    }
                    else
                    {
                        strSql = strSql + Internal.StringTable.di(6834);
                        strSql = strSql + columnName2Destino + Internal.StringTable.di(52690) + columnNameDestino + Internal.StringTable.di(52668);
                        strSql = strSql + Internal.StringTable.di(52685);
                    }
                    strSql = strSql + Internal.StringTable.di(2167);
                }

                dtLayerCodelist = new DataTable();
                da = this.CreateAdapter(strSql);
                this.FillTable(da, dtLayerCodelist);
                // Versions are deduplicated across groups by their text, using the hashtable keys
                // as a set.
                for (i = 0; i < dtLayerCodelist.Rows.Count; i++)
                {
                    versionActual = dtLayerCodelist.Rows[i][0].ToString();
                    if (rellenado.ContainsKey(versionActual) == false)
                    {
                        rellenado.Add(versionActual, null);
                    }
                }

                // The same query text, after one fragment is replaced, is run again, and its first
                // column gives the layer order numbers for the caller's hashtable.
                strSql = strSql.Replace(Internal.StringTable.di(52717), Internal.StringTable.di(52768));
                dtLayerCodelist = new DataTable();
                da = this.CreateAdapter(strSql);
                this.FillTable(da, dtLayerCodelist);
                for (i = 0; i < dtLayerCodelist.Rows.Count; i++)
                {
                    layerEnteGeoNumOrd = Convert.ToInt32(dtLayerCodelist.Rows[i][0]);
                    if (hshIdCapaColumnaEnteGeo.ContainsKey(layerEnteGeoNumOrd) == false)
                    {
                        hshIdCapaColumnaEnteGeo.Add(layerEnteGeoNumOrd, null);
                    }
                }
            }


            // se formatea como lista de versiones lo que nos ha quedado relleno
            var iter = rellenado.Keys.GetEnumerator();
            // Hashtable enumeration order is not defined, so the returned versions are not
            // guaranteed to be sorted.
            while (iter.MoveNext())
            {
                versionActual = (string)iter.Current;
                hstGeographicCodelistVersions.Add(long.Parse(versionActual));
            }


            return hstGeographicCodelistVersions;
        }//fin CollectLayerKeys
        // analizar las columnas de la tabla de entes geográficos y devolver cuales son la teórica y cual la
        // práctica
        internal ArrayString2 GetRelationPair(long idCapa, long idLayerGeographicCodelist)
        {
            // Returns two empty strings when the layer has no relation to the codelist; a relation
            // whose column id is absent from the columns table throws IndexOutOfRangeException.
            long teoric_idCol = -1;
            long practic_idCol = -1;
            string terorico = "";
            string practico = "";
            DataSet dsCatalogos = GetCatalog();

            // vemos si existe la relación capa inicial, columna teórica
            DataRow[] fLayersCodelists = dsCatalogos.Tables[Internal.StringTable.di(651)].Select(Internal.StringTable.di(52817) + idCapa.ToString() + Internal.StringTable.di(52836) + idLayerGeographicCodelist.ToString());
            if (fLayersCodelists.Length > 0)
            {
                teoric_idCol = long.Parse(fLayersCodelists[0][Internal.StringTable.di(15126)].ToString());
                // The second column id is optional; a DBNull value leaves the second name empty.
                if (fLayersCodelists[0][Internal.StringTable.di(15145)] != DBNull.Value)
                {
                    practic_idCol = long.Parse(fLayersCodelists[0][Internal.StringTable.di(15145)].ToString());
                }

                DataRow[] fColumn = dsCatalogos.Tables[Internal.StringTable.di(477)].Select(Internal.StringTable.di(48225) + teoric_idCol.ToString());
                terorico = fColumn[0][Internal.StringTable.di(5265)].ToString().Trim();

                if (practic_idCol > -1)
                {
                    fColumn = dsCatalogos.Tables[Internal.StringTable.di(477)].Select(Internal.StringTable.di(48225) + practic_idCol.ToString());
                    practico = fColumn[0][Internal.StringTable.di(5265)].ToString().Trim();
                }
            }
            return new ArrayString2(terorico, practico);
        }//fin GetRelationPair
        // ejecuta la query pasada como parámetro y devuelve el entero de la primera columna (0 si no hay valor)
        internal int ExecuteScalarInt(string query)
        {
            // Returns the first column of the first row as int, or 0 when there is no row or the
            // value is DBNull; the reader is closed before the command is disposed.
            IDataReader dataR = null;
            IDbCommand cmd = null;

            try
            {
                cmd = this.CreateCommand();
                cmd.CommandText = query;
                dataR = cmd.ExecuteReader();
                if (dataR.Read())
                {
                    if (dataR[0] != DBNull.Value)
                    {
                        return Convert.ToInt32(dataR[0]);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                DataDispatcher.ErrorLogin(e);
                throw;
            }
            finally
            {
                if (dataR != null)
                {
                    dataR.Close();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
        } // fin ExecuteScalarInt
        #endregion m_DataChangesByGeographicCodelist
        #region m_VerifyConflict
        /// <summary>
        /// The public override starts without small-change resolution, which lets the first
        /// conflict trigger the single retry.
        /// </summary>
        public override DataTable VerifyConflict(DataSet ds)
        {
            return VerifyConflict(ds, false);
        }

        public DataTable VerifyConflict(DataSet ds, bool eliminarCambiosPequennos)
        {
            // The error table collects one row per conflict found on the resolution pass.
            DataTable dtblErrores = UtilidadesBD.DameEstructutaTablaErrores();
            string nombreCapa = "";
            long idCapa = 0;
            long id = 0;
            long currentVersion = 0;
            int codAjuntaNivel1 = 0;

            // Key rules are loaded before any check, on both the first pass and the retry.
            LoadKeyRules();

            // ResolveSmallChanges alters ds in place before any row is checked, so the retry sees
            // the modified rows.
            if (eliminarCambiosPequennos)
            {
                this.ResolveSmallChanges(ds, true);
            }

            for (int numUT = 0; numUT < ds.Tables.Count; numUT++)
            {
                // Each table name must be a numeric layer id, or Convert throws FormatException.
                idCapa = System.Convert.ToInt64(ds.Tables[numUT].TableName);

                // obtenemos los datos de tabla
                nombreCapa = GetAttributeLayer(idCapa, Internal.StringTable.di(715), idCapa, Internal.StringTable.di(379)).ToString();

                for (int nfila = 0; nfila < ds.Tables[numUT].Rows.Count; nfila++)
                {
                    // Only modified and deleted rows are checked and added rows are skipped; the
                    // Original version is read because a deleted row has no Current values.
                    if (ds.Tables[numUT].Rows[nfila].RowState == DataRowState.Modified || ds.Tables[numUT].Rows[nfila].RowState == DataRowState.Deleted)
                    {
                        id = System.Convert.ToInt64(ds.Tables[numUT].Rows[nfila][Internal.StringTable.di(18109), DataRowVersion.Original]);
                        currentVersion = System.Convert.ToInt64(ds.Tables[numUT].Rows[nfila][Internal.StringTable.di(6864), DataRowVersion.Original]);
                        codAjuntaNivel1 = System.Convert.ToInt32(ds.Tables[numUT].Rows[nfila][Internal.StringTable.di(6927), DataRowVersion.Original]);

                        // comprobación del conflicto
                        string sql = Internal.StringTable.di(52871) + nombreCapa + Internal.StringTable.di(52914) + id.ToString() + Internal.StringTable.di(52941) + codAjuntaNivel1.ToString();
                        // A count of zero is treated as a conflict.
                        int auxConflict = this.ExecuteScalarInt(sql);
                        if (auxConflict == 0)
                        {
                            // caso en el que se ha encontrado conflicto
                            if (!eliminarCambiosPequennos)
                            {
                                // On the first pass the first conflict abandons the scan and
                                // restarts it with resolution; that second call passes true, so
                                // the recursion stops at one level.
                                return VerifyConflict(ds, true);
                            }
                            else
                            {
                                string strConflict = Internal.StringTable.di(19318);
                                strConflict = strConflict + this.GetErrorDetail(id, currentVersion, codAjuntaNivel1, nombreCapa, idCapa);
                                // On the resolution pass conflicts do not stop the scan, so every
                                // conflicting row adds an error row with the layer id, version
                                // text, the value 1 and the detail message.
                                dtblErrores.Rows.Add(idCapa, currentVersion.ToString(), 1, strConflict);
                            }
                        }
                    }
                }
            }

            return dtblErrores;
        }//fin m_VerifyConflict(ds)
        #endregion // m_VerifyConflict
    }
}
