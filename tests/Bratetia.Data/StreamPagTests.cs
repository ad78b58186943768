using System.IO;
using Bratetia.Data;
using Xunit;

namespace Tests.BratetiaData
{
    public class StreamPagTests
    {
        private static string NewFile()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        [Fact]
        public void PagedFileKeepsWhatItWroteAfterReopening()
        {
            string path = NewFile();
            StreamPag sp = new StreamPag(path, -1, 0, new IOdisk(64 * 1024, 512, 2));
            ulong pos = sp.reserve(3000, 1);
            sp.writeD(pos, 123456789L);
            sp.writeD(pos + 2000, 42);
            sp.close(1);

            StreamPag reopened = new StreamPag(path, -1, 0, new IOdisk(64 * 1024, 512, 2));
            Assert.Equal(123456789L, reopened.readL(pos));
            Assert.Equal(42, reopened.readD(pos + 2000));
            reopened.close(1);
            File.Delete(path);
        }

        [Fact]
        public void RollbackRestoresThePagesATransactionOverwrote()
        {
            string path = NewFile();
            StreamPag sp = new StreamPag(path, -1, 0, new IOdisk(64 * 1024, 512, 2));
            ulong pos = sp.reserve(1024, 1);
            sp.writeD(pos, 7L);
            sp.beginTransaction();
            sp.writeD(pos, 99L);
            Assert.Equal(99L, sp.readL(pos));
            sp.rollback();
            Assert.Equal(7L, sp.readL(pos));
            sp.close(1);
            File.Delete(path);
        }

        [Fact]
        public void StringWriteStoresItsLength()
        {
            string path = NewFile();
            StreamPag sp = new StreamPag(path, -1, 0, new IOdisk(64 * 1024, 512, 2));
            ulong pos = sp.reserve(64, 1);
            sp.writeD(pos, "abcd");
            Assert.Equal(4, sp.readD(pos));
            sp.close(1);
            File.Delete(path);
        }
    }
}
