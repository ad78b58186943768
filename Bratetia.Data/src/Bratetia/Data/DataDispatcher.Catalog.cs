/*
 * Turns catalog metadata into empty, typed DataTables, and maps layer ids between a logical layer
 * and its per-database copies listed in the "Parametros_BBDD_Distribuida" table of
 * distributedCatalog. The mapping methods mostly follow one pattern: when there is no distributed
 * catalog they hand the id back unchanged, otherwise they Select on ID_Capa (logical) or
 * ID_Capa_Distribuida (copy). Rows read from a copy get their "ID Multivalor" values prefixed with
 * the database group, so ids from different databases do not collide, and GetLocalId and
 * GetIdPrefix split them again. The codelist checks classify layers from the DD241, DD245 and
 * DD248 tables of externalCatalog.
 */
using System;
using System.Collections;
using System.Data;
using Bratetia.AliasManager;
using Bratetia.Geometry;
using Bratetia.Network;
using NSpring.Logging;

namespace Bratetia.Data
{
    public partial class DataDispatcher : ISecurityManagerDataDispatcher, IDisposable
    {
        public partial class Catalog
        {
            /// <summary>
            /// Builds a new DataSet with one empty table per row of DD82_Maestro_Teselas, named by
            /// its DD82_ID_Teselas. It then adds to those tables the columns described by
            /// DD81_Estructura_Catalogos, with their types, nullability, string length, default
            /// value and description.
            /// </summary>
            public static DataSet ConvertCatalogToDatasetWithEmptyTables(DataSet dsCatalog)
            {
                DataSet dsCatalogWithEmptyTables = new DataSet("DsCatalogEmpty");

                foreach (DataRow catalogRow in dsCatalog.Tables["DD82_Maestro_Teselas"].Rows)
                {
                    DataTable tablaCatalogo = new DataTable(catalogRow["DD82_ID_Teselas"].ToString());
                    dsCatalogWithEmptyTables.Tables.Add(tablaCatalogo);
                }

                // Sorting by table id and then DD81_Campo_Orden makes each table get its columns
                // in the declared field order. The empty filter keeps every current row.
                DataView dvEstructuraCatalogo = new DataView(dsCatalog.Tables["DD81_Estructura_Catalogos"], "", "DD82_ID_Teselas, DD81_Campo_Orden", DataViewRowState.CurrentRows);

                foreach (DataRowView rowView in dvEstructuraCatalogo)
                {
                    string tipo = rowView.Row["DD81_Campo_Tipo"].ToString().Trim();

                    DataColumn newDataColumn;
                    // Columns named "ID MULTIVALOR" or "BOOLEAN", compared trimmed and in any
                    // case, are always typed Int64, whatever DD81_Campo_Tipo says. Every other
                    // column uses Type.GetType on the declared name, so that name must be a full
                    // type name such as "System.String".
                    if ((rowView.Row["DD81_Campo_Nombre"].ToString().ToUpper().Trim() == "ID MULTIVALOR") || (rowView.Row["DD81_Campo_Nombre"].ToString().ToUpper().Trim() == "BOOLEAN"))
                    {
                        newDataColumn = new DataColumn(rowView.Row["DD81_Campo_Nombre"].ToString().Trim(), Type.GetType("System.Int64"));
                    }
                    else
                    {
                        newDataColumn = new DataColumn(rowView.Row["DD81_Campo_Nombre"].ToString().Trim(), Type.GetType(tipo));
                    }

                    // si no se trata de la feature xy en la capa puntual no se configura
                    if (newDataColumn.ColumnName.ToUpper() != "COORDENADAS_XY")
                    {
                        // Only columns not named COORDENADAS_XY (in any case) reach this point, so
                        // that column is never added to any table. The description and length are
                        // kept as trimmed strings in ExtendedProperties for later readers.
                        newDataColumn.ExtendedProperties.Add("DD81_Campo_Descripcion", rowView.Row["DD81_Campo_Descripcion"].ToString().Trim());
                        newDataColumn.ExtendedProperties.Add("DD81_Campo_Longitud", rowView.Row["DD81_Campo_Longitud"].ToString().Trim());

                        // DD81_Campo_Nulo must convert to bool; a true value makes the column
                        // nullable.
                        if (Convert.ToBoolean(rowView.Row["DD81_Campo_Nulo"]))
                            newDataColumn.AllowDBNull = true;
                        else
                            newDataColumn.AllowDBNull = false;
                        // This applies to any declared type name containing "String". When the
                        // length text is not an integer, MaxLength stays at its DataColumn default
                        // of -1, which means no limit.
                        if (tipo.IndexOf("String") >= 0)
                        {
                            int maxLength;
                            if (int.TryParse(rowView.Row["DD81_Campo_Longitud"].ToString().Trim(), out maxLength)) 
                                newDataColumn.MaxLength = maxLength;
                        }                        
                        // The declared tipo is passed even for columns that were forced to Int64,
                        // so their default is parsed with the declared type. If two field rows
                        // give the same name for one table, only the first in field order is
                        // added.
                        SetColumnDefaultValue(tipo, newDataColumn, rowView.Row);

                        //Solo se añade la columa si no está ya introducida                
                        if (!dsCatalogWithEmptyTables.Tables[rowView.Row["DD82_ID_Teselas"].ToString().Trim()].Columns.Contains(newDataColumn.ColumnName))
                            dsCatalogWithEmptyTables.Tables[rowView.Row["DD82_ID_Teselas"].ToString().Trim()].Columns.Add(newDataColumn);
                    }
                }

                return dsCatalogWithEmptyTables;
            }

            /// <summary>
            /// Sets columna.DefaultValue from the field row's DD81_Campo_Predeterminado. A blank or
            /// whitespace-only value sets nothing. Every conversion error is swallowed by the empty
            /// catch, which leaves the column with no default.
            /// </summary>
            private static void SetColumnDefaultValue(string tipo, DataColumn columna, DataRow filaColumna)
            {
                Type dataType = Type.GetType(tipo);
                try
                {
                    if (filaColumna["DD81_Campo_Predeterminado"].ToString().Trim().Length != 0 && filaColumna["DD81_Campo_Predeterminado"].ToString().ToUpper() != "")
                    {
                        string stringValue;
                        // Each listed type strips parentheses and then converts, e.g. Int32 with
                        // "(10)" becomes "10" and then 10. Convert.ChangeType parses with the
                        // current culture, which matters for Single, Double and DateTime text.
                        switch (tipo)
                        {
                            case "System.Int16":
                                stringValue = StripParentheses(filaColumna["DD81_Campo_Predeterminado"].ToString());
                                columna.DefaultValue = Convert.ChangeType(stringValue, dataType);
                                break;
                            case "System.Int32":
                                stringValue = StripParentheses(filaColumna["DD81_Campo_Predeterminado"].ToString());
                                columna.DefaultValue = Convert.ChangeType(stringValue, dataType);
                                break;
                            case "System.Int64":
                                stringValue = StripParentheses(filaColumna["DD81_Campo_Predeterminado"].ToString());
                                columna.DefaultValue = Convert.ChangeType(stringValue, dataType);
                                break;
                            case "System.String":
                                stringValue = StripParentheses(filaColumna["DD81_Campo_Predeterminado"].ToString());
                                columna.DefaultValue = Convert.ChangeType(stringValue, dataType);
                                break;
                            case "System.Single":
                                stringValue = StripParentheses(filaColumna["DD81_Campo_Predeterminado"].ToString());
                                columna.DefaultValue = Convert.ChangeType(stringValue, dataType);
                                break;
                            case "System.Double":
                                stringValue = StripParentheses(filaColumna["DD81_Campo_Predeterminado"].ToString());
                                columna.DefaultValue = Convert.ChangeType(stringValue, dataType);
                                break;
                            // Integer text maps "1" to true and "0" to false. Any other integer,
                            // such as "2", leaves no default. Non-integer text such as "True" goes
                            // to Convert.ToBoolean, and text it cannot read throws into the catch.
                            case "System.Boolean":
                                stringValue = StripParentheses(filaColumna["DD81_Campo_Predeterminado"].ToString());
                                int value = 0;
                                if (int.TryParse(stringValue, out value))
                                {
                                    if (value == 0)
                                        columna.DefaultValue = false;

                                    if (value == 1)
                                        columna.DefaultValue = true;
                                }
                                else
                                    columna.DefaultValue = Convert.ToBoolean(stringValue);
                                break;
                            case "System.DateTime":
                                stringValue = StripParentheses(filaColumna["DD81_Campo_Predeterminado"].ToString());
                                columna.DefaultValue = Convert.ChangeType(stringValue, dataType);
                                break;
                            // Type names not listed above get the raw cell object, without
                            // stripping parentheses or converting.
                            default:
                                columna.DefaultValue = filaColumna["DD81_Campo_Predeterminado"];
                                break;
                        }
                    }
                }
                catch { }
            }

            // quitar los parentesis de valores numericos como 11(10,1)
            private static string StripParentheses(string value)
            {
                // Each parenthesis becomes a space and the ends are trimmed, so "((0))" becomes
                // "0". Parentheses inside the text leave spaces behind rather than being removed.
                string str = value.Replace(')', ' ');
                str = str.Replace('(', ' ');
                str = str.Trim();
                return str;
            }

            /// <summary>
            /// Keeps the catalog hash in the "hash" column of the first row of a "Propietes" table.
            /// The first call creates the table with a single row, and later calls overwrite that
            /// row, so the table must still hold that row then.
            /// </summary>
            public static void AddHashToCatalog(DataSet ds, long hash)
            {
                if (!ds.Tables.Contains("Propietes"))
                {
                    DataTable hashTable = new DataTable("Propietes");
                    EmptyCatalogManager.AddColumnTable(hashTable, "hash", "System.Int64", 0, null, false);

                    DataRow newrow = hashTable.NewRow();
                    newrow["hash"] = hash;
                    hashTable.Rows.Add(newrow);

                    ds.Tables.Add(hashTable);
                }
                else
                {
                    ds.Tables["Propietes"].Rows[0]["hash"] = hash;
                }
            }

            /// <summary>
            /// Returns true when id is a logical layer (ID_Capa) with at least one distributed
            /// copy. It returns false when there is no distributed catalog or no parameters table.
            /// </summary>
            internal bool ExistsInDistribution(long id)
            {
                if (this.distributedCatalog == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null)
                    return false;

                DataRow[] filas = this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Select("ID_Capa = " + id.ToString());
                if (filas.Length > 0) return true;

                return false;
            }

            /// <summary>
            /// Maps the id of a distributed copy back to the ID_Capa of its logical layer, taking
            /// the first matching row. Any other id comes back unchanged.
            /// </summary>
            internal long ResolveDistributedId(long id)
            {
                if (this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null)
                    return id;

                DataRow[] filas = this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Select("ID_Capa_Distribuida = " + id.ToString());
                if (filas.Length > 0) return Convert.ToInt64(filas[0]["ID_Capa"]);

                return id;
            }

            /// <summary>
            /// Every table name must parse as Int64, or Convert.ToInt64 throws. The loop stops at
            /// the first table whose id is a logical layer with copies.
            /// </summary>
            internal bool ContainsDistributedTable(DataSet dataSet)
            {
                for (int i = 0; i < dataSet.Tables.Count; i++)
                {
                    if (ExistsInDistribution(Convert.ToInt64(dataSet.Tables[i].TableName)))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Returns true as soon as any id is a logical layer with copies; an empty array gives
            /// false.
            /// </summary>
            internal bool AnyExistsInDistribution(long[] id)
            {
                for (int i = 0; i < id.Length; i++)
                {
                    if (ExistsInDistribution(id[i]))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// The elements must convert to Int64. The method stops at the first one that has
            /// distributed copies.
            /// </summary>
            internal bool AnyInDistribution(System.Collections.ArrayList id)
            {
                for (int i = 0; i < id.Count; i++)
                {
                    if (ExistsInDistribution(Convert.ToInt64(id[i])))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Does the same mapping as ResolveDistributedId, but also returns id unchanged when
            /// there is no distributed catalog or the parameters table is empty. MergeTablesByGroup
            /// relies on it to find the logical layer of each table.
            /// </summary>
            internal long ResolveMergedId(long id)
            {
                if (this.distributedCatalog == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Rows.Count == 0)
                    return id;

                DataRow[] filas = this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Select("ID_Capa_Distribuida = " + id);
                if (filas.Length > 0) return Convert.ToInt64(filas[0]["ID_Capa"]);

                return id;
            }

            internal long[] ExpandId(long id)
            {
                return ExpandToDistributedIds(id, false);
            }

            /// <summary>
            /// An id with no copies comes back as a one-element array holding itself. Otherwise the
            /// result holds the ID_Capa_Distribuida of every matching row and leaves out the
            /// logical id. Example: rows (5,51) and (5,52) give [51,52]. With getDistributedOnly
            /// set for a codelist layer that is not geographic, the result is only the first copy,
            /// [51].
            /// </summary>
            internal long[] ExpandToDistributedIds(long id, bool getDistributedOnly)
            {
                if (!this.ExistsInDistribution(id))
                {
                    long[] res = { id };
                    return res;
                }

                if (this.distributedCatalog == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null ||
                    this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Rows.Count == 0)
                {
                    long[] res = { id };
                    return res;
                }

                DataRow[] filas = this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Select("ID_Capa = " + id.ToString());
                long[] idsDistributedComplete = null;

                //Devolvemos directamente si nos piden la capa distribuida
                if (getDistributedOnly && IsDistributedCodelistNotGeoCodelist(id))
                {
                    idsDistributedComplete = new long[1];
                    idsDistributedComplete[0] = Convert.ToInt64(filas[0]["ID_Capa_Distribuida"]);
                }
                else
                {
                    idsDistributedComplete = new long[filas.Length];

                    for (int i = 0; i < filas.Length; i++)
                    {
                        idsDistributedComplete[i] = Convert.ToInt64(filas[i]["ID_Capa_Distribuida"]);
                    }
                }

                return idsDistributedComplete;
            }

            internal long[] ExpandIds(long[] id)
            {
                return ExpandAllToDistributedIds(id, false);
            }

            /// <summary>
            /// Expands each id in turn and joins the results into one array. Input order is kept
            /// and duplicates are not removed, so [5,9] with 5 having copies 51 and 52 and 9 having
            /// none gives [51,52,9].
            /// </summary>
            internal long[] ExpandAllToDistributedIds(long[] id, bool getDistributedOnly)
            {
                System.Collections.Generic.List<long> ListRetorno = new System.Collections.Generic.List<long>(0);
                for (int i = 0; i < id.Length; i++)
                {
                    long[] idsDistributed = ExpandToDistributedIds(id[i], getDistributedOnly);
                    for (int j = 0; j < idsDistributed.Length; j++)
                        ListRetorno.Add(idsDistributed[j]);
                }

                long[] idsDistributedComplete = new long[ListRetorno.Count];

                long indice = 0;
                while (indice < ListRetorno.Count)
                {
                    idsDistributedComplete[indice] = ListRetorno[((int)indice)];
                    indice++;
                }

                return idsDistributedComplete;
            }

            /// <summary>
            /// Works like ExpandIds for an ArrayList whose items convert to Int64. The result holds
            /// boxed long values.
            /// </summary>
            internal System.Collections.ArrayList ExpandIdList(System.Collections.ArrayList id)
            {
                System.Collections.ArrayList arListRetorno = new System.Collections.ArrayList();

                for (int i = 0; i < id.Count; i++)
                {
                    long[] idsDistributed = ExpandId(Convert.ToInt64(id[i]));

                    for (int j = 0; j < idsDistributed.Length; j++)
                        arListRetorno.Add(idsDistributed[j]);
                }
                return arListRetorno;
            }

            /// <summary>
            /// Reads DD242_Estado for the layer, upper-cased and trimmed, from externalCatalog
            /// first and then from fallbackLayerData. It returns an empty string when neither has a
            /// row for the layer.
            /// </summary>
            internal string GetLayerTypeName(long idLayer)
            {
                if (this.externalCatalog != null)
                {
                    DataRow[] kk1 = this.externalCatalog.Tables["DD241_Estructura_Capas"].Select("DD259_ID=" + idLayer);
                    if (kk1.Length > 0)
                        return kk1[0]["DD242_Estado"].ToString().ToUpper().Trim();
                }
                if (this.fallbackLayerData != null)
                {
                    DataRow[] kk1 = this.fallbackLayerData.Tables["DD241_Estructura_Capas"].Select("DD259_ID=" + idLayer);
                    if (kk1.Length > 0)
                        return kk1[0]["DD242_Estado"].ToString().ToUpper().Trim();
                }
                return "";
            }

            /// <summary>
            /// Applies PrefixTableIds to each table. A null DataSet is ignored.
            /// </summary>
            internal void PrefixAllTables(DataSet catalogosDistribuidos)
            {
                if (catalogosDistribuidos == null)
                    return;
                for (int i = 0; i < catalogosDistribuidos.Tables.Count; i++)
                {
                    PrefixTableIds(catalogosDistribuidos.Tables[i]);
                }
            }

            /// <summary>
            /// The table name must be a distributed copy id. Every "ID Multivalor" (and "ID
            /// Multivalor_2", when that column exists) below idOffset is rewritten to idOffset *
            /// ID_Grupo_BD + value. Values already at or above idOffset are left alone, so running
            /// it twice changes nothing more.
            /// </summary>
            internal void PrefixTableIds(DataTable catalogoDistribuido)
            {
                if (this.distributedCatalog == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Rows.Count == 0)
                    return;
                if (catalogoDistribuido == null)
                    return;
                if (catalogoDistribuido.Rows.Count == 0)
                    return;
                if (catalogoDistribuido.Columns["ID Multivalor"] == null)
                    return;

                DataRow[] kk1 = this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Select("ID_Capa_Distribuida = " + catalogoDistribuido.TableName);
                if (kk1.Length > 0)
                {
                    // Example: in group 3 a local id 7 becomes 3 * idOffset + 7. GetLocalId takes
                    // that back to 7 and GetIdPrefix returns 3.
                    int idGrupoBd = Convert.ToInt32(kk1[0]["ID_Grupo_BD"]);
                    for (int i = 0; i < catalogoDistribuido.Rows.Count; i++)
                    {
                        long ID_Multivalor = Convert.ToInt64(catalogoDistribuido.Rows[i]["ID Multivalor"]);
                        if (ID_Multivalor < idOffset)
                            catalogoDistribuido.Rows[i]["ID Multivalor"] = idOffset * idGrupoBd + ID_Multivalor;
                        if (catalogoDistribuido.Columns.Contains("ID Multivalor_2"))
                        {
                            long ID_Multivalor_2 = Convert.ToInt64(catalogoDistribuido.Rows[i]["ID Multivalor_2"]);
                            if (ID_Multivalor_2 < idOffset)
                                catalogoDistribuido.Rows[i]["ID Multivalor_2"] = idOffset * idGrupoBd + ID_Multivalor_2;
                        }
                    }
                }
                // This runs whether or not the table matched a copy, and leaves every row
                // Unchanged, so the prefixed ids are not reported as pending edits.
                catalogoDistribuido.AcceptChanges();
            }

            /// <summary>
            /// Returns the same array instance when there is no distribution, and a new array of
            /// local ids otherwise.
            /// </summary>
            internal long[] GetLocalIds(long[] ids)
            {
                if (this.distributedCatalog == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Rows.Count == 0)
                    return ids;

                long[] retorno = new long[ids.Length];

                for (int i = 0; i < ids.Length; i++)
                {
                    // Strips the group prefix from each id.
                    retorno[i] = GetLocalId(ids[i]);
                }
                return retorno;
            }

            /// <summary>
            /// Drops the group prefix with a modulo, e.g. 3 * idOffset + 7 gives 7. Ids are
            /// returned unchanged when there is no distribution.
            /// </summary>
            internal long GetLocalId(long idMultivalore)
            {
                if (this.distributedCatalog == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Rows.Count == 0)
                    return idMultivalore;

                return Convert.ToInt64(idMultivalore % idOffset);
            }

            /// <summary>
            /// Integer division gives the group number, and any id below idOffset gives 0. Unlike
            /// GetLocalId, it does not check the distributed catalog.
            /// </summary>
            internal int GetIdPrefix(long idMultivalore)
            {
                return Convert.ToInt32(idMultivalore / idOffset);
            }

            /// <summary>
            /// Returns the ID_Grupo_BD of a distributed copy id, or 0 when the id is not a copy.
            /// </summary>
            internal int GetTableCode(long id)
            {
                DataRow[] kk = this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Select("ID_Capa_Distribuida = " + id);
                if (kk.Length == 0) return 0;
                return Convert.ToInt32(kk[0]["ID_Grupo_BD"]);
            }

            /// <summary>
            /// Applies the same prefixing as PrefixTableIds to one row, using its table's name as
            /// the copy id. It then accepts the row's changes.
            /// </summary>
            internal void PrefixRowIds(DataRow catalogoDistribuidoFila)
            {
                if (this.distributedCatalog == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Rows.Count == 0)
                    return;
                if (catalogoDistribuidoFila == null)
                    return;
                if (catalogoDistribuidoFila.Table.Columns["ID Multivalor"] == null)
                    return;

                DataRow[] kk1 = this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Select("ID_Capa_Distribuida = " + catalogoDistribuidoFila.Table.TableName);
                if (kk1.Length > 0)
                {
                    int idGrupoBd = Convert.ToInt32(kk1[0]["ID_Grupo_BD"]);
                    long ID_Multivalor = Convert.ToInt64(catalogoDistribuidoFila["ID Multivalor"]);
                    if (ID_Multivalor < idOffset)
                        catalogoDistribuidoFila["ID Multivalor"] = idOffset * idGrupoBd + ID_Multivalor;
                    if (catalogoDistribuidoFila.Table.Columns.Contains("ID Multivalor_2"))
                    {
                        long ID_Multivalor_2 = Convert.ToInt64(catalogoDistribuidoFila["ID Multivalor_2"]);
                        if (ID_Multivalor_2 < idOffset)
                            catalogoDistribuidoFila["ID Multivalor_2"] = idOffset * idGrupoBd + ID_Multivalor_2;
                    }
                }
                catalogoDistribuidoFila.AcceptChanges();
            }

            /// <summary>
            /// Groups the tables by the logical layer that ResolveMergedId gives for their numeric
            /// names. For each layer, the first table is renamed to the layer id and the rest are
            /// merged into it and removed. Example: tables "51" and "52" for layer 5 end up as one
            /// table "5".
            /// </summary>
            internal void MergeTablesByGroup(DataSet catalogos)
            {
                if (catalogos == null)
                    return;
                if (this.distributedCatalog == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"] == null || this.distributedCatalog.Tables["Parametros_BBDD_Distribuida"].Rows.Count == 0)
                    return;

                Hashtable tablasPorCapa = new Hashtable();
                for (int i = 0; i < catalogos.Tables.Count; i++)
                {
                    long idTabla = Convert.ToInt64(catalogos.Tables[i].TableName);
                    long idCapa = ResolveMergedId(idTabla);
                    if (!tablasPorCapa.ContainsKey(idCapa))
                        tablasPorCapa.Add(idCapa, new System.Collections.Generic.List<long>(0));
                    System.Collections.Generic.List<long> idsTablas = (System.Collections.Generic.List<long>)tablasPorCapa[idCapa];
                    idsTablas.Add(idTabla);
                }

                foreach (long idCapa in tablasPorCapa.Keys)
                {
                    System.Collections.Generic.List<long> idsTablas = (System.Collections.Generic.List<long>)tablasPorCapa[idCapa];
                    for (int j = 0; j < idsTablas.Count; j++)
                    {
                        if (j == 0)
                        {
                            // The rename has to come first, so the table named after the layer
                            // exists as the merge target in the later iterations.
                            catalogos.Tables[idsTablas[0].ToString()].TableName = idCapa.ToString();
                        }
                        else
                        {
                            catalogos.Tables[idCapa.ToString()].Merge(catalogos.Tables[idsTablas[j].ToString()]);
                            catalogos.Tables.Remove(idsTablas[j].ToString());
                            catalogos.AcceptChanges();
                        }
                    }
                }
            }

            /// <summary>
            /// obj must be an object[] holding the caller's state at index 0 and a DataCallBack at
            /// index 1. The row's ids are prefixed before the callback sees them, so it receives
            /// group-unique ids.
            /// </summary>
            internal void InvokeDataCallback(object obj, DataRow fila)
            {
                object[] parametros = (object[])obj;
                object objeto = parametros[0];
                DataCallBack dcb = (DataCallBack)parametros[1];

                PrefixRowIds(fila);

                dcb.Invoke(objeto, fila);
            }

            /// <summary>
            /// Returns a Hashtable from group code to an ArrayList[2]. Slot 0 holds the ids in that
            /// group, and ids that are not copies go under code 0. Slot 1 holds the area ids whose
            /// prefix matches a group already present.
            /// </summary>
            internal Hashtable GroupIdsByCodelist(long[] ids, long[] idAreasqueBusco)
            {
                Hashtable codigosGrupos = new Hashtable();
                for (int i = 0; i < ids.Length; i++)
                {
                    int grupoIdAlfanumerico = GetTableCode(ids[i]);

                    ArrayList[] ArrayListAuxiliar = null;

                    if (codigosGrupos.ContainsKey(grupoIdAlfanumerico))
                        ArrayListAuxiliar = (ArrayList[])codigosGrupos[grupoIdAlfanumerico];
                    else
                    {
                        ArrayListAuxiliar = new ArrayList[2];
                        ArrayListAuxiliar[0] = new ArrayList();
                        ArrayListAuxiliar[1] = new ArrayList();
                        codigosGrupos.Add(grupoIdAlfanumerico, ArrayListAuxiliar);
                    }
                    int indice = ArrayListAuxiliar[0].Add(ids[i]);
                }

                for (int i = 0; i < idAreasqueBusco.Length; i++)
                {
                    // Negative area ids are skipped. An area id with prefix 0 throws. Area ids
                    // whose group has no id in ids are dropped.
                    if (idAreasqueBusco[i] >= 0)
                    {
                        int grupoIdAreas = GetIdPrefix(idAreasqueBusco[i]);
                        if (grupoIdAreas == 0)
                            throw new Exception("No se ha implementado la busqueda de capas en el administrador local");
                        else
                        {
                            if (codigosGrupos.ContainsKey(grupoIdAreas))
                            {
                                ArrayList[] ArrayListAuxiliar = (ArrayList[])codigosGrupos[grupoIdAreas];
                                int indice = ArrayListAuxiliar[1].Add(idAreasqueBusco[i]);
                            }
                        }
                    }
                }
                return codigosGrupos;
            }

            /// <summary>
            /// Indica so la capa que se pasa como parámetro es capa referencia codelist geografica
            /// </summary>
            /// <param name="idLayer">id de la capa a comprobar</param>
            /// <returns>true si es capa referencia , false si no lo es</returns>
            public bool IsGeoGraphicCodelist(long idLayer)
            {
                // Only layers whose DD242_Estado is exactly "PERSONALIZABLE" or, in any case,
                // "CODELIST" can qualify. For those, the DD245 geographic flag decides.
                DataRow[] capads = this.externalCatalog.Tables["DD241_Estructura_Capas"].Select("DD259_ID=" + idLayer);
                if (capads.Length == 0)
                    return false;

                if ((capads[0]["DD242_Estado"].ToString() == "PERSONALIZABLE") || 
                    (capads[0]["DD242_Estado"].ToString().ToUpper() == "CODELIST" ))
                    return HasGeoGraphicFlag(idLayer);
            
                return false;
            }

            /// <summary>
            /// Returns false when DD245 has no row for the layer; otherwise
            /// DD249_Catalogo_geografico must convert to bool.
            /// </summary>
            private bool HasGeoGraphicFlag(long id)
            {
                DataRow[] capads = this.externalCatalog.Tables["DD245_Capas_geograficas"].Select("DD245_ID_de_la_capa=" + id);
                if (capads.Length == 0)
                    return false;
                return System.Convert.ToBoolean(capads[0]["DD249_Catalogo_geografico"]);
            }

            /// <summary>
            /// Indica so la capa que se pasa como parámetro es capa codelist distribuida
            /// </summary>
            /// <param name="idLayer">id de la capa a comprobar</param>
            /// <returns>true si es capa codelist distribuida , false si no lo es</returns>
            public bool IsDistributedCodelistNotGeoCodelist(long idLayer)
            {
                // Uses the same state test as IsGeoGraphicCodelist, and returns true for
                // codelist-type layers that are not flagged geographic.
                DataRow[] resultQueryLayerStrucutre = this.externalCatalog.Tables["DD241_Estructura_Capas"].Select("DD259_ID=" + idLayer);
                if (resultQueryLayerStrucutre.Length == 0)
                    return false;

                if ((resultQueryLayerStrucutre[0]["DD242_Estado"].ToString() == "PERSONALIZABLE") ||
                    (resultQueryLayerStrucutre[0]["DD242_Estado"].ToString().ToUpper() == "CODELIST"))
                    return !this.IsGeoGraphicCodelist(idLayer);
            
                return false;
            }

            /// <summary>                                                                                        
            /// Indica si es una codelist que esta en una capa distribuida en alguna BBDD y no es la capa de Codelist Administrativa 
            /// </summary>
            /// <param name="idLayer">id de la capa a comprobar</param>
            /// <returns>true si es una codelist que se encuentra en una capa distribuida en alguna BBDD , false si no lo es</returns>
            public bool EsCodelistDistribuidoNoCapaAdministrativa(long idLayer)
            {
                DataRow[] resultQueryLayerStrucutre = this.externalCatalog.Tables["DD241_Estructura_Capas"].Select("DD259_ID=" + idLayer);
                if (resultQueryLayerStrucutre.Length == 0)
                    return false;

                if (resultQueryLayerStrucutre[0]["DD242_Estado"].ToString() == "PERSONALIZABLE" || resultQueryLayerStrucutre[0]["DD242_Estado"].ToString().ToUpper() == "CODELIST")
                {
                    // Only the first DD248 row marked as administrative is used. When there is
                    // none, every codelist-type layer counts. The match compares the id as text
                    // against the trimmed DD877_ID_Capa.
                    resultQueryLayerStrucutre = this.externalCatalog.Tables["DD248_Param_Cod_Dist"].Select("DD248_Capa_Administrav = 1");
                    if (resultQueryLayerStrucutre.Length == 0)
                        return true;
                    if (idLayer.ToString() == resultQueryLayerStrucutre[0]["DD877_ID_Capa"].ToString().Trim())
                        return false;
                    return true;
                }

                return false;
            }
        }

        public delegate void CloseFileRequested(object sender, DataDispatcher.CloseFileRequestEventArgs arg);

        /// <summary>
        /// The values start at 1, so default(RelationType), which is 0, is not a named member.
        /// </summary>
        public enum RelationType
        {
            Feature = 1,
            Geometry = 2,
            GuideLayer = 3,
            Alfanumeric = 4,
            Related_OID = 5,
        }
    }
}
