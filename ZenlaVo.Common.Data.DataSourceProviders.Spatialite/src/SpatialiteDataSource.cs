/*
 * Exposes a SpatiaLite database file as a data source provider. Open creates the connection and
 * loads a per-table dictionary through Helper, and GetValues, UpdateValues and SaveChanges all
 * share that dictionary. GetValues builds a parameterised SELECT from the requested columns and
 * equality criteria, then returns the rows through Helper.GetModValues. Edits are handed to Helper
 * and reach the database only when SaveChanges runs on a writable instance. Open must run before
 * any query, because Con and dictTables are first set there.
 */
#region

using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ZenlaVo.Common.Data;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Spatialite;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

#endregion

namespace ZenlaVo.Common.Data.DataSourceProviders
{
    public class SpatialiteDataSource : IDataSourceProvider
    {
        #region member variables

        private readonly SpatialiteDatabase database;
        /// <summary>
        /// Stays null until Open fills it from Helper.GetDictTable. Every read, update and save
        /// passes it back to Helper.
        /// </summary>
        private Dictionary<string, TableGeneralInfo> dictTables;

        #endregion

        #region Constructors

        public SpatialiteDataSource(string dbFile, bool readOnly = false)
        {
            ReadOnly = readOnly;
            // The same flag reaches the database object and also gates UpdateValues and
            // SaveChanges.
            database = new SpatialiteDatabase(dbFile, readOnly);
        }

        #endregion

        #region Properties

        protected ISqlConnection Con { get; private set; }

        #endregion

        #region IDataSourceProvider Members

        public string Name
        {
            get { return "SpatiaLite"; }
        }

        public bool ReadOnly { get; private set; }

        public string ConnectionString
        {
            get { return database.ConnectionString; }
            // Assignments are ignored. The connection string always comes from the database built
            // in the constructor.
            set { }
        }

        public Document Document { get; set; }

        public bool Modified { get; private set; }

        public bool Open()
        {
            Con = database.OpenConnection();
            dictTables = Helper.GetDictTable(this);
            return true;
        }

        public void Close()
        {
            // The null check lets Close run before Open or more than once without failing.
            if (Con != null)
            {
                Con.Dispose();
                Con = null;
            }
        }

        public string[] GetTables()
        {
            return Con.GetTables();
        }

        public string[] GetViews()
        {
            return Con.GetViews();
        }

        public ColumnInfo[] GetColumns(string tableName)
        {
            return Con.GetColumns(tableName);
        }

        public DataSourceRow[] GetValues(DataSourceTable table, LayerMetadata metadata, IGeometryEntity entity,
                                         string[] columns, Dictionary<string, string> criteria)
        {
            var rows = new List<DataSourceRow>();

            // Get table schema.
            DataTable tableSchema = Con.GetTable(table.Name);
            if (tableSchema != null)
            {
                // Create the command.
                string cmdText = "SELECT " + BuildSelectList(columns) + " FROM " +
                                 Con.QualifyTable(table.Name) + BuildWhere(criteria, table.WhereCriteria);

                // Execute it.
                using (DbCommand cmd = Con.CreateCommand(cmdText))
                {
                    // Create parameters corresponding to the criteria.
                    DbParameterCollection cmdParams = cmd.Parameters;
                    // The counter is incremented before use, so names start at p1. This matches
                    // BuildWhere, which walks the same dictionary in the same order. For example,
                    // {A:x, B:y} gives A=p1 AND B=p2 with p1=x and p2=y.
                    var nParams = 0;
                    foreach (var item in criteria ?? new Dictionary<string, string>())
                    {
                        nParams++;
                        // The schema column is passed so each parameter is created to match its
                        // column.
                        DataColumn column = tableSchema.Columns[item.Key];
                        DbParameter param = Con.CreateParam(Con.QualifyParam("p" + nParams), column, item.Value);
                        cmdParams.Add(param);
                    }


                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        // Get the rows, setting the corresponding column values.
                        while (reader.Read())
                        {
                            var row = new DataSourceRow(table);
                            rows.Add(row);
                            foreach (string columnName in columns)
                            {
                                row[columnName] = reader[columnName];
                            }
                        }
                    }
                }
            }

            DataSourceRow[] dataSourceRows = rows.ToArray();

            // Helper.GetModValues receives the per-table dictionary as well as the rows read. The
            // returned values therefore depend on that dictionary, not only on the database.
            return Helper.GetModValues(dictTables, table.Name, dataSourceRows);
        }

        public void UpdateValues(DataSourceTable table, DataSourceRow row)
        {
            // Modified is overwritten by each call's result rather than accumulated.
            if (!ReadOnly)
                Modified = Helper.UpdateValues(dictTables, table, row);
        }

        public void SaveChanges()
        {
            if (!ReadOnly)
                Helper.SaveModifiedTables(Con, dictTables);
            // This runs even on a read-only instance, where nothing was written.
            Modified = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// For example, ["a","b"] yields the two qualified names joined by ", ". An empty list
        /// yields an empty string.
        /// </summary>
        private string BuildSelectList(IList<string> columns)
        {
            string sel = string.Empty;
            for (var i = 0; i < columns.Count; i++)
            {
                if (i > 0)
                {
                    sel += ", ";
                }

                sel += database.QualifyColumn(columns[i]);
            }

            return sel;
        }

        private string BuildWhere(Dictionary<string, string> criteria, string whereCriteria)
        {
            // With no criteria, only the table's own filter applies. It is wrapped in parentheses
            // so any OR inside it cannot mix with later clauses.
            if (criteria == null || criteria.Count == 0)
                return string.IsNullOrEmpty(whereCriteria) ? string.Empty : " WHERE (" + whereCriteria + ")";

            string qFilter = " WHERE (";
            var i = 0;
            foreach (string key in criteria.Keys)
            {
                if (i++ > 0)
                    qFilter += " AND ";
                // The post-increment in the test has already raised i, so the first key pairs with
                // p1.
                qFilter += database.QualifyColumn(key) + "=" + database.QualifyParam("p" + i);
            }

            qFilter += ")";

            // The table's filter is ANDed after the equality group, again in its own parentheses.
            if (!string.IsNullOrEmpty(whereCriteria))
                qFilter += " AND (" + whereCriteria + ")";

            return qFilter;
        }

        #endregion
    }
}
