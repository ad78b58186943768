/*
 * Tests ShapeFileIO against real files in a temporary folder for each test. Two tests write from
 * LayerMetadata and read back from the path. They check that columns the .dbf can't hold (a byte
 * array, or a type name that resolves to no type) are dropped without shifting the remaining
 * values. A third test writes a file with fixed field widths through NetTopologySuite, then reads,
 * extends and rewrites it with ShapeFileIO. The last test checks that code page 1252 text in a
 * .dbf that declares no code page survives a read and rewrite unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using Xunit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Vector.Sources.Shape;

namespace Tests.VectorSources
{
    public class ShapeFileIOTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "shpio-" + Guid.NewGuid().ToString("N"));

        public ShapeFileIOTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void BinaryColumnIsLeftOutAndTheOtherValuesStayInTheirColumns()
        {
            var metadata = new LayerMetadata { InternalName = "POZOS", EntityType = GeometryType.Point };
            metadata.AddAtributeInfo(new AttributeInfo { Name = "NOMBRE", TypeFullName = "System.String" });
            // FOTO sits between two storable columns, so dropping it tests that PROF moves from
            // the third position to the second.
            metadata.AddAtributeInfo(new AttributeInfo { Name = "FOTO", TypeFullName = "System.Byte[]" });
            metadata.AddAtributeInfo(new AttributeInfo { Name = "PROF", TypeFullName = "System.Double" });
            // The second entity has null for the dropped column and DBNull for a kept one, so
            // missing values appear on both sides of the dropped column.
            var entities = new IGeometryEntity[]
            {
                new GeometryEntity(new DoublePoint(25830, 1, 2)) { Attributes = new object[] { "P1", new byte[] { 1 }, 12.5 } },
                new GeometryEntity(new DoublePoint(25830, 3, 4)) { Attributes = new object[] { "P2", null, DBNull.Value } },
            };
            string shp = Path.Combine(dir, "pozos.shp");
            new ShapeFileIO(metadata, 25830, new DefaultNotificationComponent()).WriteFile(shp, entities, false);

            var read = new ShapeFileIO(shp, new DefaultNotificationComponent());
            // The metadata read back from the file no longer includes FOTO.
            Assert.Equal(new[] { "NOMBRE", "PROF" }, read.Metadata.AttributeInfos.Select(a => a.Name));
            var rows = read.ReadFile();
            // The byte array is gone along with its column, so 12.5 is now the second value.
            Assert.Equal(new object[] { "P1", 12.5 }, rows[0].Attributes);
            // DBNull written to PROF is read back as DBNull, not as zero.
            Assert.Equal(new object[] { "P2", DBNull.Value }, rows[1].Attributes);
            // An X of 3 shows the second row's geometry stayed paired with its own attributes.
            Assert.Equal(3, ((DoublePoint)rows[1].Shape).X);
        }

        [Fact]
        public void AnUntypedColumnIsLeftOutAndTheOtherValuesStayInTheirColumns()
        {
            var metadata = new LayerMetadata { InternalName = "POZOS", EntityType = GeometryType.Point };
            // A type name that names no type leaves the attribute without Type.
            metadata.AddAtributeInfo(new AttributeInfo { Name = "NOTA", TypeFullName = "Desconocido" });
            metadata.AddAtributeInfo(new AttributeInfo { Name = "NOMBRE", TypeFullName = "System.String" });
            metadata.AddAtributeInfo(new AttributeInfo { Name = "FOTO", TypeFullName = "System.Byte[]" });
            metadata.AddAtributeInfo(new AttributeInfo { Name = "PROF", TypeFullName = "System.Double" });
            var entities = new IGeometryEntity[]
            {
                new GeometryEntity(new DoublePoint(25830, 1, 2)) { Attributes = new object[] { "x", "P1", new byte[] { 1 }, 12.5 } },
            };
            string shp = Path.Combine(dir, "pozos.shp");
            new ShapeFileIO(metadata, 25830, new DefaultNotificationComponent()).WriteFile(shp, entities, false);

            var read = new ShapeFileIO(shp, new DefaultNotificationComponent());
            // Both NOTA, which has no type, and FOTO, which is binary, are dropped.
            Assert.Equal(new[] { "NOMBRE", "PROF" }, read.Metadata.AttributeInfos.Select(a => a.Name));
            Assert.Equal(new object[] { "P1", 12.5 }, read.ReadFile()[0].Attributes);
        }

        [Fact]
        public void SavedFileKeepsTheFieldSizesAndAnEmptyIdStaysEmpty()
        {
            string shp = Path.Combine(dir, "pozos.shp");
            // The widths are ID at 10 digits, NOMBRE at 20 characters, and PROF at 12 digits with
            // 3 decimals. The rewrite must keep all three.
            var fields = new DbfField[] { new DbfNumericInt32Field("ID", 10), new DbfCharacterField("NOMBRE", 20), new DbfNumericDoubleField("PROF", 12, 3) };
            using (var writer = Shapefile.OpenWrite(shp, new ShapefileWriterOptions(ShapeType.Point, fields)))
            {
                writer.Geometry = new NetTopologySuite.Geometries.Point(1, 2);
                writer.Fields[0].Value = 7;
                writer.Fields[1].Value = "P1";
                writer.Fields[2].Value = 12.5;
                writer.Write();
            }

            var layer = new ShapeFileIO(shp, new DefaultNotificationComponent());
            var rows = layer.ReadFile();
            // The added row has DBNull in ID and PROF, to check that an empty number is written as
            // empty and not as 0.
            rows.Add(new GeometryEntity(new DoublePoint(25830, 3, 4)) { Attributes = new object[] { DBNull.Value, "P2", DBNull.Value } });
            // The file is rewritten at the same path it was read from.
            layer.WriteFile(shp, rows, false);

            using (var dbf = new DbfReader(Path.ChangeExtension(shp, ".dbf")))
            {
                // Each field is shown as its type letter, length and scale. For example, N12.3
                // means numeric, 12 wide, 3 decimals.
                Assert.Equal(new[] { "N10.0", "C20.0", "N12.3" }, dbf.Fields.Select(f => (char)f.FieldType + "" + f.Length + "." + f.NumericScale));
            }
            var read = new ShapeFileIO(shp, new DefaultNotificationComponent()).ReadFile();
            // The first row keeps its values, and ID 7 comes back as an int.
            Assert.Equal(new object[] { 7, "P1", 12.5 }, read[0].Attributes);
            Assert.Equal(new object[] { DBNull.Value, "P2", DBNull.Value }, read[1].Attributes);
        }

        [Fact]
        public void TextInTheWindowsCodePageIsReadAndSavedBackByteForByte()
        {
            string shp = Path.Combine(dir, "parajes.shp");
            string dbf = Path.ChangeExtension(shp, ".dbf");
            // Code page 1252 is used to encode the record bytes for both names.
            var options = new ShapefileWriterOptions(ShapeType.Point, new DbfCharacterField("NOMBRE", 20)) { Encoding = Encoding.GetEncoding(1252) };
            using (var writer = Shapefile.OpenWrite(shp, options))
            {
                foreach (string name in new[] { "Viña", "Peñón" })
                {
                    writer.Geometry = new NetTopologySuite.Geometries.Point(1, 2);
                    writer.Fields[0].Value = name;
                    writer.Write();
                }
            }
            // A .dbf that names no code page: no .cpg, no language driver in its header.
            File.Delete(Path.ChangeExtension(shp, ".cpg"));
            // The header is changed in this buffer, and the same buffer is the reference for the
            // record bytes compared after the rewrite.
            byte[] written = File.ReadAllBytes(dbf);
            written[29] = 0;
            File.WriteAllBytes(dbf, written);

            var layer = new ShapeFileIO(shp, new DefaultNotificationComponent());
            var rows = layer.ReadFile();
            // Both names contain letters outside ASCII, which is where the choice of code page
            // shows.
            Assert.Equal(new[] { "Viña", "Peñón" }, rows.Select(r => r.Attributes[0]));
            // The 65 bytes skipped in the comparison are the 32-byte file header, one 32-byte
            // field descriptor and the one-byte terminator.
            layer.WriteFile(shp, rows, false);

            // The records after the 65-byte header (one field) are as they were.
            Assert.Equal(written.Skip(65), File.ReadAllBytes(dbf).Skip(65));
        }
    }
}
