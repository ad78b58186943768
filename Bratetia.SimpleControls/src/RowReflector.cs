/*
 * Exposes the cells of one DataRow as properties of a property bag, with one PropertySpec per
 * column named and typed after it, and reads and writes that go straight to the row.
 */
using System;
using System.Data;

namespace Bratetia.SimpleControls
{
    public class RowReflector:PropertyBag
    {
        private DataRow row;

        public RowReflector(DataRow row)
        {
            this.row = row;
           
            foreach (DataColumn c in this.row.Table.Columns)           
            {
                PropertySpec ps = new PropertySpec(c.ColumnName, c.DataType);
                Properties.Add(ps);
            }
        }

        public DataRow Row
        {
            get { return this.row; }
        }

        protected override void OnGetValue(Bratetia.SimpleControls.PropertyBag.PropertySpecEventArgs e)
        {
            // A DBNull cell leaves e.Value as it was instead of passing DBNull on.
            if (row[e.Property.Name] != DBNull.Value)
                e.Value = row[e.Property.Name];
        }

        protected override void OnSetValue(Bratetia.SimpleControls.PropertyBag.PropertySpecEventArgs e)
        {
            row[e.Property.Name] = e.Value;
        }
    }
}
