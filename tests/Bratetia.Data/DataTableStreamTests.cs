using System;
using System.Data;
using Bratetia.Data.DataUtils;
using Xunit;

namespace Tests.BratetiaData
{
    public class DataTableStreamTests
    {
        [Fact]
        public void ReadsBackAColumnWhoseTypeLivesOutsideTheCoreLibrary()
        {
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add("links");
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("url", typeof(Uri));
            dt.Rows.Add("home", new Uri("http://example.org/map"));

            DataSet read = DataTableStream.ReadDataSet(DataTableStream.WriteDataSet(ds));

            DataTable back = read.Tables["links"];
            Assert.Equal(typeof(Uri), back.Columns["url"].DataType);
            Assert.Equal(1, back.Rows.Count);
            Assert.Equal("home", back.Rows[0]["name"]);
            Assert.Equal(new Uri("http://example.org/map"), back.Rows[0]["url"]);
        }
    }
}
