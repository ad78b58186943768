using Bratetia.Argos.Sinks.Projectors;
using Microsoft.SqlServer.Types;
using Xunit;

namespace Tests.ArgosSinks
{
    public class ProjectorSinkTests
    {
        [Fact]
        public void GeographicPointGoesToUtmAndBack()
        {
            // Madrid, WGS84; UTM 30N reference from an independent Krüger-series projection.
            SqlGeometry geo = SqlGeometry.Point(-3.7038, 40.4168, 4326);
            var toUtm = new SqlGeometryBuilder();
            geo.Populate(new Geo2UtmSink(30, toUtm));
            SqlGeometry utm = toUtm.ConstructedGeometry;

            Assert.Equal(32630, utm.STSrid.Value);
            Assert.Equal(440290.458, utm.STX.Value, 0.01);
            Assert.Equal(4474257.382, utm.STY.Value, 0.01);

            var toGeo = new SqlGeometryBuilder();
            utm.Populate(new Utm2GeoSink(toGeo));
            SqlGeometry back = toGeo.ConstructedGeometry;

            Assert.Equal(4326, back.STSrid.Value);
            Assert.Equal(-3.7038, back.STX.Value, 1e-8);
            Assert.Equal(40.4168, back.STY.Value, 1e-8);
        }

        [Fact]
        public void Ed50UsesItsOwnEllipsoidAndSrid()
        {
            SqlGeometry geo = SqlGeometry.Point(-3.7038, 40.4168, 4230);
            var toUtm = new SqlGeometryBuilder();
            geo.Populate(new Geo2UtmSink(30, toUtm));
            SqlGeometry utm = toUtm.ConstructedGeometry;

            Assert.Equal(23030, utm.STSrid.Value);
            Assert.Equal(440287.752, utm.STX.Value, 0.01);
            Assert.Equal(4474334.615, utm.STY.Value, 0.01);
        }
    }
}
