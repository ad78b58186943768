/*
 * Tests the geographic transformation factory: ETRS89 to UTM zone 30 and to Web Mercator, each
 * with a round trip back, an ED50 to ETRS89 shift through an NTv2 grid, and a shift between two
 * WKT definitions carrying TOWGS84 parameters. Two tests check CachedGeoTrfFactory. Re-aiming a
 * projector it returned does not change what a later request for the same pair gets, and requests
 * whose codes hash alike still get their own projectors. PairFactory and Pair serve the last test
 * with projectors that only remember their codes.
 */
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using Xunit;

namespace Tests.Geography
{
    public class StdGeoTrfTests
    {
        private readonly IGeoTrfFactory factory = new GeoTrfFactory();

        [Fact]
        public void Etrs89ToUtm30AndBack()
        {
            // Madrid, Puerta del Sol; the UTM values are PROJ's (cs2cs) for the same point.
            var trf = factory.CreateProjector((int)Srid.ETRS89, (int)Srid.ETRS89_30);
            var utm = trf.Trf(new DoublePoint(-3.7038, 40.4168));
            // The result carries the target code; coordinates are compared to 3 decimals, that is
            // to the millimetre.
            Assert.Equal(25830, utm.SRID);
            Assert.Equal(440290.4581, utm.X, 3);
            Assert.Equal(4474257.3819, utm.Y, 3);

            var geo = trf.TrfInv(utm);
            // The inverse must recover the input to 8 decimal places of a degree.
            Assert.Equal(-3.7038, geo.X, 8);
            Assert.Equal(40.4168, geo.Y, 8);
        }

        [Fact]
        public void WebMercatorUsesTheSphericalFormulas()
        {
            var trf = factory.CreateProjector((int)Srid.ETRS89, (int)Srid.GOOGLE_MERCATOR);
            var xy = trf.Trf(new DoublePoint(-3.7038, 40.4168));
            // x is the sphere radius times the longitude in radians, which for -3.7038 degrees
            // gives about -412305 m; checked to the centimetre.
            Assert.Equal(-412305.130, xy.X, 2);
            Assert.Equal(4926696.670, xy.Y, 2);

            var geo = trf.TrfInv(xy);
            Assert.Equal(-3.7038, geo.X, 8);
            Assert.Equal(40.4168, geo.Y, 8);
        }

        [Fact]
        public void ReaimingAProjectorOfTheCachedFactoryLeavesTheSharedOneAlone()
        {
            // The map program shares one cached factory; DDMProvider re-aims the projector it got
            // for the search box to bring the results back.
            var cached = new CachedGeoTrfFactory<GeoTrfFactory>();
            var trf = cached.CreateProjector((int)Srid.ETRS89_30, (int)Srid.ETRS89);
            // Turns this projector around to go geographic to UTM, so the next line projects
            // Madrid instead of un-projecting it.
            trf.CreateProjector((int)Srid.ETRS89, (int)Srid.ETRS89_30);
            Assert.Equal(440290.4581, trf.Trf(new DoublePoint(-3.7038, 40.4168)).X, 3);

            // A new request for the original pair must still go UTM to geographic, as its FromSRID
            // and result show.
            var shared = cached.CreateProjector((int)Srid.ETRS89_30, (int)Srid.ETRS89);
            Assert.Equal((int)Srid.ETRS89_30, shared.FromSRID);
            Assert.Equal(-3.7038, shared.Trf(new DoublePoint(440290.4581, 4474257.3819)).X, 6);
        }

        [Fact]
        public void Ed50ToEtrs89ShiftsThroughTheNtv2Grid()
        {
            // TEST2009.gsb.zip (beside the test binaries) is one 3x3 NTv2 subgrid, lat 42.5..43,
            // lon -1.5..-2 (0.25 degree steps); the shift at row r, column c (from the east) is
            // dlat = -3 - 0.5r", dlon(west) = 4 + 0.25c". (-1.8, 42.8) is at r = c = 1.2.
            var trf = factory.CreateProjector((int)Srid.ED50, (int)Srid.ETRS89, Mallas.Malla2009);
            var et = trf.Trf(new DoublePoint(-1.8, 42.8));
            // With r = c = 1.2, dlat = -3 - 0.6 = -3.6" and dlon(west) = 4 + 0.3 = 4.3"; dividing
            // by 3600 turns seconds into degrees, and a westward shift lowers the longitude.
            Assert.Equal(-1.8 - 4.3 / 3600, et.X, 10);
            Assert.Equal(42.8 - 3.6 / 3600, et.Y, 10);

            // The inverse through the same grid must return the ED50 point to 9 decimals.
            var ed = trf.TrfInv(et);
            Assert.Equal(-1.8, ed.X, 9);
            Assert.Equal(42.8, ed.Y, 9);
        }

        [Fact]
        public void TwoTextDefinitionsWithoutCodesButOfDifferentDatumsGetTheDatumShift()
        {
            const string ed50 = "GEOGCS[\"ED50\",DATUM[\"European_Datum_1950\",SPHEROID[\"International 1924\",6378388,297],TOWGS84[-87,-98,-121,0,0,0,0]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";
            const string wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563],TOWGS84[0,0,0,0,0,0,0]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";
            // Neither text carries an authority code, so only their datum parameters can tell them
            // apart.
            var trf = factory.CreateProjector(ed50, wgs84);
            var p = trf.Trf(new DoublePoint(-3.7038, 40.4168));
            // The three-parameter shift moves Madrid about 110 m south-west.
            Assert.InRange(p.X, -3.7038 - 0.002, -3.7038 - 0.0005);
            // Both coordinates must drop by 0.0005 to 0.002 degrees, so a transformation that left
            // the point unchanged fails.
            Assert.InRange(p.Y, 40.4168 - 0.002, 40.4168 - 0.0005);
        }

        [Fact]
        public void TheCachedFactoryKeepsRequestsApartWhoseCodesHashAlike()
        {
            // (1*397)^0 and (0*397)^397 are the same int, so the two pairs once shared one entry.
            var cached = new CachedGeoTrfFactory<PairFactory>();
            Assert.Equal(1, cached.CreateProjector(1, 0).FromSRID);
            // The second pair must get a projector of its own, shown by codes 0 and 397 rather
            // than the first request's 1 and 0.
            var second = cached.CreateProjector(0, 397);
            Assert.Equal(0, second.FromSRID);
            Assert.Equal(397, second.ToSRID);
        }

        /// <summary>Hands out projectors that only tell the pair they were made for.</summary>
        public class PairFactory : IGeoTrfFactory
        {
            /// <summary>
            /// Only the integer pair overload returns a projector; every other overload returns
            /// null.
            /// </summary>
            public IGeoTrf CreateProjector() { return null; }
            public IGeoTrf CreateProjector(int fromSRID, int toSRID, Mallas malla = Mallas.Malla2009) { return new Pair(fromSRID, toSRID); }
            public IGeoTrf CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009) { return null; }
            public IGeoTrf CreateProjector(string fromWkt, int toSRID, Mallas malla = Mallas.Malla2009) { return null; }
            public IGeoTrf CreateProjector(int fromSRID, string toWkt, Mallas malla = Mallas.Malla2009) { return null; }
        }

        /// <summary>
        /// Transforms return their input unchanged, and re-aiming does nothing, so FromSRID and
        /// ToSRID always hold the codes given at construction.
        /// </summary>
        private class Pair : IGeoTrf
        {
            public Pair(int from, int to) { FromSRID = from; ToSRID = to; }
            public int FromSRID { get; }
            public int ToSRID { get; }
            public Mallas Malla { get { return Mallas.Malla2009; } }
            public void CreateProjector(int fromSRID, int toSRID, Mallas malla = Mallas.Malla2009) { }
            public void CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009) { }
            public void CreateProjector(string fromWkt, int toSRID, Mallas malla = Mallas.Malla2009) { }
            public void CreateProjector(int fromSRID, string toWkt, Mallas malla = Mallas.Malla2009) { }
            public DoublePoint Trf(DoublePoint x) { return x; }
            public DoublePoint TrfInv(DoublePoint point) { return point; }
            public DoubleBox Trf(DoubleBox box) { return box; }
            public DoubleBox TrfInv(DoubleBox box) { return box; }
        }
    }
}
