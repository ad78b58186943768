using System.Data;
using System.Data.SQLite;
using System.IO;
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

            using (SQLiteConnection connection = new SQLiteConnection(db.GetConnectionString))
            {
                connection.Open();
                Assert.Equal(ConnectionState.Open, connection.State);
            }
        }
    }
}
