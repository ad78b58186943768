using System.Data;
using Bratetia.Data;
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

            Assert.Equal(1, dfi.GetDataRowsByBox(7, new[] { 439990, 4469990, 440010, 4470010 }, dt).Rows.Count);
        }
    }
}
