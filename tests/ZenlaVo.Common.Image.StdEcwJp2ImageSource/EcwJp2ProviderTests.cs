using System;
using System.IO;
using Xunit;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Image.StdEcwJp2ImageSource;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using Resolver = ZenlaVo.Common.WindsorDependencyResolver.WindsorDependencyResolver;

namespace Tests.RasterSources
{
    public class EcwJp2ProviderTests : IDisposable
    {
        /// <summary>
        /// A unique parent per test instance keeps parallel runs apart. The folder name matters
        /// because it becomes the layer name.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ecw-" + Guid.NewGuid().ToString("N"), "Ortofotos");

        public void Dispose()
        {
            // Deletes the unique parent with everything below it, the image folder included.
            Directory.Delete(Path.GetDirectoryName(dir), true);
        }

        private void Image(string name, string geo)
        {
            // The image files are empty. The extent checked below comes from the ".geo" sidecars.
            File.WriteAllBytes(Path.Combine(dir, name), new byte[0]);
            if (geo != null)
                File.WriteAllText(Path.Combine(dir, name + ".geo"), geo);
        }

        [Fact]
        public void AFolderIsOneLayerSpanningItsGeoreferencedImages()
        {
            Directory.CreateDirectory(dir);
            Image("a.ecw", "SRID=25830\nXMin=440000\nYMin=4470000\nXMax=441000\nYMax=4471000\n");
            Image("b.jp2", "SRID=4326\nXMin=-3.70\nYMin=40.40\nXMax=-3.69\nYMax=40.41\n");
            // With no sidecar, c.ecw adds nothing to the extent asserted below.
            Image("c.ecw", null);
            var provider = new EcwJp2Provider(new GeoTrfFactory(), new Resolver());
            var properties = new RasterProviderProperties { Settings = new EcwJp2ProviderSettings() };
            ((EcwJp2ProviderSettings)properties.Settings).Settings.ImageFolder = dir;

            provider.LoadSettings(properties);
            Assert.True(provider.Open());
            Assert.Equal(new[] { "Ortofotos" }, provider.Layers);

            // The extent must be the union of a.ecw's UTM box and b.jp2's geographic box projected
            // to 25830.
            DoubleBox b = new GeoTrfFactory().CreateProjector(4326, 25830).Trf(new DoubleBox(-3.70, 40.40, -3.69, 40.41));
            DoubleBox extension = provider.GetExtension("Ortofotos", 25830);
            Assert.Equal(Math.Min(440000, b.XMin), extension.XMin, 3);
            Assert.Equal(Math.Min(4470000, b.YMin), extension.YMin, 3);
            Assert.Equal(Math.Max(441000, b.XMax), extension.XMax, 3);
            Assert.Equal(Math.Max(4471000, b.YMax), extension.YMax, 3);
        }

        [Fact]
        public void AnAsynchronousOpenWithNoReadableFileReportsFailure()
        {
            Directory.CreateDirectory(dir);
            var provider = new EcwJp2Provider(new GeoTrfFactory(), new Resolver());
            var properties = new RasterProviderProperties { Settings = new EcwJp2ProviderSettings() };
            ((EcwJp2ProviderSettings)properties.Settings).Settings.Urls = new System.Collections.Generic.List<string> { Path.Combine(dir, "falta.ecw") };
            provider.LoadSettings(properties);

            bool? result = null;
            // The result is asserted right after the call with no wait, so the failure callback
            // must have run by the time OpenAsync returns.
            provider.OpenAsync(null, state => result = state.Result);
            Assert.False(result);
        }
    }
}
