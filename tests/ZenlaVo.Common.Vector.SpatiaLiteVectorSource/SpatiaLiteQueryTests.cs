/*
 * Each test starts from a SpatiaLite file built in the constructor. The file has a hand-made
 * geometry_columns row for one parcel layer, one parcel, and a holders table with two validity
 * ranges for that parcel. The tests open a SpatialiteProvider on it, register a free SQL query
 * with AddQuery, and read rows through GetGeometries for a given date. Dispose deletes the file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Spatialite;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Spatialite;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.VectorSpatiaLiteSource
{
    public class SpatiaLiteQueryTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "splq-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public SpatiaLiteQueryTests()
        {
            // A parcel layer without dates, and a table of its holders, each valid from one date
            // to another (an empty end date means still valid).
            var db = new SpatialiteDatabase(file);
            using (ISqlConnection con = db.OpenConnection())
            {
                // geometry_columns is created by hand, and its row is what tells the provider that
                // parcela has a POLYGON column named geometry in SRID 25830.
                con.Execute("CREATE TABLE geometry_columns (f_table_name TEXT, f_geometry_column TEXT, type TEXT, coord_dimension INTEGER, srid INTEGER, spatial_index_enabled INTEGER)");
                con.Execute("INSERT INTO geometry_columns VALUES ('parcela', 'geometry', 'POLYGON', 2, 25830, 0)");
                con.Execute("CREATE TABLE parcela (id INTEGER PRIMARY KEY, geometry BLOB)");
                // The ring has four points, and the last repeats the first, so the parcel is a
                // triangle.
                con.Execute("INSERT INTO parcela (id, geometry) VALUES (1, GeomFromText('POLYGON((500000 4400000, 500500 4400000, 500500 4400500, 500000 4400000))', 25830))");
                con.Execute("CREATE TABLE titular (parcela_id INTEGER, nombre TEXT, dn_initialdate DATETIME, dn_enddate DATETIME)");
                // Luis's range is closed, and Ana's NULL end date leaves her range open, so the
                // join yields two rows for parcel 1.
                con.Execute("INSERT INTO titular VALUES (1, 'Luis', '1990-01-01 00:00:00', '2000-01-01 00:00:00')");
                con.Execute("INSERT INTO titular VALUES (1, 'Ana', '2000-01-01 00:00:00', NULL)");
            }
            // The connection is disposed before the database is closed, so the provider opens the
            // file fresh.
            db.Close();
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void QueryWithDatesFromAJoinedTableReadsTheRowsOfTheDate(bool withDateService)
        {
            // The theory runs once with a date service and once with null in its place.
            var provider = new SpatialiteProvider(null, new GeoTrfFactory(), new DefaultPreferencesManager(), new WindsorDependencyResolver(),
                                                  new DefaultNotificationComponent(), withDateService ? new DefaultDateTimeService() : null);
            provider.Url = new Uri(file);
            Assert.True(provider.Open());
            // The query exposes the holder table's dn_initialdate and dn_enddate columns through
            // the join, and these are the columns the date filter has to use.
            provider.AddQuery("titulares", "SELECT titular.nombre, titular.dn_initialdate, titular.dn_enddate, AsBinary(parcela.geometry) AS geom FROM parcela JOIN titular ON titular.parcela_id = parcela.id WHERE parcela.id = 1");

            // The requested date is after Luis's end date and inside Ana's open range.
            var rows = provider.GetGeometries("titulares", new object[0], new DateTime(2010, 6, 1));

            // Only Ana's row remains, with or without the date service.
            Assert.Equal(new object[] { "Ana" }, rows.Select(r => r.Attributes[0]));
        }

        [Fact]
        public void QueryWithATableAliasReadsItsRows()
        {
            var provider = new SpatialiteProvider(null, new GeoTrfFactory(), new DefaultPreferencesManager(), new WindsorDependencyResolver(),
                                                  new DefaultNotificationComponent(), new DefaultDateTimeService());
            provider.Url = new Uri(file);
            Assert.True(provider.Open());
            // The table is referred to only by its alias p.
            provider.AddQuery("parcelas", "SELECT p.id, AsBinary(p.geometry) AS geom FROM parcela p");

            var rows = provider.GetGeometries("parcelas", new object[0], new DateTime(2010, 6, 1));

            // The SQLite integer id comes back as a long, hence 1L.
            Assert.Equal(new object[] { 1L }, rows.Select(r => r.Attributes[0]));
            Assert.NotNull(rows[0].Shape);
        }
    }
}
