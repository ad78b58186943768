using System.Data;
using Bratetia.Data.Server.AccesoCache;
using Xunit;

namespace Tests.BratetiaData
{
    public class CustomDataRecordTests
    {
        private static CustomDataRecord NewRecord()
        {
            DataTable structure = new DataTable();
            structure.Columns.Add("DNGEO", typeof(byte[]));
            structure.Columns.Add("NAME", typeof(string));
            return new CustomDataRecord(new object[] { new byte[] { 1, 2, 3, 4, 5 }, "Calle Mayor" }, structure);
        }

        [Fact]
        public void GetBytesWithNoBufferGivesTheFieldLength()
        {
            Assert.Equal(5, NewRecord().GetBytes(0, 0, null, 0, 0));
        }

        [Fact]
        public void GetCharsWithNoBufferGivesTheTextLength()
        {
            Assert.Equal(11, NewRecord().GetChars(1, 0, null, 0, 0));
        }
    }
}
