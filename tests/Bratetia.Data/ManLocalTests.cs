/*
 * Opens a manLocal cache on a new temp path with both later arguments null. With no dispatcher its
 * status must be 1 at once, and close(1) followed by the delete removes the file.
 */
using System.IO;
using Bratetia.Data;
using Xunit;

namespace Tests.BratetiaData
{
    public class ManLocalTests
    {
        [Fact]
        public void ACacheWithoutDispatcherOpensReady()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            manLocal cache = new manLocal(path, null, null);

            Assert.Equal(1, cache.status);
            cache.close(1);
            File.Delete(path);
        }
    }
}
