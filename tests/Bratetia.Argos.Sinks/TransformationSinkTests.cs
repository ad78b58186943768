using Bratetia.Argos.Sinks.Transformations;
using Microsoft.SqlServer.Types;
using Xunit;

namespace Tests.ArgosSinks
{
    public class TransformationSinkTests
    {
        [Fact]
        public void NearbyVertexIsProjectedOntoTheEdgeAndOtherRingsCopied()
        {
            SqlGeometry original = SqlGeometry.Parse("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0), (2 2, 2 4, 4 4, 2 2))");
            var sink = new AddProjectedPointsSink(original, 0.5);
            SqlGeometry.Parse("POLYGON ((10.2 5, 15 5, 15 6, 10.2 5))").Populate(sink);

            Assert.Equal("POLYGON ((0 0, 10 0, 10 5, 10 10, 0 10, 0 0), (2 2, 2 4, 4 4, 2 2))",
                sink.ConstructedGeometry.ToString());
        }

        [Fact]
        public void TheLastVertexOfANearbyLineIsProjectedToo()
        {
            SqlGeometry original = SqlGeometry.Parse("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0), (2 2, 2 4, 4 4, 2 2))");
            var sink = new AddProjectedPointsSink(original, 0.5);
            SqlGeometry.Parse("LINESTRING (15 5, 10.2 5)").Populate(sink);

            Assert.Equal("POLYGON ((0 0, 10 0, 10 5, 10 10, 0 10, 0 0), (2 2, 2 4, 4 4, 2 2))",
                sink.ConstructedGeometry.ToString());
        }
    }
}
