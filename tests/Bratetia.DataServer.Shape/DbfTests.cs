/*
 * Round-trips files between the NetTopologySuite.IO.Esri writers and Bratetia's readers and savers
 * (Dbf, ShapeFileReader, ShapeFile, NamesLength8Manager). Each test writes its input to the temp
 * folder and reads it back through the code under test. The save tests pass a DataFileInfo whose
 * TableSchemasItem.Tipo is 1 for the point table and 2 for the line table.
 */
using System.Collections;
using System.Data;
using System.IO;
using Bratetia.Data;
using Bratetia.DataServer.Shape;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using Xunit;
using EsriDbfWriter = NetTopologySuite.IO.Esri.Dbf.DbfWriter;

namespace Tests.BratetiaDataServerShape
{
    public class DbfTests
    {
        [Fact]
        public void AttributesOfAShapeFileAreReadIntoATable()
        {
            string dir = Path.Combine(Path.GetTempPath(), "DbfTests");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Recintos.dbf");
            // Fields are set by position and each Write appends one record, so the field order
            // here becomes the column order of the table.
            using (EsriDbfWriter writer = new EsriDbfWriter(file, new DbfField[] { new DbfCharacterField("Nombre", 20), new DbfNumericInt32Field("CODIGO") }))
                foreach (object[] record in new[] { new object[] { "Norte", 7 }, new object[] { "Sur", 9 } })
                {
                    writer.Fields[0].Value = record[0];
                    writer.Fields[1].Value = record[1];
                    writer.Write();
                }

            DataTable dt = new Dbf(file).getDbfTable();

            // The table name is the file name without its extension, lower-cased, while column
            // names keep their case.
            Assert.Equal("recintos", dt.TableName);
            Assert.Equal(new[] { "Nombre", "CODIGO" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName });
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("Sur", dt.Rows[1]["Nombre"]);
            // The Int32 field CODIGO comes back as the double 9.0, so numeric DBF fields are read
            // as double.
            Assert.Equal(9.0, dt.Rows[1]["CODIGO"]);
        }

        [Fact]
        public void ReadShapeReturnsEveryFieldOfEveryRecord()
        {
            string file = Path.Combine(Path.GetTempPath(), "Leidos.shp");
            using (EsriDbfWriter writer = new EsriDbfWriter(Path.ChangeExtension(file, "dbf"), new DbfField[] { new DbfCharacterField("Nombre", 20), new DbfNumericInt32Field("CODIGO") }))
                foreach (object[] record in new[] { new object[] { "Norte", 7 }, new object[] { "Sur", 9 }, new object[] { "Este", null } })
                {
                    writer.Fields[0].Value = record[0];
                    writer.Fields[1].Value = record[1];
                    writer.Write();
                }

            // Only the .dbf is written. ReadShape gets the .shp path and must take the attributes
            // from the .dbf beside it.
            DataTable dt = new ShapeFileReader().ReadShape(file);

            // Every value comes back as a string, the numeric field too ("7"), unlike the doubles
            // that getDbfTable returns.
            Assert.Equal(new[] { "Norte", "7", "Sur", "9" }, new[] { dt.Rows[0][0], dt.Rows[0][1], dt.Rows[1][0], dt.Rows[1][1] });
            // The null CODIGO of the third record must come back as DBNull rather than an empty
            // string.
            Assert.IsType<System.DBNull>(dt.Rows[2][1]);
            // Opening the .dbf with FileShare.None throws if a handle is still open, so this line
            // checks that ReadShape closed the file.
            new FileStream(Path.ChangeExtension(file, "dbf"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void ALargeNumberLeavesTheNextFieldInPlace()
        {
            string file = Path.Combine(Path.GetTempPath(), "Puntos.shp");
            DataTable dt = new DataSet().Tables.Add("7");
            dt.Columns.Add("DN_X", typeof(double));
            dt.Columns.Add("DN_Y", typeof(double));
            dt.Columns.Add("VALOR", typeof(double));
            dt.Columns.Add("NOMBRE", typeof(string));
            // 123456789012345.0 has 15 digits. The save must write it without shifting the next
            // field, so NOMBRE reads back as "Norte".
            dt.Rows.Add(440000.0, 4470000.0, 123456789012345.0, "Norte");
            GenericDataProvider.DataFileInfo dfi = new GenericDataProvider.DataFileInfo(file);
            dfi.OptionalFileInfo = new GenericDataProvider.TableSchemasItem { Tipo = 1 };

            ShapeFile.SaveShapeFromDinanetDataset(file, dt.DataSet, dfi);

            Assert.Equal("Norte", new Dbf(Path.ChangeExtension(file, "dbf")).getDbfTable().Rows[0]["NOMBRE"]);
        }

        [Fact]
        public void ALineTableWithItsLabelColumnIsSaved()
        {
            string file = Path.Combine(Path.GetTempPath(), "Lineas.shp");
            DataTable dt = new DataSet().Tables.Add("7");
            dt.Columns.Add("DN_GEOM", typeof(byte[]));
            dt.Columns.Add("DN_LBL", typeof(byte[]));
            dt.Columns.Add("NOMBRE", typeof(string));
            // GLine.Pack gives the byte form held in DN_GEOM. DN_LBL is left null, and the save
            // must still succeed and write NOMBRE to the .dbf.
            byte[] line = new Bratetia.Geometry.GLine(new[] { new Bratetia.Geometry.XPoint(440000, 4470000), new Bratetia.Geometry.XPoint(440100, 4470100) }).Pack();
            dt.Rows.Add(line, null, "Norte");
            GenericDataProvider.DataFileInfo dfi = new GenericDataProvider.DataFileInfo(file);
            dfi.OptionalFileInfo = new GenericDataProvider.TableSchemasItem { Tipo = 2 };

            ShapeFile.SaveShapeFromDinanetDataset(file, dt.DataSet, dfi);

            Assert.Equal("Norte", new Dbf(Path.ChangeExtension(file, "dbf")).getDbfTable().Rows[0]["NOMBRE"]);
        }

        [Fact]
        public void NamesCutToTheSamePrefixStayDistinct()
        {
            // CheckNameIntegrity is called with a length of 10. "DESCRIPCION_1" and
            // "DESCRIPCION_2" share the first ten characters "DESCRIPCIO", and the XYZ pair share
            // "DESCRIPCXY", so the count of 4 holds only if every cut name is made unique.
            Hashtable names = new Hashtable();
            foreach (string name in new[] { "DESCRIPCION_1", "DESCRIPCION_2", "DESCRIPCXYZ_1", "DESCRIPCXYZ_2" })
                NamesLength8Manager.CheckNameIntegrity(name, names, 10);
            Assert.Equal(4, names.Count);
        }

        [Fact]
        public void ALineFileWithHeightsEndingInANullShapeIsRead()
        {
            // LeeFichero lower-cases the path to find the .dbf and .shx.
            string file = Path.Combine(Path.GetTempPath(), "lineasz.shp");
            // Two records are written: a PolyLineZM line with Z and M values, then an empty
            // MultiLineString, which is written as a null shape at the end of the file.
            using (ShapefileWriter writer = Shapefile.OpenWrite(file, new ShapefileWriterOptions(ShapeType.PolyLineZM, new DbfCharacterField("Nombre", 10))))
                foreach (Geometry line in new Geometry[] { new LineString(new[] { new CoordinateZM(440000, 4470000, 0, 0), new CoordinateZM(440100, 4470100, 0, 0) }), MultiLineString.Empty })
                {
                    writer.Geometry = line;
                    writer.Write();
                }

            DataTable dt = null;
            // LeeFichero returns 2 for the two records, but the table gets a single row, so the
            // trailing null shape is counted without producing a row.
            Assert.Equal(2, ShapeFile.LeeFichero(file, ref dt, 25830, "7", true, 25830));
            Assert.Single(dt.Rows);
        }
    }
}
