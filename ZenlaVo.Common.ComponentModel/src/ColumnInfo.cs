/*
 * Holds the display settings for one DataRow column: alias, category, format, division factor and
 * a read-only flag. DataRowPropertyGrid keeps these in an untyped list and finds them again with
 * the two static lookups.
 */
using System.ComponentModel;
using System.Collections;

namespace ZenlaVo.Common.ComponentModel
{
    public class ColumnInfo
    {
        private string format = "";
        /// <summary>
        /// Divisor applied when a formatted value is displayed, and multiplier applied when an
        /// edited value is written back; the default of 1 leaves values unchanged.
        /// </summary>
        private double divisionFactor=1;
        /// <summary>
        /// Columns start read-only, so edits to them are discarded until this is set to false.
        /// </summary>
        private bool readOnly=true;

        [ReadOnly(true)]
        public string ColumnName { get; set; }
        public string Category { get; set; }
        public string Alias { get; set; }
        public bool Visible { get; set; }
        public string Format
        {
            get { return format; }
            set { format = value; }
        }

        public double DivisionFactor
        {
            get { return divisionFactor; }
            set { divisionFactor = value; }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }
		public ColumnInfo(string columnName, string alias, string category)
        {
            ColumnName = columnName;
            Alias = alias;
            Category = category;
        }
        /// <summary>
        /// Linear scan that returns the first entry whose Alias matches exactly (case-sensitive),
        /// or null when none does; a non-ColumnInfo element in the list makes the foreach cast
        /// throw.
        /// </summary>
        public static ColumnInfo GetByAlias(string alias, ArrayList columnInfoList)
        {
            foreach (ColumnInfo ci in columnInfoList)
            {
                if (ci.Alias == alias)
                {
                    return ci;
                }
            }
            return null;
        }
        /// <summary>
        /// Same first-match scan, compared on ColumnName.
        /// </summary>
        public static ColumnInfo GetByName(string colName, ArrayList columnInfoList)
        {
            foreach (ColumnInfo ci in columnInfoList)
            {
                if (ci.ColumnName == colName)
                {
                    return ci;
                }
            }
            return null;
        }

    }
}
