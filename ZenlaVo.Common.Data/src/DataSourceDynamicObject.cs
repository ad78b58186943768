/*
 * Builds a nested dynamic object that mirrors the views and tables of the given data sources, so
 * their columns can be reached by name, and then fills it with values from a single record. The
 * constructor adds one child object per view, with children for that view's secondary tables, and
 * then one per remaining table. Each child holds only the columns of its own table, and a
 * code-list column becomes a small object with code and description properties. AddTables reads
 * the first attribute record of each table layer in the document and passes it to the
 * metadata-based AddRow. The other AddRow takes a DataSourceRow and also looks up code-list
 * descriptions through ReadCodeListDesc. Both AddRow overloads do nothing for a query that has no
 * child object, so values are only stored once the constructor has built the matching structure.
 */
namespace ZenlaVo.Common.Data
{
    using System;
    using System.Collections.Generic;
    using ZenlaVo.Common.DinaMap.Data;
    using ZenlaVo.Common.DinaMap.DocumentModel;
    using ZenlaVo.Common.DinaMap.WinForms;
    using ZenlaVo.Common.Types.Geometry;

    public class DataSourceDynamicObject : DynamicObject
    {
        /// <summary>
        /// Used only by AddTables, to enumerate the document's table layers.
        /// </summary>
        private readonly Document document;

        public DataSourceDynamicObject(Document document, params DataSource[] sources)
        {
            this.document = document;

            // Tracks every name that already has a child object, so the table pass does not add it
            // again. Add throws if two views, in the same or different sources, share a name.
            var tables = new Dictionary<string, DynamicObject>();

            // Views go first, so a table that has the same name as a view keeps the view's object,
            // which already carries the view's secondary tables.
            foreach (var source in sources)
            {
                //si no es provider o es interno, añadimos vistas y tablas
                if (source.Provider == null || source.IsInternal == true)
                {
                    foreach (DataSourceView view in source.Views)
                    {
                        DynamicObject viewObject = GenerateDynamicObject(view);
                        this.AddProperty(view.Name, typeof(DataSourceDynamicObject), viewObject);
                        tables.Add(view.Name, viewObject);
                        foreach (DataSourceSecondaryTable table in view.SecondaryTables)
                        {
                            DataSourceTable secTable = source.GetTable(table.Name);
                            DynamicObject secTableObject = GenerateDynamicObject(secTable);
                            // If the view already has a column with the secondary table's name,
                            // the table is attached under a prefix so the column stays reachable;
                            // a column "Street" and a table "Street" give the properties "Street"
                            // and "Table_Street".
                            if (viewObject.ContainsProperty(secTable.Name))
                            {
                                viewObject.AddProperty("Table_" + secTable.Name, typeof(DataSourceDynamicObject), secTableObject);
                            }
                            else
                            {
                                viewObject.AddProperty(secTable.Name, typeof(DataSourceDynamicObject), secTableObject);
                            }
                        }
                    }
                }
            }

            // Only tables not already named by a view or an earlier table are added, so the first
            // occurrence of a name wins.
            foreach (var source in sources)
            {
                //si no es provider o es interno, añadimos vistas y tablas
                if (source.Provider == null || source.IsInternal == true)
                {
                    foreach (DataSourceTable table in source.Tables)
                    {
                        if (!tables.ContainsKey(table.Name))
                        {
                            DynamicObject tableObject = GenerateDynamicObject(table);
                            this.AddProperty(table.Name, typeof(DataSourceDynamicObject), tableObject);
                            tables.Add(table.Name, tableObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only columns whose table name equals the query name (case-insensitive) become properties
        /// here; columns from joined tables appear in the secondary-table objects instead. Every
        /// value starts as null, and a code-list object's default property is its code name.
        /// </summary>
        private static DynamicObject GenerateDynamicObject(IDataSourceQuery query)
        {
            var obj = new DynamicObject();
            foreach (DataSourceColumn column in query.Columns)
            {
                //si el campo pertenece a la tabla principal, lo añadimos directo (sin tabla) a nivel root
                if (string.Compare(column.TableName, query.Name, true) == 0)
                {
                    if (column.CodeList != null)
                    {
                        var clObj = new DynamicObject();
                        clObj.DefaultProperty = column.CodeList.CodeName;
                        clObj.AddProperty(column.CodeList.CodeName, typeof(string), null);
                        clObj.AddProperty(column.CodeList.DescName, typeof(string), null);
                        obj.AddProperty(column.Name, typeof(DataSourceDynamicObject), clObj);
                    }
                    else
                    {
                        obj.AddProperty(column.Name, column.GetDataType(), null);
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// For a view, the table with the view's name in the same data source is resolved only to
        /// check that it exists; the view query itself is still what gets filled.
        /// </summary>
        public void AddTables(IDataSourceManager dataSourceManager)
        {
            foreach (TableLayer tableLayer in this.document.TableLayers)
            {
                var query = dataSourceManager.GetQuery(tableLayer, false);
                if (query != null)
                {
                    var table = query as DataSourceTable;
                    if (table == null && query is DataSourceView)
                    {
                        table = query.DataSource.GetTable((query as DataSourceView).Name);
                    }

                    // A layer whose query maps to no table is skipped; later table layers are
                    // still filled.
                    if (table == null)
                    {
                        continue;
                    }

                    // Empty criteria, and only the first returned entity's attributes are used, so
                    // each layer contributes one record.
                    var criteria = new Dictionary<string, string>();
                    var values = tableLayer.Provider.GetAttributes(tableLayer.Name, criteria, null);
                    if (values.Count > 0)
                    {
                        this.AddRow(tableLayer.Metadata, query, values[0].Attributes);
                    }
                }
            }
        }

        /// <summary>
        /// Values are read from the row by each column's qualified name and stored by its plain
        /// name. Null and DBNull values, and empty strings for non-string columns, are skipped, so
        /// an earlier value for that property stays in place.
        /// </summary>
        public void AddRow(VectorLayer layer, IDataSourceQuery query, DataSourceRow row)
        {
            DynamicObject queryObject = this.GetDynamicValue(query.Name);
            if (queryObject == null)
            {
                return;
            }

            foreach (DataSourceColumn column in query.Columns)
            {
                object value = row[column.QualifiedName];

                //check null
                if (value == null || value == DBNull.Value)
                {
                    continue;
                }

                //check datatype
                var columnDataType = column.GetDataType();
                if (value is string)
                {
                    if (value.ToString() == string.Empty && columnDataType != typeof(string))
                    {
                        continue;
                    }
                }

                var currentObject = queryObject;
                // A column from another table is written into the child object named after that
                // table, which the constructor created for the view's secondary tables.
                if (string.Compare(column.TableName, query.Name, true) != 0)
                {
                    currentObject = queryObject.GetDynamicValue(column.TableName);
                }

                if (column.CodeList != null)
                {
                    var clObject = currentObject.GetDynamicValue(column.Name);
                    // If the property holds no nested code-list object, the raw code is stored in
                    // it directly; otherwise both code and description are set, and the
                    // description costs one provider query per code-list column per row.
                    if (clObject == null)
                    {
                        currentObject.SetDynamicValue(column.Name, value);
                    }
                    else
                    {
                        var description = ReadCodeListDesc(layer, row, column);
                        clObject.SetDynamicValue(column.CodeList.CodeName, value);
                        clObject.SetDynamicValue(column.CodeList.DescName, description);
                    }
                }
                else
                {
                    currentObject.SetDynamicValue(column.Name, value);
                }
            }
        }

        /// <summary>
        /// Looks up the description by querying the code-list table with the row's code, plus one
        /// value per filter code taken from the same row. An unqualified filter is read with the
        /// column's table prefix, so the filter "Region" on a column of table "Parcel" is read as
        /// "Parcel.Region", while the criteria key stays "Region". An empty string is returned when
        /// the metadata is missing, a filter column is absent or null, no entity matches, or
        /// DescName is empty.
        /// </summary>
        public static string ReadCodeListDesc(VectorLayer layer, DataSourceRow dsrow, DataSourceColumn column)
        {
            string description = string.Empty;
            CodeListInfo cl = column.CodeList;
            LayerMetadata metadata = layer.Provider.GetMetadata(cl.TableName);
            if (metadata == null)
            {
                return description;
            }

            var criteria = new Dictionary<string, string>();
            criteria[cl.CodeName] = dsrow[column.QualifiedName].ToString();
            if (cl.FilterCodes != null && cl.FilterCodes.Length > 0)
            {
                foreach (string filter in cl.FilterCodes)
                {
                    string refcol = filter;
                    if (refcol.IndexOf('.') == -1)
                    {
                        refcol = column.TableName + "." + filter;
                    }

                    int location = dsrow.Table.Columns.TryIndexOf(refcol);
                    if (location == -1)
                    {
                        return description;
                    }

                    var refval = dsrow[refcol];
                    if (refval == null)
                    {
                        return description;
                    }

                    criteria.Add(filter, refval.ToString());
                }
            }

            // The layer's date is passed along, so the description is looked up against that date
            // of the code-list table.
            IList<IGeometryEntity> values = layer.Provider.GetAttributes(cl.TableName, criteria, layer.Date);
            if (values.Count > 0)
            {
                var attrValues = values[0].Attributes;
                if (!string.IsNullOrEmpty(cl.DescName))
                {
                    description = metadata.GetValue(attrValues, cl.DescName).ToString();
                }
            }

            return description;
        }

        /// <summary>
        /// Same filtering and table routing as the row-based overload, but values come from an
        /// attribute array through the metadata. Code-list columns get the raw value under the
        /// column name, with no description lookup.
        /// </summary>
        public void AddRow(LayerMetadata metadata, IDataSourceQuery query, object[] attr)
        {
            DynamicObject queryObject = this.GetDynamicValue(query.Name);
            if (queryObject == null)
            {
                return;
            }

            foreach (DataSourceColumn column in query.Columns)
            {
                object value = metadata.GetValue(attr, column.QualifiedName);

                //check null
                if (value == null || value == DBNull.Value)
                {
                    continue;
                }

                //check datatype
                var columnDataType = column.GetDataType();
                if (value is string)
                {
                    if (value.ToString() == string.Empty && columnDataType != typeof(string))
                    {
                        continue;
                    }
                }

                var currentObject = queryObject;
                if (string.Compare(column.TableName, query.Name, true) != 0)
                {
                    currentObject = queryObject.GetDynamicValue(column.TableName);
                }

                currentObject.SetDynamicValue(column.Name, value);
            }
        }
    }
}
