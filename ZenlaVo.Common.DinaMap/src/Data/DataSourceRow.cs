/*
 * Holds one record's values in a plain object array, sized to the table's column count at
 * construction and addressed by position or by column name. Lookup by name goes through the column
 * collection's IndexOf, so an unknown name throws instead of returning null. ItemArray exposes and
 * replaces that same array. Enumeration yields the values in column order.
 */
using System;
using System.Collections;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Data
{
    public class DataSourceRow : IEnumerable
    {
        private object[] values;


        public DataSourceRow(IDataSourceQuery table)
        {
            Table = table;
            values = new object[table.Columns.Count];
        }

        public IDataSourceQuery Table { get; set; }

        public IGeometryEntity Entity { get; set; }

        public Boolean ReadOnly { get; set; }

        public Int64 ID { get; set; }

        public Object this[Int32 colIndex]
        {
            get => values[colIndex];
            set => values[colIndex] = value;
        }

        public Object this[String colName]
        {
            get => values[Table.Columns.IndexOf(colName)];
            set => values[Table.Columns.IndexOf(colName)] = value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }

        public Object[] ItemArray
        {
            get => values;
            set => values = value;
        }
    }
}
