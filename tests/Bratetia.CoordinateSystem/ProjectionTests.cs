/*
 * Checks the Bratetia.CoordinateSystem conversions against fixed expected values: WGS84 geographic
 * to UTM and back, switching between degrees and radians, choosing a zone at its boundaries, round
 * trips through cartesian (cartographic) coordinates, and datum shifts by Helmert and Molodensky.
 * Each test builds its own coordinates, so no state is shared between tests. Several methods
 * change the object they are called on, and the asserts look at that object afterwards.
 */
using System;
using Bratetia.CoordinateSystem;
using Xunit;

namespace Tests.CoordinateSystem
{
    public class ProjectionTests
    {
        [Fact]
        public void GeographicToUtmAndBackMatchesKnownCoordinates()
        {
            Datum wgs84 = new DatumWGS84();
            double x, y, lat, lon;

            // Madrid in UTM 30N (WGS84), computed independently with the Krüger series.
            Projection.GeoToUtm(wgs84, 40.4168, -3.7038, 30, out x, out y);
            // The third argument of Assert.Equal is a count of decimal places: x must match to the
            // centimetre and y to the decimetre.
            Assert.Equal(440290.46, x, 2);
            Assert.Equal(4474257.38, y, 1);

            // The computed x and y go back in through the same zone 30, and the inverse must
            // recover the input to six decimals of a degree, roughly 0.1 m.
            Projection.UtmToGeo(wgs84, x, y, 30, out lat, out lon);
            Assert.Equal(40.4168, lat, 6);
            Assert.Equal(-3.7038, lon, 6);
        }

        [Fact]
        public void RadiansAndDegreesConvertOnceAndBack()
        {
            CoordinateGeographic geo = new CoordinateGeographic(40.4168, -3.7038, new DatumWGS84());

            // ToRadians is called twice on purpose. The assert expects a single conversion
            // (40.4168 × π / 180 ≈ 0.70540), so a second call on a coordinate already in radians
            // must change nothing.
            geo.ToRadians();
            geo.ToRadians();
            Assert.Equal(40.4168 * Math.PI / 180, geo.Latitude, 12);

            // Converting back must restore both angles to nine decimals, which leaves room for
            // rounding only.
            geo.ToGrados();
            Assert.Equal(40.4168, geo.Latitude, 9);
            Assert.Equal(-3.7038, geo.Longitude, 9);
        }

        [Fact]
        public void DistanceToPointInAnotherZoneReprojectsItWithoutChangingIt()
        {
            Datum wgs84 = new DatumWGS84();
            CoordinateGeographic east = new CoordinateGeographic(40.4168, 0.5, wgs84);
            // -0.5° lies in zone 30 and 0.5° lies in zone 31, so the two points sit on opposite
            // sides of a zone boundary.
            CoordinateUTM origin = Projection.GeoToUtm(new CoordinateGeographic(40.4168, -0.5, wgs84), 30);
            CoordinateUTM inZone31 = Projection.GeoToUtm(east, 31);
            double x = inZone31.X;

            // The distance to the zone-31 point must equal the distance to the same point
            // projected in zone 30. The argument must also keep its zone and its X, so Distancia
            // works on a reprojection and leaves its argument unchanged.
            Assert.Equal(origin.Distancia(Projection.GeoToUtm(east, 30)), origin.Distancia(inZone31), 2);
            Assert.Equal(31, inZone31.Huso);
            Assert.Equal(x, inZone31.X);
        }

        [Fact]
        public void HelmertToADatumWithoutParametersKeepsThePoint()
        {
            CoordinateCartographic carto = new CoordinateGeographic(40.4168, -3.7038, new DatumWGS84()).ToCarto();
            double x = carto.X;

            // The assert uses no tolerance, so X must come back identical when the target datum
            // gives Helmert nothing to apply.
            carto.ChangeDatumHelmert(new DatumETRS89());

            Assert.Equal(x, carto.X);
        }

        [Fact]
        public void ToCartoLeavesTheGeographicCoordinateInDegrees()
        {
            CoordinateGeographic geo = new CoordinateGeographic(40.4168, -3.7038, new DatumWGS84());

            // After ToCarto the geographic coordinate must still print in degrees: 0.4168° × 60 =
            // 25.008', which gives "40º 25' ".
            geo.ToCarto();

            Assert.StartsWith("40º 25' ", geo.ToStringlat());
        }

        [Fact]
        public void ALongitudeOnAZoneBoundaryFallsInTheZoneToItsEast()
        {
            Datum wgs84 = new DatumWGS84();

            // The expected zones match floor((lon + 180) / 6) + 1: 0 gives 31, -180 gives 1 and
            // -3.7038 gives floor(29.38) + 1 = 30, while 180 is held at 60 instead of 61.
            Assert.Equal(31, new CoordinateGeographic(40.4168, 0, wgs84).GetUtmZone());
            Assert.Equal(1, new CoordinateGeographic(40.4168, -180, wgs84).GetUtmZone());
            Assert.Equal(30, new CoordinateGeographic(40.4168, -3.7038, wgs84).GetUtmZone());
            Assert.Equal(60, new CoordinateGeographic(40.4168, 180, wgs84).GetUtmZone());
        }

        [Fact]
        public void ACartesianPointWithNegativeXKeepsItsLongitude()
        {
            // At 139.65° E cos(lon) is negative, so the cartesian X is negative. The inverse must
            // place the longitude in the right quadrant rather than giving 139.65 − 180 = −40.35.
            CoordinateCartographic carto = new CoordinateGeographic(35.6762, 139.6503, new DatumWGS84()).ToCarto();

            CoordinateGeographic geo = carto.ToGeo();

            Assert.Equal(139.6503, geo.Longitude, 6);
            Assert.Equal(35.6762, geo.Latitude, 6);
        }

        [Fact]
        public void MolodenskyMovesTheCartesianPointToTheNewDatum()
        {
            Datum ed50 = new DatumED50();
            CoordinateGeographic geo = new CoordinateGeographic(40.4168, -3.7038, new DatumWGS84());
            CoordinateCartographic carto = geo.ToCarto();
            // The expected point comes from the geographic route: shift with Molodensky first,
            // then convert. The cartesian route must agree with it to 1 mm and must carry the very
            // ED50 object as its datum.
            geo.ChangeDatumMolodensky(ed50);
            CoordinateCartographic expected = geo.ToCarto();

            carto.ChangeDatumMolodensky(ed50);

            Assert.Same(ed50, carto.Datum);
            Assert.Equal(expected.X, carto.X, 3);
            Assert.Equal(expected.Y, carto.Y, 3);
            Assert.Equal(expected.Z, carto.Z, 3);
        }

        [Fact]
        public void ACartesianPointEastOfGreenwichIsWrittenAsEast()
        {
            // Barcelona lies at 2.17° east. After the round trip through cartesian coordinates the
            // hemisphere letter must still be E.
            CoordinateCartographic carto = new CoordinateGeographic(41.3851, 2.1734, new DatumWGS84()).ToCarto();

            Assert.Contains(" E ", carto.ToGeo().ToStringPNO());
        }
    }
}
