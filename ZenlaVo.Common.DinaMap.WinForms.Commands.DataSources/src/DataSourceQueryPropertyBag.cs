/*
 * Presents one geometry entity's values from a data source query as a property bag, with one
 * property for each visible column, keyed by the column's qualified name and grouped by table. The
 * constructor takes the first row the query returns and keeps its values and columns side by side.
 * OnGetValue finds a property's column by name and returns the stored value, scaled and formatted
 * when the column is numeric. When any argument is null or no row comes back, the bag has no
 * properties and both fields stay null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZenlaVo.Common.ComponentModel;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources
{
    public class DataSourceQueryPropertyBag : PropertyBag
    {
        /// <summary>
        /// Indexed in parallel with _columns: the value at index i belongs to column i.
        /// </summary>
        private readonly object[] _values;
        private readonly DataSourceColumnCollection _columns;

        public DataSourceQueryPropertyBag(IDataSourceQuery query, VectorLayer layer, IGeometryEntity geometryEntity)
        {
            if (query == null || layer == null || geometryEntity == null)
                return;
            DataSourceRow[] rows = query.GetValues(layer.Metadata, geometryEntity);
            if (rows.Length == 0)
                return;
            _values = rows[0].ItemArray;
            _columns = rows[0].Table.Columns;

            IEnumerable<PropertySpec> props = _columns.Where(column => column.Visible)
                                                      .Select(column => GetProperty(layer, column));
            this.Properties.AddRange(props.ToArray());
        }

        private static PropertySpec GetProperty(ILayer layer, DataSourceColumn column)
        {
            string category = GetCategory(layer, column);
            return new PropertySpec(column.QualifiedName, Helpers.GetType(column.TypeName))
            {
                DisplayName = column.Caption,
                Category = category
            };
        }

        private static string GetCategory(ILayer layer, DataSourceColumn column)
        {
            string category = column.TableName;
            // A table named like the layer gets a bracketed category, for example table "Parcels"
            // on layer "Parcels" gives "[Parcels]".
            if (category == layer.LayerName)
                category = "[" + category + "]";
            return category;
        }

        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            int index = _columns.FindIndex(column => column.QualifiedName == e.Property.Name);
            DataSourceColumn col = _columns[index];
            e.Value = _values[index];
            if(Helpers.TypeIsNumeric(e.Property.Type))
            {
                // Formatting happens only when a factor other than 0 or 1 is set or a format
                // string exists; for example, factor 0.001 with format "N2" turns 12500 into
                // "12.50" under the current culture.
                if (col.Factor != 1 && col.Factor != 0 || !string.IsNullOrEmpty(col.Format))
                {
                    double number;
                    if(double.TryParse(e.Value.ToString(), out number)) 
                    {
                        // Zero values and values that do not parse are returned unchanged, with no
                        // factor or format applied.
                        if (number != 0)
                        {
                            if (col.Factor != 0)
                                number *= col.Factor;
                            e.Value = number.ToString(col.Format);
                        }
                    }
                }
            }
        }
    }
}
