/*
 * Prepares and checks a DataSet of layer tables before it is saved, and offers delete operations
 * that go through the same save path. Each table is named with its layer's numeric id, and each
 * row carries an identifier column that these methods read and rewrite. MergeLayerTables stamps
 * user and organisational-unit values and adds marker rows. AssignTemporaryOids turns provisional
 * ids into server ids, handling parentless layers first so related layers can reuse those ids.
 * ValidateRowRelations, CheckPermissionChanges and TryAcquireGeometryLock then check the data; the
 * last two write rows of layer, oid, lock type and message into a shared error log and return
 * false at once if it already holds rows, so they can be chained. The public delete methods check
 * permissions, hand the work to a ProxyServer or to DataSave, and report failures as strings or
 * exceptions.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Bratetia.Globalization;

namespace Bratetia.Data
{


    public partial class DataDispatcher : ISecurityManagerDataDispatcher, IDisposable
    {

        /// <summary>
        /// Adds the internal attributes to the layer tables in the data set.
        /// Layers without a table get an empty marker row.
        /// </summary>
        /// <param name="ds">DataSet with the DataTables (Layers)</param>
        /// <param name="actionType">type of the action</param>
        /// <param name="actionKey">key of the action</param>
        private void MergeLayerTables(DataSet ds, short actionType, string actionKey)
        {
            // The catalog's layer rows are filtered with the same fixed expression that
            // GetApplicationCodes uses to pick layers that can hold data, so both methods look at
            // the same set of layers.
            DataSet catalogDS = GetCatalog();
            DataRow[] rowsLayer = catalogDS.Tables[Internal.StringTable.di(195)].Select(
                Internal.StringTable.di(18060)
            );

            // dt is reused on every pass: it is either a fresh structure holding one marker row or
            // the table already present in ds.
            DataTable dt = null;
            // The security manager is opened once around the whole loop because GetOU is called
            // for every marker row and every stamped row; the finally block closes it even when a
            // row assignment throws.
            if (securityManager != null)
            {
                securityManager.Open();
            }
            try
            {
                for (int i = 0; i < rowsLayer.Length; i++)
                {
                    // Tables in ds are found by the decimal text of this id, so layer 12 matches a
                    // table named "12".
                    long idLayer = Convert.ToInt64(rowsLayer[i][Internal.StringTable.di(715)]);
                    // A layer with no table in ds gets a marker table with one row, so that every
                    // catalog layer matched by the filter is present in the DataSet that is then
                    // saved.
                    if (ds.Tables[idLayer.ToString()] == null)
                    {
                        // GetTableStructure supplies an empty table with the layer's columns; the
                        // marker row below is built from it.
                        dt = GetTableStructure(idLayer);
                        DataRow newRow = dt.NewRow();
                        newRow[Internal.StringTable.di(18109)] = -1;
                        // The identifier is a negative sentinel that depends on the catalog
                        // position: i = 0 gives -8888888 and i = 2 gives -26666664, so no two
                        // marker rows share an id.
                        newRow[Internal.StringTable.di(6864)] = -8888888 * (i + 1);
                        newRow[Internal.StringTable.di(6927)] = 0;
                        newRow[Internal.StringTable.di(18120)] = DateTime.Now;
                        newRow[Internal.StringTable.di(18135)] = GetUser();
                        // Without a security manager the organisational-unit column is set to an
                        // empty string rather than left null.
                        if (securityManager != null)
                        {
                            newRow[Internal.StringTable.di(18150)] = securityManager.GetOU();
                        }
                        else
                        {
                            newRow[Internal.StringTable.di(18150)] = "";
                        }
                        newRow[Internal.StringTable.di(18161)] = actionType;
                        newRow[Internal.StringTable.di(18182)] = actionKey;
                        newRow[Internal.StringTable.di(18201)] = 0;
                        // A non-empty ApplicationUpload takes precedence over
                        // InstanceApplicationId. GetApplicationCodes later splits this column on
                        // ':' and throws unless it gets exactly two parts, so either value must
                        // have that form.
                        if (ApplicationUpload != "")
                        {
                            newRow[Internal.StringTable.di(18212)] = ApplicationUpload;
                        }
                        else
                        {
                            newRow[Internal.StringTable.di(18212)] = InstanceApplicationId;
                        }
                        // The row is added before the merge so that ds.Merge copies it together
                        // with the table structure.
                        dt.Rows.Add(newRow);
                        ds.Merge(dt);
                        // continue skips the stamping loop below, which only applies to tables
                        // that came in with the DataSet.
                        continue;
                    }
                    // For tables supplied by the caller, the rows keep all their data; only the
                    // user and organisational-unit columns are overwritten, on every row.
                    dt = ds.Tables[idLayer.ToString()];
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        dt.Rows[j][Internal.StringTable.di(18135)] = GetUser();
                        if (securityManager != null)
                        {
                            dt.Rows[j][Internal.StringTable.di(18150)] = securityManager.GetOU();
                        }
                        else
                        {
                            dt.Rows[j][Internal.StringTable.di(18150)] = "";
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (securityManager != null)
                {
                    securityManager.Close();
                }
                // catalogLoaded is cleared in finally, so the flag is reset whether or not the
                // stamping succeeded.
                catalogLoaded = false;
            }
        }

        /// <summary>
        /// Gets a Long Array with DataTableNames/Layers contained in a DataSet
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        private long[] GetLayerIds(DataSet ds)
        {
            // Ids come out in table order: tables "5" and "9" give {5, 9}. Any table name that is
            // not an Int64 makes Int64.Parse throw FormatException.
            long[] idLayers = new long[ds.Tables.Count];
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                idLayers[i] = Int64.Parse(ds.Tables[i].TableName);
            }
            return idLayers;
        }
        /// <summary>
        /// Returns true only when Int64.Parse accepts s. Null, empty text, text that is not digits,
        /// and values out of range such as "9223372036854775808" all return false.
        /// </summary>
        private bool IsNumericId(string s)
        {
            try
            {
                long a = Int64.Parse(s);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reasigna los identificadores provisionales (oid &lt;= 0) de las filas añadidas.
        /// Las capas sin capa padre obtienen identificadores del servidor; las capas con relación geométrica
        /// reutilizan el identificador asignado a la entidad de su capa padre.
        /// </summary>
        /// <param name="ds"></param>        
        /// <param name="idOidsIncorrectos"></param>
        /// <param name="forzar_checkdups_no_iguales">si es true, las filas de una capa con el mismo oid provisional comparten el identificador asignado</param>
        private void AssignTemporaryOids(DataSet ds, Hashtable idOidsIncorrectos, bool forzar_checkdups_no_iguales)
        {

            int i;
            int j;
            long aux;
            long[] relLayers = null;
            long oids_a_sustituir;
            long i_oid_incorrecto = 0;
            long nuevoOid;
            int NuevosIncorrectos = 0;
            // hPareja maps "layer id + fixed separator + provisional id" to the server id that
            // replaced it. Both passes share it, which lets the second pass find the id given to a
            // parent row.
            System.Collections.Hashtable hPareja = new Hashtable();
            string strIncorrectos = "";


            //
            //Primero deben analizarse aquellas layers que no tienen relacion con otras.
            //En este caso, siempre es válido obtener los identificadores en servidor
            //
            for (i = 0; i < ds.Tables.Count; i++)
            {
                // Both passes read the layer id from the table name, so every table in ds must
                // have a numeric name.
                aux = Int64.Parse(ds.Tables[i].TableName);
                //Obtiene Layers Relacionadas
                relLayers = GetParentLayer(aux, RelationType.Feature);
                //No tiene padre Se puede Generar Oids para servidor
                if (relLayers == null || relLayers.Length == 0)
                {
                    // The count starts over for each parentless table and counts Added rows whose
                    // id is zero or negative. It sets how many ids GetOids is asked for.
                    NuevosIncorrectos = 0;
                    for (j = 0; j < ds.Tables[i].Rows.Count; j++)
                    {
                        if (ds.Tables[i].Rows[j].RowState == DataRowState.Added)
                        {
                            // The value goes through ToString and long.Parse, so a DBNull id
                            // becomes an empty string and throws FormatException instead of
                            // counting as provisional.
                            if (long.Parse(ds.Tables[i].Rows[j][Internal.StringTable.di(6864)].ToString()) <= 0)
                            {
                                //Se debe generar al menos 1 oid
                                NuevosIncorrectos++;
                            }
                        }
                    }
                    if (NuevosIncorrectos > 0)
                    {
                        //Obtenemos los identificadores seleccionados
                        i_oid_incorrecto = Convert.ToInt64(this.GetOids(aux, NuevosIncorrectos));
                        //Reasignamos
                        for (j = 0; j < ds.Tables[i].Rows.Count; j++)
                        {
                            if (ds.Tables[i].Rows[j].RowState == DataRowState.Added)
                            {

                                oids_a_sustituir = long.Parse(ds.Tables[i].Rows[j][Internal.StringTable.di(6864)].ToString());
                                if (oids_a_sustituir <= 0)
                                {
                                    // Example: layer 7 with provisional id -1 gives the key "7",
                                    // the separator, then "-1". Child layers build the same key
                                    // from their parent's layer id.
                                    strIncorrectos = aux.ToString() + Internal.StringTable.di(18235) + oids_a_sustituir.ToString();
                                    if (hPareja.ContainsKey(strIncorrectos))
                                    {
                                        // Two added rows in one layer with the same provisional id
                                        // are an error unless forzar_checkdups_no_iguales is true.
                                        // In that case both get the same server id.
                                        if (!forzar_checkdups_no_iguales)
                                        {
                                            throw new Exception(string.Format(Translator.T(Internal.StringTable.di(18238)), aux.ToString()));
                                        }
                                        //Hemos aprovechado un oid ya previamente asignado
                                        nuevoOid = (long)hPareja[strIncorrectos];
                                    }
                                    else
                                    {
                                        nuevoOid = i_oid_incorrecto;
                                        hPareja.Add(strIncorrectos, i_oid_incorrecto);
                                        // The caller's table receives the reverse mapping from new
                                        // id to key. Hashtable.Add throws ArgumentException if
                                        // that new id is already a key there.
                                        idOidsIncorrectos.Add(i_oid_incorrecto, strIncorrectos);
                                        i_oid_incorrecto++;
                                    }

                                    // The id is changed in place and the row stays Added, so later
                                    // checks see the server id as the row's current value.
                                    ds.Tables[i].Rows[j][Internal.StringTable.di(6864)] = nuevoOid;
                                }
                            }
                        }
                    }
                }
            }
            //
            //Ahora debe analizarse las capas con relacion 
            //
            for (i = 0; i < ds.Tables.Count; i++)
            {
                aux = Int64.Parse(ds.Tables[i].TableName);
                //Obtiene Layers Relacionadas
                relLayers = GetParentLayer(aux, RelationType.Feature);
                // Only layers with at least one feature parent are handled here; the first pass
                // skipped them.
                if (relLayers != null && relLayers.Length > 0)
                {
                    for (j = 0; j < ds.Tables[i].Rows.Count; j++)
                    {
                        if (ds.Tables[i].Rows[j].RowState == DataRowState.Added)
                        {
                            oids_a_sustituir = long.Parse(ds.Tables[i].Rows[j][Internal.StringTable.di(6864)].ToString());
                            if (oids_a_sustituir <= 0)
                            {
                                // Only the first parent layer, relLayers[0], is used. Example:
                                // parent layer 7 row -1 received 100, so a row -1 in child layer
                                // 12 gets 100 as well.
                                strIncorrectos = relLayers[0].ToString() + Internal.StringTable.di(18235) + oids_a_sustituir.ToString();
                                if (hPareja.ContainsKey(strIncorrectos))
                                {
                                    // The child reuses the parent's id and no new id is reserved
                                    // for it. Only parentless layers ever add to hPareja, so a
                                    // layer whose first parent has a parent of its own always
                                    // reaches the throw below.
                                    ds.Tables[i].Rows[j][Internal.StringTable.di(6864)] = (long)hPareja[strIncorrectos];
                                }
                                else
                                {
                                    //La layer Relacionada, padre no ha tenido un identificador reservado o sustituido
                                    throw new Exception(Translator.T(Internal.StringTable.di(18372)));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the layer id whose code matches the given one
        /// </summary>
        /// <param name="code"></param>
        /// <returns>-1 if there is no such layer</returns>
        private long FindLayerIdByCode(string code)
        {
            // The code is inserted as text between two fixed fragments of the filter expression,
            // and the first matching row wins.
            DataSet catalogDS = GetCatalog();
            DataRow[] rows = catalogDS.Tables[Internal.StringTable.di(195)].Select(
                Internal.StringTable.di(18544) + code + Internal.StringTable.di(2729)
            );
            if (rows == null || rows.Length == 0)
            {
                // -1 means no layer with that code; callers must check for it before using the
                // value as an id.
                return -1;
            }
            return Convert.ToInt64(rows[0][Internal.StringTable.di(715)]);
        }

        /// <summary>
        /// Gets the type code of a layer
        /// </summary>
        /// <param name="idLayer"></param>
        /// <returns></returns>
        private string GetLayerCode(long idLayer)
        {
            // The id is added to a fixed filter fragment. CheckPermissionChanges compares the
            // result with fixed codes, which is why it is upper-cased and trimmed here.
            DataSet catalogDS = GetCatalog();
            DataRow[] rows = catalogDS.Tables[Internal.StringTable.di(195)].Select(
                Internal.StringTable.di(5232) + idLayer.ToString()
            );
            if (rows == null || rows.Length == 0)
            {
                // An unknown layer gives an empty string, not null.
                return "";
            }
            return rows[0][Internal.StringTable.di(11575)].ToString().ToUpper().Trim();
        }

        //Conseguimos un verificador de geometria correcto
        private bool TryAcquireGeometryLock(DataSet ds, DataTable errorlog)
        {
            // Any earlier error in the log makes this fail at once without touching the lock, so
            // it only runs after the earlier checks pass.
            if (errorlog.Rows.Count > 0)
            {
                return false;
            }
            try
            {
                // External catalog layers are filtered with the same expression used in
                // GetLockOwnerKeys. When none match, no locking applies and the method returns
                // true.
                System.Data.DataRow[] restraintList = catalog.DsExternalCatalog.Tables[Internal.StringTable.di(195)].Select(
                    Internal.StringTable.di(18563)
                );
                if (restraintList.Length == 0)
                {
                    return true;
                }
                // GetLockOwnerKeys still contains its fixed initial key only when no restraint
                // narrowed it, and then the client is not restricted.
                List<string> listaAppCliente = GetLockOwnerKeys();
                if (listaAppCliente.Contains(Internal.StringTable.di(9156)))
                {
                    return true;
                }
                bool existenChecks = false;
                // Locking only matters when at least one table's layer is served by a local,
                // non-cache proxy server. If every layer is remote or cached, the method returns
                // true.
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    long idLayer = Convert.ToInt64(ds.Tables[i].TableName);
                    ProxyServer ps = GetOnLineIfpossibleProxyServerFromIdLayer(idLayer);
                    if (ps.IsLocal)
                    {
                        if (!ps.isCache)
                        {
                            existenChecks = true;
                            break;
                        }
                    }
                }
                if (!existenChecks)
                {
                    return true;
                }

                //Algunas han sido capturadas con verificador espacial
                List<long> capasNoVerificar = GetLockLayerIds();
                List<string> listaAppDatos = GetApplicationCodes(ds);
                if (listaAppDatos.Count == 0)
                {
                    // With no application codes in the data, the part of InstanceApplicationId
                    // before the first ':' is used, e.g. "ABC:1" gives "ABC".
                    listaAppDatos.Add(this.InstanceApplicationId.Split(':')[0]); //para forzar al menos la aplicacion manual
                }
                bool metodoCualificado = false;
                if (listaAppDatos.Count == 0)
                {
                    metodoCualificado = true; //Sin aplicacion, no se puede bloquear
                }
                else
                {
                    // One data application missing from the client list is enough to need a lock.
                    // Client {A, B} with data {A, C} continues; data {A} returns true below.
                    for (int k = 0; k < listaAppDatos.Count; k++)
                    {
                        if (!listaAppCliente.Contains(listaAppDatos[k]))
                        {
                            metodoCualificado = true; //aplicacionNoCualificada
                        }
                    }
                }
                if (!metodoCualificado)
                {
                    return true;
                }

                List<byte> tipoPeticion = null;
                List<byte> tipoVerificados;
                // The first application's ignore list is intersected with each following one, so
                // only lock types ignored by every application remain, e.g. {0,1,2} and {1,2,5}
                // leave {1,2}.
                if (securityManager != null)
                {
                    securityManager.Open();
                    for (int i = 0; i < listaAppDatos.Count; i++)
                    {
                        if (i == 0)
                        {
                            tipoPeticion = securityManager.DameTiposDeBloqueoIgnorar(listaAppDatos[i]);
                        }
                        else
                        {
                            tipoVerificados = securityManager.DameTiposDeBloqueoIgnorar(listaAppDatos[i]);
                            IntersectKeys(ref tipoPeticion, tipoVerificados);
                        }
                    }
                }
                else
                {
                    // Without a security manager the list is empty, so it holds no 0 and the lock
                    // request below always runs.
                    tipoPeticion = new List<byte>(); //Lista vacia, quitar bloqueo de EXISTE
                }
                DateTime d1 = DateTime.Now;
                // The start time is kept in the log's ExtendedProperties. Add throws if the key is
                // already there, so one log table can only pass this point once.
                errorlog.ExtendedProperties.Add(Internal.StringTable.di(18612), d1.Ticks);

                // A 0 among the ignored types skips the geometry lock entirely.
                if (!tipoPeticion.Contains((byte)0))
                {
                    // The GeometryLock is created once per dispatcher and reused, but its list of
                    // layers not to verify is replaced on every call.
                    if (geometryLock == null)
                    {
                        geometryLock = new GeometryLock(this);
                    }
                    geometryLock.LayerNoVerifyLock = capasNoVerificar;
                    DataRow drVerificador = geometryLock.AsignaBloqueo(ds, tipoPeticion);
                    //AsignaBloqueo devuelve la fila de la capa que ha empezado a bloquear
                    if (drVerificador != null)
                    {
                        long idLayer = Convert.ToInt64(drVerificador.Table.TableName);
                        // The Current version of a deleted row cannot be read, so its id is taken
                        // from the Original version.
                        DataRowVersion dataRowVersionFlag = (drVerificador.RowState == DataRowState.Deleted) ? DataRowVersion.Original : DataRowVersion.Current;
                        long idRowVerification = Convert.ToInt64(drVerificador[Internal.StringTable.di(6864), dataRowVersionFlag]);

                        // The values are positional: layer, oid, lock type 2, translated message.
                        // The log table must have its columns in that order.
                        DataRow newRow = errorlog.Rows.Add(new object[] {
                            idLayer,   //Capa
                            idRowVerification,  //oid
                            2,       //Tipo de bloqueo
                            Translator.T(Internal.StringTable.di(18657))
                        });
                        DateTime d2 = DateTime.Now;
                        // The end time goes under the same key on both exit paths, so callers find
                        // it whether or not a lock was found.
                        errorlog.ExtendedProperties.Add(Internal.StringTable.di(18774), d2.Ticks);
                        return false;
                    }
                }
                DateTime d3 = DateTime.Now;
                errorlog.ExtendedProperties.Add(Internal.StringTable.di(18774), d3.Ticks);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Close runs on every exit from the try, including the early returns that come
                // before Open is called.
                if (securityManager != null)
                {
                    securityManager.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the layer ids named in matching restraint rows. Values may be separated by ';' or
        /// ',' and duplicates are dropped: "3;5,3" gives [3, 5]. An empty piece, such as after a
        /// trailing ';', makes Convert.ToInt64 throw FormatException.
        /// </summary>
        private List<long> GetLockLayerIds()
        {
            List<long> capasNoVerificar = new List<long>();
            System.Data.DataRow[] restraintList = catalog.DsExternalCatalog.Tables[Internal.StringTable.di(92)].Select(Internal.StringTable.di(18815));
            foreach (System.Data.DataRow dr in restraintList)
            {
                string ss = dr[Internal.StringTable.di(13629)].ToString().Trim();
                ss = ss.Replace(';', ',');
                string i = ss;
                string[] saux;
                char[] delimiterChars = { ',' };
                long lngLayer;
                saux = i.Split(delimiterChars);
                if (saux.Length > 0)
                {
                    for (int j = 0; j < saux.Length; j++)
                    {
                        lngLayer = Convert.ToInt64(saux[j]);
                        if (!capasNoVerificar.Contains(lngLayer))
                        {
                            capasNoVerificar.Add(lngLayer);
                        }
                    }
                }
            }
            return capasNoVerificar;
        }

        /// <summary>
        /// Starts with a fixed default key. The first restraint row that applies and has a
        /// different value replaces the default with its own list; each later one intersects the
        /// list. Example: "A;B" and then "B,C" give [A, B] and then [B].
        /// </summary>
        private List<string> GetLockOwnerKeys()
        {
            List<string> listaAppCliente = new List<string>();
            listaAppCliente.Add(Internal.StringTable.di(9156));
            // The Hashtable is used as a set of proxy-layer ids, and its values are always null.
            Hashtable capasCdl = new Hashtable();
            foreach (System.Data.DataRow dr in catalog.DsExternalCatalog.Tables[Internal.StringTable.di(195)].Select(Internal.StringTable.di(18563)))
            {
                long idProxyLayer = Convert.ToInt64(dr[Internal.StringTable.di(9522)]);
                if (!capasCdl.ContainsKey(idProxyLayer))
                {
                    capasCdl.Add(idProxyLayer, null);
                }
            }
            System.Data.DataRow[] restraintList = catalog.DsExternalCatalog.Tables[Internal.StringTable.di(92)].Select(Internal.StringTable.di(18868));
            for (int i = 0; i < restraintList.Length; i++)
            {
                long idProxy = Convert.ToInt64(restraintList[i][Internal.StringTable.di(9503)]);
                // Only restraints whose proxy id belongs to one of the filtered catalog layers are
                // applied.
                if (capasCdl.ContainsKey(idProxy))
                {
                    string ss = restraintList[i][Internal.StringTable.di(13629)].ToString().Trim().ToUpper();
                    ss = ss.Replace(';', ',');
                    // Values are upper-cased before the comparison, which makes this test and
                    // later matches against upper-cased application codes independent of case.
                    if (ss != Internal.StringTable.di(9156))
                    {
                        string i2 = ss;
                        string[] saux;
                        List<string> saux2;
                        char[] delimiterChars = { ',' };
                        saux = i2.Split(delimiterChars);
                        saux2 = new List<string>();
                        if (saux.Length > 0)
                        {
                            for (int j = 0; j < saux.Length; j++)
                            {
                                saux2.Add(saux[j]);
                            }
                            // The default key is still present only while no restraint has
                            // applied, so this branch replaces rather than intersects on the first
                            // hit.
                            if (listaAppCliente.Contains(Internal.StringTable.di(9156)))
                            {
                                listaAppCliente.Clear();
                                for (int i3 = 0; i3 < saux2.Count; i3++)
                                {
                                    listaAppCliente.Add(saux2[i3]);
                                }
                            }
                            else
                            {
                                // Once an intersection leaves the list empty it stays empty,
                                // because IntersectKeys returns at once for an empty first list.
                                IntersectKeys(ref listaAppCliente, saux2);
                            }
                        }
                    }
                }
            }
            return listaAppCliente;
        }

        /// <summary>
        /// Removes from lista1, in place, every element not found in lista2. The loop runs
        /// backwards so removals do not skip any element. An empty lista1 is returned unchanged.
        /// Example: {0,1,2} with {1,2,5} gives {1,2}.
        /// </summary>
        private void IntersectKeys(ref List<byte> lista1, List<byte> lista2)
        {
            if (lista1.Count == 0)
            {
                return;
            }
            for (int i = lista1.Count - 1; i >= 0; i--)
            {
                byte agr1 = lista1[i];
                if (!lista2.Contains(agr1))
                {
                    lista1.Remove(agr1);
                }
            }
        }
        /// <summary>
        /// Same intersection for strings. List.Contains compares case-sensitively, so both callers
        /// pass upper-cased codes.
        /// </summary>
        private void IntersectKeys(ref List<string> lista1, List<string> lista2)
        {
            if (lista1.Count == 0)
            {
                return;
            }
            for (int i = lista1.Count - 1; i >= 0; i--)
            {
                string agr1 = lista1[i];
                if (!lista2.Contains(agr1))
                {
                    bool b = lista1.Remove(agr1);
                }
            }
        }

        /// <summary>
        /// Returns the distinct upper-cased prefixes before ':' of the application column, taken
        /// from every row of each data layer table present in ds, in catalog order. "abc:7" gives
        /// "ABC". A value without exactly one ':', including an empty or DBNull value, throws.
        /// </summary>
        private List<string> GetApplicationCodes(DataSet ds)
        {
            List<string> listaAppDatos = new List<string>();
            System.Data.DataRow[] restraintList = catalog.DsExternalCatalog.Tables[Internal.StringTable.di(195)].Select(Internal.StringTable.di(18060)); //Filtramos las layers con posibilidad de datos
            foreach (System.Data.DataRow dr in restraintList)
            {
                string idLy = dr[Internal.StringTable.di(715)].ToString();
                if (ds.Tables[idLy] != null)
                {
                    for (int j = 0; j < ds.Tables[idLy].Rows.Count; j++)
                    {
                        string ss = ds.Tables[idLy].Rows[j][Internal.StringTable.di(18212)].ToString().Trim().ToUpper();
                        string i = ss;
                        string[] saux;
                        char[] delimiterChars = { ':' };
                        saux = i.Split(delimiterChars);
                        if (saux.Length != 2)
                        {
                            throw new Exception(Internal.StringTable.di(18919) + ss + Internal.StringTable.di(18964));
                        }
                        string ssaux = saux[0].ToUpper();
                        if (!listaAppDatos.Contains(ssaux))
                        {
                            listaAppDatos.Add(ssaux);
                        }
                    }
                }
            }
            return listaAppDatos;
        }

        /// <summary>
        /// Returns false at once if the log already has rows. Without a security manager nothing is
        /// checked and the result is true.
        /// </summary>
        private bool CheckPermissionChanges(DataSet ds, DateTime date, DataTable errorLog)
        {
            bool Correcto = true;
            if (errorLog.Rows.Count > 0)
            {
                return false;
            }


            //comunicar con permisos de servidor:
            if (securityManager != null)
            {
                securityManager.Open();
                try
                {
                    for (int i = 0; i < ds.Tables.Count; i++)
                    {
                        long idLayer = -1;
                        // A table name that is not a number is looked up as layer -1.
                        if (!long.TryParse(ds.Tables[i].TableName, out idLayer))
                        {
                            idLayer = -1;
                        }
                        string tipolayer = GetLayerCode(idLayer);
                        // Layers whose type code is one of these five fixed codes skip the
                        // permission check.
                        if (tipolayer == Internal.StringTable.di(18985)) continue;
                        if (tipolayer == Internal.StringTable.di(17803)) continue;
                        if (tipolayer == Internal.StringTable.di(19000)) continue;
                        if (tipolayer == Internal.StringTable.di(19045)) continue;
                        if (tipolayer == Internal.StringTable.di(19074)) continue;

                        // When the server check fails and some row has errors, CheckRowConflicts
                        // decides whether those rows may still be saved. When no row has errors,
                        // Correcto stays false and the loop stops.
                        Correcto = securityManager.GetPermissionChanges(ds.Tables[i], date, errorLog);
                        if (!Correcto)
                        {
                            bool error = false;
                            for (int j = 0; j < ds.Tables[i].Rows.Count; j++)
                            {
                                if (ds.Tables[i].Rows[j].HasErrors)
                                {
                                    error = true;
                                    break;
                                }
                            }
                            if (error)
                            {
                                Correcto = CheckRowConflicts(ds.Tables[i], errorLog);
                                if (!Correcto)
                                {
                                    break;
                                }
                                else
                                {
                                    // Conflicts that can be tolerated clear the whole log and
                                    // leave it with no pending changes, so the next table starts
                                    // with an empty log.
                                    errorLog.Rows.Clear();
                                    errorLog.AcceptChanges();
                                }
                            }
                            if (!Correcto)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    securityManager.Close();
                }
                if (!Correcto)
                {
                    // A failure that left no entry gets a generic row, with -1 as both layer and
                    // oid, so callers always find a reason in the log.
                    if (errorLog.Rows.Count == 0)
                    {
                        errorLog.Rows.Add(new object[] {
                            -1,   //Capa
                            -1,  //oid
                            2,       //Tipo de bloqueo
                            Translator.T(Internal.StringTable.di(19117))
                        });
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Confirma que las filas con error de permisos existen en servidor y que solo presentan cambios menores
        /// respecto a los datos guardados.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="errorLog"></param>
        /// <returns></returns>
        private bool CheckRowConflicts(DataTable c, DataTable errorLog)
        {
            long oid = 0;
            System.Collections.ArrayList arDataRowsOwnerChange = new System.Collections.ArrayList();
            System.Collections.ArrayList arOidOwnerChange = new System.Collections.ArrayList();
            System.Data.DataRow r = null;
            // This local shadows the catalog field; the lookups below use the DataSet returned by
            // GetCatalog.
            System.Data.DataSet catalog = GetCatalog();
            System.Data.DataRow[] tt = catalog.Tables[Internal.StringTable.di(2257)].Select(Internal.StringTable.di(5232) + c.TableName);
            if (tt.Length == 0)
            {
                // A table whose layer is not in the catalog is an exception, not a false result.
                throw new Exception(Internal.StringTable.di(19202)
                     + c.TableName + Internal.StringTable.di(19219));
            }
            // Only layers whose catalog column holds this fixed value can accept conflicting rows;
            // every other layer returns false.
            if (tt[0][Internal.StringTable.di(11550)].ToString() != Internal.StringTable.di(15182))
            {
                return false;
            }
            for (int j = 0; j < c.Rows.Count; j++)
            {
                r = c.Rows[j];
                // An erroneous row that is Deleted or has a negative id cannot be accepted. An id
                // of 0 is still collected.
                if (r.HasErrors)
                {
                    if (r.RowState == DataRowState.Deleted)
                    {
                        return false;
                    }
                    oid = Convert.ToInt64(r[Internal.StringTable.di(6864)]);
                    if (oid < 0)
                    {
                        return false;
                    }
                    arOidOwnerChange.Add(oid);
                    arDataRowsOwnerChange.Add(r);
                }
            }
            // No erroneous rows means nothing to compare, so the result is true.
            if (arOidOwnerChange.Count == 0)
            {
                return true;
            }
            long[] oids = new long[arOidOwnerChange.Count];
            for (int i = 0; i < arOidOwnerChange.Count; i++)
            {
                oids[i] = Convert.ToInt64(arOidOwnerChange[i]);
            }
            // The stored rows for the collected ids are read as of now; AcceptChanges marks them
            // Unchanged before they are compared.
            System.Data.DataTable tablaAuxiliar = this.DataByOid(long.Parse(c.TableName), oids, DateTime.Now);
            tablaAuxiliar.AcceptChanges();
            System.Collections.Hashtable hashOidDatarows = new System.Collections.Hashtable();
            for (int j = 0; j < tablaAuxiliar.Rows.Count; j++)
            {
                oid = Convert.ToInt64(tablaAuxiliar.Rows[j][Internal.StringTable.di(6864)]);
                if (hashOidDatarows.ContainsKey(oid))
                {
                    // Two server rows with the same id are treated as corrupt data and throw,
                    // instead of matching one of them.
                    throw new Exception(Internal.StringTable.di(19270) + oid.ToString() + Internal.StringTable.di(19279) + c.TableName);
                }
                hashOidDatarows.Add(oid, tablaAuxiliar.Rows[j]);
            }
            System.Data.DataRow tablaDatosAnterior = null;
            System.Data.DataRow tablaDatosNueva = null;
            for (int j = 0; j < arDataRowsOwnerChange.Count; j++)
            {
                tablaDatosNueva = (System.Data.DataRow)arDataRowsOwnerChange[j];
                oid = Convert.ToInt64(tablaDatosNueva[Internal.StringTable.di(6864)]);
                if (hashOidDatarows.ContainsKey(oid))
                {
                    tablaDatosAnterior = (System.Data.DataRow)hashOidDatarows[oid];
                }
                else
                {
                    // A row that does not exist on the server replaces the whole log with a single
                    // entry of lock type 1, and the method fails.
                    errorLog.Rows.Clear();
                    errorLog.AcceptChanges();
                    errorLog.Rows.Add(new object[] {
                            long.Parse(c.TableName),   //Capa
                            oid,  //oid
                            1,       //Tipo de bloqueo
                            Internal.StringTable.di(19318)
                                });
                    return false;
                }
                // Every erroneous row must differ from its stored copy by small changes only; one
                // row that fails makes the whole table fail.
                if (!Utils.HasOnlySmallChanges(tablaDatosAnterior, tablaDatosNueva))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verifies identifiers and layer relations of the modified rows in the tables
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        private bool ValidateRowRelations(DataSet ds, DateTime date, DataTable errorLog)
        {
            int tableIndex;
            int rowIndex;
            long fid;

            //Obtains catalog layer specialities
            DataSet relations = this.GetCatalog(951753);
            System.Data.DataRow[] select = null;
            System.Data.DataRow[] selectChild = null;
            long idLayer = 0;
            System.Collections.Hashtable ZeroLink = null;
            bool linkFieldExist = false;
            for (tableIndex = 0; tableIndex < ds.Tables.Count; tableIndex++)
            {
                //tabla
                System.Data.DataTable table = ds.Tables[tableIndex];
                idLayer = Convert.ToInt64(table.TableName);
                // select holds the relations whose rows are read as child relations of this layer
                // (passed to CheckChildRelations); selectChild holds those read as parent
                // relations (passed to CheckParentRelations).
                select = relations.Tables[Internal.StringTable.di(9635)].Select(
                     Internal.StringTable.di(19413) + idLayer.ToString() + Internal.StringTable.di(19434)
                );
                selectChild = relations.Tables[Internal.StringTable.di(9635)].Select(
                    Internal.StringTable.di(19481) + idLayer.ToString() + Internal.StringTable.di(19434)
                );
                // ZeroLink holds the ids already seen in this table among Added or Modified rows
                // without a link value. A repeated id throws. Rows with a link value are exempt,
                // consistent with child rows sharing their parent's id in AssignTemporaryOids.
                ZeroLink = new Hashtable();
                // If the table has no link column, every added or modified row goes through the
                // duplicate check.
                linkFieldExist = !(table.Columns[Internal.StringTable.di(1806)] == null);
                //Obtains catalog layer specialities for a table 

                for (rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
                {
                    System.Data.DataRow r = table.Rows[rowIndex];
                    bool AplicarRelaciones = true;
                    // When any relation of the layer has one of two fixed values in this column,
                    // the duplicate check is skipped; the relation checks below still run.
                    if (select.Length > 0)
                    {
                        for (int relIndex = 0; relIndex < select.Length; relIndex++)
                        {
                            if (Internal.StringTable.di(14748) == select[relIndex][Internal.StringTable.di(12422)].ToString())
                            {
                                AplicarRelaciones = false;
                                continue;
                            }
                            if (select[relIndex][Internal.StringTable.di(12422)].ToString().ToUpper() == Internal.StringTable.di(14751))
                            {
                                AplicarRelaciones = false;
                                continue;
                            }
                        }
                    }
                    if (AplicarRelaciones == true)
                    {


                        if ((r.RowState == DataRowState.Added) ||
                            (r.RowState == DataRowState.Modified))
                        {

                            if (!linkFieldExist || (r[Internal.StringTable.di(1806)] == System.DBNull.Value)) //solo los que no tienen relacion geometrica
                            {
                                // Example: two added rows both with id 100 and no link value make
                                // the second one throw.
                                fid = Convert.ToInt64(r[Internal.StringTable.di(6864), DataRowVersion.Current].ToString());
                                if (ZeroLink.ContainsKey(fid))
                                {
                                    throw new Exception(Translator.T(Internal.StringTable.di(19502) + table.TableName));
                                }
                                ZeroLink.Add(fid, null);
                            }
                        }
                    }
                    //modifications on added/deleted rows in dataset
                    if (r.RowState == DataRowState.Added)
                    {
                        // Added rows must have a non-null id before their parent and child
                        // relations are checked.
                        if (r[Internal.StringTable.di(6864), DataRowVersion.Current] == System.DBNull.Value)
                        {
                            throw new Exception(Internal.StringTable.di(19583));
                        }
                        this.CheckParentRelations(ds, idLayer, r, selectChild);
                        this.CheckChildRelations(ds, idLayer, r, select);
                    }
                    else if (r.RowState == DataRowState.Modified)
                    {
                        if (r[Internal.StringTable.di(6864), DataRowVersion.Current] == System.DBNull.Value)
                        {
                            throw new Exception(Translator.T(Internal.StringTable.di(19583)));
                        }
                        // A modified row may not change its id: Original 100 with Current 101
                        // throws.
                        fid = long.Parse(r[Internal.StringTable.di(6864), DataRowVersion.Original].ToString());
                        long fIdCurrent = long.Parse(r[Internal.StringTable.di(6864), DataRowVersion.Current].ToString());
                        if (fIdCurrent != fid)
                        {
                            throw new Exception(Internal.StringTable.di(19658));
                        }
                    }
                    else if (r.RowState == DataRowState.Deleted)
                    {
                        // Deleted rows are checked too; the helpers read their Original id and
                        // look for matching Deleted rows.
                        this.CheckParentRelations(ds, idLayer, r, selectChild);
                        this.CheckChildRelations(ds, idLayer, r, select);
                    }
                }
            }
            // Failures are always thrown, so this method returns true or throws.
            return true;
        }

        /// <summary>
        /// Checks that an added or deleted row has the matching rows of its parent layers in the data set.
        /// If the parent is mandatory the parent row must be added/deleted too;
        /// if the relation is not automatic, only one new row may point to the same parent.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="idLayerChild"></param>
        /// <param name="row"></param>
        /// <param name="iRelationchild"></param>
        private void CheckParentRelations(DataSet ds, long idLayerChild, DataRow row, System.Data.DataRow[] iRelationchild)
        {
            bool AplicarRelaciones = false;
            bool paternidadOpcional = false;
            bool bOneRelationacomplished = false;
            DataRow[] selectLocal = null;
            long idLayerParent = 0;
            int i;


            // Each relation row names a parent layer, whether the relation is automatic, and
            // whether the parent is optional.
            for (i = 0; i < iRelationchild.Length; i++)
            {
                idLayerParent = Convert.ToInt64(iRelationchild[i][Internal.StringTable.di(9583)]);
                AplicarRelaciones = Convert.ToBoolean(iRelationchild[i][Internal.StringTable.di(12422)]);
                paternidadOpcional = Convert.ToBoolean(iRelationchild[i][Internal.StringTable.di(12399)]);
                // The parent relation is only checked against rows that are in this DataSet; a
                // parent table missing from ds counts as no match.
                bOneRelationacomplished = (ds.Tables[idLayerParent.ToString()] != null);

                if (bOneRelationacomplished == true) //evaluamos si LayerTable existe para este feature
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        long fIdCurrent = long.Parse(row[Internal.StringTable.di(6864), DataRowVersion.Current].ToString());
                        // Only Added parent rows that the filter matches with the child's id are
                        // considered, so an existing unchanged parent does not satisfy a new
                        // child.
                        selectLocal = ds.Tables[idLayerParent.ToString()].Select(Internal.StringTable.di(19715) + fIdCurrent.ToString(), "", DataViewRowState.Added);
                    }
                    else
                    {
                        //it is deleted
                        long fId = long.Parse(row[Internal.StringTable.di(6864), DataRowVersion.Original].ToString());
                        // For a deleted child, only Deleted parent rows matched with the Original
                        // id are considered.
                        selectLocal = ds.Tables[idLayerParent.ToString()].Select(Internal.StringTable.di(19715) + fId.ToString(), "", DataViewRowState.Deleted);
                    }

                }
                else
                {
                    selectLocal = null;
                }

                if (paternidadOpcional == false)
                {
                    // || stops at the first test when the parent table is missing, so the null
                    // selectLocal is never read.
                    if ((bOneRelationacomplished == false) || (selectLocal.Length == 0))
                    {
                        //no tenemos ninguna entidad padre hacia la que apuntar.
                        //Los datos no son consistentes.
                        if (row.RowState == DataRowState.Added)
                        {
                            // A mandatory parent without a matching row throws; the two messages
                            // differ for added and deleted children.
                            throw new Exception(Internal.StringTable.di(19730) + this.GetLayerDescription(idLayerChild) + Internal.StringTable.di(19773) + this.GetLayerDescription(idLayerParent));
                        }
                        else
                        {
                            throw new Exception(Internal.StringTable.di(19790) + this.GetLayerDescription(idLayerChild) + Internal.StringTable.di(19835) + this.GetLayerDescription(idLayerParent));
                        }
                    }

                }
                if (AplicarRelaciones == false)
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        // Example: a new row that matches two added parent rows in a non-automatic
                        // relation throws; one row is accepted.
                        if ((bOneRelationacomplished == true) && (selectLocal.Length > 1))
                        {
                            throw new Exception(this.GetLayerDescription(idLayerChild) + Internal.StringTable.di(19866) + this.GetLayerDescription(idLayerParent));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks that an added or deleted row has the matching rows of its mandatory child layers in the data set
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="idLayer"></param>
        /// <param name="row"></param>
        /// <param name="iRelation"></param>
        private void CheckChildRelations(DataSet ds, long idLayer, DataRow row, DataRow[] iRelation)
        {

            bool paternidadOpcional = false;
            bool bOneRelationacomplished = false;
            DataRow[] selectLocal = null;
            long idLayerChild;
            long fid;
            int i;

            // Each relation row names a child layer and whether the child is optional. Unlike
            // parents, the number of matching children is not limited.
            for (i = 0; i < iRelation.Length; i++)
            {
                idLayerChild = Convert.ToInt64(iRelation[i][Internal.StringTable.di(9564)]);
                bOneRelationacomplished = (ds.Tables[idLayerChild.ToString()] != null);
                paternidadOpcional = Convert.ToBoolean(iRelation[i][Internal.StringTable.di(12399)]);

                if (bOneRelationacomplished == true) //evaluamos si LayerTable existe para este feature
                {
                    if (row.RowState == DataRowState.Added)
                    {
                        fid = long.Parse(row[Internal.StringTable.di(6864), DataRowVersion.Current].ToString());
                        // An added parent with a mandatory child needs an Added child row matched
                        // with its id; a deleted parent needs a Deleted one.
                        selectLocal = ds.Tables[idLayerChild.ToString()].Select(Internal.StringTable.di(19715) + fid.ToString(), "", DataViewRowState.Added);
                    }
                    else
                    {
                        //it is deleted
                        fid = long.Parse(row[Internal.StringTable.di(6864), DataRowVersion.Original].ToString());
                        selectLocal = ds.Tables[idLayerChild.ToString()].Select(Internal.StringTable.di(19715) + fid.ToString(), "", DataViewRowState.Deleted);
                    }

                }
                else
                {
                    selectLocal = null;
                }

                if (paternidadOpcional == false)
                {
                    // || keeps the null selectLocal of a missing child table from being read.
                    if ((bOneRelationacomplished == false) || (selectLocal.Length == 0))
                    {
                        if (row.RowState == DataRowState.Added)
                        {
                            throw new Exception(Internal.StringTable.di(19897) + this.GetLayerDescription(idLayer) + Internal.StringTable.di(19773) + this.GetLayerDescription(idLayerChild));
                        }
                        else
                        {
                            throw new Exception(Internal.StringTable.di(19790) + this.GetLayerDescription(idLayer) + Internal.StringTable.di(19835) + this.GetLayerDescription(idLayerChild));
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Gets description of layer
        /// </summary>
        /// <param name="idLayer"></param>
        /// <returns></returns>
        private string GetLayerDescription(long idLayer)
        {
            System.Data.DataRow[] rows;
            // Reads the internal catalog field directly rather than calling GetCatalog. An unknown
            // layer gives an empty description in the exception messages.
            rows = catalog.DsInternalCatalog.Tables[Internal.StringTable.di(2257)].Select(
                Internal.StringTable.di(5232) + idLayer
            );
            if (rows.Length == 0)
                return "";
            return rows[0][Internal.StringTable.di(11575)].ToString();
        }

        #region Public Methods

        [Obsolete]
        public string DeleteByAttributes(long idLayer, string[] keys, string[] values)
        {
            // Forwards unchanged to the Sql variant; the other two obsolete overloads below do the
            // same.
            return DeleteByAttributesSql(idLayer, keys, values);
        }

        [Obsolete]
        public string DeleteByAttributes(long idLayer, string[] keys, string[] values, bool dropHistory)
        {
            return DeleteByAttributesSql(idLayer, keys, values, dropHistory);
        }

        [Obsolete]
        public string DeleteByAttributes(long idLayer, string[] keys, string[] values, DateTime enddate)
        {
            return DeleteByAttributesSql(idLayer, keys, values, enddate);
        }

        /// <summary>
        /// Deletes a layer feature given it's attributes
        /// </summary>
        /// <param name="idLayer"></param>
        /// <param name="keys"></param>
        /// <param name="values"></param>
        public string DeleteByAttributesSql(long idLayer, string[] keys, string[] values)
        {
            // dropHistory defaults to false.
            return DeleteByAttributesSql(idLayer, keys, values, false);
        }
        public string DeleteByAttributesSql(long idLayer, string[] keys, string[] values, bool dropHistory)
        {



            // A denied permission returns the translated message instead of throwing. Callers
            // treat any non-blank result as failure, as DeleteByCodeList does.
            if (securityManager != null)
            {
                securityManager.Open();
                try
                {
                    if (!securityManager.GetPermissionDeleteByAttributes(idLayer, keys, values))
                    {
                        return Translator.T(Internal.StringTable.di(19946));
                    }
                }
                finally
                {
                    securityManager.Close();
                }
            }
            // The layer's proxy server does the actual delete; when no server can be found for the
            // layer, an exception names the layer.
            ProxyServer ps = GetOnLineIfpossibleProxyServerFromIdLayer(idLayer);
            if (ps == null)
            {
                throw new Exception(string.Format(Translator.T(Internal.StringTable.di(14420)), idLayer.ToString()));
            }
            // The proxy server's result string is passed back unchanged, so an empty string means
            // success for the callers shown.
            return ps.DeleteByAttributes(idLayer, keys, values, dropHistory);
        }
        /// <summary>
        /// capa de enddate
        /// </summary>
        /// <param name="idLayer"></param>
        /// <param name="keys"></param>
        /// <param name="values"></param>
        /// <param name="enddate"></param>
        /// <returns></returns>
        public string DeleteByAttributesSql(long idLayer, string[] keys, string[] values, DateTime enddate)
        {


            // Same permission and proxy steps as the dropHistory overload.
            if (securityManager != null)
            {
                securityManager.Open();
                try
                {
                    if (!securityManager.GetPermissionDeleteByAttributes(idLayer, keys, values))
                    {
                        return Translator.T(Internal.StringTable.di(19946));
                    }
                }
                finally
                {
                    securityManager.Close();
                }
            }
            ProxyServer ps = GetOnLineIfpossibleProxyServerFromIdLayer(idLayer);
            if (ps == null)
            {
                throw new Exception(string.Format(Translator.T(Internal.StringTable.di(14420)), idLayer.ToString()));
            }
            // History is never dropped here; enddate is passed on to the proxy server.
            return ps.DeleteByAttributes(idLayer, keys, values, false, enddate);

        }
        /// <summary>
        /// borrado general de atributos
        /// </summary>
        /// <param name="idLayer"></param>
        /// <param name="keys"></param>
        /// <param name="values"></param>
        /// <param name="actionType"></param>
        /// <param name="actionKey"></param>
        public void DeleteByAttributesEx(long idLayer, string[] keys, string[] values, short actionType, string actionKey)
        {
            DataTable errorlog = null;
            DataTable dt = null;

            try
            {

                long[] ids = new long[1];
                ids[0] = idLayer;
                // Matching rows are loaded as of now. A null DataSet, no table or no rows ends the
                // method quietly, without an error.
                DataSet ds = DataByAttributes(ids, keys, values, DateTime.Now);
                if (ds == null)
                {
                    return;
                }
                // AcceptChanges makes the loaded rows Unchanged, so Delete below marks them
                // Deleted for DataSave instead of removing them as it would for Added rows.
                ds.AcceptChanges();
                if (ds.Tables.Count == 0)
                {
                    return;
                }
                dt = ds.Tables[0];
                if (dt.Rows.Count == 0)
                {
                    return;
                }
                // The loop runs backwards so that row positions do not shift while rows are
                // marked.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    dt.Rows[i].Delete();
                }
                // The delete goes through DataSave with the caller's action type and key, which
                // returns its own error log.
                errorlog = DataSave(ds, actionType, actionKey);

            }
            catch (Exception e)
            {
                // Any exception becomes a single error row with the layer id if the table was
                // loaded, else -1, lock type 2 and the translated message.
                errorlog = UtilidadesBD.DameEstructutaTablaErrores();
                long idLy = -1;
                if (dt != null)
                {
                    idLy = Convert.ToInt64(dt.TableName);
                }
                errorlog.Rows.Add(new object[] { idLy, -1, 2, Translator.T(e.Message) });
            }
            finally
            {
                if (errorlog != null)
                {
                    if (errorlog.Rows.Count > 0)
                    {
                        // Any error row, from DataSave or from the catch, is thrown as a
                        // DataSaveException carrying the first row's message and the whole log.
                        DataSaveException se = new DataSaveException(errorlog.Rows[0][Internal.StringTable.di(20051)].ToString());
                        se.dtErrores = errorlog;
                        throw se;
                    }
                }
            }
        }
        /// <summary>
        /// borrado sobre tabla unica de cdl
        /// </summary>
        /// <param name="idCodelist"></param>
        /// <param name="codelistOid"></param>
        /// <param name="layers"></param>
        /// <param name="dropHistory"></param>
        public void DeleteByCodeList(long idCodelist, object codelistOid, long[] layers, bool dropHistory)
        {

            UtilidadesBD utilidadesDB = new UtilidadesBD();
            string msg = "";
            if (codelistOid == null)
            {
                // A null code-list oid throws before anything is deleted.
                throw new Exception(Translator.T(Internal.StringTable.di(20066)));
            }
            long[] values;
            // A boxed long becomes a single value and anything else is cast to long[]: 5L gives
            // {5}, new long[] {5, 6} gives two values, and a boxed int throws
            // InvalidCastException.
            if (Type.GetTypeCode(codelistOid.GetType()) == System.TypeCode.Int64)
            {
                values = new long[1];
                values[0] = Convert.ToInt64(codelistOid);
            }
            else
            {
                values = (long[])codelistOid;
            }
            for (int i = 0; i < values.Length; i++)
            {
                object oid = values[i];
                for (int j = 0; j < layers.Length; j++)
                {
                    string[] keys;
                    object[] obj;
                    int[] types;
                    // ResolveRelatedRow returns the key columns and, for each key, a list of
                    // values. Null keys mean the layer cannot be deleted through this code list.
                    ResolveRelatedRow(idCodelist, Convert.ToInt64(oid), layers[j], out keys, out obj, out types);
                    if (keys != null)
                    {
                        ArrayList arValues = (ArrayList)obj[0];
                        ArrayList arValues2 = null;
                        if (obj.Length == 2)
                        {
                            arValues2 = (ArrayList)obj[1];
                        }
                        // Values are paired by position k: the first list fills sVal[0] and the
                        // optional second list fills sVal[1].
                        string[] sVal = new string[keys.Length];

                        for (int k = 0; k < arValues.Count; k++)
                        {
                            sVal[0] = (string)arValues[k];
                            if (arValues2 != null)
                            {
                                sVal[1] = (string)arValues2[k];
                            }
                            if (keys != null)
                            {
                                // Rows are deleted only when HasCascadeDependency confirms the
                                // dependency for these key values; otherwise the generic message
                                // is set and the value loop stops.
                                if (utilidadesDB.HasCascadeDependency(layers[j], keys, sVal, catalog.DsInternalCatalog))
                                {
                                    // A non-blank message from the delete stops the loop; a blank
                                    // one moves on to the next value pair.
                                    msg = DeleteByAttributes(layers[j], keys, sVal, dropHistory);
                                    if (msg.Trim() != "")
                                    {
                                        break;
                                    }
                                    continue;
                                }
                            }
                            msg = Translator.T(Internal.StringTable.di(20145));
                            break; // si una capa no es editable, el error general ya lo devuelve
                        }
                    }
                    else
                    {
                        msg = Translator.T(Internal.StringTable.di(20145));
                    }
                    // Any message for a layer throws, so the remaining layers and code-list values
                    // are not processed, while deletes already made are kept.
                    if (msg.Trim() != "")
                    {
                        throw new Exception(string.Format(Translator.T(Internal.StringTable.di(20186)), msg));
                    }
                }
            }
        }

        #endregion
    }
}
