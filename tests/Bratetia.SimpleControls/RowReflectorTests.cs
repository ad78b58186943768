/*
 * Checks that `RowReflector` shows a DataRow's columns through TypeDescriptor as properties. The
 * properties come in column order and carry the column type, and reading or writing them goes to
 * the row's cells.
 */
using System.ComponentModel;
using System.Data;
using Bratetia.SimpleControls;
using Xunit;

namespace Tests.SimpleControlsTests
{
    public class RowReflectorTests
    {
        [Fact]
        public void RowColumnsAreReadAndWrittenAsProperties()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Nombre", typeof(string));
            table.Columns.Add("Superficie", typeof(double));
            DataRow row = table.Rows.Add("Parcela 7", 1.25);

            RowReflector bag = new RowReflector(row);
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(bag);

            Assert.Equal(new[] { "Nombre", "Superficie" }, new[] { props[0].Name, props[1].Name });
            Assert.Equal(typeof(double), props["Superficie"].PropertyType);
            Assert.Equal("Parcela 7", props["Nombre"].GetValue(bag));
            // The write lands in the row itself, as the next assertion reads it from the row.
            props["Superficie"].SetValue(bag, 2.5);
            Assert.Equal(2.5, row["Superficie"]);
        }
    }
}
