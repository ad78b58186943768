/*
 * Reads layer data, change sets and catalog tables from a SQL data source, mostly by having a
 * helper build a SQL string and then filling a DataTable through CreateAdapter and FillTable.
 * Results come back one table per layer ("capa"), wrapped in a DataSet. The shared state is the
 * catalog DataSet dsCatalogos, the permission map hashPermisos, the isCache switch, the
 * catalogChanged flag and Connection. Every layer table is finished in one of two ways: in cache
 * mode ResetColumnValues runs, otherwise AddDefaultColumn adds the caller's permission on that
 * layer. Versioned reads go from GetCodelistChanges to GetVersionedDataSet and on to
 * LoadTableRange or QueryOverlappingRows, with FillWithFilter running the final queries. Catalog
 * reads go from GetCatalog through LoadCatalog and ObjectCache.
 */
using System.Data;
using System;
using System.Collections;
using System.Text;
using Bratetia.Geometry;
using Bratetia.Globalization;
using Bratetia.Data;
using System.Collections.Generic;
using Internals;


namespace Bratetia.Data
{
    public abstract partial class ProxyServerSql : ProxyServer, ICacheManager
    {
        #region Predeclaraciones DataSourceLayer
        /// <summary>
        /// Reads the array two bytes at a time with BitConverter.ToChar, so each pair becomes one
        /// UTF-16 char in the machine's byte order; a 4-byte array gives a 2-char string. The
        /// length must be even, because an odd length leaves a single byte for the last ToChar call
        /// and that call throws.
        /// </summary>
        internal static string BytesToString(byte[] b)
        {
            StringBuilder sb = new StringBuilder();

            // Convert each pair of bytes into a char and append it to the StringBuilder.
            for (int i = 0; i < b.Length; i += 2)
            {
                sb.Append(BitConverter.ToChar(b, i));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Runs strCommand only after secretUserKey passes an HMAC-SHA512 check. No failure is
        /// thrown to the caller: a failed check, a bad command or a fill error each comes back as a
        /// one-column, one-row table that holds the exception message. Callers must therefore
        /// inspect the returned table to tell data apart from an error.
        /// </summary>
        internal override DataTable BuildInfoTable(string secretUserKey, long idDataSource, string strCommand)
        {
            // UTF-8 bytes of the fixed key that seeds the HMAC.
            byte[] key = Encoding.UTF8.GetBytes("HMAC_KEY_PLACEHOLDER");
            // Expected digest; the computed hash must match it byte for byte.
            byte[] clave = Encoding.UTF8.GetBytes("EXPECTED_HMAC_PLACEHOLDER");

            DataTable dtReturn;
            try
            {
                System.Security.Cryptography.HMACSHA512 myhmacsha1 = new System.Security.Cryptography.HMACSHA512(key);
                // The hash is taken over the bytes that ToUnicodeBytes returns for the user key,
                // not over its UTF-8 bytes, so the expected digest has to have been made the same
                // way.
                byte[] stream = myhmacsha1.ComputeHash(ToUnicodeBytes(secretUserKey));
                // A mismatch throws into the catch below, so the caller gets the error table and
                // strCommand is never run.
                if (!BytesEqual(clave, stream))
                {
                    throw new Exception(DictEsp._46548);
                }

                dtReturn = new DataTable();
                System.Data.IDataAdapter myDataAdapter = CreateAdapter(strCommand);
                FillTable(myDataAdapter, dtReturn);
                return dtReturn;
            }
            catch (Exception ex)
            {
                DataTable errtable = new DataTable();
                // The column name and its type name both come from the string table; the row holds
                // only ex.Message.
                DataColumn colname = errtable.Columns.Add(DictEsp._15607, Type.GetType(DictEsp._5321));
                DataRow totaldem = errtable.NewRow();
                totaldem[0] = ex.Message;
                errtable.Rows.Add(totaldem);
                return errtable;
            }
        }
        /// <summary>
        /// Defaults to the accumulative mode, which lets unfiltered active layers be served by
        /// codelistManager instead of SQL.
        /// </summary>
        internal override DataSet GetChangesDataSet(long[] idCapas, string[] attributes, string[] arrPrefs, DateTime dtFecha, string idSQL, string idXS, int expAtributes)
        {
            return GetChangesDataSet(idCapas, attributes, arrPrefs, dtFecha, idSQL, idXS, expAtributes, true);
        }

        /// <summary>
        /// True only when the caller asks for a whole layer: an empty attribute list, no idSQL or
        /// idXS and expAtributes of zero or less. attributes must not be null, because its Length
        /// is read.
        /// </summary>
        private bool IsUnrestricted(string[] attributes, string idSQL, string idXS, int expAtributes)
        {
            return attributes.Length == 0 && idSQL == null && idXS == null && expAtributes <= 0;
        }
        /// <summary>
        /// Splits the requested layers between two paths and adds one table per layer to the
        /// result. Active layers asked for without any restriction are read through codelistManager
        /// as of dtFecha; every other layer is read by building SQL and filling its structure
        /// table. The SQL path checks inactive layers, trims columns, enforces the row limit and
        /// adds the permission column.
        /// </summary>
        internal override DataSet GetChangesDataSet(long[] idCapas, string[] attributes, string[] arrPrefs, DateTime dtFecha, string idSQL, string idXS, int expAtributes, bool accumelativeMode)
        {
            VerifyConnection();

            int permi = 0;
            DataSet ds = new DataSet();
            List<long> fromspring = new List<long>();
            List<long> fromsql_normal = new List<long>();

            // In non-accumulative mode every layer takes the SQL path, even an active,
            // unrestricted one.
            if (accumelativeMode)
            {
                foreach (long capa in idCapas)
                {
                    if (this._UtilBD.IsActiveRecord(capa, this.dsCatalogos)
                        && IsUnrestricted(attributes, idSQL, idXS, expAtributes))
                        fromspring.Add(capa);
                    else
                        fromsql_normal.Add(capa);
                }
            }
            else
                fromsql_normal.AddRange(idCapas);

            {
                if (fromspring.Count > 0)
                {
                    // One call fetches all codelist layers at once; each layer's table is then
                    // found by its id written as a string.
                    DataSet tmp = codelistManager.GetCodelistAsOf(fromspring.ToArray(), dtFecha);

                    foreach (long id_capa in fromspring)
                    {
                        DataTable dt_cat = tmp.Tables[id_capa.ToString()];

                        // A DataTable can belong to only one DataSet at a time, so it must be
                        // removed from tmp before it can be added to ds.
                        tmp.Tables.Remove(dt_cat);
                        ds.Tables.Add(dt_cat);
                    }
                }

                // Path de accceso a los datos a traves de SQL normal
                {
                    foreach (long capa in fromsql_normal)
                    {
                        // The permission is read for every layer, but it is used only outside
                        // cache mode.
                        permi = permisoEnCapa(hashPermisos, capa);
                        DataTable dt = GetTableStructure(capa);

                        // idSQL is passed as a comma-separated list of column names; a null or
                        // blank idSQL leaves every column.
                        this.KeepColumns(idSQL, dt);

                        // A layer that is not active while the catalog has changed is allowed only
                        // when HasCascadeDependency accepts it. Otherwise the exception message
                        // names the joined attributes and one field of the layer's info row.
                        if (!this._UtilBD.IsActiveRecord(capa, dsCatalogos) && catalogChanged)
                            if (!this._UtilBD.HasCascadeDependency(capa, attributes, arrPrefs, dsCatalogos))
                            {
                                string strCatPrefs = this.JoinKeys(attributes);
                                string strLayer = GetLayerInfo(capa)[DictEsp._379].ToString();

                                throw new Exception(Bratetia.Globalization.Translator.T(
                                    string.Format(DictEsp._46338, strCatPrefs, strLayer)));
                            }

                        int numFilas;

                        // numFilas comes back from the SQL builder as a row cap, where zero means
                        // no cap.
                        string strSql = ConstruyeSqlDataByAttributes(out numFilas, capa, attributes,
                            arrPrefs, dtFecha, Connection.GetType().ToString(), "", idSQL, idXS, expAtributes);

                        System.Data.IDataAdapter myDataAdapter = CreateAdapter(strSql);
                        FillTable(myDataAdapter, dt);

                        // Throws when a cap exists, the fill reached it and the cap is not the
                        // expAtributes the caller asked for. For example, a cap of 1000 with 1000
                        // rows and expAtributes 0 throws, while expAtributes 1000 lets the same
                        // result through.
                        if (numFilas != 0)
                            if (numFilas <= dt.Rows.Count
                                && numFilas != expAtributes)
                                throw new RowsLimitException();


                        if (isCache)
                            UtilidadesBD.ResetColumnValues(dt);
                        else
                            UtilidadesBD.AddDefaultColumn(dt, permi);

                        ds.Tables.Add(dt);
                        //Borramos las tablas que no son interesantes del dataset
                        this.BorraTabla(ds, capa);
                    }
                    // Returns from inside the block, so with no SQL-path layers the result holds
                    // only the codelist tables.
                    return ds;
                }
            }
        }
        /// <summary>
        /// Drops every column whose trimmed, upper-cased name is not in the comma-separated list,
        /// so "ID, Name" keeps the columns "id" and "NAME ". A null or whitespace-only list keeps
        /// all columns, and a name repeated in the list changes nothing.
        /// </summary>
        private void KeepColumns(string attributes, DataTable dt)
        {
            if (attributes != null && attributes.Trim() != "")
            {
                string[] sAttributes = attributes.Split(',');

                // Walks backwards so that removing column i does not shift a column that has not
                // been checked yet into the index just visited.
                for (int i = dt.Columns.Count - 1; i >= 0; i--)
                {
                    DataColumn dc = dt.Columns[i];
                    bool isFinded = false;
                    for (int j = 0; j < sAttributes.Length; j++)
                    {
                        if (dc.ColumnName.Trim().ToUpper() == sAttributes[j].Trim().ToUpper())
                        {
                            isFinded = true;
                            break;
                        }
                    }
                    if (!isFinded)
                        dt.Columns.Remove(dc);
                }
            }
        }
        /// <summary>
        /// Works like the SQL path of GetChangesDataSet but streams rows through RecorreCursor to
        /// fCallBack together with value, instead of returning a DataSet. It has no codelist path,
        /// no column trimming and no row-limit check; the builder's cap is discarded. In cache mode
        /// -1 is passed in place of the layer permission.
        /// </summary>
        internal override void SendChangesWithCallback(long[] idCapas, string[] attributes, string[] arrPrefs,
            DateTime dtFecha, DataCallBack fCallBack, object value, string idSQL, string idXS, int expAtributes)
        {
            int permi = 0;
            DataSet ds = new DataSet();

            VerifyConnection();

            foreach (long capa in idCapas)
            {
                //Ponemos el permiso de la capa
                permi = this.permisoEnCapa(hashPermisos, capa);

                if (!this._UtilBD.IsActiveRecord(capa, dsCatalogos) && catalogChanged)
                    if (!this._UtilBD.HasCascadeDependency(capa, attributes, arrPrefs, dsCatalogos))
                    {
                        string strCatPrefs = this.JoinKeys(attributes);
                        string strLayer = GetLayerInfo(capa)[DictEsp._379].ToString();

                        throw new Exception(Bratetia.Globalization.Translator.T(
                            string.Format(DictEsp._46338, strCatPrefs, strLayer)));
                    }

                int unused;
                string strSql = ConstruyeSqlDataByAttributes(out unused, capa, attributes,
                    arrPrefs, dtFecha, Connection.GetType().ToString(), "", idSQL, idXS, expAtributes);

                if (isCache)
                    RecorreCursor(ds, Connection, fCallBack, value,
                        capa, strSql, -1);
                else
                    RecorreCursor(ds, Connection, fCallBack, value,
                        capa, strSql, permi);

                BorraTabla(ds, capa);
            }
        }

        /// <summary>
        /// Sorts the caller's array in place, so it is reordered even when it is returned as it is.
        /// A first pass counts distinct values and a second copies them out. For example, [5,3,5,1]
        /// sorts to [1,3,5,5], the count is 3 and the result is [1,3,5]. An array with no
        /// duplicates, or of length 0 or 1, is returned as the same instance.
        /// </summary>
        internal long[] SortAndDeduplicateOids(long[] vector)
        {
            if (vector.Length <= 1)
                return vector;
            Array.Sort(vector, 0, vector.Length);
            //Largo donde almacenaremos la longitud 
            // despues de eliminar duplicados
            int nuevolargo = 1;
            for (int i = 1; i < vector.Length; i++)
            {
                if (vector[i] != vector[i - 1])
                    nuevolargo++;
            }

            if (nuevolargo == vector.Length)
                return vector;

            long[] vectorsedupl = new long[nuevolargo];

            vectorsedupl[0] = vector[0];

            int k = 0;
            for (int i = 1; i < vector.Length; i++)
            {
                if (vectorsedupl[k] != vector[i])
                    vectorsedupl[++k] = vector[i];
            }
            // Checks that the copy pass produced exactly the count from the first pass; if not, it
            // throws with the input length and the last index written.
            if (k + 1 != nuevolargo)
            {
                throw new Exception(DictEsp._46575 + vector.Length + DictEsp._46688 + k);
            }
            return vectorsedupl;
        }
        /// <summary>
        /// Obtiene los datos de las capas pedidas para la lista de oids
        /// </summary>
        internal override DataSet GetDataSetByLayers(long[] idCapas, long[] Oids, DateTime dtFecha)
        {
            int permi = 0;
            VerifyConnection();

            DataSet ds = new DataSet();
            // Sorts the oids and drops duplicates, then queries them in blocks of
            // TamBloquePeticionOids, each block filling the same layer table so that rows
            // accumulate. For example, 2500 oids with a block size of 1000 give blocks starting at
            // 0, 1000 and 2000, of sizes 1000, 1000 and 500.
            long[] Oids4Query = UtilidadesBD.SortAndDropDuplicatesInt64(Oids);

            int start, blockSize;
            long[] oidsFromStart;
            string strSql;

            foreach (long idCapa in idCapas)
            {
                //Ponemos el permiso de la capa
                permi = this.permisoEnCapa(hashPermisos, idCapa);
                DataTable dt = GetTableStructure(idCapa);

                // An empty oid list runs no query, so the layer still gets its table with
                // structure only.
                for (start = 0; start < Oids4Query.Length; )
                {
                    blockSize = TamBloquePeticionOids;
                    // Shrinks only the last block to the oids that remain.
                    if (start + TamBloquePeticionOids > Oids4Query.Length)
                        blockSize = Oids4Query.Length - start;
                    oidsFromStart = new long[blockSize];
                    Array.Copy(Oids4Query, Convert.ToInt64(start), oidsFromStart, 0, blockSize);
                    strSql = ConstruyeSqlDataByOid(idCapa, oidsFromStart, dtFecha, Connection.GetType().ToString(), "");
                    System.Data.IDataAdapter myDataAdapter = CreateAdapter(strSql);
                    FillTable(myDataAdapter, dt);
                    // Steps by the full block size, so once the short last block is done start
                    // passes the length and the loop ends.
                    start += TamBloquePeticionOids;
                }

                if (isCache)
                    UtilidadesBD.ResetColumnValues(dt);
                else
                    UtilidadesBD.AddDefaultColumn(dt, permi);
                ds.Tables.Add(dt);
            }
            return ds;
        }

        /// <summary>
        /// Obtiene todo lo que ha cambiado en las capas
        /// entre el rango de versiones que le demos
        /// </summary>
        /// <returns></returns>
        internal override DataSet GetDataByVersions(long[] capas, int[] iver,
            int[] Fver, long[] bounds, int[] totchang)
        {
            // Each layer is read in one of two ways. A layer with iver -1 gets its changes by oid
            // range in its own structure table, and that table is added to the result. Any other
            // layer is read with the DMOD query, and its rows are added to one combined table
            // shared by all such layers. The combined table is appended last, so it always closes
            // the result.
            string strSql;
            DataSet dsRet = new DataSet();
            DataTable dtRetTmp = null;
            DataTable dtRet = new DataTable();
            VerifyConnection();

            for (int i = 0; i < capas.Length; i++)
            {
                if (iver[i] == -1)
                {
                    DataTable dt = GetTableStructure(capas[i]);
                    strSql = this.ConstruyeSqlChangesByOidRange(
                        capas[i], iver[i],
                        Fver[i], bounds[i], totchang[i]);
                    System.Data.IDataAdapter myDataAdapter = CreateAdapter(strSql);
                    FillTable(myDataAdapter, dt);
                    dsRet.Tables.Add(dt);
                }
                else
                {
                    strSql = this.ConstruyeSqlChangesByOidRangeDMOD(
                        capas[i], iver[i],
                        Fver[i], bounds[i], totchang[i]);
                    strSql += DictEsp._46695;
                    DataTable dt2 = new DataTable();
                    System.Data.IDataAdapter myDataAdapter2 = CreateAdapter(strSql);
                    FillTable(myDataAdapter2, dt2);

                    if (dt2 != null)
                        if (dt2.Rows.Count > 0)
                        {
                            long[] arroidsNoEfectivos = new long[dt2.Rows.Count];
                            for (int x = 0; x < dt2.Rows.Count; x++)
                                arroidsNoEfectivos[x] = long.Parse(dt2.Rows[x][DictEsp._14833].ToString());
                        }

                    strSql = this.ConstruyeSqlChangesByOidRangeDMOD(
                        capas[i], iver[i],
                        Fver[i], bounds[i], totchang[i]);
                    strSql += DictEsp._46744;
                    // dtRet is cleared and reused for each layer. This is harmless because the
                    // first layer's rows are copied out with Copy and later ones are imported row
                    // by row.
                    dtRet.Clear();
                    System.Data.IDataAdapter myDataAdapter1 = CreateAdapter(strSql);
                    FillTable(myDataAdapter1, dtRet);

                    // The first layer supplies the combined table's schema through Copy. ImportRow
                    // then fits each later row to that schema.
                    if (dtRetTmp == null)
                        // es la primera vez, no hay que concatenar nada
                        dtRetTmp = dtRet.Copy();
                    else
                        //concatenamos las tablas efectivas con las anteriores
                        for (int x = 0; x < dtRet.Rows.Count; x++)
                            dtRetTmp.ImportRow(dtRet.Rows[x]);
                }
            }
            // Adds an empty table when no layer took the DMOD path, so the result always ends with
            // exactly one combined table.
            dsRet.Tables.Add(dtRetTmp ?? new DataTable());
            return dsRet;
        }
        /// <summary>
        /// Adds the int hash codes of the location id, the source number and the catalog version,
        /// then widens the sum to long. The addition is done in int and wraps on overflow. Two of
        /// the three values come from database queries, so every call runs two queries.
        /// </summary>
        public override long GetCatalogHashCode()
        {
            long h = this.IdUbicacion;
            return h.GetHashCode() + GetIdSourceNumber().GetHashCode() +
                     GetDbCatalogVersion().GetHashCode();
        }
        /// <summary>
        /// Obtener la estructura de tablas que componen el catálogo.
        /// capas, atributos y relaciones
        /// </summary>
        /// <returns>Catálogo completo</returns>
        public override DataSet GetCatalog()
        {
            return GetCatalog(true);
        }

        /// <summary>
        /// Reloads the catalog only when CatalogNeedsRefresh says so. Layer validation, the type
        /// column and the storage precision, however, are applied to dsCatalogos on every call.
        /// With copyDataSetOnReturn false the caller gets the shared instance itself, so any change
        /// it makes is seen by every later reader.
        /// </summary>
        public DataSet GetCatalog(bool copyDataSetOnReturn)
        {
            VerifyConnection();

            if (CatalogNeedsRefresh())
            {
                LoadCatalog();
                // The hash is recorded before SaveCatalogCache runs.
                cachedCatalogHash = catalogHash;//actualización de las versiones para los catálogos
                SaveCatalogCache();
            }

            ValidateLayerRows(dsCatalogos);

            UtilidadesBD.AddCampoDc_Type(dsCatalogos);
            ApplyStoragePrecision();

            if (copyDataSetOnReturn)
                return this.dsCatalogos.Copy();
            else
                return this.dsCatalogos;
        }

        /// <summary>
        /// The builder is created on first use with the current Connection and kept afterwards,
        /// while ConfigureCatalogBuilder runs before every build. The catalog id read from the
        /// first row of one built table is the ObjectCache key, so that table must have at least
        /// one row. dsCatalogos is then read back from the cache under that key instead of using
        /// the built DataSet directly.
        /// </summary>
        protected virtual void LoadCatalog()
        {
            if (CatalogBuilder == null)
            {
                CatalogBuilder = new Bratetia.Data.DnCatalogBuilder(Connection);
            }

            ConfigureCatalogBuilder();

            DataSet tmpDSCatalog = CatalogBuilder.GetCatalog();
            long cachedCatalogID = Convert.ToInt64(tmpDSCatalog.Tables[DictEsp._6561].Rows[0][DictEsp._16070]);
            
            ObjectCache.Set(DictEsp._46791 + cachedCatalogID.ToString(), tmpDSCatalog);

            //Lo apanagamos en el cache para poder recogerlo a la siguiente
            this.dsCatalogos = (DataSet)ObjectCache.Get(DictEsp._46791 + cachedCatalogID.ToString());
        }

        /// <summary>
        /// Hook for subclasses, called before every build; it does nothing here.
        /// </summary>
        protected virtual void ConfigureCatalogBuilder()
        {
        }

        //Cargas el catálogo de las capas
        internal void ReloadTable(System.Data.DataSet ds, string strLayer)
        {
            // The SQL is a fixed prefix followed by the layer name, and the rows go into the table
            // of the same name, which must already be in ds.
            string strSQL = DictEsp._46808 + strLayer;
            System.Data.IDataAdapter myDataAdapter = CreateAdapter(strSQL);
            FillTable(myDataAdapter, ds.Tables[strLayer]);
        }

        //Cargas el catálogo
        internal void RefreshCatalogTables(System.Data.DataSet ds)
        {
            // Rows of the first table are cleared only when it exists.
            if (ds.Tables[DictEsp._92] != null)
                ds.Tables[DictEsp._92].Rows.Clear();
            string strSQL;
            // At least one row must match the filter, because drGeoparam[0] is read without a
            // check; the name from that row is placed into the SQL that fills a third table.
            DataRow[] drGeoparam = ds.Tables[DictEsp._6561].Select(DictEsp._33236);
            string strName = drGeoparam[0][DictEsp._8915].ToString();

            strSQL = DictEsp._33261 + strName + DictEsp._33276;
            System.Data.IDataAdapter myDataAdapter = CreateAdapter(strSQL);
            FillTable(myDataAdapter, ds.Tables[DictEsp._22987]);
        }


        /// <summary>
        /// Devuelve el resultado de una sentencia SELECT sobre la fuente primaria
        /// con un parámetro de orden
        /// Es necesario tener permisos sobre la BDDD Original
        /// </summary>
        public object GetOneValueFromSelect(string sql)
        {
            // No row gives null and a database NULL gives DBNull.Value.
            return GetOneValueFromSelect(sql, null);
        }

        /// <summary>
        /// Devuelve el resultado de una sentencia SELECT sobre la fuente primaria
        /// con dos parámetros de orden
        /// Es necesario tener permisos sobre la BDDD Original
        /// </summary>
        public object GetOneValueFromSelect(string sql, object defaultValueIfNoValue)
        {
            // No row gives the supplied default; a database NULL still gives DBNull.Value.
            return GetOneValueFromSelect(sql, defaultValueIfNoValue, DBNull.Value);
        }

        /// <summary>
        /// Devuelve el resultado de una sentencia SELECT sobre la fuente primaria
        /// con tres parámetros de orden
        /// Es necesario tener permisos sobre la BDDD Original
        /// </summary>
        public object GetOneValueFromSelect(string sql, object defaultValueIfNoValue,
            object defaultValueIfNull)
        {
            // Reads only the first column of the first row. The two defaults tell "no row" apart
            // from "a NULL value".
            IDataReader dreader = null;
            System.Data.IDbCommand dcomm = null;
            try
            {
                dcomm = CreateCommand();
                dcomm.CommandText = sql;
                dreader = dcomm.ExecuteReader();
                if (dreader.Read())
                {
                    if (((IDataRecord)dreader)[0] == DBNull.Value)
                        return defaultValueIfNull;
                    return ((IDataRecord)dreader)[0];
                }
                else
                    return defaultValueIfNoValue;
            }
            catch (System.Exception e)
            {
                //cuando es un error de login intentamos reloguear
                DataDispatcher.ErrorLogin(e);
                throw;
            }
            finally
            {
                // The reader is closed before the command that produced it is disposed.
                if (dreader != null)
                    dreader.Close();
                if (dcomm != null)
                    dcomm.Dispose();
            }
        }

        public int GetDbCatalogVersion()
        {
            // Both defaults are 0, so a missing row or a NULL value both give version 0.
            const int valorDefecto = 0;
            object objRetorno = this.GetOneValueFromSelect(DictEsp._46837, valorDefecto, valorDefecto);
            return Convert.ToInt32(objRetorno);
        }

        public long GetIdSourceNumber()
        {
            // Like the catalog version, a missing row or a NULL both give 0.
            const long valorDefecto = 0;
            object objRetorno = this.GetOneValueFromSelect(DictEsp._46967, valorDefecto, valorDefecto);
            return Convert.ToInt64(objRetorno);
        }
        /// <summary>
        /// The SQL is built by joining strVersion and the table id into fixed text. The first
        /// column of the first row is parsed through ToString and long.Parse, so a NULL value
        /// reaches long.Parse as an empty string and throws. When no row comes back the result is
        /// -1.
        /// </summary>
        internal override long GetRelationId(int idCapa, string strVersion, long valorDefecto)
        {
            // Si no hay registros devuelve -1
            string strSql = DictEsp._47068 + strVersion + DictEsp._47101 + idCapa.ToString();
            long vultimaversiondeestacapa = -1;
            System.Data.IDbCommand dbComm = CreateCommand();
            System.Data.IDataReader dreader = null;
            try
            {
                dbComm.Connection = this.Connection;
                dbComm.CommandText = strSql;
                dbComm.CommandTimeout = this.commandTimeout;
                dreader = dbComm.ExecuteReader();
                if (dreader.Read())
                    vultimaversiondeestacapa = long.Parse((((IDataRecord)dreader)[0]).ToString());
            }
            catch (System.Threading.ThreadAbortException e)
            {
                //cuando es un error de login intentamos reloguear
                DataDispatcher.ErrorLogin(e);
                this.HandleReaderFailure();
                throw e;
            }
            catch (System.Exception)
            {
                // Every failure calls HandleReaderFailure before it propagates; only a thread
                // abort is also sent to DataDispatcher.ErrorLogin.
                this.HandleReaderFailure();
                throw;
            }
            finally
            {
                if (dreader != null)
                    dreader.Close();
                if (dbComm != null)
                    dbComm.Dispose();
            }
            return vultimaversiondeestacapa;
        }
        internal override long GetNextLayerId(long id_capa, int idTabla)
        {
            // One attribute of the layer becomes the version text, with a fixed prefix; the lookup
            // then returns -1 when no row matches idTabla.
            string strVersion = this.GetAttributeLayer(id_capa,
                DictEsp._715, id_capa, DictEsp._379).ToString();
            return GetRelationId(idTabla, DictEsp._47108 + strVersion, -1);
        }

        public override DataTable ExecuteQuery(long idSource, string sql)
        {
            // Arbitrary SQL runs only when CanExecuteQuery allows it; otherwise the method throws
            // a translated message.
            if (!CanExecuteQuery())
                throw new Exception(Translator.T(DictEsp._47123));
            DataTable dt = new DataTable();
            System.Data.IDataAdapter myDataAdapter = CreateAdapter(sql);
            FillTable(myDataAdapter, dt);
            return dt;
        }
        /// <summary>
        /// Reads a single layer through the select builder. It uses the same inactive-layer rule as
        /// GetChangesDataSet, but its row-limit check has no expAtributes exception.
        /// </summary>
        internal override DataTable GetLayerDataTable(long id_capa, string[] arrPrefs, string[] attributes, string idSQL, DateTime dtFecha)
        {
            VerifyConnection();

            DataTable dt = GetTableStructure(id_capa);
            if (!this._UtilBD.IsActiveRecord(id_capa, dsCatalogos))
                if (this.catalogChanged)
                    if (!this._UtilBD.HasCascadeDependency(id_capa, arrPrefs, attributes, dsCatalogos))
                    {
                        string strCatPrefs = this.JoinKeys(arrPrefs);
                        string strLayer = GetLayerInfo(id_capa)[DictEsp._379].ToString();

                        throw new Exception(Bratetia.Globalization.Translator.T(
                            string.Format(DictEsp._46338, strCatPrefs, strLayer)));
                    }

            int numFilas;

            string strSql = ConstruyeSqlDataBySelect(out numFilas, id_capa, arrPrefs,
                attributes, dtFecha, Connection.GetType().ToString(), "", idSQL);
            System.Data.IDataAdapter myDataAdapter = CreateAdapter(strSql);
            FillTable(myDataAdapter, dt);

            // With a cap of 500, a fill of 500 rows or more throws RowsLimitException.
            if (numFilas != 0)
                if (numFilas <= dt.Rows.Count)
                    throw new RowsLimitException();

            // The table is placed in a temporary DataSet so that BorraTabla can be called with
            // this layer.
            DataSet ds = new DataSet();
            ds.Tables.Add(dt);

            this.BorraTabla(ds, id_capa);
            return dt;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="capa"></param>
        /// <param name="bounds"></param>
        /// <param name="ver"></param>
        /// <param name="versionfinal"></param>
        /// <param name="versionactual"></param>
        /// <param name="oids"></param>
        /// <param name="dtt"></param>
        /// <returns></returns>
        internal DataTable LoadTableRange(long capa, int[] bounds, int ver,
            int versionfinal, int versionactual, long[] oids, ref DataTable dtt)
        {
            // A query runs only when ver is below versionactual; otherwise the method returns the
            // empty structure table. oids[0] is a marker: -4 means the other elements are keys,
            // which are read in blocks of 500. -3, together with a negative ver, means oids[1]
            // holds the ticks of a date used by the range query. Each query ends with a fixed
            // suffix and ver, plus a temporal filter while that filter is still needed.
            DataTable dtreturn = GetTableStructure(capa);
            byte g2dt_estemporal = Convert.ToByte(GetAttributeLayer(capa, DictEsp._715, capa, DictEsp._11550));
            int filter2 = 0;
            string strFilterByTemporal = this.DescribePublishedVersions(g2dt_estemporal, oids, ver, ref filter2);
            bool isInnecassaryFilter = false;

            int numFilas = 0;
            int blockLimit = 500;
            object dtFecha = null;

            if (ver < versionactual)
            {
                if ((oids[0] == -3) && (ver < 0))
                {
                    // oids[1] is read as DateTime ticks.
                    dtFecha = new DateTime(oids[1]);
                }
                string strSql;
                if (oids[0] == -4)
                {
                    // Copies every element after the -4 marker.
                    long[] lpks = new long[oids.Length - 1];
                    short co;
                    for (co = 0; co < lpks.Length; co++)
                        lpks[co] = oids[co + 1];

                    // The keys are sorted only when there are more than 500 of them, that is, only
                    // when they span more than one block.
                    if (lpks.Length > blockLimit)
                        Array.Sort(lpks, 0, lpks.Length);
                    for (int start = 0; start < lpks.Length; )
                    {
                        int blockSize = blockLimit;
                        if (start + blockLimit > lpks.Length)
                            blockSize = lpks.Length - start;
                        long[] oidsFromStart = new long[blockSize];
                        Array.Copy(lpks, Convert.ToInt64(start), oidsFromStart, 0, blockSize);
                        // The block queries pass null for the date, so the -3 date never applies
                        // to keyed reads.
                        strSql = ConstruyeSqlDataByOid(capa, oidsFromStart, null, "", "") + DictEsp._47158 + ver;

                        isInnecassaryFilter = false;

                        // The overlap check runs once per block until it reports the filter as
                        // unnecessary; after that the filter text is empty and later blocks skip
                        // the check.
                        if (strFilterByTemporal != "")
                        {
                            DataTable dtt_one_capa = this.QueryOverlappingRows(capa, bounds, filter2 - 1,
                                versionfinal, ref dtt, false, ref isInnecassaryFilter);

                            if (isInnecassaryFilter == true)
                                strFilterByTemporal = "";
                        }

                        // Every block fills the same dtreturn, so rows accumulate. numFilas is
                        // still 0 here, which turns off the limit check.
                        strSql = FillWithFilter(ref dtreturn, strFilterByTemporal, numFilas, strSql);

                        start += blockLimit;
                    }
                }//Fin bloque de pks
                else
                {
                    // This path passes the builder's row cap on, so FillWithFilter can throw
                    // RowsLimitException.
                    strSql = ConstruyeSqlData(out numFilas, capa, bounds, Connection.GetType().ToString(), dtFecha, "") + DictEsp._47158 + ver;

                    isInnecassaryFilter = false;

                    if (strFilterByTemporal != "")
                    {
                        DataTable dtt_one_capa = this.QueryOverlappingRows(capa, bounds, filter2 - 1,
                            versionfinal, ref dtt, false, ref isInnecassaryFilter);

                        if (isInnecassaryFilter == true)
                            strFilterByTemporal = "";
                    }
                    FillWithFilter(ref dtreturn, strFilterByTemporal, numFilas, strSql);
                }
            }

            return dtreturn;
        }
        /// <summary>
        /// Appends subSql unless it is null; an empty string adds nothing. When dt has no columns,
        /// it is replaced by the structure of the layer whose id is dt's TableName, and because dt
        /// is passed by ref the caller gets the new table. The parameter named unused is the row
        /// cap: a nonzero cap throws only when the row count equals it exactly. The method returns
        /// the SQL that was run.
        /// </summary>
        private string FillWithFilter(ref DataTable dt, string subSql, int unused, string strSql)
        {
            if (subSql != null)
                strSql += subSql;
            System.Data.IDataAdapter myDataAdapter = CreateAdapter(strSql);
            if (dt.Columns.Count == 0)
                dt = GetTableStructure(Convert.ToInt64(dt.TableName));
            FillTable(myDataAdapter, dt);

            if (unused != 0)
                if (unused == dt.Rows.Count)
                    throw new RowsLimitException();
            return strSql;
        }
        /// <summary>
        /// Recupera el identificador guardado en la información de la capa
        /// </summary>
        /// <param name="idLayer">Capa consultada</param>
        /// <returns></returns>
        internal long GetLayerId(long idLayer)
        {
            DataRow dr = GetLayerInfo(idLayer);
            // The field is converted straight to long, so a missing layer or a NULL value throws.
            return Convert.ToInt64(dr[DictEsp._9522]);
        }

        /// <summary>
        /// Builds a spatial overlap query for the box given by bounds and sorts the returned rows
        /// by their operation code. More than 500 rows, or either of two codes, ends the scan
        /// early: dtt then holds a single marker row and the empty structure table is returned. Two
        /// other codes add their row to dtt and, when haypks is false, mark the temporal filter as
        /// unnecessary. Two codes only collect oids, which are then fetched by key when haypks is
        /// true.
        /// </summary>
        internal DataTable QueryOverlappingRows(long capa, int[] bounds, int ver, int versionactual,
            ref DataTable dtt, bool haypks, ref bool isInnecassaryFilter)
        {
            isInnecassaryFilter = false;

            DataTable dtreturn = new DataTable();
            DataTable dtreturn2 = GetTableStructure(capa);

            // bounds is read as x1, y1, x2, y2, the two corners of the box.
            GPoint gp1 = new GPoint(Convert.ToDouble(bounds[0]),
                Convert.ToDouble(bounds[1]));
            GPoint gp2 = new GPoint(Convert.ToDouble(bounds[2]),
                Convert.ToDouble(bounds[3]));
            XBox bounds2 = new XBox(gp1, gp2);

            string filter2 = "";
            filter2 = this.BuildLimitFilter( ver, versionactual );

            string strSql = DictEsp._33261 + capa.ToString() + DictEsp._47197 + filter2 + DictEsp._47278;
            Bratetia.Spatial.Index spatialIndex = Bratetia.Spatial.Index.GetInstance();
            byte g2dt_estemporal = Convert.ToByte(GetAttributeLayer(capa,
                 DictEsp._715, capa, DictEsp._11550));
            // NumInterv is set on the instance from GetInstance before each use. Temporal layers
            // pass 1 to Overlapping and all other layers pass 2.
            spatialIndex.NumInterv = 100;
            if (g2dt_estemporal == 1)
                strSql += spatialIndex.Overlapping(bounds2, 1);
            else
                strSql += spatialIndex.Overlapping(bounds2, 2);

            // The marker must appear in the query, because IndexOf returns -1 when it is missing
            // and Remove then throws.
            int corte = strSql.IndexOf(DictEsp._44671);
            string strRecortada = strSql.Remove(corte, strSql.Length - corte);
            strSql = strRecortada;
            strRecortada = strSql.Replace(DictEsp._5864, DictEsp._34507);
            object where = GetAttributeLayer(capa, DictEsp._715, capa, DictEsp._785);
            strRecortada = strRecortada + DictEsp._47295 + where.ToString() + DictEsp._47386;
            strSql = strRecortada;
            if (!haypks)
                strSql += DictEsp._47419;
            strSql = strSql + DictEsp._47593 + ver;
            strSql += DictEsp._2167;

            System.Data.IDataAdapter dtadapter = CreateAdapter(strSql);
            FillTable(dtadapter, dtreturn);
            // Above 500 rows the overlap is treated as too large: dtt gets the result's schema and
            // a single row of three fixed values, so the result must have at least three columns.
            if (dtreturn.Rows.Count > 500)
            {
                //Truncamos el filtro
                dtt = dtreturn.Clone();
                object[] arrObjs = new object[3] { -1, -1, DictEsp._2195 };
                System.Data.DataRow drSayTooBigles = dtt.Rows.Add(arrObjs);
                if (!haypks)
                    isInnecassaryFilter = true;

                return dtreturn2;
            }
            else
            {
                if (dtreturn != null)
                {
                    if (dtreturn.Rows.Count > 0)
                    {
                        long[] arrPks = new long[dtreturn.Rows.Count];
                        int cPks = 0;


                        foreach (DataRow dr in dtreturn.Rows)
                        {
                            // dtt takes the result's schema on first use, or again whenever its
                            // rows are empty.
                            if (dtt.Rows.Count == 0)
                                dtt = dtreturn.Clone();

                            string operacion = dr[DictEsp._2170].ToString();

                            if (operacion == DictEsp._2198)
                            {
                                dtt.Rows.Clear();
                                DataRow newdr = dtt.Rows.Add(dr.ItemArray);
                                return dtreturn2;
                            }
                            if (operacion == DictEsp._2195)
                            {
                                dtt.Rows.Clear();
                                DataRow newdr7 = dtt.Rows.Add(dr.ItemArray);
                                if (!haypks) isInnecassaryFilter = true;
                                return dtreturn2;
                            }
                            if (operacion == DictEsp._47632)
                            {
                                DataRow newdr0 = dtt.Rows.Add(dr.ItemArray);
                                if (haypks) continue;
                                isInnecassaryFilter = true;
                                continue;
                            }
                            if (operacion == DictEsp._40655)
                            {
                                DataRow newdr1 = dtt.Rows.Add(dr.ItemArray);
                                if (haypks) continue;
                                isInnecassaryFilter = true;
                                continue;
                            }
                            if (operacion == DictEsp._23071 || operacion == DictEsp._23074)
                            {
                                //No se añade la fila completa: se guarda su oid en el array de pks
                                arrPks[cPks++] = Convert.ToInt64(dr[DictEsp._14833]);
                            }
                        }
                        // Only callers that pass haypks true get the collected oids loaded;
                        // otherwise the rows are only classified and the structure table comes
                        // back empty.
                        if (haypks)
                        {//En este caso ya tenemos el array donde están los oids que queremos
                            string sqlpks = ConstruyeSqlDataByPk(capa, arrPks);
                            System.Data.IDataAdapter dapks = CreateAdapter(sqlpks);
                            FillTable(dapks, dtreturn2);
                        }
                    }
                }
            }
            return dtreturn2;
        }
        /// <summary>
        /// Reads two values from the attribute source at a fixed path: a clause value and a version
        /// span limit. The clause is produced only when current_version minus cadena_inside exceeds
        /// the limit. With a limit of 10, current 50 and inside 35, the difference is 15 and the
        /// clause is returned. A missing source, a missing list or a current version of zero or
        /// less gives "".
        /// </summary>
        private string BuildLimitFilter(int cadena_inside, int current_version)
        {
            string strReturn = "";
            if (AttributeSource != null)
            {
                List<String> lMaxNumIntervalos = AttributeSource.getElementValuesByPath(DictEsp._47635);
                if (lMaxNumIntervalos != null && current_version > 0)
                {
                    if (current_version - cadena_inside > Convert.ToInt32(lMaxNumIntervalos[1]))
                        strReturn = DictEsp._47654 + lMaxNumIntervalos[0] + DictEsp._2167;
                }
            }
            return strReturn;
        }
        /// <summary>
        /// Looks up path joined to element and wraps only the first value found between fixed text;
        /// a missing source or list gives "".
        /// </summary>
        private string BuildAttributeFilter(string path, string element)
        {
            string strReturn = "";
            if (AttributeSource != null)
            {
                List<String> lValues = AttributeSource.getElementValuesByPath(path + DictEsp._2289 + element);
                if (lValues != null)
                    strReturn = DictEsp._47654 + lValues[0] + DictEsp._2167;
            }
            return strReturn;
        }
        /// <summary>
        /// Turns each layer's arrayVersion into an int for this database, whose id comes from the
        /// first catalog row, and delegates to GetVersionedDataSet. It then wraps the returned ints
        /// into new arrayVersion objects keyed by the same id. iniVersions and finVersions are
        /// indexed in parallel with capas and must each have at least capas.Count entries.
        /// </summary>
        internal sealed override DataSet GetCodelistChanges(long idSource, ArrayList capas, object[] bounds,
            arrayVersion[] iniVersions, arrayVersion[] finVersions, out arrayVersion[] newVersions,
            out DataTable dtt, object[] oids, object[] extra)
        {
            int[] iver = new int[capas.Count];
            int[] fver = new int[capas.Count];
            int[] versiones;
            long idDb = Convert.ToInt64(dsCatalogos.Tables[DictEsp._6561].Rows[0][DictEsp._47679]);

            for (short i = 0; i < capas.Count; i++)
            {
                iver[i] = iniVersions[i].versionServ(idDb);
                fver[i] = finVersions[i].versionServ(idDb);
            }

            DataSet ds = this.GetVersionedDataSet(idSource, capas, bounds, iver, fver, out versiones, out dtt, oids);

            newVersions = arrayVersion.createArray(capas.Count);
            for (short i = 0; i < capas.Count; i++)
                newVersions[i].add(idDb, versiones[i]);

            return ds;
        }
        /// <summary>
        /// Loads each layer according to its start version. iver of zero or less does a range load
        /// through LoadTableRange. An iver between 0 and the current version does an incremental
        /// overlap read from iver - 1 with keys fetched. An iver at or above the current version
        /// does no query. All layers share the same dtt.
        /// </summary>
        internal DataSet GetVersionedDataSet(long idSource, ArrayList capas, object[] bounds,
            int[] iver, int[] fver, out int[] versiones, out DataTable dtt, object[] oids)
        {
            long idFuente = idSource;
            int numCapas = capas.Count;
            DataSet dsRet = new DataSet();
            DataTable[] tablas = new DataTable[numCapas];
            versiones = new int[numCapas];
            dtt = new DataTable();
            bool isInnecassaryFilter = false;

            VerifyConnection();

            // In cache mode a source id of -1 is taken from the first layer's info.
            if (idFuente == -1)
                if (isCache)
                    idFuente = this.GetLayerId((long)capas[0]);

            int versionactual = GetLastVersionBySource(idFuente, false);

            // Only the first layer's start version is checked. -2 means nothing is read: every
            // returned version becomes the current one, and the DataSet and dtt come back empty.
            if (iver[0] == -2)
            {
                for (short i = 0; i < capas.Count; i++)
                    versiones[i] = versionactual;
                return new DataSet();
            }

            for (int i = 0; i < numCapas; i++)
            {
                if (iver[i] <= 0)
                    tablas[i] = this.LoadTableRange((long)capas[i], (int[])bounds[i], iver[i],
                        fver[i], versionactual, (long[])oids[i], ref dtt);
                else if (iver[i] > 0 && iver[i] < versionactual)
                    tablas[i] = this.QueryOverlappingRows((long)capas[i], (int[])bounds[i], iver[i] - 1,
                        fver[i], ref dtt, true, ref isInnecassaryFilter);
            }

            for (int i = 0; i < numCapas; i++)
            {
                // A layer that ran no query gets its structure table, but that table is not added
                // to dsRet, so such layers are missing from the result.
                if (tablas[i] == null)
                    tablas[i] = GetTableStructure((long)capas[i]);
                else
                {
                    if (isCache)
                        UtilidadesBD.ResetColumnValues(tablas[i]);
                    else
                    {
                        int permi = permisoEnCapa(hashPermisos, (long)capas[i]);
                        UtilidadesBD.AddDefaultColumn(tablas[i], permi);
                    }
                    dsRet.Tables.Add(tablas[i]);
                }
            }

            if (numCapas != 0)
            {
                // Each returned version is capped at one past the working version. For example,
                // with fver -1, current 40 and working 37, the result is min(40, 38) = 38.
                int siguiente = GetWorkingVersion() + 1;
                for (short i = 0; i < capas.Count; i++)
                {
                    int versionfinal = fver[i] == -1 ? versionactual : fver[i];
                    versiones[i] = Math.Min(versionfinal, siguiente);
                }
            }
            return dsRet;
        }
        /// <summary>
        /// Obtiene la tabla de información de capas.
        /// </summary>
        /// <param name="capa">Capa pedida</param>
        /// <returns>DataSet con la tabla de información</returns>
        internal override System.Data.DataSet GetLayerCatalog(long capa)
        {
            System.Data.DataSet dsHist = new System.Data.DataSet();

            System.Data.DataTable dtHist = new System.Data.DataTable();

            // Runs a fixed query whatever layer is passed, and returns the result under a fixed
            // table name in a new DataSet.
            string sql = DictEsp._47698;

            System.Data.IDataAdapter myDataAdapter = CreateAdapter(sql);
            FillTable(myDataAdapter, dtHist);
            dtHist.TableName = DictEsp._47749;
            dsHist.Tables.Add(dtHist);
            return dsHist;
        }
        #endregion
    }
}
