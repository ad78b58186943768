/*
 * Combines DataTables and DataSets whose schemas may differ, changing the main set or table in
 * place. Both Merge overloads first uppercase every table and column name of both inputs, which
 * renames the callers' own objects. CheckColumnTypes then decides, table by table, whether
 * DataSet.Merge can take the incoming table as it is or whether its rows must first be copied into
 * the main table by hand. ManualMerge takes the other path: it requires every main column in the
 * incoming table, widens the main table with any extra columns through AddColumnTable, and appends
 * rows one by one, optionally skipping rows whose primary key is already present.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Bratetia.Db_DataManager
{
    /// <summary>
    /// Clase para unir datatables con diferentes esquemas en uno independiente
    /// </summary>
    public class Utils
    {

        /// <summary>
        /// Une dos conjuntos de datos crea uno independiente
        /// </summary>
        /// <param name="MainDs"></param>
        /// <param name="ToMergeDs"></param>
        public static void Merge(DataSet MainDs, DataSet ToMergeDs)
        {
            // Normalizing both sides first means the name lookups in CheckColumnTypes compare
            // uppercase names only.
            CheckTableNames(MainDs);
            CheckTableNames(ToMergeDs);
            CheckColumnNames(MainDs);
            CheckColumnNames(ToMergeDs);
            MainDs.Merge(CheckColumnTypes(MainDs, ToMergeDs));

        }
        /// <summary>
        /// Une dos conjuntos de datos crea uno independiente
        /// </summary>
        /// <param name="MainDs"></param>
        /// <param name="ToMergeDt"></param>
        public static void Merge(DataSet MainDs, DataTable ToMergeDt)
        {
            CheckTableNames(MainDs);
            CheckTableNames(ToMergeDt);
            CheckColumnNames(MainDs);
            CheckColumnNames(ToMergeDt);
            // The main set's table with the same uppercased name is passed, or null when there is
            // none; in that case the incoming table is merged unchanged.
            MainDs.Merge(CheckColumnTypes(MainDs.Tables[ToMergeDt.TableName], ToMergeDt));
        }
        /// <summary>
        /// Este método comprueba que el nuevo datatable que se va añadir coincide 
        /// en tipo con el existente y en caso de que no sea así lo modifica para que sí
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="dtIn"></param>
        /// <returns></returns>
        private static System.Data.DataTable CheckColumnTypes(System.Data.DataTable dt, System.Data.DataTable dtIn)
        {
            bool cambiar = false;
            // With no main table there is nothing to match against, so the incoming table goes on
            // unchanged.
            if (dt == null)
            {
                return dtIn;
            }
            else
            {
                // Only columns present in both tables are compared. One type mismatch, for example
                // Int32 in dt against Int64 in dtIn, is enough to switch to the row-by-row copy.
                foreach (System.Data.DataColumn dc in dt.Columns)
                {
                    DataColumn dcIn = dtIn.Columns[dc.ColumnName];
                    if ((dcIn != null) && (dcIn.DataType != dc.DataType))
                    {
                        cambiar = true;
                        break;
                    }
                }
                if (cambiar)
                {
                    System.Collections.Hashtable existeRegistro = new System.Collections.Hashtable();
                    string[] pk = null;
                    // Keys of existing rows are gathered only when both tables have rows and dt
                    // has a primary key. Otherwise pk stays null and every incoming row is copied.
                    if (dtIn.Rows.Count > 0 && dt.Rows.Count > 0 && dt.PrimaryKey.Length > 0)
                    {
                        pk = GetPrimarykey(dt);
                        foreach (DataRow rdt in dt.Rows)
                        {
                            string x = getKey(pk, rdt);
                            existeRegistro.Add(x, x);
                        }
                    }

                    // Each incoming row is written into a new row of dt, so values are stored in
                    // dt's column types rather than dtIn's. Every column of dtIn must therefore
                    // also exist in dt.
                    foreach (System.Data.DataRow newRow in dtIn.Rows)
                    {
                        if (pk != null && existeRegistro[getKey(pk,newRow)] != null)
                            continue;

                        System.Data.DataRow dtnRow = dt.NewRow();
                        foreach (System.Data.DataColumn dcIn in dtIn.Columns)
                        {
                            dtnRow[dcIn.ColumnName] = newRow[dcIn.ColumnName];
                        }
                        dt.Rows.Add(dtnRow);
                    }
                    // In the mismatch case dt itself, now holding the added rows, is returned
                    // instead of dtIn.
                    return dt;
                }
                else
                {
                    return dtIn;
                }
            }
        }

        private static string getKey(string[] pk,DataRow dr)
        {
            string k = "";
            foreach (string s in pk)
            {
                k += dr[s].ToString();
            }
            return k;
        }

        /// <summary>
        /// Returns the column names of the primary key in the order the key defines them.
        /// </summary>
        private static string[] GetPrimarykey(DataTable dt)
        {
            string[] pk = new string[dt.PrimaryKey.Length];
            int nj = 0;
            foreach (DataColumn dc in dt.PrimaryKey)
            {
                pk[nj] = dc.ColumnName;
                nj++;
            }
            return pk;
        }


        /// <summary>
        /// Este método comprueba que el nuevo datatable que se va añadir coincide 
        /// en tipo con el existente y en caso de que no sea así lo modifica para que sí
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="dsIn"></param>
        /// <returns></returns>
        private static DataSet CheckColumnTypes(DataSet ds, DataSet dsIn)
        {
            // Each incoming table is resolved against the same-named main table, and a copy of the
            // result is gathered into a fresh DataSet, which the caller then merges into the main
            // set.
            System.Data.DataSet newDs = new System.Data.DataSet();
            System.Data.DataTable dtNew = new System.Data.DataTable();
            foreach (DataTable dt in dsIn.Tables)
            {
                dtNew = dt.Clone();
                DataTable dt2 = CheckColumnTypes(ds.Tables[dt.TableName], dt).Copy();
                newDs.Merge(dt2);
            }
            return newDs;
        }

        private static void CheckColumnNames(DataTable dataTable)
        {
            foreach (System.Data.DataColumn dc in dataTable.Columns)
            {
                // Renames in place, so the caller's table sees the new names.
                dc.ColumnName = dc.ColumnName.ToUpper();
            }
        }


        private static void CheckColumnNames(DataSet ds)
        {
            foreach (System.Data.DataTable dt in ds.Tables)
            {
                CheckColumnNames(dt);
            }
        }

        private static void CheckTableNames(DataSet ds)
        {
            foreach (System.Data.DataTable dt in ds.Tables)
            {
                dt.TableName = dt.TableName.ToUpper();
            }
        }
        private static void CheckTableNames(DataTable dt)
        {
            dt.TableName = dt.TableName.ToUpper();
        }

        #region Manual Merge
        /// <summary>
        /// Every table of ds needs a same-named table in dsMain after uppercasing, since the lookup
        /// result is passed straight on.
        /// </summary>
        public static void ManualMerge(System.Data.DataSet dsMain, System.Data.DataSet ds, bool NotAllowDuplicated)
        {
            checkNames(dsMain);
            checkNames(ds);
            foreach (DataTable dt in ds.Tables)
            {
                ManualMerge(dsMain.Tables[dt.TableName], dt, NotAllowDuplicated);
            }

        }

        public static void ManualMerge(System.Data.DataSet dsMain, System.Data.DataSet ds)
        {
            ManualMerge(dsMain, ds,false);
        }

        public static void ManualMerge(System.Data.DataTable dtMain, System.Data.DataTable dt)
        {
            ManualMerge(dtMain, dt, false);
        }

        public static void ManualMerge(System.Data.DataTable dtMain, System.Data.DataTable dt, bool NotAllowDuplicated)
        {
            checkNames(dtMain);
            checkNames(dt);
            // The incoming table must hold every main column. A missing one stops the merge with
            // an exception before any column or row is added.
            foreach (System.Data.DataColumn dc in dtMain.Columns)
            {
                DataColumn dc2 = dt.Columns[dc.ColumnName];
                if (dc2 == null)
                {
                    throw new Exception(string.Format("Error al intentar mezclar las tablas  {0},\n la columna {1} no existe en la tabla entrante", dtMain.TableName, dc.ColumnName));
                }
            }
            // Columns found only in dt are added to dtMain with dt's type, MaxLength and default
            // value, with nulls disallowed. AddColumnTable leaves columns already in dtMain
            // untouched.
            foreach (System.Data.DataColumn dc in dt.Columns)
            {
                AddColumnTable(dtMain, dc.ColumnName, dc.DataType.ToString(), dc.MaxLength, dc.DefaultValue, false);
            }

            

            // With NotAllowDuplicated, a row is skipped when exactly one main row has the same
            // primary key values. Without it, every row is appended.
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                if (NotAllowDuplicated)
                    if (checkExistData(dtMain, dr))
                        continue;

                System.Data.DataRow drMain = dtMain.NewRow();
                // After the column step both tables share the same column names, so every main
                // column can be read from the incoming row.
                foreach (System.Data.DataColumn dc in dtMain.Columns)
                {
                    drMain[dc.ColumnName] = dr[dc.ColumnName];
                }
                dtMain.Rows.Add(drMain);
            }
        }


        private static void checkNames(System.Data.DataSet ds)
        {
            foreach (System.Data.DataTable dt in ds.Tables)
            {
                checkNames(dt);
            }
        }
        private static void checkNames(System.Data.DataTable dt)
        {
            CheckTableNames(dt);
            CheckColumnNames(dt);
        }

        /// <summary>
        /// Comprueba si existe un registro.
        /// </summary>
        /// <param name="dtMain">Datatable.</param>
        /// <param name="dr">Registro a comprobar.</param>
        /// <returns></returns>
        private static bool checkExistData(System.Data.DataTable dtMain, System.Data.DataRow dr)
        {
           // Builds a DataTable.Select filter such as ID = '5' AND CODE = 'A''B', quoting each key
           // value as text and doubling single quotes.
           string filter = "";
            int i=0;
           foreach (DataColumn dc in dtMain.PrimaryKey)
           {
               // The AND goes before every key column except the first.
               if(i>0 && i<dtMain.PrimaryKey.Length)
                   filter+=" AND ";
               filter+=dc.ColumnName + " = '" + dr[dc.ColumnName].ToString().Replace("'", "''")+"'";
               i++;
           }
           return dtMain.Select(filter).Length==1;
        }
        #endregion

        /// <summary>
        /// True when every column name of dt1 also exists in dt2. Extra columns in dt2 are ignored,
        /// and a dt1 with no columns gives true.
        /// </summary>
        private static bool AreCompatibles(DataTable dt1, DataTable dt2)
        {
            foreach (System.Data.DataColumn dc in dt1.Columns)
            {
                if (!dt2.Columns.Contains(dc.ColumnName))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Agrega un Datacolumn a un datatable
        /// </summary>
        /// <param name="table"></param>
        /// <param name="ColumnName"></param>
        /// <param name="datatype"></param>
        /// <param name="length"></param>
        /// <param name="defaultvalue"></param>
        /// <param name="allowNull"></param>
        public static void AddColumnTable(DataTable table, string ColumnName, string datatype,
            int length, object defaultvalue, bool allowNull)
        {
            // A null table is ignored without error.
            if (table == null)
                return;

            // An existing column with this name is kept as it is, even if its type differs.
            if (!table.Columns.Contains(ColumnName))
            {
                // The type is resolved from its full name, such as "System.Int32", in the form
                // Type.ToString produces.
                System.Data.DataColumn ColResult = new System.Data.DataColumn(ColumnName,
                    System.Type.GetType(datatype));
                table.Columns.Add(ColResult);
                // A length of 0 leaves MaxLength unset. Any other value, including the -1 that
                // DataColumn.MaxLength reports for no limit, is stored both as MaxLength and as
                // the MaxValue extended property.
                if (length != 0)
                {
                    table.Columns[ColumnName].MaxLength = length;
                    table.Columns[ColumnName].ExtendedProperties.Add("MaxValue", length);
                }
                if (defaultvalue != null)
                    table.Columns[ColumnName].DefaultValue = defaultvalue;



                // Nullability is set last, after the default value has been applied.
                table.Columns[ColumnName].AllowDBNull = allowNull;
            }

        }
        /// <summary>
        /// Agrega un Datacolumn a un datatable
        /// </summary>
        /// <param name="table"></param>
        /// <param name="ColumnName"></param>
        /// <param name="datatype"></param>
        /// <param name="length"></param>
        /// <param name="defaultvalue"></param>
        public static void AddColumnTable(DataTable table, string ColumnName, string datatype,
            int length, object defaultvalue)
        {
            // Same as the full overload, with nulls allowed.
            AddColumnTable(table, ColumnName, datatype, length, defaultvalue, true);
        }
        /// <summary>
        /// Agrega un Datacolumn a un datatable
        /// </summary>
        /// <param name="table"></param>
        /// <param name="ColumnName"></param>
        /// <param name="datatype"></param>
        /// <param name="defaultvalue"></param>
        public static void AddColumnTable(DataTable table, string ColumnName, string datatype,
             object defaultvalue)
        {
            // Length 0 leaves MaxLength unset, and nulls are allowed.
            AddColumnTable(table, ColumnName, datatype, 0, defaultvalue, true);
        }
    }


}
