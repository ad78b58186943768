/*
 * Keeps an ordered list of columns plus two case-insensitive maps from name to position: one keyed
 * by bare column name, one by "Table.Column". Add records a new column under the position it is
 * about to take. Remove, RemoveAt and Move rebuild both maps from scratch, because positions after
 * the change shift. The maps stay in step only through this class's own Add, Remove, RemoveAt,
 * Clear and Move. Setting DataTable pushes the owning query onto every column already present.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;


namespace ZenlaVo.Common.DinaMap.Data
{
    [XmlType("Columns")]
    public class DataSourceColumnCollection : List<DataSourceColumn>
    {
        #region MSG

        private static String MSG_ColumnDoesNotExistInTable = "No existe la columna {0} en la tabla {1}";
        #endregion

        static DataSourceColumnCollection()
        {
            Helpers.TranslateMessages<DataSourceColumnCollection>();
        }

        private IDataSourceQuery dataTable;
        /// <summary>
        /// Maps a bare column name to its position. A name that occurs in several tables keeps the
        /// first position added.
        /// </summary>
        private readonly SortedList<String, Int32> colIndex1;
        private readonly SortedList<String, Int32> colIndex2;

        public DataSourceColumnCollection()
        {
            colIndex1 = new SortedList<String, Int32>(StringComparer.CurrentCultureIgnoreCase);
            colIndex2 = new SortedList<String, Int32>(StringComparer.CurrentCultureIgnoreCase);
        }

        [XmlIgnore]
        public IDataSourceQuery DataTable
        {
            get => dataTable;
            set
            {
                dataTable = value;
                foreach (var c in this)
                    c.DataTable = dataTable;
            }
        }

        public new void Add(DataSourceColumn column)
        {
            // Count before base.Add is the index the column will occupy, so the fourth column is
            // recorded as 3.
            AddColumnToIndices(column, Count);
            base.Add(column);
        }

        public DataSourceColumn this[string name] => this[IndexOf(name)];

        public Int32 IndexOf(String name)
        {
            var i = TryIndexOf(name);
            if (i != -1) return i;

            throw
                new Exception(string.Format(MSG_ColumnDoesNotExistInTable, name, dataTable == null ? "" : dataTable.Name));
        }

        /// <summary>
        /// A name containing a dot is looked up in the qualified map and any other name in the
        /// bare-name map; a missing key becomes -1. "AREA" and "PARCELS.AREA" find the same column
        /// when its TableName is PARCELS.
        /// </summary>
        public Int32 TryIndexOf(String name)
        {
            try
            {
                return name.IndexOf('.') == -1
                  ? colIndex1[name]
                  : colIndex2[name];
            }
            catch (KeyNotFoundException)
            {
                return -1;
            }
        }

        public String[] GetNames()
        {
            var names = new String[Count];
            for (var i = 0; i < Count; i++)
                names[i] = this[i].Name;
            return names;
        }

        /// <summary>
        /// With columns A, B, C, Move(0, 2) gives B, C, A, and the rebuild then maps A to 2.
        /// </summary>
        public void Move(Int32 index, Int32 newIndex)
        {
            var col = this[index];
            RemoveAt(index);
            Insert(newIndex, col);
            RebuildIndex();
        }

        public new Boolean Remove(DataSourceColumn column)
        {
            if (!base.Remove(column)) return false;
            RebuildIndex();
            return true;
        }

        private void RebuildIndex()
        {
            colIndex1.Clear();
            colIndex2.Clear();
            for (var i = 0; i < Count; i++)
                AddColumnToIndices(this[i], i);
        }

        public new void RemoveAt(Int32 index)
        {
            base.RemoveAt(index);
            RebuildIndex();
        }

        public new void Clear()
        {
            base.Clear();
            colIndex1.Clear();
            colIndex2.Clear();
        }

        private void AddColumnToIndices(DataSourceColumn column, Int32 value)
        {
            // Existing keys are left alone, so the first column with a given key wins. An empty
            // TableName yields a key such as ".AREA".
            var name = column.Name;
            if (!colIndex1.ContainsKey(name))
                colIndex1[name] = value;
            name = column.TableName + "." + column.Name;
            if (!colIndex2.ContainsKey(name))
                colIndex2[name] = value;
        }
    }
}
