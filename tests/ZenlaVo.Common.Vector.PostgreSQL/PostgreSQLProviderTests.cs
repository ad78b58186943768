/*
 * Runs the PostgreSQL vector provider against a real PostGIS database. Each test gets its own
 * table with a random name, filled in the constructor with three triangular parcels in SRID 25830
 * and dropped in Dispose, because xUnit builds a new instance of the class for every test.
 * OpenProvider builds the provider from the connection string and opens it. The tests then read
 * layers, metadata and geometries, write through the IVectorSource Delete and Insert, and edit
 * through an UndoRedoManager whose steps the provider joins before Save writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Postgre;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Cryptography;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Vector.PostgreSQL;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.VectorPostgreSQL
{
    /// <summary>
    /// Needs the PostgreSQL server of this machine, a role and a database "zenlavo" (password
    /// "zenlavo") with PostGIS; .ci/run starts the server and makes them.
    /// </summary>
    public class PostgreSQLProviderTests : IDisposable
    {
        // A connection string as a project stores it: the password is kept encrypted.
        private static readonly string ConnectionString =
            "Host=localhost;Port=5432;Database=zenlavo;User Id=zenlavo;Password=" + Passwords.Encrypt("zenlavo");

        /// <summary>
        /// The suffix is the first eight hex digits of a new GUID, so the name stays a valid
        /// unquoted identifier and differs for each test.
        /// </summary>
        private readonly string table = "recinto_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly PostgreSQLDatabase database = new PostgreSQLDatabase { ConnectionString = ConnectionString };

        public PostgreSQLProviderTests()
        {
            using (ISqlConnection con = database.OpenConnection())
            {
                // serial gives the rows IDs 1, 2 and 3 in insert order, which the read test
                // expects.
                con.Execute("CREATE TABLE " + table + " (id serial PRIMARY KEY, nombre varchar(20), geom geometry(Polygon, 25830))");
                for (int i = 1; i <= 3; i++)
                {
                    double x = 500000 + 1000 * i;
                    // The ring runs (x, 4400000), (x+500, 4400000), (x+500, 4400500) and back, a
                    // triangle whose box is x to x+500 by 4400000 to 4400500. For i = 2 the box
                    // spans 502000 to 502500.
                    string wkt = string.Format("POLYGON(({0} 4400000, {1} 4400000, {1} 4400500, {0} 4400000))", x, x + 500);
                    con.Execute("INSERT INTO " + table + " (nombre, geom) VALUES (@nombre, ST_GeomFromText(@wkt, 25830))", new { nombre = "P" + i, wkt });
                }
            }
        }

        public void Dispose()
        {
            using (ISqlConnection con = database.OpenConnection())
                con.Execute("DROP TABLE " + table);
        }

        private PostgreSQLProvider OpenProvider()
        {
            // The connection string reaches the provider only through the settings given to
            // LoadSettings, and Open must succeed before any layer is read.
            var provider = new PostgreSQLProvider(null, new GeoTrfFactory(), new DefaultPreferencesManager(), new WindsorDependencyResolver(),
                                                  new DefaultNotificationComponent(), new DefaultDateTimeService());
            var properties = new VectorProviderProperties { Settings = new PostgreSQLProviderSettings { Settings = { ConnectionString = ConnectionString } } };
            provider.LoadSettings(null, properties);
            Assert.True(provider.Open());
            return provider;
        }

        [Fact]
        public void LayerOfPostGisTableIsReadWithItsGeometriesAndAttributes()
        {
            var provider = OpenProvider();

            // The new table shows up as a layer under its own name.
            Assert.Contains(table, ((IProvider)provider).Layers);
            LayerMetadata metadata = ((IVectorProvider)provider).GetMetadata(table);
            Assert.Equal(GeometryType.Polygon, metadata.EntityType);
            Assert.Equal(25830, metadata.SRID);

            var all = provider.GetAllGeometries(table, null).OrderBy(g => g.ID).ToList();
            Assert.Equal(new long[] { 1, 2, 3 }, all.Select(g => g.ID));
            Assert.Equal("P2", metadata.GetValue(all[1].Attributes, "nombre"));
            Assert.Equal(new DoubleBox(502000, 4400000, 502500, 4400500), all[1].Shape.Box);

            // Only the parcel whose box meets the window comes back.
            var found = provider.GetGeometries(table, 25830, new DoubleBox(502100, 4400100, 502200, 4400200), null);
            // The window 502100–502200 by 4400100–4400200 lies inside parcel 2's box and clear of
            // parcels 1 (501000–501500) and 3 (503000–503500).
            Assert.Equal(2, found.Single().ID);
        }

        [Fact]
        public void DeleteByAListOfValuesAndInsertWriteTheTable()
        {
            var provider = OpenProvider();
            IVectorSource source = provider;
            var metadata = ((IVectorProvider)provider).GetMetadata(table);

            // An array value deletes every row whose nombre is any of its items, here P1 and P3,
            // leaving only P2.
            source.Delete(table, new Dictionary<string, object> { { "nombre", new[] { "P1", "P3" } } });
            // The metadata from GetMetadata lays out the entity's attributes, so SetValue can put
            // P4 under nombre.
            var entity = new GeometryEntity(new DoublePolygon(25830, new DoubleBox(600000, 4500000, 600100, 4500100)), metadata);
            metadata.SetValue(entity, "nombre", "P4");
            source.Insert(table, new[] { entity });

            var names = provider.GetAllGeometries(table, null).Select(g => metadata.GetValue(g.Attributes, "nombre")).OrderBy(n => n);
            // Names are sorted so the check does not depend on row order.
            Assert.Equal(new object[] { "P2", "P4" }, names);
        }

        [Fact]
        public void NewFeatureWithAnEmptyAttributeIsSavedOnceAsNull()
        {
            var provider = OpenProvider();
            IEditableVectorProvider editable = provider;
            var metadata = ((IVectorProvider)provider).GetMetadata(table);
            var undoRedo = new UndoRedoManager();
            undoRedo.Register(provider);
            using (undoRedo.NewEditStep("alta"))
                editable.CreateGeometry(table, new GeometryEntity(new DoublePolygon(25830, new DoubleBox(600000, 4500000, 600100, 4500100)), metadata));

            // Saved from the legend, then again by Guardar cambios: the feature is written once.
            Assert.True(editable.Save(table));
            // The first Save clears the layer's modified flag. The second Save still returns true,
            // and the counts below show it did not insert the feature again.
            Assert.False(editable.LayerModified(table));
            Assert.True(editable.Save(table));

            using (ISqlConnection con = database.OpenConnection())
                Assert.Equal(new long[] { 1 }, con.Query<long>("SELECT count(*) FROM " + table + " WHERE id > 3 AND nombre IS NULL"));
            // Three parcels plus the one new feature.
            Assert.Equal(4, provider.GetAllGeometries(table, null).Count);
        }

        [Fact]
        public void EditedFeatureAskedInAnotherSridComesBackInThatSrid()
        {
            var provider = OpenProvider();
            IEditableVectorProvider editable = provider;
            var undoRedo = new UndoRedoManager();
            undoRedo.Register(provider);
            // Parcel 2 is fetched in the table's own SRID so the new shape can be given in the
            // same units.
            var entity = provider.GetGeometry(table, 2, 25830, null);
            entity.Shape = new DoublePolygon(25830, new DoubleBox(600000, 4500000, 600100, 4500100));
            using (undoRedo.NewEditStep("mover"))
                Assert.True(editable.UpdateGeometry(table, entity));

            // The pending edit is given in longitude and latitude, as the database rows are.
            var edited = provider.GetGeometry(table, 2, SridInfo.WGS84, null);
            // Easting 600000 and northing 4500000 in SRID 25830 fall near 1.8° W and 40.6° N,
            // inside the ranges asserted below.
            Assert.Equal(SridInfo.WGS84, edited.Shape.SRID);
            Assert.InRange(edited.Shape.Box.XMin, -2, -1);
            Assert.InRange(edited.Shape.Box.YMin, 40, 41);
        }
    }
}
