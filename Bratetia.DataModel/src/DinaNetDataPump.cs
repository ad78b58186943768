using System;
using System.Text;
using System.Data;
using System.Collections;
using Bratetia.AliasManager;
using Bratetia.Data;
using Bratetia.ObjectPool;
using Bratetia.Pools;
using Bratetia.Spatial;
using Bratetia.Geometry;
using Bratetia.Globalization;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Bratetia.DataModel
{
	internal class DinaNetDataPump
	{
        private DinaNetDataModel dataModel = null;

        internal void ApplyChangesDif(long lyrID, XBox gBox, DateTime date, DataSet ds) {
            foreach (DataTable dt in ds.Tables)
                this.ApplyChangesDif(lyrID, gBox, date, dt);
        }

        /// <summary>
        /// Deferred edits are merged only when deferred editing is on and the layer has a deferred
        /// counterpart (an id greater than 0). Otherwise dt is returned as read.
        /// </summary>
        internal void ApplyChangesDif(long lyrID, XBox gBox, DateTime date, DataTable dt) {
            if (DataModel.EdicionDiferida) {
                XBox gBoxAmpliado = gBox.Clone();
                // The deferred read uses a box widened by 1e5 on each axis, so it also catches
                // deferred rows whose geometry has moved outside the requested box.
                gBoxAmpliado.Inflate(1e5, 1e5);
               
                // obtenemos el identificador de la capa diferida
                long idDif = DataModel.GetIdLayerDiferida(lyrID);

                if (idDif > 0) {
                    using(PoolDataDispDiferido ddDif = new PoolDataDispDiferido()) {
                        // new DateTime(0) has zero ticks, so the date is not adjusted here. The
                        // full history is requested and then filtered by the display date in
                        // MergeDiferido.
                        DataTable dtDiferidoConHistorico = ddDif.DataDispatcher.Data(idDif, gBoxAmpliado, new DateTime(0));

                        // guardamos las eliminaciones diferidas para poder restarselas a la fecha de
                        // visualizacion que se pase
                        if (!DataModel.DeletesDiferida.ContainsKey(idDif))
                            StoreDeletesDif(idDif, ddDif);
                        
                        // The indexer is valid here because the entry was filled just above
                        // whenever it was missing.
                        DataTable dtConflictos = MergeDiferido(dt, dtDiferidoConHistorico, DataModel.DeletesDiferida[idDif], date);
                        if (dtConflictos != null && dtConflictos.Rows.Count > 0) {
                            // lanzamos evento de conflictos que ha debido haber entre la edicion diferida y la normal
                            // (conflictos bloqueantes entre los registros en edicion diferida y los editados)
                            DataModel.OnConflictsFromDeferredEdition(new
                                DinaNetDataModel.ConflictEventArgs(dtConflictos));
                        }
                    }
                }
            }
        }

        internal void ApplyChangesDif(long lyrID, long[] oids, DateTime date, DataTable dt) {
            if (DataModel.EdicionDiferida) {
                // obtenemos el identificador de la capa diferida
                long idDif = DataModel.GetIdLayerDiferida(lyrID);

                if (idDif > 0) {
                    using(PoolDataDispDiferido ddDif = new PoolDataDispDiferido()){
                        DataTable dtDiferidoConHistorico = ddDif.DataDispatcher.DataByOid(idDif, oids, DateTime.MinValue);

                        if (!DataModel.DeletesDiferida.ContainsKey(idDif))
                            StoreDeletesDif(idDif, ddDif);

                        DataTable dtConflictos = MergeDiferido(
                            dt, dtDiferidoConHistorico, DataModel.DeletesDiferida[idDif], date);
                        if (dtConflictos != null && dtConflictos.Rows.Count > 0) {
                            // lanzamos evento de conflictos que ha debido haber entre la edicion diferida y la normal
                            // (conflictos bloqueantes entre los registros en edicion diferida y los editados)
                            DataModel.OnConflictsFromDeferredEdition(new
                                DinaNetDataModel.ConflictEventArgs(dtConflictos));
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Each attribute layer is merged into the table of ds whose name is the layer id as a
        /// string. That table must exist, or MergeDiferido receives null.
        /// </summary>
        internal void ApplyChangesDif(long[] attrLyrIds, long[] oids, DateTime date, DataSet ds) {
            if (this.DataModel.EdicionDiferida){
                for (int i = 0; i < attrLyrIds.Length; i++) {
                    // obtenemos el identificador de la capa diferida
                    long idDif = DataModel.GetIdLayerDiferida(attrLyrIds[i]);

                    if (idDif > 0) {
                        using(PoolDataDispDiferido ddDif = new PoolDataDispDiferido()){
                            DataTable dtDiferidoConHistorico = ddDif.DataDispatcher.DataByOid(idDif, oids, DateTime.MinValue);

                            if (!DataModel.DeletesDiferida.ContainsKey(idDif))
                                StoreDeletesDif(idDif, ddDif);
                        
                            DataTable dtConflictos = MergeDiferido(
                                ds.Tables[attrLyrIds[i].ToString()], dtDiferidoConHistorico, DataModel.DeletesDiferida[idDif], date);
                            if (dtConflictos != null && dtConflictos.Rows.Count > 0) {
                                // lanzamos evento de conflictos que ha debido haber entre la edicion diferida y la normal
                                // (conflictos bloqueantes entre los registros en edicion diferida y los editados)
                                DataModel.OnConflictsFromDeferredEdition(new
                                    DinaNetDataModel.ConflictEventArgs(dtConflictos));
                            }
                        }
                    }
                }
            }
        }

        internal void ApplyChangesDif(long[] layers, string[] keys, string[] values, DateTime dateTime, DataSet ds) {
            if (DataModel.EdicionDiferida) {
                for (int i = 0; i < layers.Length; i++) {
                    // obtenemos el identificador de la capa diferida
                    long idDif = DataModel.GetIdLayerDiferida(layers[i]);

                    if (idDif > 0) {
                        using(PoolDataDispDiferido ddDif = new PoolDataDispDiferido()){
                            DataSet dsDiferidoConHistorico = ddDif.DataDispatcher.DataByAttributes(
                                new long[]{idDif}, keys, values, DateTime.MinValue);

                            if (!DataModel.DeletesDiferida.ContainsKey(idDif))
                                StoreDeletesDif(idDif, ddDif);
                        
                            DataTable dtConflictos = MergeDiferido(
                                ds.Tables[layers[i].ToString()], dsDiferidoConHistorico.Tables[0], 
                                DataModel.DeletesDiferida[idDif], dateTime);
                            if (dtConflictos != null && dtConflictos.Rows.Count > 0) {
                                // lanzamos evento de conflictos que ha debido haber entre la edicion diferida y la normal
                                // (conflictos bloqueantes entre los registros en edicion diferida y los editados)
                                DataModel.OnConflictsFromDeferredEdition(new
                                    DinaNetDataModel.ConflictEventArgs(dtConflictos));
                            }
                        }
                    }
                }
            }
        }

        internal void ApplyChangesDif(long[] layers, string[] keys, string[] values, DateTime date, DataCallBack dcb, Object parameters, string columns, string condition, int maxNumRows, DataSet ds) {
            if (DataModel.EdicionDiferida) {
                for (int i = 0; i < layers.Length; i++) {
                    // obtenemos el identificador de la capa diferida
                    long idDif = DataModel.GetIdLayerDiferida(layers[i]);

                    if (idDif > 0) {
                        using(PoolDataDispDiferido ddDif = new PoolDataDispDiferido()){
                            DataSet dsDiferidoConHistorico = ddDif.DataDispatcher.DataByAttributes(
                                new long[]{idDif}, keys, values, DateTime.MinValue, dcb, parameters, columns, condition, maxNumRows);

                            if (!DataModel.DeletesDiferida.ContainsKey(idDif))
                                StoreDeletesDif(idDif, ddDif);

                            DataTable dtConflictos = MergeDiferido(
                                ds.Tables[layers[i].ToString()], dsDiferidoConHistorico.Tables[0],
                                DataModel.DeletesDiferida[idDif], date);
                            if (dtConflictos != null && dtConflictos.Rows.Count > 0) {
                                // lanzamos evento de conflictos que ha debido haber entre la edicion diferida y la normal
                                // (conflictos bloqueantes entre los registros en edicion diferida y los editados)
                                DataModel.OnConflictsFromDeferredEdition(new
                                    DinaNetDataModel.ConflictEventArgs(dtConflictos));
                            }
                        }
                    }
                }
            }
        }

        private XBox GBoxByAttributesDif(long layerID, SortedList attributes, DateTime dateTime) {
            long idDif = DataModel.GetIdLayerDiferida(layerID);
            if (idDif > 0) {
                using (PoolDataDispDiferido ddDif = new PoolDataDispDiferido())
                    return ddDif.DataDispatcher.Box(idDif, attributes, dateTime);
            }
            return null;
        }

        private XBox GBoxByAttributesDif(long layerID, SortedList attributes) {
            long idDif = DataModel.GetIdLayerDiferida(layerID);
            if (idDif > 0) {
                using (PoolDataDispDiferido ddDif = new PoolDataDispDiferido())
                    return ddDif.DataDispatcher.Box(idDif, attributes);
            }
            return null;
        }

        internal void StoreDeletesDif(long idDiferida, PoolDataDispDiferido pddf) {
            // obtenemos las eliminaciones de modificaciones (ahora de d_mod_upload)
            DataSet dsEliminaciones = pddf.DataDispatcher.GetD_Mod_Upload(idDiferida, -1, -1, "D");
            Dictionary<long, DateTime> dicEliminaciones = DicDeleteDmod(dsEliminaciones.Tables[0]);
            // This caches the deletes per deferred layer. Callers load them only the first time,
            // so deletes made later in the session are not seen until the entry is replaced.
            this.DataModel.DeletesDiferida[idDiferida] = dicEliminaciones;
        }

        /// <summary>
        /// Builds a map from DM_PK to DM_DATE for delete operations only. Rows with any other
        /// DM_OPERATION value are ignored.
        /// </summary>
        internal static Dictionary<long, DateTime> DicDeleteDmod(DataTable dtMod) {
            Dictionary<long, DateTime> dic = new Dictionary<long, DateTime>();
            for (int i = 0; i < dtMod.Rows.Count; i++) {
                DataRow fila = dtMod.Rows[i];
                if (fila["DM_OPERATION"].ToString() == "D")
                    dic.Add(Convert.ToInt64(fila["DM_PK"]), Convert.ToDateTime(fila["DM_DATE"]));
            }
            return dic;
        }

        /// <summary>
        /// Merges the deferred-edit rows into the rows read for the display date, working in place
        /// on dtLecturaFechaVisualizacion. It returns a table of dn_oid values that clashed between
        /// a deferred insert and a row already present. Rows are matched by dn_pk, and oid clashes
        /// are found through dn_oid.
        /// </summary>
        internal static DataTable MergeDiferido(DataTable dtLecturaFechaVisualizacion, DataTable dtDiferidoConHistorico, Dictionary<long, DateTime> dicDeletesDmod, DateTime fechaVisualizacion) {
            // Creamos la tabla de conflictos
            DataTable dtConflictos = new DataTable("Conflictos");
            dtConflictos.Columns.Add("dn_oid", Type.GetType("System.Int64"));

            // devolvemos el estado a AceptChanges para empezar a fusionar datos locales y de servidor
            dtLecturaFechaVisualizacion.AcceptChanges();
            dtDiferidoConHistorico.AcceptChanges();

            // Every comparison below is made on whole days, so the time part of the display date
            // is dropped.
            fechaVisualizacion = fechaVisualizacion.Date;

            // obtenemos en un diccionario las filas de la tabla del servidor indexad por clave primaria
            // y las filas del diferido indexadas por oid 
            Dictionary<long, DataRow> dicServerData = new Dictionary<long, DataRow>();
            Dictionary<long, DataRow> dicServerDataByOid = new Dictionary<long, DataRow>();
            DataRow filaServer;
            long tmpOid;
            for (int j = 0; j < dtLecturaFechaVisualizacion.Rows.Count; j++) {
                filaServer = dtLecturaFechaVisualizacion.Rows[j];
                // Dictionary.Add throws if two rows share the same dn_pk.
                dicServerData.Add(Convert.ToInt64(filaServer["dn_pk"]), filaServer);
                tmpOid = Convert.ToInt64(filaServer["dn_oid"]);
                // A duplicate dn_oid would make the oid index ambiguous, so the merge stops with
                // an exception instead of choosing one of the rows.
                if (dicServerDataByOid.ContainsKey(tmpOid))
                    throw new Exception("oid " + tmpOid.ToString()  + " duplicado en capa " + dtLecturaFechaVisualizacion.TableName);
                else
                    dicServerDataByOid.Add(tmpOid, filaServer);
            }

            // Without DN_INITIALDATE the deferred table carries no history. In that case every row
            // counts as active, and the update and insert loop below is skipped entirely, because
            // its condition also checks tieneHistorico.
            bool tieneHistorico = (dtDiferidoConHistorico.Columns["DN_INITIALDATE"] != null);

            // obtenemos en un diccionario las filas del diferido (con historico) "activas" 
            // indexadas por clave primaria
            Dictionary<long, DataRow> dicDifData = new Dictionary<long, DataRow>();
            for (int i = 0; i < dtDiferidoConHistorico.Rows.Count; i++) {
                DataRow filaHist = dtDiferidoConHistorico.Rows[i];
                if (tieneHistorico) {
                    DateTime tmpHistIni = Convert.ToDateTime(filaHist["dn_initialdate"]).Date;
                    DateTime tmpHistFin = new DateTime(0);
                    if (filaHist["dn_enddate"] != System.DBNull.Value)
                        tmpHistFin = Convert.ToDateTime(filaHist["dn_enddate"]).Date;

                    // A missing end date becomes Ticks 0 and counts as still open, so a row with
                    // no end date goes in when its start date is not later than the display date.
                    // Duplicate dn_pk values among the rows that qualify make Add throw.
                    if (tmpHistIni <= fechaVisualizacion && (tmpHistFin.Ticks == 0 || tmpHistFin > fechaVisualizacion))
                        dicDifData.Add(Convert.ToInt64(filaHist["dn_pk"]), filaHist);
                }
                else
                    dicDifData.Add(Convert.ToInt64(filaHist["dn_pk"]), filaHist);
            }

            // recorremos el diferido (con historico) en busca de modificados o borrados 
            // canditados a revisordenarse a la hora de aplicarlos sobre las filas del servidor
            for (int i = 0; i < dtDiferidoConHistorico.Rows.Count && tieneHistorico; i++) {
                DataRow filaHist = dtDiferidoConHistorico.Rows[i];
                long filaHistPk = Convert.ToInt64(filaHist["dn_pk"]);
                long filaHistOid = Convert.ToInt64(filaHist["dn_oid"]);

                if (dicServerData.ContainsKey(filaHistPk)) {// Si existe la fila en el diccionario, hay que aplicar la update
                    DataRow filaServ = dicServerData[filaHistPk];
                    DateTime tmpHistIni = Convert.ToDateTime(filaHist["dn_initialdate"]).Date;
                    DateTime tmpHistFin = new DateTime(0);
                    if (filaHist["dn_enddate"] != System.DBNull.Value)
                        tmpHistFin = Convert.ToDateTime(filaHist["dn_enddate"]).Date;

                    // la actualizamos (UPDATE) si la fila esta activa en esta fecha del historico
                    if (tmpHistIni <= fechaVisualizacion && (tmpHistFin.Ticks == 0 || tmpHistFin > fechaVisualizacion)) {
                        // Hay que actualizar la fila ya que ha sido modificada
                        for (int j = 0; j < dtLecturaFechaVisualizacion.Columns.Count; j++) {
                            string nombreColumna = dtLecturaFechaVisualizacion.Columns[j].ColumnName;
                            // Only the columns of the server table are copied, so every one of
                            // them must exist in the deferred table. If one is missing, the
                            // indexer throws.
                            filaServ[nombreColumna] = filaHist[nombreColumna];
                        }
                        // The row is committed so the merged values read as unchanged data rather
                        // than as a pending edit.
                        filaServ.AcceptChanges();
                    }// EN OTRO CASO ELIMINAMOS LA FILA (DELETE) del servidor y de las estructuras de filas
                    else {
                        filaServ.Delete();
                        filaServ.AcceptChanges();
                        // The row is also dropped from both indexes, so later deferred rows and
                        // the delete pass no longer see it.
                        if (dicServerData.ContainsKey(filaHistPk))
                            dicServerData.Remove(filaHistPk);
                        if (dicServerDataByOid.ContainsKey(filaHistOid))
                            dicServerDataByOid.Remove(filaHistOid);
                    }
                }// SINO EXISTE EN EL DICCIONARIO las modificaciones y adiciones tienen que ir de la mano, por fechas.
                else {
                    bool inserta = false;
                    if (tieneHistorico) {
                        DateTime tmpHistIni = Convert.ToDateTime(filaHist["dn_initialdate"]).Date;
                        DateTime tmpHistFin = new DateTime(0);
                        if (filaHist["dn_enddate"] != System.DBNull.Value)
                            tmpHistFin = Convert.ToDateTime(filaHist["dn_enddate"]).Date;

                        if (tmpHistIni <= fechaVisualizacion && (tmpHistFin.Ticks == 0 || tmpHistFin > fechaVisualizacion))
                            inserta = true;
                    }
                    else
                        inserta = true;
                    if (inserta) { // insertamos la fila (INSERT) en el servidor y en las estructuras de filas
                        DataRow filaServ = dtLecturaFechaVisualizacion.NewRow();
                        for (int j = 0; j < dtLecturaFechaVisualizacion.Columns.Count; j++) {
                            string nombreColumna = dtLecturaFechaVisualizacion.Columns[j].ColumnName;
                            filaServ[nombreColumna] = filaHist[nombreColumna];
                        }

                        // miramos si ha habido un conflicto de ids y almacenamos el oid
                        long oidFilaInsertada = Convert.ToInt64(filaServ["dn_oid"]);
                        // The inserted row's oid already belongs to a server row with a different
                        // pk. That row is removed, the new one takes its place, and the oid is
                        // recorded as a conflict.
                        if (dicServerDataByOid.ContainsKey(oidFilaInsertada)) {
                            // se habia insertado un registro diferido con ese oid durante la edicion activa 
                            // (lo habia insertado anteriormente)
                            DataRow filaDuplicada =dicServerDataByOid[oidFilaInsertada];
                            if (filaDuplicada!=null) {
                                long pkFilaDuplicada = Convert.ToInt64(filaDuplicada["dn_pk"]);
                                filaDuplicada.Delete();
                                filaDuplicada.AcceptChanges();
                                dicServerDataByOid.Remove(oidFilaInsertada);
                                if (dicServerData.ContainsKey(pkFilaDuplicada))
                                    dicServerData.Remove(pkFilaDuplicada);
                            }
                            dtConflictos.Rows.Add(new object[] { oidFilaInsertada });
                        } // fin tratamiento conflictos oid insertados en la edicion diferida
                        
                        // The row is added after the conflict check, so it never meets itself in
                        // dicServerDataByOid. It is also never added to the indexes, so a later
                        // deferred row with the same oid will not be seen as a clash.
                        dtLecturaFechaVisualizacion.Rows.Add(filaServ);
                        filaServ.AcceptChanges();

                    }
                }
            }

            // Deferred deletes are applied last, after updates and inserts. A row is removed when
            // its pk was deleted on or before the display date, compared by day. The loop walks
            // backwards because removing a committed deleted row shifts the rows after it.
            if (dicDeletesDmod != null && dicDeletesDmod.Count > 0) {
                for (int indice = dtLecturaFechaVisualizacion.Rows.Count - 1; indice >= 0; indice--) {
                    DataRow fila = dtLecturaFechaVisualizacion.Rows[indice];
                    long pk = Convert.ToInt64(fila["dn_pk"]);
                    long oid = Convert.ToInt64(fila["dn_oid"]);
                    if (dicDeletesDmod.ContainsKey(pk)) {
                        DateTime fechaEliminacionDiferida = dicDeletesDmod[pk].Date;
                        if (fechaEliminacionDiferida <= fechaVisualizacion) {
                            fila.Delete();
                            fila.AcceptChanges();
                            if (dicServerData.ContainsKey(pk))
                                dicServerData.Remove(pk);
                            if (dicServerDataByOid.ContainsKey(oid))
                                dicServerDataByOid.Remove(oid);
                        }
                    }
                }
            }

            return dtConflictos;
        }

        /// <summary>
        /// The tables are renamed to their deferred layer ids so that DataSave writes to the
        /// deferred tables, and are then renamed back so the caller's DataSet comes out unchanged.
        /// Every table name must be numeric. If two tables map to the same deferred id,
        /// Hashtable.Add throws.
        /// </summary>
        private DataTable SaveDataDiferido(DataSet ds, short actionType, string actionCode) {
            using(PoolDataDispDiferido poolDif = new PoolDataDispDiferido()) {
                // Cambiamos el identificador de la capa por el identificador de la capa diferida
                // para que las peticiones se guarden en la tabla del diferido y guardamos 
                // en una tabla Hash los ids de capas y los guardamos
                Hashtable htOtherLayers = new Hashtable();
                long auxID;

                foreach (DataTable tbl in ds.Tables) {
                    auxID = this.DataModel.GetIdLayerDiferida(Convert.ToInt64(tbl.TableName));
                    htOtherLayers.Add(Convert.ToString(auxID), tbl.TableName);
                    tbl.TableName = Convert.ToString(auxID);
                }

                // Guardamos los datos
                DataTable dtConflictos = poolDif.DataDispatcher.DataSave(ds, actionType, actionCode);

                // Cambiamos el identificador de la capa diferida por el identificador de la capa
                // original para que la capa siga estando como estaba y no se modifique.
                foreach (DataTable tbl in ds.Tables) {
                    if (htOtherLayers.Contains(tbl.TableName)) {
                        tbl.TableName = Convert.ToString(htOtherLayers[tbl.TableName]);
                    }
                }

                return dtConflictos;
            }
        }

		/// <summary>
		/// The pool is reset once right away, and again each time the project changes, so
		/// dispatchers from an earlier project are not reused.
		/// </summary>
		internal DinaNetDataPump() {
			ProjectCfg_ProjectChanged(null, null);
			ProjectCfg.ProjectChanged += new EventHandler(ProjectCfg_ProjectChanged);
		}

        internal DinaNetDataModel DataModel {
            get { 
                if (dataModel == null)
                    dataModel = DinaNetDataModel.GetInstance();                
                return dataModel;
            }
        }

		#region GetLayerType
		public GType GetLayerType(long lyrID) {
            ProjectCfg cfg = ProjectCfg.GetInstance();
            // The shared synchronous dispatcher is used under a lock, so calls from several
            // threads are serialized.
            lock (cfg.SyncDataDispatcher) {
                return cfg.SyncDataDispatcher.GTypeLayer(lyrID);
            }
		}
		#endregion

		#region GetTableStructure

		public DataTable GetTableStructure(long idTable) {
			using(PoolDataDisp pool = new PoolDataDisp()) {
				DataTable dt = pool.DataDispatcher.GetTableStructure(idTable);
				this.FixTable(dt, DateTime.Today);

				return dt;
			}
		}

		#endregion

		#region VersionNumber
		public void SyncVersionWithServers() {
		    using(PoolDataDisp pool = new PoolDataDisp()) {
					pool.DataDispatcher.GetVersionUbicaciones(null);
				}
		    Bratetia.Data.LRU.Clear();
		}
		#endregion

		#region IsOptional
		public bool IsOptional(long tblId) {
            ProjectCfg cfg = ProjectCfg.GetInstance();
            lock (cfg.SyncDataDispatcher) {
				return cfg.SyncDataDispatcher.IsOptionalFeature(tblId);
			}
		}
		#endregion

		#region IsRepetible
		public bool IsRepetible(long tblId) {
			ProjectCfg cfg = ProjectCfg.GetInstance();
			lock (cfg.SyncDataDispatcher) {
				return cfg.SyncDataDispatcher.IsRepetibleFeature(tblId);
			}
		}
		#endregion
		#region IsEditable
		public bool IsEditable(long tblId) {
            ProjectCfg cfg = ProjectCfg.GetInstance();
            lock (cfg.SyncDataDispatcher) {
                return cfg.SyncDataDispatcher.IsEditableLayer(tblId);
            }
		}
		#endregion
		#region GeometriesByGbox
		public DataTable GeometriesByGbox(long lyrID, XBox gBox, DateTime date) {
            using(BlockTimer timer = new BlockTimer()) {
                try {
                    if (gBox == null)
                        gBox = new XBox(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue);

                    using(PoolDataDisp pool = new PoolDataDisp()) {
                        // obtenemos los datos de la capa que se pide
                        DataTable dt = pool.DataDispatcher.Data(lyrID, gBox, DinaNetDataPump.Fix(date));
                        // FixTable commits the rows and sets DN_OID as the primary key before the
                        // deferred merge, which then relies on committed rows.
                        FixTable(dt, date);

                        // aplicamos los cambios de una edicio diferida en la capa pedida
                        this.ApplyChangesDif(lyrID, gBox, date, dt);

                        // aplicamos los cambios de la edicion actual para que estos se vean en la capa pedida
                        if (date.Date >= DateTime.Today) {
                            DataModel.MergeCurrentEditStep(dt.DataSet);
                        }

                        return dt;
                    }
                }
                catch (System.Threading.ThreadAbortException) {
                    return null;
                }
            }
		}
		#endregion GeometriesByGbox


        #region DataByGbox

        public DataSet DataByGbox(long lyrID, long[] attrLyrIds, XBox gBox, DateTime date) {
            using (BlockTimer timer = new BlockTimer()) {
                try {
                    if (gBox == null)
                        gBox = new XBox(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue);

                    using(PoolDataDisp pool = new PoolDataDisp()) {
                        DataSet ds = pool.DataDispatcher.DataByGBox(lyrID, attrLyrIds, DinaNetDataPump.Fix(date), gBox);
                        this.FixDataSet(ds, date);

                        // aplicamos los cambios de una edicio diferida en la capa pedida
                        this.ApplyChangesDif(lyrID, gBox, date, ds);

                        return ds;
                    }
                }
                catch (System.Threading.ThreadAbortException) {
                    return null;
                }
            }
        }

        public DataSet DataByGbox(long lyrID, long[] attrLyrIds, XBox gBox, DateTime date, long oid) {
            using(BlockTimer timer = new BlockTimer()) {
              try {
                using(PoolDataDisp pool = new PoolDataDisp()) {
                  if (gBox == null)
                    gBox = new XBox(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue);

                  DataSet ds = pool.DataDispatcher.DataByGBox(lyrID, attrLyrIds, DinaNetDataPump.Fix(date), gBox, oid);
                  this.FixDataSet(ds, date);

                  // aplicamos los cambios de una edicio diferida en la capa pedida
                  this.ApplyChangesDif(lyrID, gBox, date, ds);

                  return ds;
                }
              }
              catch (System.Threading.ThreadAbortException) {
                return null;
              }
            }
        }
        #endregion DataByGbox

        #region DataByOid
        internal DataTable DataByOid(long lyrID, long[] oids, DateTime date) {
            using (BlockTimer timer = new BlockTimer()) {
                try {
                    using (PoolDataDisp pool = new PoolDataDisp()) {
                        DataTable dt = pool.DataDispatcher.DataByOid(lyrID, oids, DinaNetDataPump.Fix(date));
                        this.FixTable(dt, date);

                        // aplicamos los cambios de una edicio diferida en la capa pedida
                        this.ApplyChangesDif(lyrID, oids, date, dt);

                        // aplicamos los cambios de la edicion actual para que estos se vean en la capa pedida
                        if (date.Date >= DateTime.Today) {
                            DataModel.MergeCurrentEditStep(dt.DataSet, false);
                        }

                        return dt;
                    }
                }
                catch (System.Threading.ThreadAbortException) {
                    return null;
                }
            }
        }

        /// <summary>
        /// This keeps only the rows whose DN_OID was requested, because the merges may add other
        /// rows. Rows that are deleted or detached have no current value, so their original version
        /// is read instead. A duplicate oid in oids makes Add throw.
        /// </summary>
        internal DataTable DataByOid(long lyrID, long[] oids, DateTime date, bool applyFilter) {
            DataTable dataTable = DataByOid(lyrID, oids, date);

            Dictionary<long, long> oidsDic = new Dictionary<long, long>(); // para control de filtrado in memory
            foreach (long oid in oids) {
                oidsDic.Add(oid, oid);
            }
            for (int i = dataTable.Rows.Count - 1; i >= 0; i--) {
                if (!dataTable.Rows[i].RowState.Equals(DataRowState.Deleted) 
                    && !dataTable.Rows[i].RowState.Equals(DataRowState.Detached)) {
                    // si se ha borrado, viene null, por lo que tenemos que usar la version original
                    // NOTA: esto se hace asi en otros sitios, por lo que se ve un patron general
                    //       en todad la app
                    long oid = Convert.ToInt64(dataTable.Rows[i]["DN_OID"]);
                    if (!oidsDic.ContainsKey(oid)) {
                        dataTable.Rows.RemoveAt(i);
                    }
                }
                else {
                    long oid = Convert.ToInt64(dataTable.Rows[i]["DN_OID", DataRowVersion.Original]);
                    if (!oidsDic.ContainsKey(oid)) {
                        dataTable.Rows.RemoveAt(i);
                    }
                }
            }
            return dataTable;
        }

        #endregion DataByOid

        #region DataByOid - transaccionalidad sincrona
		internal DataSet DataByOid(long[] attrLyrIds, long[] oids, DateTime date) {
			using(BlockTimer timer = new BlockTimer()) {
				try {
					using(PoolDataDisp pool = new PoolDataDisp()) {
						DataSet ds = pool.DataDispatcher.DataByOid(attrLyrIds, oids, DinaNetDataPump.Fix(date));
						foreach (DataTable dt in ds.Tables)
                            this.FixTable(dt, date);

                        // aplicamos los cambios de una edicio diferida en la capa pedida
                        this.ApplyChangesDif(attrLyrIds, oids, date, ds);

						return ds;
					}
				}
				catch (System.Threading.ThreadAbortException) {
					return null;
				}
			}
		}
        #endregion DataByOid

		#region DataByAttributes
		public DataSet DataByAttributes(long[] layers, string[] keys, string[] values, DateTime date) {
            return this.DataByAttributes(layers, keys, values, date, false, false);
        }

        public DataSet DataByAttributes(long[] layers, string[] keys, string[] values, DateTime date, bool filterByAttributes) {
            return this.DataByAttributes(layers, keys, values, date, filterByAttributes, false);
        }

        public DataSet DataByAttributes(long[] layers, string[] keys, string[] values, DateTime date, bool filterByAttributes, bool caseSensitive) {
            using(BlockTimer timer = new BlockTimer()) {

                DataSet ds;

                using (PoolDataDisp pool = new PoolDataDisp()) {
                    ds = pool.DataDispatcher.DataByAttributes(layers, keys, values, DinaNetDataPump.Fix(date));
                }

                // Unlike the other overloads, the deferred merge here runs before FixDataSet, and
                // it receives the already adjusted date, so MergeDiferido compares against today
                // plus ten years or the given day.
                this.ApplyChangesDif(layers, keys, values, DinaNetDataPump.Fix(date), ds);

                // With filtering on, the current edits are merged only selectively, because
                // ApplyFilter rebuilds the result afterwards.
                this.FixDataSet(ds, date, !filterByAttributes);

                return filterByAttributes ? ApplyFilter(ds, keys, values) : ds;
            }
        }

        public DataSet DataByAttributes(long[] layers, string[] keys, string[] values, DateTime date, DataCallBack dcb, Object parameters, string columns, string condition, int maxNumRows, bool filterByAttributes) {
            using (BlockTimer timer = new BlockTimer()) {

                DataSet ds;
                using (PoolDataDisp pool = new PoolDataDisp()) {
                    ds = pool.DataDispatcher.DataByAttributes(layers, keys, values, DinaNetDataPump.Fix(date), dcb, parameters, columns, condition, maxNumRows);
                }

                this.ApplyChangesDif(layers, keys, values, date, dcb, parameters, columns, condition, maxNumRows, ds);

                this.FixDataSet(ds, date, !filterByAttributes);

                return filterByAttributes ? ApplyFilter(ds, keys, values) : ds;
            }
        }

        /// <summary>
        /// Builds a filter of the form "k1='v1' and k2='v2'". Surrounding single quotes on a value
        /// are stripped so the value is not quoted twice. Quotes inside a value are not escaped.
        /// Empty tables are cloned for their structure only.
        /// </summary>
        private static DataSet ApplyFilter(DataSet ds, string[] keys, string[] values) {
            // preparamos la expresion del filtro
            string[] rowFilterArr = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++) {
                string currentValue = RemoveQuotes(values[i]);
                rowFilterArr[i] = (keys[i] + "='" + currentValue + "'");
            }
            string rowFilter2 = string.Join(" and ", rowFilterArr);
            
            // aplicamos el filtro a cada tabla del dataset (bueno, a cada tabla con alguna fila, si no es
            // mejor traernos la estructura directamente)
            DataSet dsResult = new DataSet();
            foreach (DataTable dt in ds.Tables) {
                if (dt.Rows.Count > 0) {
                    DataTable dtFiltered = ApplyFilter(dt, rowFilter2);
                    dsResult.Tables.Add(dtFiltered);
                }
                else {
                    dsResult.Tables.Add(dt.Clone());
                }
            }
            return dsResult;
        }

        private static string RemoveQuotes(string value) {
            if (value.StartsWith("'") && value.EndsWith("'")) {
                value = value.Substring(1, value.Length - 2);
            }
            return value;
        }

        private static DataTable ApplyFilter(DataTable table, string rowFilter) {
            DataTable reducedDt = table.Clone();
            // The comparison is always case-sensitive, whatever the caller's caseSensitive
            // argument.
            table.CaseSensitive = true;
            DataRow[] selectedRows = table.Select(rowFilter);
            foreach (DataRow row in selectedRows) {
                // ImportRow keeps each row's state, so pending changes carry over into the
                // filtered copy.
                reducedDt.ImportRow(row);
            }
            return reducedDt;
        }

        #endregion DataByAttributes

        #region GetCodeTable
        public DataTable GetCodeTable(long tableId) {
            using(BlockTimer timer = new BlockTimer()) {
                using(PoolDataDisp pool = new PoolDataDisp()) {
                    DataSet ds = pool.DataDispatcher.DataByAttributes(new long[] {tableId}, new string[] {}, new string[] {}, DinaNetDataPump.Fix(DateTime.Today));

                    // sacamos y quitamos de la coleccion la tabla con los datos
                    DataTable dt = ds.Tables[0];
                    // The table is detached from its DataSet so it can be returned alone and given
                    // its own primary key.
                    ds.Tables.Remove(dt);

                    // le ponemos la primary key (ya que el servidor no la devuelve de forma diferente si esta modificada 
                    // o eliminada, haciendo trabajar igual a cualquier capa)
                    try {
                        // Setting the key throws ArgumentException on duplicate DN_OID values,
                        // which is turned into a translated message that names the table alias.
                        dt.PrimaryKey = new DataColumn[] { dt.Columns["DN_OID"] };
                    }
                    catch (System.ArgumentException) {
                        string tmpTexto=Bratetia.Globalization.Translator.T("Existen valores duplicados en el campo 'DN_OID' de la tabla '{0}'.");
                        throw new System.ApplicationException(string.Format(tmpTexto,DataAliasManager.GetAlias(Int64.Parse(dt.TableName))));
                    }
                    dt.AcceptChanges();

                    return dt;
                }
            }
        }
        #endregion GetCodeTable

        #region GetIndexesInfo
        /// <summary>
        /// Obtiene la información de los indices de la capa pasada por parámetro
        /// </summary>
        /// <param name="layerID">Identificador de la capa</param>
        /// <returns>Colección con la información de los indices</returns>
        public ArrayList GetIndexesInfo(long layerID) {
            using(BlockTimer timer = new BlockTimer()) {
                using(PoolDataDisp pool = new PoolDataDisp()) {
                    return pool.DataDispatcher.GetIndexesInfo(layerID, true);
                }
            }
        }
        #endregion GetIndexesInfo



        #region GBoxByAttributes
        /// <summary>
        /// Convierte un boxing en una caja propia de GIS
        /// </summary>
        /// <param name="layerID">Capa a la que hay que pedirle este Gbox</param>
        /// <param name="attributes">Colección de atributos y valores que tienen las geometrías que hay que 
        /// recorrer para conseguir el gBox</param>
        /// <param name="date">Fecha que se toma como referencia para hacer la búsqueda. El gBox se busca con
        /// este cursor temporal</param>
        /// <returns>Gbox formado con las geometrías encontradas y la fecha dada en 'date'</returns>
		public XBox GBoxByAttributes(long layerID, SortedList attributes, DateTime date) {
            using(BlockTimer timer = new BlockTimer()) {
                using(PoolDataDisp pool = new PoolDataDisp()) {
                    if (this.DataModel.EdicionDiferida) {
                        // The deferred box takes priority when it exists. Each GBoxByAttributesDif
                        // call opens its own pooled dispatcher.
                        if (GBoxByAttributesDif(layerID, attributes, DinaNetDataPump.Fix(date)) != null)
                            return GBoxByAttributesDif(layerID, attributes, DinaNetDataPump.Fix(date));
                        else
                            // buscamos el boxing y lo devolvemos convertido a gbox nuestra
                            return pool.DataDispatcher.Box(
                            layerID, attributes, DinaNetDataPump.Fix(date));
                    }
                    else
                        // buscamos el boxing y lo devolvemos convertido a gbox nuestra
                        return pool.DataDispatcher.Box(
                            layerID, attributes, DinaNetDataPump.Fix(date));
                }
            }
		}

        /// <summary>
        /// Convierte un boxing en una caja propia de GIS. Se obtiene el Gbox de la versión actual
        /// </summary>
        /// <param name="layerID">Capa a la que hay que pedirle este Gbox</param>
        /// <param name="attributes">Si se pide el BoxingByAttributes se pasa una colección de atributos y valores que 
        /// tienen las geometrías que hay que recorrer para conseguir el gBox</param>
        /// <returns>Gbox formado con las geometrías encontradas</returns>
        public XBox GBoxByAttributes(long layerID, SortedList attributes) {
            using(BlockTimer timer = new BlockTimer()) {
                using(PoolDataDisp pool = new PoolDataDisp()) {
                    if (this.DataModel.EdicionDiferida) {
                        if (GBoxByAttributesDif(layerID, attributes) != null)
                            return GBoxByAttributesDif(layerID, attributes);
                        else
                            // buscamos el boxing y lo devolvemos convertido a gbox nuestra
                            return pool.DataDispatcher.Box(layerID, attributes);
                    }
                    else
                        // buscamos el boxing y lo devolvemos convertido a gbox nuestra
                        return pool.DataDispatcher.Box(layerID, attributes);
                }
            }
        }
        #endregion GBoxByAttributes

        
 
        #region SaveData
        #region SaveData
        public DataTable SaveData(DataSet ds, short actionType, string actionCode) {
            using (PoolDataDisp pool = new PoolDataDisp()) {
                try {
                    // loggames info de lo que vamos a guardar:
                    LogSaveChanges(ds, actionType, actionCode);

                    // sobreescribimos el appid del dd con el que guarda el mantenedor de versiones desde que 
                    // nosotros lo tengamos que especificar en la llamada a dataSave.
                    DataDispatcher.ApplicationId = Utils.GetAppIdFromTxtFile();
                    
                    if (this.DataModel.EdicionDiferida)
                        return SaveDataDiferido(ds, actionType, actionCode);
                    else
                        return pool.DataDispatcher.DataSave(ds, actionType, actionCode);                    
                }
                catch (System.Threading.ThreadAbortException) {
                    return null;
                }
            }
        }

        internal static void LogSaveChanges(DinaNetDataModel.SavingEventArgs savingEventArgs) {
            LogSaveChanges(savingEventArgs.Changes, savingEventArgs.ActionType, savingEventArgs.ActionCode);
        }

        /// <summary>
        /// Logs the table count and, for each table, its alias and its row count per state. Every
        /// table name must be a numeric layer id, or Convert.ToInt64 throws.
        /// </summary>
        internal static void LogSaveChanges(DataSet ds, short actionType, string actionCode) {
            StringBuilder log = new StringBuilder();

            log.AppendFormat("Guardando {0} tablas con ActionType {1} y ActionCode '{2}'...\n",
                ds.Tables.Count, actionType, actionCode);

            foreach (DataTable table in ds.Tables) {
                string rowCounts = GetRowCounts(table);
                log.AppendFormat("Tabla {0} ({1}): {2} filas ({3})\n",
                    DataAliasManager.GetAlias(Convert.ToInt64(table.TableName)),
                    table.TableName, table.Rows.Count, rowCounts);
            }

            AppInfo.Log(log.ToString());
        }

        private static string GetRowCounts(DataTable table) {
            // inicializo diccionario con nombres (en orden indefinido)
            string[] stateNames = Enum.GetNames(typeof(DataRowState));
            Dictionary<string, int> rowCounts = new Dictionary<string, int>(stateNames.Length);
            foreach (string stateName in stateNames)
                rowCounts.Add(stateName, 0);

            // cuento todas las filas de la tabla
            foreach (DataRow row in table.Rows)
                rowCounts[row.RowState.ToString()]++;

            // devuelvo los valores distintos de 0
            string result = string.Empty;
            foreach (KeyValuePair<string, int> kVP in rowCounts) {
                if (kVP.Value > 0)
                    result += string.Format("{0}: {1},", kVP.Key, kVP.Value);
            }
            return result;
        }
        #endregion SaveData



        #endregion SaveData
		 
		#region ProjectCfg_ProjectChanged

        private static void ProjectCfg_ProjectChanged(object sender, EventArgs e) {
            try {
                // The dispatcher pool is disposed so that dispatchers built for the previous
                // project are not reused after a project change.
                PoolDataDisp.ddPool.Dispose();

                // De esta manera obtenemos la primera instancia de projectCfg.
				ProjectCfg.GetInstance();
            } catch(System.Threading.ThreadAbortException) {}
        }

        #endregion ProjectCfg_ProjectChanged
        
		#region Fix
		/// <summary>
		/// Cambia la hora a 23:59:00; si la fecha es hoy o posterior devuelve hoy más diez años.
		/// </summary>
		internal static DateTime Fix(DateTime date) {                       
			if (date.Ticks != 0) {
			    // A non-zero date that is today or later becomes today plus ten years, so the
			    // server returns the current version of each row; a past date becomes 23:59 of
			    // that day so that edits made during that day are included. Example: 2010-03-05
			    // 10:15 in the past becomes 2010-03-05 23:59. A zero date (Ticks == 0) is passed
			    // through unchanged.
			    date = (IsTodayOrLater(date)) ? DateTime.Today.AddYears(10) : date.Date.AddHours(23).AddMinutes(59);
			}
			return date;
		}
		internal void FixTable(DataTable dt, DateTime date) {
            // The requested date is stored with the table so later code can tell which version was
            // read.
            dt.ExtendedProperties["Date"] = date;
			dt.AcceptChanges();

            //recien devueltas, Ningunas las tenemos que coinciden
            dt.ParentRelations.Clear();
            dt.ChildRelations.Clear();
            dt.Constraints.Clear();

            long tableId = Int64.Parse(dt.TableName);
            try {
                // Repeatable layers can hold several rows with the same DN_OID, so they get no
                // primary key.
                if (!IsRepetible(tableId))
                    dt.PrimaryKey = new DataColumn[] { dt.Columns["DN_OID"] };
            }
            catch (System.ArgumentException) {
                string tmpTexto = Bratetia.Globalization.Translator.T("Existen valores duplicados en el campo 'DN_OID' de la tabla '{0}'.");
                throw new System.ApplicationException(string.Format(tmpTexto, DataAliasManager.GetAlias(tableId)));
            }
		}
        internal void FixDataSet(DataSet ds, DateTime date) {
            FixDataSet(ds, date, true);
        }
        internal void FixDataSet(DataSet ds, DateTime date, bool mergeAllTables) {
            foreach (DataTable dt in ds.Tables)
                this.FixTable(dt, date);

			// Current edits are overlaid only when the date is today or later. mergeAllTables
			// controls whether all tables are merged.
			if(date.Date >= DateTime.Today) {
                this.DataModel.MergeCurrentEditStep(ds, mergeAllTables);
            }
        }

        /// <summary>
        /// Devuelve el id de la tabla a partir de su nombre alias o fisico
        /// </summary>
        /// <param name="tName">Nombre alias o fisico de la tabla</param>
        /// <returns>devuelve el id de la tabla si encuentra el nombre, sino -1</returns>
        internal static long TableIdFromName(DinaNetDataModel dataModel, string tName) {
            string tableName = tName.ToUpper().Trim();
            long tableId = -1;
            foreach (TableDef tblDef in dataModel.Catalog.TableDefs) {
                // If several definitions match, the last one wins. The match ignores case and
                // surrounding spaces. The result is -1 when nothing matches.
                if (tblDef.TableDesc.ToUpper().Trim() == tableName || tblDef.TableName.ToUpper().Trim() == tableName) {
                    tableId = tblDef.TableId;
                }
            }
            return tableId;
        }

        /// <summary>
        /// Devuelve true si la fecha que se le pasa como parametro es posterior o igual a hoy
        /// </summary>
        internal static bool IsTodayOrLater(DateTime d) {
            return d.CompareTo(DateTime.Now.Date) >= 0;
        }
		#endregion
    }
}
