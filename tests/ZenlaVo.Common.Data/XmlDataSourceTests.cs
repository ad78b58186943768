/*
 * Tests the XML data source on a sample file, in a folder made for each test instance and deleted
 * recursively in Dispose. The source lists each element name under the root as a table, with that
 * element's children as columns. When the file can't be written, a save fails, yet the source
 * stays modified and keeps the edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaVo.Common.Data.DataSourceProviders;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.SpatialIndex.Quadtree;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.WindsorDependencyResolver;
using ZenlaVo.Common.Xml;

namespace Tests.CommonData
{
    public class XmlDataSourceTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "xmlds-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Two PARCELA rows and one TITULAR row; the element names become tables and their children
        /// columns.
        /// </summary>
        private const string Data = @"<?xml version=""1.0"" standalone=""yes""?>
<DATOS>
  <PARCELA><REFERENCIA>P1</REFERENCIA><SUPERFICIE>1.5</SUPERFICIE></PARCELA>
  <PARCELA><REFERENCIA>P2</REFERENCIA><SUPERFICIE>0.75</SUPERFICIE></PARCELA>
  <TITULAR><NIF>00000000T</NIF><NOMBRE>Ana</NOMBRE></TITULAR>
</DATOS>";

        public XmlDataSourceTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void XmlDataSourceListsItsTablesAndColumns()
        {
            var source = OpenData();
            // Tables are listed as PARCELA then TITULAR, and a source just opened holds no edits.
            Assert.Equal(new[] { "PARCELA", "TITULAR" }, source.GetTables());
            // The row number column the source adds is not shown.
            Assert.Equal(new[] { "REFERENCIA", "SUPERFICIE" }, source.GetColumns("PARCELA").Select(c => c.Name));
            Assert.False(source.Modified);
        }

        [Fact]
        public void AFailedSaveKeepsTheEditAndTheRowsReadable()
        {
            var source = OpenData();
            var table = new DataSourceTable { Name = "TITULAR" };
            table.AddColumn("NIF");
            table.AddColumn("NOMBRE");
            var columns = new[] { "NIF", "NOMBRE" };
            // An empty criteria dictionary returns every row; Single holds because TITULAR has one
            // row.
            var row = source.GetValues(table, null, null, columns, new Dictionary<string, string>()).Single();
            row["NOMBRE"] = "Eva";
            // The edit is recorded in the source, making it modified, before any save.
            source.UpdateValues(table, row);
            // The file can't be written: a folder stands in its place.
            string xml = Path.Combine(dir, "datos.xml");
            File.Delete(xml);
            // A folder of the same name makes writing the file fail.
            Directory.CreateDirectory(xml);

            Assert.ThrowsAny<Exception>(() => source.SaveChanges());

            // The failed save leaves the source modified and the edited name still readable.
            Assert.True(source.Modified);
            Assert.Equal("Eva", source.GetValues(table, null, null, columns, new Dictionary<string, string>()).Single()["NOMBRE"]);
        }

        // The sample data written to a file of the test folder and opened through the data source.
        private XmlDataSource OpenData()
        {
            string xml = Path.Combine(dir, "datos.xml");
            // Written afresh on every call, so each test starts from the same data.
            File.WriteAllText(xml, Data);
            // The document is built from default components: undo manager, notifications, geo
            // transforms, XML serialization, quadtree index, dependency resolver and preferences.
            var document = new Document(new UndoRedoManager(), null, new DefaultNotificationComponent(), new GeoTrfFactory(), new XmlSerializationFactory(),
                new QuadtreeFactory(), new WindsorDependencyResolver(), new DefaultPreferencesManager());
            // The connection string is the path of the XML file.
            var source = new XmlDataSource { Document = document, ConnectionString = xml };
            Assert.True(source.Open());
            return source;
        }
    }
}
