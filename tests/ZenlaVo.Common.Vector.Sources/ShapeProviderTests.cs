/*
 * Exercises ShapeProvider on shapefiles in a temporary folder for each test. MakeShapefile writes
 * two polygons with a name and a number through NetTopologySuite. The first test opens that file,
 * checks its metadata and rows, moves and renames one polygon in an edit step, saves, and reopens
 * the file to check the result. The second test never opens a file and only checks which paths
 * StoreSettings writes into the provider properties as the Url changes and after LoadSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.Sources;
using ZenlaVo.Common.Vector.Sources.Shape;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.VectorSources
{
    public class ShapeProviderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "shp-" + Guid.NewGuid().ToString("N"));

        public ShapeProviderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static Polygon Square(double x, double y, double side)
        {
            var f = new GeometryFactory();
            // The fifth coordinate repeats the first to close the ring, as NetTopologySuite needs
            // for a polygon shell.
            return f.CreatePolygon(new[] { new Coordinate(x, y), new Coordinate(x, y + side), new Coordinate(x + side, y + side), new Coordinate(x + side, y), new Coordinate(x, y) });
        }

        /// <summary>
        /// Two polygons with a name and a number, written by the NetTopologySuite package, with a
        /// .prj for ETRS89 UTM 30N.
        /// </summary>
        private string MakeShapefile()
        {
            string shp = Path.Combine(dir, "parcelas.shp");
            // NUM gets no explicit width, so the library's default Int32 field size is used.
            var options = new ShapefileWriterOptions(ShapeType.Polygon, new DbfCharacterField("NOMBRE", 20), new DbfNumericInt32Field("NUM"));
            using (var writer = Shapefile.OpenWrite(shp, options))
            {
                writer.Geometry = Square(500000, 4400000, 100);
                writer.Fields[0].Value = "Norte";
                writer.Fields[1].Value = 1;
                writer.Write();
                writer.Geometry = Square(500200, 4400000, 50);
                writer.Fields[0].Value = "Sur";
                writer.Fields[1].Value = 2;
                writer.Write();
            }
            // The .prj is written beside the .shp, and the provider is expected to report SRID
            // 25830 from it.
            PrjFile.WriteSRID(shp, 25830);
            return shp;
        }

        private static ShapeProvider OpenProvider(string shp)
        {
            // Only the notification component, projector factory and resolver are given; the other
            // three arguments are null.
            var provider = new ShapeProvider(null, new DefaultNotificationComponent(), new GeoTrfFactory(), null, new WindsorDependencyResolver(), null);
            provider.Url = new Uri(shp);
            Assert.True(provider.Open());
            return provider;
        }

        [Fact]
        public void ShapefileIsOpenedReadEditedAndSavedBack()
        {
            string shp = MakeShapefile();
            var provider = OpenProvider(shp);
            string layer = provider.Layers.Single();
            LayerMetadata metadata = provider.GetMetadata(layer);
            Assert.Equal(GeometryType.Polygon, metadata.EntityType);
            Assert.Equal(25830, metadata.SRID);
            Assert.Equal(new[] { "NOMBRE", "NUM" }, metadata.AttributeInfos.Select(a => a.Name));

            // Rows are sorted by NUM so the checks don't depend on the order the provider returns
            // them in.
            var entities = provider.GetAllGeometries(layer, null).OrderBy(e => e.Attributes[1]).ToList();
            Assert.Equal(new object[] { "Norte", 1 }, entities[0].Attributes);
            Assert.Equal(new object[] { "Sur", 2 }, entities[1].Attributes);
            DoubleBox box = entities[0].Shape.Box;
            // The first square starts at (500000, 4400000) with a side of 100, so its box ends at
            // (500100, 4400100).
            Assert.Equal(new[] { 500000.0, 4400000, 500100, 4400100 }, new[] { box.XMin, box.YMin, box.XMax, box.YMax });

            // The second polygon is renamed and moved 1000 m east, in one edit step.
            provider.NewEditStep(1);
            var moved = (DoublePolygon)entities[1].Shape;
            // The points are changed in place on the entity's own shape. This moves the box from
            // 500200 to 500250 over to 501200 to 501250, the values checked after reopening.
            foreach (DoublePoint p in moved.SelectMany(ring => ring)) p.X += 1000;
            entities[1].Attributes[0] = "Sur editada";
            // UpdateGeometry receives the same entity object whose shape and name were already
            // changed.
            Assert.True(provider.UpdateGeometry(layer, entities[1]));
            provider.CommitEditStep(new EditStepChanges());
            Assert.True(provider.Save(layer));

            // A new provider reads what Save wrote to disk, not the edited objects in memory.
            var reopened = OpenProvider(shp);
            var saved = reopened.GetAllGeometries(reopened.Layers.Single(), null).OrderBy(e => e.Attributes[1]).ToList();
            Assert.Equal(new object[] { "Norte", 1 }, saved[0].Attributes);
            Assert.Equal(new object[] { "Sur editada", 2 }, saved[1].Attributes);
            Assert.Equal(501200, saved[1].Shape.Box.XMin);
            Assert.Equal(501250, saved[1].Shape.Box.XMax);
        }

        [Fact]
        public void AFileAddedAfterTheFirstSaveIsStoredToo()
        {
            // StoreSettings is called without Open, so it works from Url alone.
            var provider = new ShapeProvider(null, new DefaultNotificationComponent(), new GeoTrfFactory(), null, new WindsorDependencyResolver(), null);
            string project = Path.Combine(dir, "proyecto.dmp");
            var properties = new VectorProviderProperties();
            provider.Url = new Uri(Path.Combine(dir, "a.shp"));
            provider.StoreSettings(project, properties);

            // A Url holds several files separated by ";".
            provider.Url = new Uri(Path.Combine(dir, "a.shp") + ";" + Path.Combine(dir, "b.shp"));
            provider.StoreSettings(project, properties);
            // The stored paths are bare file names; the project file is in the same folder as both
            // shapefiles.
            Assert.Equal(new[] { "a.shp", "b.shp" }, ((ShapeProviderSettings)properties.Settings).Settings.Paths);

            // A stored path with an environment variable keeps that form beside the added file.
            Environment.SetEnvironmentVariable("SHP_TEST_DIR", dir);
            var loaded = new VectorProviderProperties { Settings = new ShapeProviderSettings { Settings = { Paths = new List<string> { "%SHP_TEST_DIR%/a.shp" } } } };
            provider = new ShapeProvider(null, new DefaultNotificationComponent(), new GeoTrfFactory(), null, new WindsorDependencyResolver(), null);
            // LoadSettings sets Url from the stored path, which the next line extends with b.shp.
            provider.LoadSettings(project, loaded);
            provider.Url = new Uri(provider.Url.LocalPath + ";" + Path.Combine(dir, "b.shp"));
            provider.StoreSettings(project, properties);
            // The loaded path keeps its %SHP_TEST_DIR% form instead of being written back
            // expanded, while the added file is stored by name.
            Assert.Equal(new[] { "%SHP_TEST_DIR%/a.shp", "b.shp" }, ((ShapeProviderSettings)properties.Settings).Settings.Paths);
        }
    }
}
