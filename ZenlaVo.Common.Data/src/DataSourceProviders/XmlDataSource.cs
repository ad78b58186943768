/*
 * Exposes an XML file as a data-source provider. Open reads the file into a DataSet, adds an
 * integer "@ID" column to every table numbering its rows from 1, then accepts changes. GetColumns
 * hides that column, GetValues filters rows with DataTable.Select and copies the requested columns
 * and the ID into DataSourceRow objects, and UpdateValues writes a row back by matching that ID.
 * SaveChanges strips the ID column, writes the XML, restores the column and accepts changes. Until
 * Open succeeds the DataSet is null, and reads return empty arrays while updates and saves do
 * nothing.
 */
namespace ZenlaVo.Common.Data.DataSourceProviders
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using DinaMap.Data;
    using DinaMap.WinForms;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Providers;

    public class XmlDataSource : IDataSourceProvider, IDisposable
    {
        private static string MSG_OpenXmlFile = "Abrir archivo XML";
        private static string MSG_TableDoesNotExist = "No existe la tabla en el DataSource XML";

        private DataSet ds;
        private string xmlFile;
        /// <summary>
        /// Name of the numbering column that exists in memory only; it is added on open and after
        /// each save, and removed just before writing.
        /// </summary>
        private string columnID = "@ID";

        static XmlDataSource()
        {
            Helpers.TranslateMessages<XmlDataSource>();
        }

        public string Name
        {
            get
            {
                return "XML";
            }
        }

        public bool ReadOnly
        {
            get
            {
                return false;
            }
        }

        public string ConnectionString
        {
            get
            {
                // The path is held absolute but exposed relative to the project path, so Document
                // must be set before this getter or setter runs.
                return Helpers.RelativePath(this.Document.ProjectPathName, this.xmlFile);
            }

            set
            {
                this.xmlFile = Helpers.AbsolutePath(this.Document.ProjectPathName, value);
            }
        }

        public DinaMap.DocumentModel.Document Document { get; set; }

        /// <summary>
        /// Asks the user for a file when no path is set; cancelling returns false.
        /// </summary>
        public bool Open()
        {
            // Releasing any earlier DataSet first lets Open be called again to re-read the file
            // from scratch.
            this.Dispose();

            if (string.IsNullOrEmpty(this.xmlFile))
            {
                this.xmlFile = Util.GetOpenFile(MSG_OpenXmlFile, "*.xml");

                if (string.IsNullOrEmpty(this.xmlFile))
                {
                    return false;
                }
            }

            this.ds = new DataSet();
            // The table and column layout comes from the XML itself, as ReadXml infers it.
            this.ds.ReadXml(this.xmlFile);

            this.AddColumnIDToAllTables();

            // Accepting after adding IDs keeps the numbering from counting as a change.
            this.ds.AcceptChanges();

            return true;
        }

        public void Dispose()
        {
            if (this.ds != null)
            {
                this.ds.Dispose();
                this.ds = null;
            }
        }

        public void Close()
        {
            this.Dispose();
        }

        public string[] GetTables()
        {
            var result = new List<string>();
            if (this.ds != null)
            {
                foreach (DataTable t in this.ds.Tables)
                {
                    result.Add(t.TableName);
                }
            }

            return result.ToArray();
        }

        public string[] GetViews()
        {
            // The provider has no views, so callers only ever see tables.
            return new string[] { };
        }

        public ColumnInfo[] GetColumns(string tableName)
        {
            // Every read returns an empty result while the file is not open.
            if (this.ds == null)
            {
                return new ColumnInfo[] { };
            }

            var dtTable = this.ds.Tables[tableName];
            if (dtTable == null)
            {
                return new ColumnInfo[] { };
            }

            var result = new List<ColumnInfo>();
            foreach (DataColumn col in dtTable.Columns)
            {
                // The numbering column is kept out of the schema so it never shows up as a user
                // field.
                if (col.ColumnName == this.columnID)
                {
                    continue;
                }

                var info = new ColumnInfo
                               {
                                   Name = col.ColumnName,
                                   DataType = col.DataType,
                                   ReadOnly = col.ReadOnly,
                                   AllowDBNull = col.AllowDBNull,
                                   MaxLength = col.MaxLength,
                                   Unique = col.Unique
                               };
                result.Add(info);
            }

            return result.ToArray();
        }

        public DataSourceRow[] GetValues(DataSourceTable table, LayerMetadata metadata, IGeometryEntity entity, string[] columns, Dictionary<string, string> criteria)
        {
            var list = new List<DataSourceRow>();
            if (this.ds == null)
            {
                return list.ToArray();
            }

            var dtTable = this.ds.Tables[table.Name];
            if (dtTable == null)
            {
                return list.ToArray();
            }

            // An empty criteria dictionary leaves the filter empty, and Select with an empty
            // filter returns every row.
            var pars = string.Empty;
            // Criteria become a DataTable.Select filter; single quotes are doubled to stay inside
            // the literal.
            foreach (var pair in criteria)
            {
                if (pars != string.Empty)
                {
                    pars += " AND ";
                }

                // Example: the pair Code = "O'Brien" becomes the filter text (Code='O''Brien');
                // the key goes in as written.
                string value = pair.Value == null ? null : pair.Value.Replace("'", "''");
                pars += "(" + pair.Key + "='" + value + "')";
            }

            foreach (DataRow row in dtTable.Select(pars))
            {
                var dsrow = new DataSourceRow(table);
                list.Add(dsrow);

                // The ID is the row's 1-based position at load, e.g. the third row gets 3.
                dsrow.ID = (int)row[this.columnID];
                foreach (string colRef in columns)
                {
                    // Each requested name must match a DataTable column, since the value is read
                    // by that name.
                    dsrow[colRef] = row[colRef];
                }
            }

            return list.ToArray();
        }

        public void UpdateValues(DataSourceTable table, DataSourceRow row)
        {
            if (this.ds == null)
            {
                return;
            }

            var dtTable = this.ds.Tables[table.Name];
            if (dtTable == null)
            {
                // Unlike the reads, an update to a table that is not in the DataSet throws instead
                // of returning quietly.
                throw new Exception(MSG_TableDoesNotExist + ": " + table.Name);
            }

            // The row is found by its load-time ID; if none matches, the update is silently
            // dropped.
            var rows = dtTable.Select(this.columnID + "=" + row.ID);
            if (rows.Length > 0)
            {
                var dataRow = rows[0];
                foreach (DataColumn col in dtTable.Columns)
                {
                    // Every column except the ID is overwritten from the DataSourceRow, looked up
                    // by column name.
                    if (col.ColumnName != this.columnID)
                    {
                        dataRow[col] = row[col.ColumnName];
                    }
                }
            }
        }

        public bool Modified
        {
            get
            {
                // A closed provider reports no changes, so SaveChanges returns at once for it.
                return this.ds != null && this.ds.HasChanges();
            }
        }

        /// <summary>
        /// The ID column is removed before writing so it never reaches the file, then renumbered
        /// from 1 on the rows now present.
        /// </summary>
        public void SaveChanges()
        {
            if (!this.Modified)
            {
                return;
            }

            // Taking the column out first keeps it from being written as an XML attribute of every
            // row.
            this.RemoveColumnIDFromAllTables();

            try
            {
                this.ds.WriteXml(this.xmlFile);
            }
            finally
            {
                // Running in finally restores the ID column even when WriteXml throws, so later
                // reads and updates still find it. Numbering restarts from 1 over the current
                // rows; after deleting the second of three rows, the former third row gets ID 2.
                this.AddColumnIDToAllTables();
            }

            // Accepting here clears the pending state, including the new ID values, so Modified
            // turns false until the next edit.
            this.ds.AcceptChanges();
        }

        private void AddColumnIDToAllTables()
        {
            foreach (DataTable table in this.ds.Tables)
            {
                // Columns.Add throws if a table already has an "@ID" column.
                table.Columns.Add(new DataColumn(this.columnID, typeof(Int32)));

                var id = 0;
                foreach (DataRow row in table.Rows)
                {
                    row[this.columnID] = ++id;
                }
            }
        }

        private void RemoveColumnIDFromAllTables()
        {
            foreach (DataTable table in this.ds.Tables)
            {
                // IndexOf yields -1 when the column is absent, which makes this removal do nothing
                // for a table that has no ID column.
                int ordinal = table.Columns.IndexOf(this.columnID);
                if (ordinal != -1)
                {
                    table.Columns.RemoveAt(ordinal);
                }
            }
        }
    }
}
