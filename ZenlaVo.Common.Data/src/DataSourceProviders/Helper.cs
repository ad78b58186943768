/*
 * SQL helpers that providers use to read rows and to keep, overlay and save edited rows. GetValues
 * builds a parameterized SELECT whose WHERE terms are equality tests on the criteria, plus the
 * table's fixed filter. GetDictTable finds an integer ID column for each table and view.
 * UpdateValues keeps edited rows in memory, keyed by that ID. GetModValues swaps those edits into
 * read results, and SaveModifiedTables writes them back in one transaction and then clears them.
 * Edits exist only in memory until that commit succeeds.
 */
namespace ZenlaVo.Common.Data.DataSourceProviders
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using DinaMap.Data;
    using Sql;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Geometry;

    public static class Helper
    {
        /// <summary>
        /// Returns an empty array when the connection does not know the table. Each criteria
        /// parameter is typed from the table column named by its key.
        /// </summary>
        public static DataSourceRow[] GetValues(ISqlConnection con, DataSourceTable table, LayerMetadata metadata, IGeometryEntity entity, string[] columns, Dictionary<string, string> criteria)
        {
            var result = new List<DataSourceRow>();
            var dtTable = con.GetTable(table.Name);

            if (dtTable != null)
            {
                string selList = BuildSelectList(con, columns);
                string tableName = con.QualifyTable(table.Name);
                string where = BuildWhere(con, criteria, table.WhereCriteria);

                string query = "SELECT " + selList + " FROM " + tableName + where;

                using (DbCommand cmd = con.CreateCommand(query))
                {
                    DbParameterCollection pars = cmd.Parameters;

                    int i = 0;
                    // Numbering starts at p1 and follows the dictionary's order, which is the same
                    // order BuildWhere used to name the placeholders, so criteria {A, B} bind p1
                    // to A and p2 to B.
                    foreach (var pair in criteria)
                    {
                        i++;
                        var column = dtTable.Columns[pair.Key];
                        var par = con.CreateParam(con.QualifyParam("p" + i), column, pair.Value);
                        pars.Add(par);
                    }

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new DataSourceRow(table);
                            result.Add(row);

                            foreach (string colRef in columns)
                            {
                                row[colRef] = reader[colRef];
                            }
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Stores the row as a pending edit, keyed by the value of its table's ID column converted
        /// to long; a later edit with the same ID replaces the earlier one. Returns false when the
        /// table is unknown, has no ID column, or the row's ID is null or DBNull. Convert.ToInt64
        /// throws on a value that is not numeric.
        /// </summary>
        public static bool UpdateValues(Dictionary<string, TableGeneralInfo> dictTables, DataSourceTable table, DataSourceRow row)
        {
            TableGeneralInfo general;
            if (!dictTables.TryGetValue(table.Name, out general))
            {
                return false;
            }

            var prop = general.NameID;
            if (!string.IsNullOrEmpty(prop) && row[prop] != null && row[prop] != DBNull.Value)
            {
                row.ID = Convert.ToInt64(row[prop]);
                if (general.DictRows.ContainsKey(row.ID))
                {
                    general.DictRows[row.ID] = row;
                }
                else
                {
                    general.DictRows.Add(row.ID, row);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces each read row whose ID has a pending edit with the edited row instance, writing
        /// into the array passed in and returning that same array. Every read row with a non-null
        /// ID also gets its ID set.
        /// </summary>
        public static DataSourceRow[] GetModValues(Dictionary<string, TableGeneralInfo> dictTables, string name, DataSourceRow[] result)
        {
            TableGeneralInfo general;
            if (!dictTables.TryGetValue(name, out general))
            {
                return result;
            }

            var prop = general.NameID;
            if (!string.IsNullOrEmpty(prop) && general.DictRows.Count > 0)
            {
                for (var i = 0; i < result.Length; i++)
                {
                    var row = result[i];
                    object val = row[prop];
                    if (val != null && val != DBNull.Value)
                    {
                        row.ID = Convert.ToInt64(val);
                        DataSourceRow mod;
                        if (general.DictRows.TryGetValue(row.ID, out mod))
                        {
                            result[i] = mod;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gives a comma-separated list of qualified column names; an empty array gives an empty
        /// string.
        /// </summary>
        private static string BuildSelectList(ISqlConnection db, string[] columns)
        {
            string selList = "";
            for (int i = 0; i < columns.Length; i++)
            {
                if (i > 0)
                {
                    selList += ", ";
                }

                string col = db.Database.QualifyColumn(columns[i]);

                selList += col;
            }

            return selList;
        }

        /// <summary>
        /// The equality terms are ANDed inside one pair of parentheses, and the table's fixed
        /// filter is added in its own pair. Criteria {Code} with the filter "Active=1" give " WHERE
        /// (Code=p1) AND (Active=1)", with names qualified by the connection. The leading space
        /// lets the result follow the table name directly, and with neither part it is empty.
        /// </summary>
        private static string BuildWhere(ISqlConnection con, Dictionary<string, string> criteria, string whereCriteria)
        {
            string where = string.Empty;

            if (criteria != null && criteria.Count > 0)
            {
                where = " WHERE (";
                var i = 0;
                foreach (var col in criteria.Keys)
                {
                    // The post-increment makes the first placeholder p1, matching the numbering in
                    // GetValues.
                    if (i++ > 0)
                    {
                        where += " AND ";
                    }

                    where += con.QualifyColumn(col) + "=" + con.QualifyParam("p" + i);
                }

                where += ")";
            }

            if (!string.IsNullOrEmpty(whereCriteria))
            {
                where += (where == string.Empty ? " WHERE (" : " AND (") + whereCriteria + ")";
            }

            return where;
        }

        /// <summary>
        /// Exceptions while reading a table propagate. For views, any exception is swallowed and
        /// the view is left out, including the one Add throws when a view has the same name as a
        /// table.
        /// </summary>
        public static Dictionary<string, TableGeneralInfo> GetDictTable(IDataSourceProvider con)
        {
            var dictTables = new Dictionary<string, TableGeneralInfo>();

            foreach (string name in con.GetTables())
            {
                var item = new TableGeneralInfo(name);
                item.CalculatePosID(con.GetColumns(name));
                dictTables.Add(name, item);
            }
            foreach (string name in con.GetViews())
            {
                try
                {
                    var item = new TableGeneralInfo(name);
                    item.CalculatePosID(con.GetColumns(name));
                    dictTables.Add(name, item);
                }
                catch (Exception)
                {
                }
            }

            return dictTables;
        }

        /// <summary>
        /// For each table that has an ID column and pending rows, one UPDATE statement sets every
        /// non-ID column and is executed once per row, with the ID as the only WHERE term.
        /// </summary>
        public static void SaveModifiedTables(ISqlConnection con, Dictionary<string, TableGeneralInfo> dictTables)
        {
            using (con.BeginTransaction())
            {
                try
                {
                    foreach (var general in dictTables.Values)
                    {
                        if (string.IsNullOrEmpty(general.NameID) || general.DictRows.Count == 0)
                        {
                            continue;
                        }

                        var table = con.GetTable(general.Name);
                        var tablName = con.QualifyTable(general.Name);
                        string cond = con.QualifyColumn(general.NameID);
                        string param = con.QualifyParam("pID");

                        string sets = "";
                        var pos = 0;

                        foreach (DataColumn column in table.Columns)
                        {
                            // The ID column is the WHERE key, so it is left out of the SET list;
                            // the comparison is case-insensitive.
                            if (string.Compare(column.ColumnName, general.NameID, true) == 0)
                            {
                                continue;
                            }

                            pos++;
                            if (sets != "")
                            {
                                sets += ",";
                            }

                            sets += con.QualifyColumn(column.ColumnName) + "=" + con.QualifyParam("p" + pos);
                        }

                        string query = "UPDATE " + tablName + " SET " + sets + " WHERE " + cond + "=" + param;

                        using (DbCommand cmd = con.CreateCommand(query))
                        {
                            pos = 0;
                            var pars = new List<DbParameter>();

                            // This loop must skip the same column and walk the same order as the
                            // SET loop, so that parameter pN matches placeholder pN.
                            foreach (DataColumn column in table.Columns)
                            {
                                if (string.Compare(column.ColumnName, general.NameID, true) == 0)
                                {
                                    continue;
                                }

                                pos++;
                                DbParameter par = con.CreateParam("p" + pos, column, null);
                                pars.Add(par);
                                cmd.Parameters.Add(par);
                            }

                            {
                                DbParameter parId = con.CreateParam(param, table.Columns[general.NameID], null);
                                cmd.Parameters.Add(parId);

                                foreach (DataSourceRow row in general.DictRows.Values)
                                {
                                    parId.Value = row.ID;

                                    foreach (DbParameter par in pars)
                                    {
                                        par.Value = row[par.SourceColumn];
                                    }

                                    // A row that updates nothing is logged rather than thrown, so
                                    // the remaining rows still run and are committed.
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        ExceptionHandler.LogException(new Exception(string.Format("No ha sido posible actualizar la fila con {0}={1} en la tabla {2}", parId.SourceColumn, parId.Value, general.Name)));
                                    }
                                }
                            }

                        }
                    }

                    con.CommitTransaction();

                    // Edits are cleared only after the commit, so a rollback keeps them pending.
                    foreach (var general in dictTables.Values)
                    {
                        general.DictRows.Clear();
                    }
                }
                catch
                {
                    //Revertimos los cambios
                    con.RollbackTransaction();

                    // The transaction is rolled back and the exception rethrown, so pending edits
                    // stay in memory for another attempt.
                    throw;
                }
            }
        }
    }
}
