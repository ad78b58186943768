/*
 * Exposes a PostgreSQL database as a data source. Open initializes the database object, keeps one
 * connection and builds a per-table dictionary through Helper, and the later calls share both.
 * Reads build a parameterized SELECT whose WHERE terms and parameters are numbered in the same
 * dictionary order, then pass the rows through Helper with that dictionary. Updates go into the
 * dictionary and set Modified until SaveChanges writes them through the connection. Open must run
 * before the other calls, because con and dictTables are only set there.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Postgre;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Geometry;


namespace ZenlaVo.Common.Data.DataSourceProviders
{
    public class PostgreSQLDataSource : IDataSourceProvider
    {
        /// <summary>
        /// Protected so a subclass constructor can replace the database object after this
        /// constructor has set it.
        /// </summary>
        protected IPostgreSqlDatabase database;
        private ISqlConnection con;
        private Dictionary<string, TableGeneralInfo> dictTables;

        public PostgreSQLDataSource(IDatabaseUserAuthentication databaseUserAuthentication)
        {
            database = new PostgreSQLDatabase(databaseUserAuthentication);
        }
        
        public virtual string Name
        {
            get { return "PostgreSQL"; }
        }

        public bool ReadOnly
        {
            get { return false; }
        }

        // Properties

        public string ConnectionString
        {
            get { return database.ConnectionString; }
            set { database.ConnectionString = value; }
        }

        public Document Document { get; set; }
        public bool Modified { get; private set; }

        // Methods
        public bool Open()
        {
            if (!database.Initialize())
                return false;

            con = database.OpenConnection();

            // Built after the connection is open, since Helper receives this data source.
            dictTables = Helper.GetDictTable(this);
            return true;
        }

        public void Close()
        {
            // The null check lets Close be called more than once; dictTables is left as it is.
            if (con != null)
            {
                con.Dispose();
                con = null;
            }
        }

        public string[] GetTables()
        {
            return con.GetTables();
        }

        public string[] GetViews()
        {
            return con.GetViews();
        }

        public ColumnInfo[] GetColumns(string tableName)
        {
            return con.GetColumns(tableName);
        }

        public DataSourceRow[] GetValues(DataSourceTable table, LayerMetadata metadata, IGeometryEntity entity, string[] columns, Dictionary<string, string> criteria)
        {
            List<DataSourceRow> rows = new List<DataSourceRow>();

            // The DataTable is only used to look up column types for the parameters; if it is null
            // no query runs and Helper gets an empty array.
            DataTable dataTable = con.GetTable(table.Name);

            if (dataTable != null)
            {
                // Example:
                // SELECT "GID","Direccion" FROM "VectorLayers"."Direcciones"
                // WHERE (percent_code=:p1 AND number=:p2 AND extension=:p3)

                string sql = "SELECT " + BuildSelectList(columns) + " FROM " + database.QualifyTable(table.Name) + BuildWhere(criteria, table.WhereCriteria);
                using (DbCommand cmd = con.CreateCommand(sql))
                {
                    DbParameterCollection param = cmd.Parameters;

                    // Incremented before use, so the first parameter is p1, matching BuildWhere,
                    // which numbers the same criteria in the same enumeration order; for criteria
                    // {number, extension} the values bind to p1 and p2 in that order.
                    int index = 0;
                    if (criteria != null)
                    {
                        foreach (KeyValuePair<string, string> kvp in criteria)
                        {
                            index++;
                            DataColumn column = dataTable.Columns[kvp.Key];
                            DbParameter p = con.CreateParam(database.QualifyParam("p" + index), column, kvp.Value);
                            param.Add(p);
                        }
                    }

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new DataSourceRow(table);
                            rows.Add(row);

                            // Values are read by the requested column names, and the row stores
                            // them under those same names.
                            foreach (string column in columns)
                            {
                                row[column] = reader[column];
                            }
                        }
                    }
                }
            }

            DataSourceRow[] allRows = rows.ToArray();
            return Helper.GetModValues(dictTables, table.Name, allRows);
        }

        public void UpdateValues(DataSourceTable table, DataSourceRow row)
        {
            // Modified takes the result of the latest call, so a later call that returns false
            // clears it even if earlier changes are still pending.
            Modified = Helper.UpdateValues(dictTables, table, row);
        }

        public void SaveChanges()
        {
            Helper.SaveModifiedTables(con, dictTables);
            Modified = false;
        }

        public object GetSqlType(DataColumn column)
        {
            // Needs the open connection to be a PostgreSQLConnection, which maps the column's .NET
            // type to a SQL type.
            var postgreCon = (PostgreSQLConnection)con;
            return postgreCon.GetSqlType(column.DataType);
        }

        private string BuildSelectList(string[] columns)
        {
            // "GID","Direccion"
            string text = "";
            for (int i = 0; i < columns.Length; i++)
            {
                // Separator before every column except the first; for {"GID","Direccion"} this
                // gives two qualified names joined by ", ".
                if (i > 0)
                    text += ", ";
                text += database.QualifyColumn(columns[i]);
            }
            return text;
        }

        private string BuildWhere(Dictionary<string, string> criteria, string whereCriteria)
        {
            // With no criteria, only table.WhereCriteria is applied, if it is set.
            if (criteria == null || criteria.Count == 0)
                return string.IsNullOrEmpty(whereCriteria) ? "" : " WHERE (" + whereCriteria + ")";

            // WHERE (percent_code=:p1 AND number=:p2 AND extension=:p3)
            string text = " WHERE (";
            int index = 0;
            foreach (string key in criteria.Keys)
            {
                // The post-increment tests the old value but the parameter name uses the new one,
                // so keys a and b become a=p1 AND b=p2 after qualification.
                if (index++ > 0) text += " AND ";
                text += database.QualifyColumn(key) + "=" + database.QualifyParam("p" + index);
            }
            text += ")";

            // WHERE (percent_code=:p1 AND number=:p2 AND extension=:p3) AND (CAST(tipo_login AS CHARACTER VARYING) ='CASE')
            if (!string.IsNullOrEmpty(whereCriteria))
            {
                // The table-level condition is appended unchanged in its own parentheses, after
                // the parameter terms.
                text += " AND (" + whereCriteria + ")";
            }

            return text;
        }
    }
}
