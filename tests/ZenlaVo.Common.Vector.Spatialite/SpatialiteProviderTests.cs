/*
 * Runs the SpatiaLite vector provider on a temporary file. The constructor fills the file with a
 * hand-made geometry_columns registry and a three-parcel table, and Dispose deletes it. xUnit
 * builds a new instance, and so a new file, for each test. OpenProvider points a provider at the
 * file by URI and opens it. The tests read layers, metadata and boxes, delete by a list of values
 * and insert, save a created feature twice, and read a pending edit back in WGS84.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Spatialite;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Sources;
using ZenlaVo.Common.Vector.Spatialite;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.VectorSpatialite
{
    public class SpatialiteProviderTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each test's file apart in the shared temp folder.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "spl-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public SpatialiteProviderTests()
        {
            // A SpatiaLite file with the geometry_columns registry the provider reads (type name,
            // srid, spatial index flag) and a polygon layer of three parcels.
            var db = new SpatialiteDatabase(file);
            using (ISqlConnection con = db.OpenConnection())
            {
                con.Execute("CREATE TABLE geometry_columns (f_table_name TEXT, f_geometry_column TEXT, type TEXT, coord_dimension INTEGER, srid INTEGER, spatial_index_enabled INTEGER)");
                // This row registers parcela as a polygon layer in SRID 25830, the type and SRID
                // the read test expects from the metadata, with no spatial index enabled.
                con.Execute("INSERT INTO geometry_columns VALUES ('parcela', 'geometry', 'POLYGON', 2, 25830, 0)");
                con.Execute("CREATE TABLE parcela (id INTEGER PRIMARY KEY, nombre TEXT, geometry BLOB)");
                for (int i = 1; i <= 3; i++)
                {
                    double x = 500000 + 1000 * i;
                    // For i = 2 the triangle's ring spans x 502000 to 502500 and y 4400000 to
                    // 4400500, the box asserted in the read test.
                    string wkt = string.Format("POLYGON(({0} 4400000, {1} 4400000, {1} 4400500, {0} 4400000))", x, x + 500);
                    // IDs are given explicitly so rows 1 to 3 hold P1 to P3.
                    con.Execute("INSERT INTO parcela (id, nombre, geometry) VALUES (@id, @nombre, GeomFromText(@wkt, 25830))", new { id = i, nombre = "P" + i, wkt });
                }
            }
            // The setup database is closed before any provider opens the file.
            db.Close();
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        private SpatialiteProvider OpenProvider()
        {
            var provider = new SpatialiteProvider(null, new GeoTrfFactory(), new DefaultPreferencesManager(), new WindsorDependencyResolver(),
                                                  new DefaultNotificationComponent(), new DefaultDateTimeService());
            // The absolute temp path becomes a file URI, which is how the provider is told where
            // the data is.
            provider.Url = new Uri(file);
            Assert.True(provider.Open());
            return provider;
        }

        [Fact]
        public void LayerOfSpatialiteFileIsReadWithItsGeometriesAndAttributes()
        {
            var provider = OpenProvider();

            // Only the registered table is a layer; geometry_columns itself is not listed.
            Assert.Equal(new[] { "parcela" }, provider.Layers);
            LayerMetadata metadata = provider.GetMetadata("parcela");
            Assert.Equal(GeometryType.Polygon, metadata.EntityType);
            Assert.Equal(25830, metadata.SRID);

            var all = provider.GetAllGeometries("parcela", null).OrderBy(g => g.ID).ToList();
            Assert.Equal(new long[] { 1, 2, 3 }, all.Select(g => g.ID));
            Assert.Equal("P2", metadata.GetValue(all[1].Attributes, "nombre"));
            Assert.Equal(new DoubleBox(502000, 4400000, 502500, 4400500), all[1].Shape.Box);

            // Only the parcel whose box meets the window comes back.
            var found = provider.GetGeometries("parcela", 25830, new DoubleBox(502100, 4400100, 502200, 4400200), null);
            // The window lies inside parcel 2's box and outside parcels 1 (501000–501500) and 3
            // (503000–503500).
            Assert.Equal(2, found.Single().ID);
        }

        [Fact]
        public void DeleteByAListOfValuesAndInsertWriteTheTable()
        {
            var provider = OpenProvider();
            IVectorSource source = provider;
            var metadata = provider.GetMetadata("parcela");

            // The array value matches nombre against each item, so P1 and P3 are deleted and P2
            // stays.
            source.Delete("parcela", new Dictionary<string, object> { { "nombre", new[] { "P1", "P3" } } });
            var shape = new DoublePolygon(25830, new DoubleBox(600000, 4500000, 600100, 4500100));
            var entity = new GeometryEntity(shape, metadata);
            metadata.SetValue(entity, "nombre", "P4");
            // The feature is inserted directly through the source, not through an edit step.
            source.Insert("parcela", new[] { entity });

            var names = provider.GetAllGeometries("parcela", null).Select(g => metadata.GetValue(g.Attributes, "nombre")).OrderBy(n => n);
            Assert.Equal(new object[] { "P2", "P4" }, names);
        }

        [Fact]
        public void SavedFeatureIsNotWrittenAgainByALaterSave()
        {
            var provider = OpenProvider();
            IEditableVectorProvider editable = provider;
            var undoRedo = new UndoRedoManager();
            undoRedo.Register(provider);
            using (undoRedo.NewEditStep("alta"))
                editable.CreateGeometry("parcela", new GeometryEntity(new DoublePolygon(25830, new DoubleBox(600000, 4500000, 600100, 4500100)), provider.GetMetadata("parcela")));

            Assert.True(editable.Save("parcela"));
            // Save clears the modified flag. The later Save returns true without writing the
            // feature again, so the table ends with four rows.
            Assert.False(editable.LayerModified("parcela"));
            Assert.True(editable.Save("parcela"));

            Assert.Equal(4, provider.GetAllGeometries("parcela", null).Count);
        }

        [Fact]
        public void EditedFeatureAskedInAnotherSridComesBackInThatSrid()
        {
            var provider = OpenProvider();
            IEditableVectorProvider editable = provider;
            var undoRedo = new UndoRedoManager();
            undoRedo.Register(provider);
            var entity = provider.GetGeometry("parcela", 2, 25830, null);
            entity.Shape = new DoublePolygon(25830, new DoubleBox(600000, 4500000, 600100, 4500100));
            using (undoRedo.NewEditStep("mover"))
                Assert.True(editable.UpdateGeometry("parcela", entity));

            // The pending edit is given in longitude and latitude, as the file's rows are.
            var edited = provider.GetGeometry("parcela", 2, SridInfo.WGS84, null);
            // Easting 600000 and northing 4500000 in SRID 25830 fall near 1.8° W and 40.6° N,
            // inside the asserted ranges.
            Assert.Equal(SridInfo.WGS84, edited.Shape.SRID);
            Assert.InRange(edited.Shape.Box.XMin, -2, -1);
            Assert.InRange(edited.Shape.Box.YMin, 40, 41);
        }
    }
}
