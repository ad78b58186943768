using Bratetia.Argos.Sinks.Rings;
using Bratetia.Argos.Sinks.ValidateBuilders;
using Microsoft.SqlServer.Types;
using Xunit;

namespace Tests.ArgosSinks
{
    public class RingSinkTests
    {
        [Fact]
        public void WalkSetsShellCounterClockwiseAndHolesClockwise()
        {
            // Shell clockwise, hole counterclockwise: both come out reversed, vertices kept.
            SqlGeometry polygon = SqlGeometry.Parse(
                "POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0), (2 2, 4 2, 4 4, 2 4, 2 2))");
            var builder = new SqlGeometryBuilder();
            polygon.Populate(new ChangeRingOrientationSink(
                ERingOrientationAction.SetCounterClockWise, ERingOrientationAction.SetClockWise, builder));

            Assert.Equal("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0), (2 2, 2 4, 4 4, 4 2, 2 2))",
                builder.ConstructedGeometry.ToString());

            var check = new CheckRingOrientationSink();
            builder.ConstructedGeometry.STExteriorRing().Populate(check);
            Assert.True(check.IsCounterClockWise);
        }

        [Fact]
        public void ValidateBuilderPutsContainedRingAsHoleAndKeepsOtherApart()
        {
            SqlGeometry polygon = SqlGeometry.Parse(
                "POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0), (2 2, 2 4, 4 4, 4 2, 2 2), (20 20, 20 22, 22 22, 22 20, 20 20))");
            var builder = new PolygonValidateBuilder();
            polygon.Populate(builder);
            SqlGeometry result = builder.ConstructedGeometry;

            Assert.Equal("MultiPolygon", result.STGeometryType().Value);
            Assert.Equal(100 - 4 + 4, result.STArea().Value, 6);
            Assert.True(result.STIsValid().Value);
            Assert.Equal(2, result.STNumGeometries().Value);
        }
    }
}
