/*
 * Reads GPX text with GpxVectorLayer, which keeps track points in degrees with X as longitude and
 * Y as latitude. GetGeometries returns entities projected to web mercator: tracks as lines
 * labelled by name and description, and waypoints as points labelled with Nombre and Desc. A last
 * test loads GPS server settings into a provider.
 */
using System;
using System.Linq;
using Xunit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.StdLocalGPXSource;

namespace Tests.StdLocalGPXSource
{
    public class GpxVectorLayerTests
    {
        // A GPX 1.0 file: its namespace is rewritten to the 1.1 one before it is read.
        private const string Track = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<gpx version=""1.0"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/0"">
  <wpt lat=""40.5"" lon=""-3.6""><ele>700</ele><name>Fuente</name><desc>Agua</desc></wpt>
  <trk><name>Ruta</name><desc>Sierra</desc>
    <trkseg>
      <trkpt lat=""40.4"" lon=""-3.7""><ele>650</ele></trkpt>
      <trkpt lat=""40.6"" lon=""-3.5""><ele>800</ele></trkpt>
      <trkpt lat=""40.5"" lon=""-3.8""><ele>720</ele></trkpt>
    </trkseg>
  </trk>
</gpx>";

        [Fact]
        public void GpxTrackIsReadInDegreesAndDrawnInWebMercator()
        {
            var layer = new GpxVectorLayer(Track);

            // Track points keep the order they have in the file.
            Assert.Equal(new[] { -3.7, -3.5, -3.8 }, layer.Trkpts.Select(p => p.X));
            Assert.Equal(new[] { 40.4, 40.6, 40.5 }, layer.Trkpts.Select(p => p.Y));
            DoubleBox box = layer.Extension;
            // The extent is the minimum and maximum of the track points: longitudes -3.8 to -3.5
            // and latitudes 40.4 to 40.6. The waypoint at -3.6, 40.5 lies inside it.
            Assert.Equal(new[] { -3.8, 40.4, -3.5, 40.6 }, new[] { box.XMin, box.YMin, box.XMax, box.YMax });

            var entities = layer.GetGeometries(box);
            var track = (DoubleLine)entities[0].Shape;
            // The track comes first, labelled "name - desc".
            Assert.Equal("Ruta - Sierra", entities[0].Attributes[0]);
            Assert.Equal(3, track.Count);
            // -3.7 degrees east is x = -3.7 * 6378137 * pi / 180 in web mercator.
            Assert.Equal(-411882.1, track[0].X, 1);
            var fountain = (DoublePoint)entities[1].Shape;
            // The waypoint's x is -3.6 * 6378137 * pi / 180 = -400750.2. The last argument makes
            // the comparison to one decimal place.
            Assert.Equal(-400750.2, fountain.X, 1);
            Assert.StartsWith("Nombre: Fuente - Desc: Agua", (string)entities[1].Attributes[0]);
        }

        [Fact]
        public void AFileWithoutNamespaceOrTrackGivesItsWaypoints()
        {
            // No namespace at all and no track, only waypoints.
            var layer = new GpxVectorLayer(@"<?xml version=""1.0""?>
<gpx version=""1.1"" creator=""test"">
  <wpt lat=""40.5"" lon=""-3.6""><name>Fuente</name></wpt>
  <wpt lat=""40.6"" lon=""-3.5""><name>Collado</name></wpt>
</gpx>");

            // With no namespace and no track, both waypoints still come back, in file order.
            var entities = layer.GetGeometries(layer.Extension);
            Assert.NotNull(entities);
            Assert.Equal(2, entities.Count);
            Assert.Equal(-400750.2, ((DoublePoint)entities[0].Shape).X, 1);
            Assert.StartsWith("Nombre: Collado", (string)entities[1].Attributes[0]);
        }

        [Fact]
        public void SettingsWithAServerAddressAreLoaded()
        {
            var settings = new GpsServerProviderSettings();
            settings.Settings.Url = "http://gps.example/servidor";
            settings.Settings.Metadatas.Add(new LayerMetadata { LayerName = "rutas", EntityType = GeometryType.Line });
            var provider = new GpsServerProvider(null);

            // LoadSettings copies the settings' Url into provider.Url.
            provider.LoadSettings("proyecto", new VectorProviderProperties { Settings = settings });

            Assert.Equal(new Uri("http://gps.example/servidor"), provider.Url);
            // Metadata of a known type with no SRID is taken as WGS84.
            Assert.Equal(SridInfo.WGS84, settings.Settings.Metadatas[0].SRID);
        }
    }
}
