/*
 * Checks that the GpsServer provider can be installed in the Windsor container and that its
 * settings then round-trip through XML inside VectorProviderProperties. The container registers
 * itself as IDependencyContainer and becomes the global IoC container before the provider is
 * resolved. The resolution comes before the serializer is built, because resolving the provider
 * registers its settings type.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.GpsServer;
using ZenlaVo.Common.WindsorDependencyResolver;

namespace Tests.GpsServer
{
    public class GpsServerProviderTests
    {
        [Fact]
        public void ProjectSettingsOfTheProviderAreReadBackOnceItIsInstalled()
        {
            // Installed as the program's Windsor file lists it; resolving it registers its settings.
            var container = new WindsorDependencyResolver();
            container.AddComponentInstance("IDependencyContainer", typeof(IDependencyContainer), container.GetType(), container);
            // The transient lifestyle gives a new provider instance on each resolution.
            container.AddComponent("GpsServerVectorProvider", typeof(IVectorProvider), typeof(GpsServerProvider), Lifestyle.Transient);
            IoC.Initialize(container);
            // Exactly one IVectorProvider is registered, so Single both resolves it and confirms
            // there is no duplicate.
            Assert.IsType<GpsServerProvider>(IoC.ResolveAll<IVectorProvider>().Single());

            var stored = new GpsServerProviderSettings();
            stored.Settings.Paths.Add("/datos/gps");
            var serializer = new XmlSerializer(typeof(VectorProviderProperties));
            var xml = new StringWriter();
            serializer.Serialize(xml, new VectorProviderProperties { Settings = stored });

            var read = (VectorProviderProperties)serializer.Deserialize(new StringReader(xml.ToString()));
            // The path list comes back with its single entry after deserializing through the base
            // Settings property.
            Assert.Equal(new[] { "/datos/gps" }, ((GpsServerProviderSettings)read.Settings).Settings.Paths);
        }
    }
}
