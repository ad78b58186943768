/*
 * Checks the connection string of SpatialLiteDataBase and its quoting of search values. The
 * quoting test builds a catalog DataSet with the two tables that MapKeyValues reads: the tile
 * master, and the field structure for each tile id, where both tiles declare NOMBRE as
 * System.String.
 */
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Bratetia.Data.Server.SpatialLite;
using Xunit;

namespace Tests.BratetiaData
{
    public class SpatialLiteDataBaseTests
    {
        [Fact]
        public void ADatabaseWithoutPasswordOpensWithTheGeneratedConnectionString()
        {
            SpatialLiteDataBase db = new SpatialLiteDataBase { Path = Path.Combine(Path.GetTempPath(), "SpatialLiteDataBaseTests.sqlite") };

            // No password is set, and the generated string must still open. SQLite creates the
            // file in the temp folder if it is missing.
            using (SQLiteConnection connection = new SQLiteConnection(db.GetConnectionString))
            {
                connection.Open();
                Assert.Equal(ConnectionState.Open, connection.State);
            }
        }

        [Fact]
        public void SearchValuesQuotedForOneLayerKeepTheirQuotesForTheNext()
        {
            DataSet catalog = new DataSet();
            catalog.Tables.Add("DD82_Maestro_Teselas").Columns.Add("DD82_ID_Teselas", typeof(long));
            catalog.Tables[0].Rows.Add(60057L);
            catalog.Tables[0].Rows.Add(60058L);
            DataTable fields = catalog.Tables.Add("DD81_Estructura_Catalogos");
            foreach (string column in new[] { "DD82_ID_Teselas", "DD81_Campo_Orden", "DD81_Campo_Tipo", "DD81_Campo_Nombre", "DD81_Campo_Descripcion", "DD81_Campo_Longitud", "DD81_Campo_Nulo", "DD81_Campo_Predeterminado" })
                fields.Columns.Add(column);
            fields.Rows.Add("60057", "1", "System.String", "NOMBRE", "", "40", "true", "");
            fields.Rows.Add("60058", "1", "System.String", "NOMBRE", "", "40", "true", "");
            SpatialLiteDataBase db = new SpatialLiteDataBase();
            db.SetCatalog(catalog);
            // MapKeyValues is private and rewrites the values array in place, choosing how to
            // quote each value from the field type in the catalog.
            MethodInfo mapKeyValues = typeof(SpatialLiteDataBase).GetMethod("MapKeyValues", BindingFlags.NonPublic | BindingFlags.Instance);
            string[] keys = { "NOMBRE" };
            string[] values = { "O'Brien" };

            // The same array passes through two layers. The first call turns O'Brien into
            // 'O''Brien' by doubling the apostrophe and adding outer quotes. The second call must
            // see the value as already quoted and leave it as it is.
            mapKeyValues.Invoke(db, new object[] { keys, values, 60057L });
            mapKeyValues.Invoke(db, new object[] { keys, values, 60058L });

            Assert.Equal("'O''Brien'", values[0]);
        }
    }
}
