/*
 * Checks that the overlap WHERE clause of the spatial index writes fractional bounds with a
 * decimal point even when the thread culture uses a comma, as es-ES does. The culture is restored
 * in finally so later tests don't run under it.
 */
using System.Globalization;
using System.Threading;
using Bratetia.Geometry;
using Bratetia.Spatial;
using Xunit;

namespace Tests.SpatialTests
{
    public class IndexTests
    {
        [Fact]
        public void FractionalBoundsAreWrittenWithAPointUnderACommaCulture()
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                // As the expected text shows, the box is min X 1.5, min Y 2.5, max X 3.5, max Y
                // 4.5.
                string where = Index.GetInstance().Overlapping(new XBox(1.5, 2.5, 3.5, 4.5), 1);
                Assert.EndsWith(" AND DN_X <= 3.5 AND DN_Y <= 4.5 AND DN_X >= 1.5 AND DN_Y >= 2.5", where);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }
    }
}
