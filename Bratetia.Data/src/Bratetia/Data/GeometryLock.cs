/*
 * Decides whether the changed rows of a working DataSet fall inside lock areas read from block
 * layers, and returns the first locked row or null. AsignaBloqueo gathers candidates per layer,
 * builds one bounding box per reference layer, loads the areas inside it into cached quadtrees
 * (IndexGLock), and tests candidates by event point, box corners and geometry (CheckInsert,
 * CheckUpdate). A final pass follows layers linked to a reference layer, fetches reference rows
 * not held locally and reports a linked row whose reference object matched. The catalog read in
 * the constructor drives every lookup, the area caches persist for refreshMinutes, and
 * LockCandidate.Matched carries results between passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using Bratetia.Geometry;
using System.IO;
namespace Bratetia.Data
{
    /// <summary>
    /// Clase para el control del bloqueo de conservación
    /// </summary>
    public class GeometryLock
    {
        /// <summary>
        /// Nombre de la tabla de Conservación-Bloqueo de geometria en catálogos
        /// </summary>
        private const string lockTable = "T$BLOQUEO";
        /// <summary>
        /// Nombre corto del campo del tipo de bloqueo en la tabla de conservación
        /// </summary>
        private const string typelockField = "DN_LOCKTYPE";
        /// <summary>
        /// Minutos tras los que se refrescan los recubrimientos
        /// </summary>
        private const int refreshMinutes = 60;

        /// <summary>
        /// DataDispatcher
        /// </summary>
        private DataDispatcher _dd;
        public DataDispatcher dd { get { return _dd; } }

        /// <summary>
        /// Construction depends on the catalog read: if GetCatalog throws, construction fails with
        /// an Exception naming the lock table instead of leaving _catalogs unset. The time of
        /// construction also starts the refresh window that IndexGLock checks.
        /// </summary>
        public GeometryLock(DataDispatcher dd)
        {
            _dd = dd;

            // Comprobar si existe la tabla de Conservación-Bloqueo de geometria en catálogos
            try
            {
                // _catalogs must hold the CAP_CATALOG and CAP_ORDERBYREFERENCELAYER tables,
                // because every layer lookup below selects from them.
                _catalogs = _dd.GetCatalog(951753);
            }
            catch 
            {
                // Avisar de que no es possible trabajar con esta clase sin la capa de catalogo de bloqueos
                throw new Exception("La tabla " + lockTable + " no existe en el catálogo de capas del Servidor");
            }

            // The 60-minute window after which IndexGLock empties the area caches starts here.
            _DateTimeTableLocks = DateTime.Now;
        }

        /// <summary>
        /// Layer ids whose own candidates are skipped in the first insert and update checks, and
        /// whose linked rows are skipped in CheckMatchGetUpdate. The second pass (bolUpdate true)
        /// still tests them, so their Matched flags are set. A null list skips no layer.
        /// </summary>
        public List<long> LayerNoVerifyLock;

        #region: Miembros de clase
        /// <summary>
        /// La fecha del Dataset de bloqueo
        /// </summary>
        private DateTime _dateLockDS = DateTime.Now;
        /// <summary>
        /// El Dataset de Trabajo
        /// </summary>
        DataSet _catalogs;

        /// <summary>
        /// Grado de precisión del algoritmo de Bloqueo
        /// </summary>
        TypeGeometryLock _bloqueo = TypeGeometryLock.Fiable;

        /// <summary>
        /// Dictionary por capa y capa de catastro con los agrupamientos GAreas.
        /// </summary>
        private Dictionary<long,Dictionary<long,GAreaNTS>> _tableGareas = new Dictionary<long,Dictionary<long,GAreaNTS>>();

        /// <summary>
        /// Lista para Recubrimientos por capa.
        /// </summary>
        private Dictionary<long, QuadTreeIndexer> _indexCapaCatastro = new Dictionary<long, QuadTreeIndexer>();

        /// <summary>
        /// control de tiempo para el refresco de los Recubrimientos.
        /// </summary>
        private DateTime _DateTimeTableLocks = DateTime.Now;
       
        /// <summary>
        /// Lista para los registros de Bloqueo de Conservación.
        /// </summary>
        private Dictionary<long, DataRow> _tableLocks = new Dictionary<long, DataRow>();

        #endregion:


        #region Properties

        /// <summary>
        /// Obtiene o establece el tipo de precisión de bloqueo que se desea aplicar
        /// </summary>
        public TypeGeometryLock TipoProcesadoGeometryLock
        {
            get { return _bloqueo; }
            // Only TypeGeometryLock.Fast is compared in this class. With Fast, a box lying fully
            // inside one area, or fully outside every overlapping area, decides the result without
            // the polygon test. Any other value always runs that test.
            set { _bloqueo = value; }
        }
        #endregion

        /// <summary>
        /// Asigna bloqueo por capa al DataSet antes de guardar en el DN
        /// </summary>
        /// <param name="dsTrabajo">DataSet de Trabajo</param>
        /// <returns>DataRow del bloqueo aplicado</returns>
        public DataRow AsignaBloqueo(DataSet dsTrabajo)
        {

            // A null map makes CheckInsert and CheckUpdate keep every overlapping lock area, with
            // no filtering by justification code.
            return AsignaBloqueo(dsTrabajo, (Dictionary<long, List<byte>>)null);

        }

        /// <summary>
        /// Stores the list under key -1, which the checks read as applying to every layer ahead of
        /// any per-layer entry. A null or empty list ends up with no filtering.
        /// </summary>
        public DataRow AsignaBloqueo(DataSet dsTrabajo, List<byte> TipoBloqueo)
        {
            Dictionary<long, List<byte>> capasTipobloqueo = new Dictionary<long, List<byte>>();
            capasTipobloqueo.Add(-1, TipoBloqueo);
            return AsignaBloqueo(dsTrabajo, capasTipobloqueo);
        }
        /// <summary>
        /// Asigna bloqueo por capa al DataSet antes de guardar en el DN
        /// </summary>
        /// <param name="dsTrabajo">DataSet de Trabajo</param>
        /// <param name="capasTipobloqueo">Collección donde se indica en que capas se desea realizar el bloqueo y que tipo de bloqueos admite</param>
        /// <returns>DataRow del bloqueo aplicado</returns>
        public DataRow AsignaBloqueo(DataSet dsTrabajo, Dictionary<long,List<byte>> capasTipobloqueo)
        {
            
            // Runs up to three passes: inserts first, then updates, then the linked-layer pass,
            // stopping at the first locking row found by either of the first two. A null dsTrabajo
            // returns null without touching any cache.
            DataRow drAreaBloqueante = null;
            if(dsTrabajo != null)
            {
                // The rows fetched by GetGeometryLocalDataRow are cached only for the length of
                // one call, so each call queries the server again.
                _tableLocks = new Dictionary<long, DataRow>();
                //Obtener datatables por capa.
                Dictionary<long, Dictionary<long, LockCandidate>>  dtsInsert = new Dictionary<long,Dictionary<long, LockCandidate>>() ;
                Dictionary<long, Dictionary<long, LockCandidate>>  dtsUpdate= new Dictionary<long,Dictionary<long, LockCandidate>>() ;
                // GetLayersActive compares the catalog DN_Dictionary1 value for equality, so 3 and
                // 0x1 select disjoint sets of layers instead of testing bits. Only this insert
                // pass sets allRows, which drops rows that are a conversion pair or carry only
                // small changes.
                BitMaskChanges(dsTrabajo, dtsInsert, 3, true);
                // For layers with value 1, every row of the table becomes a candidate whatever its
                // RowState, because allRows is false.
                BitMaskChanges(dsTrabajo, dtsUpdate, 0x1, false);

                //comprobar inserts
                drAreaBloqueante = CheckInsert(dtsInsert, capasTipobloqueo, false);

                //comprobar updates si no ha encontrado bloqueantes en inserts.
                if (null == drAreaBloqueante)
                {
                    // In this first pass, with bolUpdate false, each check honours
                    // LayerNoVerifyLock and returns the first locking row it finds.
                    drAreaBloqueante = CheckUpdate(dtsUpdate, capasTipobloqueo, false);
                }

                if (null == drAreaBloqueante)
                {

                    Dictionary<long, Dictionary<long, DataRow>> dtsUpdateFinder;
                    DataSet dsAreasPor;
                    // Value 0 selects the layers linked to a reference layer. dtsUpdateFinder maps
                    // each of them to its rows by oid. dsAreasPor holds the reference rows that
                    // were in neither dtsInsert nor dtsUpdate, fetched from the server.
                    BitMaskChanges(dsTrabajo, out dtsUpdateFinder, 0, out dsAreasPor, dtsInsert, dtsUpdate);

                    // The fetched reference rows go into the same dictionaries as the local ones.
                    // An oid already present keeps its first LockCandidate and its Matched value,
                    // so rows already found not to lock are not retested by CheckCoordEventoInDS.
                    BitMaskChanges(dsAreasPor, dtsInsert, 3, false);
                    // With bolUpdate true, both checks walk every candidate and return null. These
                    // assignments therefore only matter for the Matched flags they set, and the
                    // result comes from CheckMatchGetUpdate.
                    drAreaBloqueante = CheckInsert(dtsInsert, capasTipobloqueo, true);

                    BitMaskChanges(dsAreasPor, dtsUpdate, 0x1, false);
                    drAreaBloqueante = CheckUpdate(dtsUpdate, capasTipobloqueo, true);

                    //Recopilar Updates por atributo.
                    drAreaBloqueante = CheckMatchGetUpdate(dtsUpdateFinder, dtsInsert, dtsUpdate);
                }
            }
            
            // Holds the first locking insert or update row, or else the linked row found by
            // CheckMatchGetUpdate, or null.
            return drAreaBloqueante;

        }

        /// <summary>
        /// True only for a layer listed in LayerNoVerifyLock; a null list counts as empty.
        /// </summary>
        private bool IsLayerNoCheckedLock(long idLayer)
        {
            if (null == LayerNoVerifyLock)
            {
                return false;
            }
            if (LayerNoVerifyLock.Contains(idLayer))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one LockCandidate per oid for each active, local, non-cache layer that has rows,
        /// keeping entries already present in resul. Deleted rows are read through their Original
        /// version. When allRows is true, rows are left out if they are judged by
        /// Utils.HasOnlySmallChanges to carry only small changes, either against their own original
        /// values or against the row of the same oid in the other row state.
        /// </summary>
        private void BitMaskChanges(DataSet dsTrabajo, Dictionary<long,Dictionary<long, LockCandidate>> resul, int bitmask, bool allRows)
        {

            //Recoger capas del Active  - Solo las de tipo Geometria y de escritura local.
            List<long> capas = GetLayersActive(dsTrabajo, bitmask);

            ///descartamos capas de acceso cache, asi traemos al proxy para su comprobación. P.ej: capa catastro
            foreach (long l in capas)
            {
                // Only the layers of local, non-cache proxies are collected.
                if (IsLayerLocalAndNotCache(l))
                {

                    // The table is looked up by the catalog id as a string, so a table named after
                    // catalog id l must exist in dsTrabajo.
                    DataTable tlocal = dsTrabajo.Tables[l.ToString()];
                    if (tlocal.Rows.Count > 0)
                    {
                        if (!resul.ContainsKey(l)) { resul.Add(l, new Dictionary<long, LockCandidate>()); }

                        // Indexes the non-deleted rows by oid and a version tag. Added rows are
                        // filed under "oid_Original" and the rest under "oid_Current", so an added
                        // row can find the existing row with its oid, and a modified row can find
                        // the added one.
                        Hashtable htborradosconversionconoid = new Hashtable();
                        //Recopilar borrados ...
                        if (allRows)
                        {
                            if (tlocal.Columns[FieldsTable.Oid_Old_Database] != null)
                            {
                                for (int i = 0; i < tlocal.Rows.Count; i++)
                                {
                                    if (tlocal.Rows[i].RowState != DataRowState.Deleted)
                                    {
                                        long oidold = Convert.ToInt64(tlocal.Rows[i][FieldsTable.Oid]);
                                        string xkey = "";
                                        // Rows with an oid of 0 or less all share the empty key,
                                        // so only the first of them is stored. Those entries are
                                        // not looked up, because the lookups below only run for a
                                        // positive oid.
                                        if (oidold > 0)
                                        {
                                            if (tlocal.Rows[i].RowState == DataRowState.Added) { xkey = oidold.ToString() + "_" + DataRowVersion.Original.ToString(); }
                                            else { xkey = oidold.ToString() + "_" + DataRowVersion.Current.ToString(); }
                                        }
                                        // With duplicated keys, the first row in table order wins.
                                        if (!htborradosconversionconoid.ContainsKey(xkey))
                                        {
                                            htborradosconversionconoid.Add(xkey, tlocal.Rows[i]);
                                        }
                                    }
                                }
                            }
                        }

                        // mirar si se ha producido solo un cambio de conversion

                        //recoger los bitmask

                        foreach (DataRow dr in tlocal.Rows)
                        {
                            DataRowVersion drversion = (dr.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current;
                            long oid = Convert.ToInt64(dr[FieldsTable.Oid, drversion]);

                            bool incluir = true;
                            if (allRows)
                            {
                                
                                //descartar conversiones.
                                bool xconv=( tlocal.Columns[FieldsTable.Oid_Old_Database] != null);
                                // The else below belongs to the inner if (xconv). For a positive
                                // oid without the Oid_Old_Database column, only Modified rows are
                                // filtered, by their own small-change test. Rows with an oid of 0
                                // or less stay included.
                                if (oid > 0)
                                if (xconv)
                                {
                                    if (dr.RowState == DataRowState.Added)
                                    {
                                        if (dr[FieldsTable.Oid_Old_Database] == DBNull.Value)
                                        {
                                            // An added row with no old database oid is dropped
                                            // only when an existing row with the same oid is
                                            // indexed and the two differ by small changes only.
                                            // With no such partner, it stays.
                                            if (htborradosconversionconoid.ContainsKey(oid.ToString() + "_" + DataRowVersion.Current.ToString()))
                                            {
                                                DataRow drvold = (DataRow)htborradosconversionconoid[oid.ToString() + "_" + DataRowVersion.Current.ToString()];
                                                incluir = !Utils.HasOnlySmallChanges(drvold, dr);
                                            }
                                        }
                                        
                                    }
                                    else if (dr.RowState == DataRowState.Modified)
                                    {
                                        // A modified row with no old database oid is compared with
                                        // its own original values. Otherwise it is compared with
                                        // the added row of the same oid when one is indexed, and
                                        // it stays when none is.
                                        if (dr[FieldsTable.Oid_Old_Database] == DBNull.Value)
                                        {
                                            incluir = !Utils.HasOnlySmallChanges(dr);
                                        }
                                        else if (htborradosconversionconoid.ContainsKey(oid.ToString() + "_" + DataRowVersion.Original.ToString()))
                                        {
                                            DataRow drvold = (DataRow)htborradosconversionconoid[oid.ToString() + "_" + DataRowVersion.Original.ToString()];
                                            incluir = !Utils.HasOnlySmallChanges(dr, drvold);
                                        }
                                        
                                    }
                                }
                                else if (dr.RowState == DataRowState.Modified)
                                {
                                    incluir = !Utils.HasOnlySmallChanges(dr);
                                }
                            }

                            // Only the first row per oid becomes a candidate. Matched starts as
                            // null, meaning not yet tested.
                            if(incluir)
                            if (!resul[l].ContainsKey(oid))
                            {
                                resul[l].Add(oid, new LockCandidate() { Row = dr, Matched = null});
                            }
                        }

                        // Removes layers whose rows were all filtered out, so later passes meet no
                        // empty per-layer dictionaries.
                        if (resul[l].Count == 0) { resul.Remove(l); }
                    }
                }
            }
        }

        /// <summary>
        /// es de cache o no
        /// </summary>
        /// <param name="idLayer"></param>
        /// <returns></returns>
        private bool IsLayerLocalAndNotCache(long idLayer)
        {
            // Layers served by a cache proxy or by a non-local proxy are left out.
            ProxyServer ps = _dd.GetOnLineIfpossibleProxyServerFromIdLayer(idLayer);
            return (ps.IsLocal && !ps.isCache);
        }


        /// <summary>
        /// Returns, in table order, the catalog id of each table whose CAP_CATALOG row has Idxname
        /// equal to the table name and DN_Dictionary1 equal to bitmask. Only the first matching
        /// catalog row per table is used, and tables without a match are ignored.
        /// </summary>
        private List<long> GetLayersActive(DataSet dsTrabajo, int bitmask)
        {
            List<long> capas = new List<long>();
            for(int i=0;i<dsTrabajo.Tables.Count;i++)
            {

                DataRow[] layeractiveRows = _catalogs.Tables[ProxyServer.CAP_CATALOG].Select(FieldsTable.Idxname + "='" + dsTrabajo.Tables[i].TableName + "' AND " + FieldsTable.DN_Dictionary1 + "=" + bitmask.ToString());
                if (layeractiveRows.Length > 0)
                {
                    capas.Add(Convert.ToInt64(layeractiveRows[0][FieldsTable.PKCatalog]));
                }

  
            }
            return capas;
        }

        /// <summary>
        /// Maps the layers that have the given DN_Dictionary1 value to their reference layers, and
        /// indexes their rows by oid into resulUpdate. resulUpdateInsert returns the reference rows
        /// that must be fetched because neither resulInsert nor resulMasUpdate holds them.
        /// </summary>
        private void BitMaskChanges(DataSet dsTrabajo, out Dictionary<long,Dictionary<long, DataRow>> resulUpdate, int bitmask, out DataSet resulUpdateInsert, Dictionary<long, Dictionary<long, LockCandidate>> resulInsert, Dictionary<long, Dictionary<long, LockCandidate>> resulMasUpdate)
        {

            Dictionary<long,long> lindexcatalogquery = QueryReferenceLayers(dsTrabajo, bitmask);


            Dictionary<long, List<long>> queryLayerOidnotFind = new Dictionary<long,List<long>>();
            resulUpdate = QueryResult(dsTrabajo, lindexcatalogquery, queryLayerOidnotFind, resulInsert, resulMasUpdate);

            resulUpdateInsert = QueryOIDByLayer(queryLayerOidnotFind);


        }

        /// <summary>
        /// Maps each active layer to the PKCatalog of the first CAP_ORDERBYREFERENCELAYER row whose
        /// DN_LAYERREFERENCE is that layer. The pair is kept only when that id also exists in
        /// CAP_CATALOG. Layers without such a row are absent from the result.
        /// </summary>
        private Dictionary<long,long> QueryReferenceLayers(DataSet dsTrabajo, int bitmask)
        {
            List<long> capas = GetLayersActive(dsTrabajo, bitmask);

            Dictionary<long, long> lindexcatalogquery = new Dictionary<long,long>();

            foreach (long l in capas)
            {
                DataRow[] drcolords= _catalogs.Tables[ProxyServer.CAP_ORDERBYREFERENCELAYER].Select(FieldsTable.DN_LAYERREFERENCE + "=" + l);
                if (drcolords.Length > 0)
                {
                    long lindexcatalogqueryOrder_Reference = Convert.ToInt64(drcolords[0][FieldsTable.PKCatalog]);

                    DataRow[] drquery= _catalogs.Tables[ProxyServer.CAP_CATALOG].Select(FieldsTable.PKCatalog +"="+ lindexcatalogqueryOrder_Reference);



                    if (drquery.Length > 0)
                    {
                        // The key is the linked layer and the value its reference layer.
                        // CheckMatchGetUpdate repeats this lookup to get back the reference id.
                        lindexcatalogquery.Add(l,lindexcatalogqueryOrder_Reference);
                    }
                }
            }

            return lindexcatalogquery;
        }


        /// <summary>
        /// For every mapped layer that has rows, returns oid → row, taking the first row per oid
        /// and the Original version for deleted rows. It also records in queryLayerOidnotFind the
        /// oids to fetch from the reference layer.
        /// </summary>
        private Dictionary<long, Dictionary<long, DataRow>> QueryResult(DataSet dsTrabajo, Dictionary<long,long> lindexcatalogquery, Dictionary<long, List<long>> queryLayerOidnotFind, Dictionary<long, Dictionary<long, LockCandidate>> resulInsert, Dictionary<long, Dictionary<long, LockCandidate>> resulMasUpdate)
        {
            Dictionary<long, Dictionary<long, DataRow>> resul = new Dictionary<long, Dictionary<long, DataRow>>();

            foreach (long key in lindexcatalogquery.Keys)
            {
                if (dsTrabajo.Tables[key.ToString()].Rows.Count > 0)
                {
                    long idlayerqueryOrder_Reference = lindexcatalogquery[key];
                    Dictionary<long, DataRow> dicorderoid = new Dictionary<long, DataRow>();
                    resul.Add(key,dicorderoid);
                    
                    foreach (DataRow dr in dsTrabajo.Tables[key.ToString()].Rows)
                    {
                        DataRowVersion drversion = (dr.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current;

                        long oidCE = Convert.ToInt64(dr[FieldsTable.Oid, drversion]);

                        if (!dicorderoid.ContainsKey(oidCE))
                        {
                            dicorderoid.Add(oidCE, dr);
                            ///añadir al listado de oids los que no tenemos en memoria
                            // no recuperamos los que ya tenemos en cliente.
                            if ((resulInsert.ContainsKey(idlayerqueryOrder_Reference)
                                || resulMasUpdate.ContainsKey(idlayerqueryOrder_Reference))
                                && (!resulInsert.ContainsKey(idlayerqueryOrder_Reference) || resulInsert[idlayerqueryOrder_Reference].ContainsKey(oidCE))
                                && ( !resulMasUpdate.ContainsKey(idlayerqueryOrder_Reference) || resulMasUpdate[idlayerqueryOrder_Reference].ContainsKey(oidCE)))
                            {
                                // An oid is skipped only when the reference layer appears in at
                                // least one candidate map and every map holding that layer also
                                // holds the oid. Example: if layer 7 holds oid 12 in resulInsert
                                // and is absent from resulMasUpdate, oid 12 is skipped and oid 13
                                // queued. If layer 7 were also in resulMasUpdate without oid 12,
                                // oid 12 would be queued too.
                                continue;
                            }
                            AddOid(queryLayerOidnotFind, idlayerqueryOrder_Reference, oidCE);
                        }
                    }   
                }
            }
             return resul;
        }
        /// <summary>
        /// preparar los oid para cada capa
        /// </summary>
        /// <param name="comb"></param>
        /// <param name="idlayer"></param>
        /// <param name="oid"></param>
        private void AddOid(Dictionary<long, List<long>> comb, long idlayer, long oid)
        {
            // Appends the oid to the list for idlayer, creating the list on first use; no
            // duplicate check is made here.
            if (comb.ContainsKey(idlayer))
            {
                List<long> qq = comb[idlayer];
                qq.Add(oid);
            }
            else
            {
                List<long> qq = new List<long>();
                qq.Add(oid);
                comb.Add(idlayer, qq);
            }
        }



        /// <summary>
        /// Fetches the queued oids of each reference layer as of _dateLockDS, which is set when the
        /// instance is created. Every non-empty result is merged into one DataSet. A layer whose
        /// query throws is left out, so its rows simply go unchecked.
        /// </summary>
        private DataSet QueryOIDByLayer(Dictionary<long, List<long>> comb)
        {
            DataSet resul = new DataSet();
            foreach (long l in comb.Keys)
            {
                DataTable dt = null;
                try
                {
                    dt = _dd.DataByOid(l, comb[l].ToArray(),_dateLockDS);
                    if (dt.Rows.Count > 0)
                    {
                        // DataSet.Merge combines tables by name, so results from layers that share
                        // a table name end up in one table.
                        resul.Merge(dt);
                    }
                }
                catch 
                {
                    //no tenemos acceso a la capa de referencia
                }
            }
            return resul;
        }

        /// <summary>
        /// Tests each insert candidate against the lock areas of its layer's block reference layer.
        /// With bolUpdate false, layers in LayerNoVerifyLock are skipped and the first locking row
        /// is returned. With bolUpdate true, every candidate is tested, Matched is set, and null is
        /// returned. An empty map returns null before any area is loaded.
        /// </summary>
        private DataRow CheckInsert(Dictionary<long, Dictionary<long, LockCandidate>> dtsInsert, Dictionary<long,List<byte>> capasTipobloqueo, bool bolUpdate)
        {
            if(0==dtsInsert.Count)
                return null;
            // One bounding box per reference layer covers all of its candidates, so IndexGLock
            // issues one area query per reference layer.
            Dictionary<long, XBox> recubInsert = McTableInsert(dtsInsert);

            IndexGLock(recubInsert);

            
            foreach (long idLayer in dtsInsert.Keys)
            {
                if (!bolUpdate && IsLayerNoCheckedLock(idLayer))
                {
                    continue;
                }
                List<byte> capaJCortes = new List<byte>(); ;
                bool sinjcortes=false;
                // A null map, or a missing or empty list, means every overlapping area locks. Key
                // -1 applies one list to every layer; otherwise the layer's own entry is used.
                // Example: with the map {5:[2]}, idLayer 8 gets null and no filtering, while
                // idLayer 5 drops areas whose code is 2.
                if (null == capasTipobloqueo)
                {
                    sinjcortes = true;
                }
                else
                {
                    if (capasTipobloqueo.ContainsKey(-1))
                    {
                        capaJCortes = capasTipobloqueo[-1];
                    }
                    else
                    {
                        capaJCortes = (capasTipobloqueo.ContainsKey(idLayer)) ? capasTipobloqueo[idLayer] : null;
                    }
                    if (capaJCortes == null || capaJCortes.Count < 1)
                        sinjcortes = true;
                }


                
                QuadTreeIndexer is2 = null;
                // Areas are cached under the block reference layer id, the same key IndexGLock
                // stores them under. A layer missing from the catalog maps to -1.
                long lindexcatalogquery = GetIdxCapaCatastro(idLayer);
                if (_indexCapaCatastro.ContainsKey(lindexcatalogquery)) is2 = _indexCapaCatastro[lindexcatalogquery];
                Dictionary<long, GAreaNTS> ga2 = new Dictionary<long, GAreaNTS>();
                if (_tableGareas.ContainsKey(lindexcatalogquery)) ga2 = _tableGareas[lindexcatalogquery];
                
                // When no areas are indexed for the reference layer, its candidates are not tested
                // and keep their previous Matched value.
                if (null != is2 && is2.Count > 0)
                {
                    //descartar por coordenadas en Catastro.
                    Dictionary<long,LockCandidate> dtInsert = dtsInsert[idLayer];
                    foreach (LockCandidate far in dtInsert.Values)
                    {
                        if (CheckCoordEventoInDS(far, capaJCortes, sinjcortes, is2, ga2))
                        {
                            far.Matched = true;
                            // In the second pass the match is only recorded, and the loop goes on
                            // to mark the remaining candidates.
                            if (bolUpdate) continue;
                            return far.Row;
                        }
                        else
                        {
                            far.Matched = false;
                        }
                        
                        
                    }

                }
            }

            return null;

        }

        /// <summary>
        /// A candidate already marked false returns false at once. Otherwise its event box is
        /// looked up in the quadtree and areas with accepted codes are removed. The row then locks
        /// when its Shape point lies inside an area, when Fast mode settles the case from the box
        /// corners, or when its geometry's centroid lies in an area or the geometry intersects one.
        /// </summary>
        private bool CheckCoordEventoInDS(LockCandidate far, List<byte> capaJCortes, bool sinjcortes, QuadTreeIndexer is2, Dictionary<long, GAreaNTS> ga2)
        {
            if (far.Matched == false)
            {
                return false;
            }

            DataRowVersion drversion =(far.Row.RowState == DataRowState.Deleted) ? DataRowVersion.Original:DataRowVersion.Current;
            DataRow drLocal = null;

            // A row without event coordinates is replaced by the row read from the server by PK,
            // and from then on that row's Current values are read.
            if (far.Row[FieldsTable.X1EVENT, drversion] == DBNull.Value)
            {
                drLocal = GetGeometryLocalDataRow(_dd, far.Row, drversion);
                drversion = DataRowVersion.Current;
            }
            else
            {
                drLocal = far.Row;
            }

            // When the geometry row cannot be obtained, the candidate is left unmarked and counts
            // as not locking.
            if (drLocal == null)
            {
                return false;
            }

            XBox box2 = new XBox(Convert.ToDouble(drLocal[FieldsTable.X1EVENT, drversion]),
             Convert.ToDouble(drLocal[FieldsTable.Y1EVENT, drversion]),
             Convert.ToDouble(drLocal[FieldsTable.X2EVENT, drversion]),
             Convert.ToDouble(drLocal[FieldsTable.Y2EVENT, drversion]));


            GeometryCollection garencu2 = new GeometryCollection();
            // The quadtree returns the areas whose boxes overlap the event box; the exact tests
            // follow.
            is2.Overlapping(box2, ref garencu2);

            if (!sinjcortes)
            {
                RemoveNoLock(ref garencu2, capaJCortes);
            }

            if (garencu2.Count > 0)
            {
                if (CheckInteractionCoordEvent(drLocal, drversion, garencu2))
                {
                    far.Matched = true;
                    return true;
                }
                else
                {
                    //coarsa de bloqueo
                    int bloqueotipo = TypeBloqueoGeomeetry(box2, garencu2);

                    // Value 0 means one area holds all four box corners, 1 that every area holds
                    // none, and 2 anything else. Only Fast mode decides on 0 or 1; every other
                    // case falls through to the geometry test below.
                    switch (bloqueotipo)
                    {
                        //rectangular fully contained in the passed area
                        case 0:
                            if (TipoProcesadoGeometryLock == TypeGeometryLock.Fast)
                            {
                                far.Matched = true;
                                return true;
                            }


                            break;

                        case 1:
                            //rectangle outside the passed areas
                            if (TipoProcesadoGeometryLock == TypeGeometryLock.Fast)
                            {
                                return false;
                            }
                            
                            break;
                        //part of the bubble rectangle fell inside the passed area, part outside
                        case 2:
                            break;
                        default:
                            return false;
                    }

                    // The row's Shape is unpacked as an area. An overlapping area that contains
                    // its centroid locks it; otherwise a non-empty intersection with the cached
                    // NTS form of an area does.
                    GArea gArea2 = GArea.UnPack((byte[])drLocal[FieldsTable.Shape, drversion]);
                    foreach (GArea BoxL in garencu2)
                    {
                        //test if rect is fully contained in GArea
                        if ((BoxL).Contains(gArea2.Centroid))
                        {
                            far.Matched = true;
                            return true;
                        }

                        // ga2 is keyed by area oid, the same id each area was inserted into the
                        // quadtree with.
                        if ((PolyBoolOp.Intersection(gArea2, ga2[BoxL.Oid].NTSGeometry()))
                            .Count > 0)
                        {
                            far.Matched = true;
                            return true;
                        }

                    }
                }
                
            }

            return false;

        }

        /// <summary>
        /// Builds, for each reference layer, the box enclosing the event boxes of all insert
        /// candidates in the layers that share it; a later layer with the same reference layer
        /// widens the stored box. Starting from MaxValue and MinValue lets the first row set every
        /// side. Example: boxes (1,2,5,6) and (3,0,8,4) give (1,0,8,6).
        /// </summary>
        private Dictionary<long, XBox> McTableInsert(Dictionary<long, Dictionary<long, LockCandidate>> dtsInsert)
        {
            Dictionary<long, XBox> resul = new Dictionary<long, XBox>();
            foreach (long l in dtsInsert.Keys)
            {
                long ly = GetIdxCapaCatastro(l);
                XBox xt = null;
                if (resul.ContainsKey(ly))
                {
                    xt = resul[ly];
                }
                double x1 = ((object)xt != null) ? xt.X1 : Double.MaxValue;
                double y1 = ((object)xt != null) ? xt.Y1 : Double.MaxValue;
                double x2 = ((object)xt != null) ? xt.X2 : Double.MinValue;
                double y2 = ((object)xt != null) ? xt.Y2 : Double.MinValue; 
                Dictionary<long,LockCandidate> dt=dtsInsert[l];
                foreach(LockCandidate dr in dt.Values)
                {
                    DataRowVersion drversion = (dr.Row.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current;

                    DataRow drLocal = null ;

                    // Uses the same fallback as CheckCoordEventoInDS. Rows without event
                    // coordinates take them from the server row through Current, and rows with no
                    // server row add nothing to the box.
                    if (dr.Row[FieldsTable.X1EVENT, drversion] == DBNull.Value)
                    {
                        drLocal = GetGeometryLocalDataRow(_dd, dr.Row, drversion);
                        drversion = DataRowVersion.Current;
                    }
                    else
                    {
                        drLocal = dr.Row;
                    }

                    if (drLocal != null)
                    {

                        x1 = (Convert.ToDouble(drLocal[FieldsTable.X1EVENT, drversion]) < x1) ? Convert.ToDouble(drLocal[FieldsTable.X1EVENT, drversion]) : x1;
                        y1 = (Convert.ToDouble(drLocal[FieldsTable.Y1EVENT, drversion]) < y1) ? Convert.ToDouble(drLocal[FieldsTable.Y1EVENT, drversion]) : y1;
                        x2 = (Convert.ToDouble(drLocal[FieldsTable.X2EVENT, drversion]) > x2) ? Convert.ToDouble(drLocal[FieldsTable.X2EVENT, drversion]) : x2;
                        y2 = (Convert.ToDouble(drLocal[FieldsTable.Y2EVENT, drversion]) > y2) ? Convert.ToDouble(drLocal[FieldsTable.Y2EVENT, drversion]) : y2;
                    }
                }
                if (resul.ContainsKey(ly))
                {
                    resul[ly] = new XBox(x1,y1,x2,y2);
                }
                else
                {
                    resul.Add(ly, new XBox(x1, y1, x2, y2));
                }
            }
            return resul;
        }

        /// <summary>
        /// Finds each reference layer's block layer by name and fetches its rows inside the box.
        /// Each new area is unpacked, stored by oid in _tableGareas and inserted into the quadtree
        /// in _indexCapaCatastro, both under the reference layer id. Fetch errors are swallowed, so
        /// an unreachable block layer adds no areas.
        /// </summary>
        private void IndexGLock(Dictionary<long, XBox> bubleIndexer)
        {
            Dictionary<long, DataTable> dttmp = new Dictionary<long, DataTable>();
            foreach (long idlayer in bubleIndexer.Keys)
            {
                // Layers whose block layer lookup returns -1, or any id not above 0, are skipped.
                long idlayerAux = GetIdxCapaBlockLayer(idlayer);
                if (idlayerAux > 0)
                {
                    DataTable dtad = null;
                    try
                    {
                        DataSet dsAux = _dd.DataByGBox(idlayerAux, null, DateTime.Now, bubleIndexer[idlayer]);
                        if (null != dsAux)
                            if (dsAux.Tables.Count > 0)
                                dtad = dsAux.Tables[0];
                    }
                    catch
                    {
                        //no se tiene acceso a la capa de catastro no se puede comprobar
                    }
                    if (null != dtad)
                        if (dtad.Rows.Count > 0)
                        {
                            dttmp.Add(idlayer, dtad);
                        }
                }
            }

            

            // After refreshMinutes since construction or the last reset, both caches are emptied
            // before the new areas are added, so all areas are then reloaded. Example: for an
            // instance built at 10:00, a call at 11:05 is 65 minutes later and clears them, while
            // a call at 10:50 keeps them.
            if ((DateTime.Now - _DateTimeTableLocks).TotalMinutes > refreshMinutes)
            {
                _tableGareas.Clear();
                _indexCapaCatastro.Clear();
                _DateTimeTableLocks = DateTime.Now;
            }
            foreach (long idlayer in dttmp.Keys)
            {
                if (!_tableGareas.ContainsKey(idlayer)) { _tableGareas.Add(idlayer, new Dictionary<long, GAreaNTS>()); }
                // A quadtree is created once per reference layer, with its extent taken from the
                // margin columns of the rows fetched at that moment. Later calls reuse it and
                // insert into it until the next reset.
                if (!_indexCapaCatastro.ContainsKey(idlayer))
                {

                    double x1 = Double.MaxValue; double y1 = Double.MaxValue; double x2 = Double.MinValue; double y2 = Double.MinValue; 
                    DataTable layertmp = dttmp[idlayer];
                    foreach (DataRow dr in layertmp.Rows)
                    {
                        x1 = (Convert.ToDouble(dr[FieldsTable.marginx1]) < x1) ? Convert.ToDouble(dr[FieldsTable.marginx1]) : x1;
                        y1 = (Convert.ToDouble(dr[FieldsTable.marginy1]) < y1) ? Convert.ToDouble(dr[FieldsTable.marginy1]) : y1;
                        x2 = (Convert.ToDouble(dr[FieldsTable.marginx2]) > x2) ? Convert.ToDouble(dr[FieldsTable.marginx2]) : x2;
                        y2 = (Convert.ToDouble(dr[FieldsTable.marginy2]) > y2) ? Convert.ToDouble(dr[FieldsTable.marginy2]) : y2;
                    }

                    _indexCapaCatastro.Add(idlayer, new QuadTreeIndexer(new XBox(x1, y1, x2, y2), 2000));

                }
                DataTable t = dttmp[idlayer];
                Dictionary<long, GAreaNTS> ga = _tableGareas[idlayer];
                QuadTreeIndexer arbol = _indexCapaCatastro[idlayer];

                foreach (DataRow dr in t.Rows)
                {
                    long idx = Convert.ToInt64(dr[FieldsTable.Oid]);
                    // Areas already cached under the same oid are kept, so repeated loads within
                    // the refresh window add only new areas.
                    if (!ga.ContainsKey(idx))
                    {
                        GArea g1 = GArea.UnPack((byte[])dr[FieldsTable.Shape]);
                        g1.Oid = idx;
                        // The OT_PK value and the source row are stored on the area; RemoveNoLock
                        // reads JustificationCode from that row.
                        g1.PK = Convert.ToInt64(dr["OT_PK"]);
                        g1.Row = dr;
                        ga.Add(idx, new GAreaNTS(g1));
                        arbol.Insert(g1, g1.Oid);
                        
                    }

                }
            }
        }

        /// <summary>
        /// Reads the server copy of a row by its PK, through DataByAttributes on the row's own
        /// table, whose name is parsed as the layer id. Results are cached in _tableLocks for the
        /// current AsignaBloqueo call. A failure, including a non-numeric table name or an empty
        /// result table, returns null and is not cached, so it is retried on the next request.
        /// </summary>
        private DataRow GetGeometryLocalDataRow(DataDispatcher _dd, DataRow dataRow, DataRowVersion drversion)
        {
            ///solo para cargar IGeometryNTS, en otro caso la clase GeometryLock pierde completamente su fiabilidad
            long lOidGeometry = Convert.ToInt64(dataRow[FieldsTable.PK, drversion]);
            ///comprobación para evitar llamadas repetidas a un mismo objeto
            if (_tableLocks.ContainsKey(lOidGeometry)) 
            {
                return _tableLocks[lOidGeometry];
            }

            DataRow rDR = null;
            try
            {
                DataSet ds = _dd.DataByAttributes(
                    new long[] { Convert.ToInt64(dataRow.Table.TableName) }, new string[] { FieldsTable.PK },
                    new string[] { lOidGeometry.ToString() }, DateTime.Now);
                if (null != ds)
                {
                    if (ds.Tables.Count > 0)
                    {
                        // Only the first row of the first table is used.
                        rDR = ds.Tables[0].Rows[0];
                        _tableLocks.Add(lOidGeometry, rDR);
                    }
                }
            }
            catch 
            {
                //comprobar si relamente tenemos el objeto en memoria
            }
            return rDR;
        }

        /// <summary>
        /// Returns the catalog id of the layer whose Idxname is the given layer id followed by
        /// FieldsTable.orderEndsLayer, or -1 when there is none.
        /// </summary>
        private long GetIdxCapaBlockLayer(long idxLayer)
        { DataRow[] dr = _catalogs.Tables[ProxyServer.CAP_CATALOG].Select(FieldsTable.Idxname + "='" + idxLayer.ToString() + FieldsTable.orderEndsLayer + "'");
            if (dr.Length > 0)
            {
                return Convert.ToInt64(dr[0][FieldsTable.PKCatalog]);
            }
            return -1;
        }

        /// <summary>
        /// Returns BlockReferenceLayer from the layer's catalog row, or -1 when the layer is not in
        /// CAP_CATALOG. The box builders and both checks group candidates by this value.
        /// </summary>
        private long GetIdxCapaCatastro(long idxLayer)
        { DataRow[] dr = _catalogs.Tables[ProxyServer.CAP_CATALOG].Select(FieldsTable.PKCatalog+"=" + idxLayer.ToString());
            if (dr.Length > 0)
            {
                return Convert.ToInt64(dr[0][FieldsTable.BlockReferenceLayer]);
            }
            return -1;
        }

   
        /// <summary>
        /// Para un objeto Binary Array interpretarlo como Punto.
        /// </summary>
        /// <param name="bytes">Array de bytes de un punto.</param>
        /// <returns>Devuelve un punto en 2D.</returns>
        private XPoint ReadBytePoint(Byte[] bytes)
        {
            // The integer decoded at the start of the blob chooses how the point is read; in both
            // cases the coordinates start at byte 4.
            int iOffset = 0;
            int i2D3D = Utils.DecodeInt(bytes, ref iOffset);
            // The offset is reset to 4 whatever DecodeInt advanced it to.
            iOffset = 4;
            if (i2D3D < 0)
            {

                // With a negative leading integer, two doubles are read in BinaryReader's
                // little-endian order.
                MemoryStream ms = new MemoryStream(bytes);
                BinaryReader reader = new BinaryReader(ms);
                reader.BaseStream.Position = iOffset;

                double x = reader.ReadDouble();
                double y = reader.ReadDouble();

                ms.Close();

                return new XPoint(x, y);
            }



            // Otherwise XPoint.ReadPoint reads the point from offset 4.
            return XPoint.ReadPoint(bytes, ref iOffset);
        }

        /// <summary>
        /// determinar cierre olaparse
        /// </summary>
        /// <param name="g1"></param>
        /// <param name="g2"></param>
        /// <returns></returns>
        private int TypeBloqueoGeomeetry(XBox g1, GeometryCollection g2)
        {
            
            // Tests the box's four corners against each area. It returns 0 as soon as one area
            // holds all four, 1 when every area holds none, and 2 when some area holds part of
            // them. Example: if area A holds two corners and area B none, A sets 2 and B keeps it,
            // giving 2. An empty collection returns 0.
            int fulton = 0;

            foreach (GArea g3 in g2)
            {
                int res1 = g3.Contains(new XPoint(g1.X1, g1.Y1)) ? 0 : 1;

                if (res1 == (g3.Contains(new XPoint(g1.X2, g1.Y2)) ? 0 : 1))
                    if (res1 == (g3.Contains(new XPoint(g1.X1, g1.Y2)) ? 0 : 1))
                        if (res1 == (g3.Contains(new XPoint(g1.X2, g1.Y1)) ? 0 : 1))
                        {
                            if (res1 == 0)
                            {
                                return 0;
                            }
                            else
                            {

                                // An all-outside area does not undo an earlier mixed result.
                                fulton = (fulton == 2) ? 2 : 1;
                            }
                        }
                        else
                        {
                            fulton = 2;
                        }
                    else
                    {
                        fulton = 2;
                    }
                else
                {
                    fulton = 2;
                }
            }

            return fulton;
        }

        /// <summary>
        /// Removes from the collection each area whose row's JustificationCode byte appears in the
        /// list, so listed codes stop locking. Matches are gathered first and then removed in a
        /// second loop, rather than during enumeration.
        /// </summary>
        private void RemoveNoLock(ref GeometryCollection garea_igeo, List<byte> JustificationCode)
        {
            if (garea_igeo.Count > 0)
            {
                // eliminar de lista de intereses los codigos de bloqueo no aplicables.
                List<GArea> arealist = new List<GArea>();

                foreach (GArea ga in garea_igeo)
                {
                    if (JustificationCode.Contains(Convert.ToByte(ga.Row[FieldsTable.JustificationCode])))
                    {
                        arealist.Add(ga);
                    }
                }

                foreach (GArea ga in arealist)
                {
                    garea_igeo.Remove(ga);
                }
            }
        }

        /// <summary>
        /// True when the point read from the row's Shape lies inside any of the given areas.
        /// </summary>
        private bool CheckInteractionCoordEvent(DataRow dr, DataRowVersion drversion, GeometryCollection cpointGarea)
        {
            //comprobar contenida la coord del evento en la capa de Catastro
            byte[] xb1 = (byte[])dr[FieldsTable.Shape,drversion];
            XPoint bubleToGeometry = ReadBytePoint(xb1);

            foreach (GArea meterGeoescComp in cpointGarea)
            {
                if (meterGeoescComp.Contains(bubleToGeometry))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counterpart of CheckInsert for updates, with the same returns for bolUpdate: each
        /// candidate is the single point (cInicio, rInicio) and locks when an overlapping area with
        /// an accepted code contains it. Earlier Matched values are not checked first, and a
        /// candidate with no overlapping area keeps its previous Matched value.
        /// </summary>
        private DataRow CheckUpdate(Dictionary<long, Dictionary<long, LockCandidate>> dtsUpdate, Dictionary<long, List<byte>> capasTipobloqueo, bool bolUpdate)
        {
            
            if (0 == dtsUpdate.Count)
                return null;

            Dictionary<long, XBox> bubleIndexer = McTableUpdate(dtsUpdate);

            IndexGLock(bubleIndexer);

            foreach (long idLayer in dtsUpdate.Keys)
            {

                if (!bolUpdate && IsLayerNoCheckedLock(idLayer))
                {
                    continue;
                }

                List<byte> capaJCortes = new List<byte>(); ;
                bool sinjcortes = false;
                if (null == capasTipobloqueo)
                {
                    sinjcortes = true;
                }
                else
                {
                    if (capasTipobloqueo.ContainsKey(-1))
                    {
                        capaJCortes = capasTipobloqueo[-1];
                    }
                    else
                    {
                        capaJCortes = (capasTipobloqueo.ContainsKey(idLayer)) ? capasTipobloqueo[idLayer] : null;
                    }
                    if (capaJCortes == null || capaJCortes.Count < 1)
                        sinjcortes = true;
                }

                QuadTreeIndexer is2 = null;
                long lindexcatalogquery = GetIdxCapaCatastro(idLayer);
                if (_indexCapaCatastro.ContainsKey(lindexcatalogquery)) is2 = _indexCapaCatastro[lindexcatalogquery];

                if (null != is2 )
                {
                    if (is2.Count > 0)
                    {
                        Dictionary<long,LockCandidate> dtUpdate = dtsUpdate[idLayer];
                        foreach (LockCandidate far in dtUpdate.Values)
                        {
                            DataRowVersion drversion = (far.Row.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current;
                            // A zero-size box at the point, so the quadtree returns only areas
                            // whose boxes cover that point.
                            XBox box2 = new XBox(Convert.ToDouble(far.Row[FieldsTable.cInicio, drversion]),
                            Convert.ToDouble(far.Row[FieldsTable.rInicio, drversion]),
                                Convert.ToDouble(far.Row[FieldsTable.cInicio, drversion]),
                            Convert.ToDouble(far.Row[FieldsTable.rInicio, drversion]));


                            GeometryCollection garencu2 = new GeometryCollection();
                            is2.Overlapping(box2, ref garencu2);

                            if (!sinjcortes)
                            {
                                RemoveNoLock(ref garencu2, capaJCortes);
                            }

                            if (garencu2.Count > 0)
                            {
                                //comprobar contenida la coord del evento en la capa de Catastro
                                foreach (GArea meterGeoescComp in garencu2)
                                {
                                    if (meterGeoescComp.Contains(new XPoint(Convert.ToDouble(far.Row[FieldsTable.cInicio, drversion]), Convert.ToDouble(far.Row[FieldsTable.rInicio, drversion]))))
                                    {
                                        far.Matched = true;
                                        // In the second pass, break leaves the area loop and the
                                        // next candidate is tested.
                                        if (bolUpdate) break;
                                        return far.Row;
                                    }
                                    // Matched is set to false after each area that misses the
                                    // point, so it ends true only when some area contains the
                                    // point.
                                    far.Matched = false;
                                }
                            }
                        }
                    }
                }

            }

            return null;

        }

        /// <summary>
        /// Works like McTableInsert, but each candidate contributes only its point (cInicio,
        /// rInicio). Example: points (4,9) and (7,2) give the box (4,2,7,9).
        /// </summary>
        private Dictionary<long, XBox> McTableUpdate(Dictionary<long, Dictionary<long, LockCandidate>> dtsUpdate)
        {
            Dictionary<long, XBox> resul = new Dictionary<long, XBox>();
            foreach (long l in dtsUpdate.Keys)
            {
                long ly = GetIdxCapaCatastro(l);
                XBox xt = null;
                if (resul.ContainsKey(ly))
                {
                    xt = resul[ly];
                }
                double x1 = ((object)xt != null) ? xt.X1 : Double.MaxValue;
                double y1 = ((object)xt != null) ? xt.Y1 : Double.MaxValue;
                double x2 = ((object)xt != null) ? xt.X2 : Double.MinValue;
                double y2 = ((object)xt != null) ? xt.Y2 : Double.MinValue; 
                Dictionary<long, LockCandidate> dt=dtsUpdate[l];
                foreach (LockCandidate dr in dt.Values)
                {
                    DataRowVersion drversion = (dr.Row.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current;

                    x1 = (Convert.ToDouble(dr.Row[FieldsTable.cInicio, drversion]) < x1) ? Convert.ToDouble(dr.Row[FieldsTable.cInicio, drversion]) : x1;
                    y1 = (Convert.ToDouble(dr.Row[FieldsTable.rInicio, drversion]) < y1) ? Convert.ToDouble(dr.Row[FieldsTable.rInicio, drversion]) : y1;
                    x2 = (Convert.ToDouble(dr.Row[FieldsTable.cInicio, drversion]) > x2) ? Convert.ToDouble(dr.Row[FieldsTable.cInicio, drversion]) : x2;
                    y2 = (Convert.ToDouble(dr.Row[FieldsTable.rInicio, drversion]) > y2) ? Convert.ToDouble(dr.Row[FieldsTable.rInicio, drversion]) : y2;

                }
                if (resul.ContainsKey(ly))
                {
                    resul[ly] = new XBox(x1, y1, x2, y2);
                }
                else
                {
                    resul.Add(ly, new XBox(x1, y1, x2, y2));
                }
            }
            return resul;
        }

        /// <summary>
        /// For each linked layer not in LayerNoVerifyLock, returns the first of its rows whose oid
        /// is a candidate of the reference layer marked Matched true. The reference layer is
        /// searched in dtsInsert when present there, otherwise in dtsUpdate, never in both. The
        /// returned row belongs to the linked layer, not to the reference layer.
        /// </summary>
        private DataRow CheckMatchGetUpdate(Dictionary<long, Dictionary<long,DataRow>> dtsUpdateFinder, Dictionary<long, Dictionary<long,LockCandidate>> dtsInsert, Dictionary<long, Dictionary<long,LockCandidate>> dtsUpdate)
        {
            foreach (long idLayerQueryOrder in dtsUpdateFinder.Keys)
            {
                if (IsLayerNoCheckedLock(idLayerQueryOrder))
                {
                    continue;
                }
                DataRow[] drcolords = _catalogs.Tables[ProxyServer.CAP_ORDERBYREFERENCELAYER].Select(FieldsTable.DN_LAYERREFERENCE + "=" + idLayerQueryOrder);
                // drcolords has a row here because dtsUpdateFinder only holds layers that
                // QueryReferenceLayers found in the same catalog table.
                long idLayerReference = Convert.ToInt64(drcolords[0][FieldsTable.PKCatalog]);
                Dictionary<long, DataRow> dicorderoid = dtsUpdateFinder[idLayerQueryOrder];
                foreach (long oid in dicorderoid.Keys)
                {
                    ///coordenadas de los datarows
                    DataRow drlocal = null;
                    if (dtsInsert.ContainsKey(idLayerReference))
                    {
                        drlocal = CheckMatchGetUpdateInDictionary(dtsInsert, idLayerReference, oid, dicorderoid[oid]);
                        if (null != drlocal)
                        {
                            return drlocal;
                        }
                    }
                    else if (dtsUpdate.ContainsKey(idLayerReference))
                    {
                        drlocal = CheckMatchGetUpdateInDictionary(dtsUpdate, idLayerReference, oid, dicorderoid[oid]);
                        if (null != drlocal)
                        {
                            return drlocal;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns dr when the layer's map has a candidate with oid idModificado marked true. It
        /// returns null when that candidate is missing, untested or not locking. The parameter
        /// named dtsInsert also receives the update map.
        /// </summary>
        private DataRow CheckMatchGetUpdateInDictionary(Dictionary<long, Dictionary<long, LockCandidate>> dtsInsert, long idLayerQueryOrder, long idModificado, DataRow dr)
        {
            Dictionary<long,LockCandidate> dicIdxInsert = dtsInsert[idLayerQueryOrder];
            if (dicIdxInsert.ContainsKey(idModificado))
            {
                LockCandidate far = dicIdxInsert[idModificado];
                if (far.Matched == true)
                    return dr;
            }
            return null;
        }

        /// <summary>
        /// Pairs a candidate row with the outcome of its lock test; the same instance is reused
        /// across passes.
        /// </summary>
        private class LockCandidate
        {
            public DataRow Row = null;
            /// <summary>
            /// null means not yet tested, true locking, and false tested and not locking;
            /// CheckCoordEventoInDS skips candidates already set to false.
            /// </summary>
            public bool? Matched = null;
        }

        

    }
}
