/*
 * Exercises the in-memory index that GenericDataProvider.DataFileInfo keeps over a file's DataSet,
 * and the delete path of ShapeServer. Tables are named by their layer number ("7"). Lookups by box
 * or by oid take that layer number and a schema table. ReIndex runs after DatosFichero is set and
 * before any lookup.
 */
using System.Data;
using System.Reflection;
using Bratetia.Data;
using Bratetia.DataServer.Shape;
using Xunit;

namespace Tests.BratetiaData
{
    public class GenericDataProviderTests
    {
        [Fact]
        public void ATableOfPointsIsFoundByBoxAfterReindex()
        {
            DataTable dt = new DataSet().Tables.Add("7");
            dt.Columns.Add("DN_PK", typeof(long));
            dt.Columns.Add("DNX", typeof(double));
            dt.Columns.Add("DNY", typeof(double));
            dt.Rows.Add(1L, 440000.0, 4470000.0);
            GenericDataProvider.DataFileInfo dfi = new GenericDataProvider.DataFileInfo("puntos.dat");
            dfi.DatosFichero = dt.DataSet;

            dfi.ReIndex();

            // The box is an int array of xmin, ymin, xmax, ymax, reaching 10 units around the
            // point (440000, 4470000) that is held in the DNX and DNY columns.
            Assert.Equal(1, dfi.GetDataRowsByBox(7, new[] { 439990, 4469990, 440010, 4470010 }, dt).Rows.Count);
        }

        [Fact]
        public void ADeletedRowGoesToTheFileThatHoldsIt()
        {
            string file = "borrados.shp";
            DataTable dt = new DataSet().Tables.Add("7");
            dt.Columns.Add("DN_OID", typeof(long));
            // The oid comes from dnOidManager for this file name, and the row holds nothing else,
            // so GetFilesChanged must recover the file from the oid alone.
            dt.Rows.Add(GenericDataProvider.dnOidManager.GetNext(file, 1));
            // AcceptChanges before Delete leaves the row marked Deleted instead of removing it,
            // and GetChangesForFile must carry that state over.
            dt.AcceptChanges();
            dt.Rows[0].Delete();
            ShapeServer server = new ShapeServer();

            Assert.Equal(new[] { file }, server.GetFilesChanged(dt.DataSet));
            // GetChangesForFile is non-public, so it is found by reflection on GenericDataProvider
            // and invoked on the ShapeServer instance.
            MethodInfo changesForFile = typeof(GenericDataProvider).GetMethod("GetChangesForFile", BindingFlags.NonPublic | BindingFlags.Instance);
            DataSet dsFile = (DataSet)changesForFile.Invoke(server, new object[] { file, dt.DataSet });
            Assert.Equal(DataRowState.Deleted, dsFile.Tables["7"].Rows[0].RowState);
        }

        [Fact]
        public void ABoxQueryLeavesThePermissionColumnForLaterLookups()
        {
            DataTable dt = new DataSet().Tables.Add("7");
            dt.Columns.Add("DN_PK", typeof(long));
            dt.Columns.Add("DNX", typeof(double));
            dt.Columns.Add("DNY", typeof(double));
            dt.Columns.Add("DERPERM", typeof(int));
            dt.Rows.Add(1L, 440000.0, 4470000.0, 63);
            DataTable schema = dt.Clone();
            GenericDataProvider.DataFileInfo dfi = new GenericDataProvider.DataFileInfo("permisos.dat");
            dfi.DatosFichero = dt.DataSet;
            dfi.ReIndex();

            // The box query runs first with a schema that includes DERPERM. The oid lookup
            // afterwards must still return the value 63, so the box query must leave that column
            // in place.
            dfi.GetDataRowsByBox(7, new[] { 439990, 4469990, 440010, 4470010 }, schema);

            Assert.Equal(63, dfi.GetDataRowsByOids(7, new[] { 1L }, schema).Rows[0]["DERPERM"]);
        }

        [Fact]
        public void AnOidLookupForALayerNotInTheFileGivesAnEmptyTable()
        {
            DataTable dt = new DataSet().Tables.Add("7");
            dt.Columns.Add("DN_PK", typeof(long));
            dt.Rows.Add(1L);
            GenericDataProvider.DataFileInfo dfi = new GenericDataProvider.DataFileInfo("otra.dat");
            dfi.DatosFichero = dt.DataSet;
            dfi.ReIndex();

            // The DataSet has no table for layer 8, so the oid lookup must return an empty table.
            Assert.Empty(dfi.GetDataRowsByOids(8, new[] { 1L }, dt).Rows);
        }
    }
}
