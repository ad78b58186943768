/*
 * Tests the Spatialite data source on a new file per test instance. `OpenHolders` creates a table
 * of two holders through the database class, closes that handle, and opens the file through the
 * data source. Tests then read rows either by a criteria dictionary or by the table's filter
 * alone. Dispose deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaVo.Common.Data.DataSourceProviders;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Spatialite;
using ZenlaVo.Common.DinaMap.Data;

namespace Tests.DataSourceProvidersSpatialite
{
    public class SpatialiteDataSourceTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each test instance its own file in the temp folder.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "splds-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void RowsOfATableAreReadByTheirColumnValues()
        {
            var source = OpenHolders();
            // The file holds only the table made by OpenHolders, so it is the only one listed.
            Assert.Equal(new[] { "titular" }, source.GetTables());

            var table = new DataSourceTable { Name = "titular" };
            table.AddColumn("nombre");
            // Criteria values come as text, whatever the type of the column.
            var rows = source.GetValues(table, null, null, new[] { "nombre" }, new Dictionary<string, string> { { "id", "2" } });
            Assert.Equal("Luis", rows.Single()["nombre"]);
            source.Close();
        }

        [Fact]
        public void TheTableFilterAppliesWhenNoCriteriaAreGiven()
        {
            var source = OpenHolders();
            // The filter "id > 1" leaves only id 2, Luis, when no criteria are passed.
            var table = new DataSourceTable { Name = "titular", WhereCriteria = "id > 1" };
            table.AddColumn("nombre");
            var rows = source.GetValues(table, null, null, new[] { "nombre" }, null);
            Assert.Equal("Luis", rows.Single()["nombre"]);
            source.Close();
        }

        // A file with a table of two holders, opened through the data source.
        private SpatialiteDataSource OpenHolders()
        {
            // The table is created once per file, so OpenHolders can be called only once per test
            // instance; a second CREATE TABLE on the same file would fail.
            var db = new SpatialiteDatabase(file);
            using (ISqlConnection con = db.OpenConnection())
            {
                con.Execute("CREATE TABLE titular (id INTEGER PRIMARY KEY, nombre TEXT)");
                con.Execute("INSERT INTO titular VALUES (1, 'Ana'), (2, 'Luis')");
            }
            // The database handle is closed before the data source opens the same file on its own.
            db.Close();

            var source = new SpatialiteDataSource(file);
            // Open must succeed before any table is read.
            Assert.True(source.Open());
            return source;
        }
    }
}
