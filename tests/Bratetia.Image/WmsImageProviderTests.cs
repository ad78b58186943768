using System.Collections.Generic;
using System.Reflection;
using Bratetia.Image.WMS;
using Tests.RasterSources;
using Xunit;

namespace Tests.BratetiaImage
{
    public class WmsImageProviderTests
    {
        [Fact]
        public void CapabilitiesListLayersWithTheirStyles()
        {
            const string xml = "<WMS_Capabilities version='1.3.0' xmlns='http://www.opengis.net/wms'><Capability><Layer><CRS>EPSG:25830</CRS>" +
                "<Layer queryable='1'><Name>parcelas</Name><Title>P</Title><Style><Name>rojo</Name><Title>R</Title></Style></Layer></Layer></Capability></WMS_Capabilities>";
            using (var server = new LocalHttpServer(u => LocalHttpServer.Text("text/xml", xml)))
            {
                var wms = new WmsImageProvider { ServerUrl = server.BaseUrl };
                // ReadCapabilities is private and reached by reflection, so renaming it breaks
                // this test only at run time.
                var layers = (Dictionary<string, Dictionary<string, List<string>>>)typeof(WmsImageProvider)
                    .GetMethod("ReadCapabilities", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wms, null);
                // The result is indexed by layer name, then by "1", and lists the layer's style
                // names.
                Assert.Equal(new[] { "rojo" }, layers["parcelas"]["1"]);
            }
        }
    }
}
