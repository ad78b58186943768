/*
 * SQL Server provider that reads through one long-lived connection and keeps edits in memory until
 * they are saved. Open must succeed before GetValues, UpdateValues or SaveChanges are used, since
 * it creates that connection and the per-table ID information. GetTables, GetViews and GetColumns
 * each open and dispose a short-lived connection of their own.
 */
namespace ZenlaVo.Common.Data.DataSourceProviders
{
    using System;
    using System.Collections.Generic;
    using DinaMap.Data;
    using Sql;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Providers;

    public class SqlServerDataSource : IDataSourceProvider
    {
        /// <summary>
        /// Null until Open has run.
        /// </summary>
        private Dictionary<string, TableGeneralInfo> dictTables;

        public SqlServerDataSource(IDatabaseUserAuthentication authentication)
        {
            this.Database = new SqlServerDatabase(authentication);
        }

        protected SqlServerDatabase Database { get; private set; }
        protected SqlServerConnection Connection { get; private set; }

        public string Name
        {
            get
            {
                return "SqlServer";
            }
        }

        public bool ReadOnly
        {
            get
            {
                return false;
            }
        }

        public DinaMap.DocumentModel.Document Document { get; set; }

        public string ConnectionString
        {
            get
            {
                return this.Database.ConnectionString;
            }

            set
            {
                this.Database.ConnectionString = value;
            }
        }

        public bool Modified { get; private set; }

        public bool Open()
        {
            if (!this.Database.Open())
            {
                return false;
            }

            this.Connection = (SqlServerConnection)this.Database.OpenConnection();

            // GetDictTable calls back into GetTables, GetViews and GetColumns, so each call opens
            // a further short-lived connection.
            this.dictTables = Helper.GetDictTable(this);

            return true;
        }

        /// <summary>
        /// Only the connection is released; the table information and any pending edits are kept.
        /// </summary>
        public void Close()
        {
            if (this.Connection != null)
            {
                ((ISqlConnection)this.Connection).Dispose();
                this.Connection = null;
            }
        }

        public string[] GetTables()
        {
            using (ISqlConnection con = this.Database.OpenConnection())
            {
                return con.GetTables();
            }
        }

        public string[] GetViews()
        {
            using (ISqlConnection con = this.Database.OpenConnection())
            {
                return con.GetViews();
            }
        }

        public ColumnInfo[] GetColumns(string tableName)
        {
            using (ISqlConnection con = this.Database.OpenConnection())
            {
                return con.GetColumns(tableName);
            }
        }

        public DataSourceRow[] GetValues(DataSourceTable table, LayerMetadata metadata, IGeometryEntity entity, string[] columns, Dictionary<string, string> criteria)
        {
            DataSourceRow[] result = Helper.GetValues(this.Connection, table, metadata, entity, columns, criteria);
            // Reads from the database, then overlays any pending edits, so unsaved changes are
            // visible to readers.
            return Helper.GetModValues(this.dictTables, table.Name, result);
        }

        public void UpdateValues(DataSourceTable table, DataSourceRow row)
        {
            // Reflects only the last call: an edit that is not recorded resets the flag to false
            // even when earlier edits are still pending.
            this.Modified = Helper.UpdateValues(this.dictTables, table, row);
        }

        public void SaveChanges()
        {
            Helper.SaveModifiedTables(this.Connection, this.dictTables);
            // Reset only when the save did not throw.
            this.Modified = false;
        }
    }

    public class TableGeneralInfo
    {
        public TableGeneralInfo(string name)
        {
            this.Name = name;
            this.DictRows = new Dictionary<long, DataSourceRow>();
        }

        public string Name { get; private set; }
        public string NameID { get; set; }
        public Dictionary<long, DataSourceRow> DictRows { get; set; }

        /// <summary>
        /// The first unique column of type Int16, Int32 or Int64 becomes the ID and is marked
        /// read-only on the ColumnInfo passed in. With no such column, NameID stays null and edits
        /// to the table are never recorded.
        /// </summary>
        public void CalculatePosID(ColumnInfo[] columns)
        {
            foreach (var col in columns)
            {
                if (col.Unique)
                {
                    if (col.DataType == typeof(Int16) || col.DataType == typeof(Int32) || col.DataType == typeof(Int64))
                    {
                        col.ReadOnly = true;
                        this.NameID = col.Name;
                        return;
                    }
                }
            }
        }
    }
}
