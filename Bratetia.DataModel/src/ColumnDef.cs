/*
 * Holds the definition of one table column, read once from a catalog column row and exposed
 * through read-only properties together with its owning TableDef.
 */
using System;
using System.Data;

using Bratetia.Data;
using Bratetia.Geometry;
using Bratetia.Pools;

namespace Bratetia.DataModel
{
    /// <summary>
    /// Definición de una columna de una tabla
    /// </summary>
    public class ColumnDef
    {
        internal ColumnDef(TableDef tDef, DataRow drColumn)
        {
            tableDef = tDef;
            columnId = (long)drColumn["dc_pk"];
            columnName = (string)drColumn["dc_columnname"];
            // The id and name casts above throw on a bad row, but failures from here on are
            // caught. Fields are read in order, so a failed cast keeps the default for that field
            // and for every field after it. For example, an invalid dc_allownull leaves AllowNull
            // false and the three value strings empty.
            try
            {
                dataType = (string)drColumn["dc_descNetType"];
                allowNull = (bool)drColumn["dc_allownull"];
                if (drColumn["dc_minvalue"] != DBNull.Value)
                    minValue = (string)drColumn["dc_minvalue"];
                if (drColumn["dc_maxvalue"] != DBNull.Value)
                    maxValue = (string)drColumn["dc_maxvalue"];
                if (drColumn["dc_defaultvalue"] != DBNull.Value)
                    defaultValue = (string)drColumn["dc_defaultvalue"];
            }
            catch { }
        }

        private TableDef tableDef;
        private bool allowNull = false;
        private long columnId = -1;
        private String columnName = "";
        private String dataType = "";
        /// <summary>
        /// Min, max and default values stay empty strings, not null, when the row holds DBNull.
        /// </summary>
        private String minValue = "";
        private String maxValue = "";
        private String defaultValue = "";

        public TableDef TableDef
        {
            get { return tableDef; }
        }
        public long ColumnId
        {
            get { return columnId; }
        }
        public string ColumnName
        {
            get { return columnName; }
        }
        public string DataType
        {
            get { return dataType; }
        }
        public string MinValue
        {
            get { return minValue; }
        }
        public string MaxValue
        {
            get { return maxValue; }
        }
        public string DefaultValue
        {
            get { return defaultValue; }
        }
        public bool AllowNull
        {
            get { return allowNull; }
        }
    }
}
