/*
 * Checks that a WMS 1.3.0 capabilities document in the WMS namespace is parsed into a layer tree
 * whose named child layer keeps its styles.
 */
using System.Linq;
using System.Xml;
using ZenlaVo.Common.Types.Providers.Wms;
using Xunit;

namespace Tests.ZenlaVoCommonTypes
{
    public class WmsLayerTests
    {
        [Fact]
        public void LayersOfA130CapabilitiesDocumentKeepTheirStyles()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<WMS_Capabilities version=\"1.3.0\" xmlns=\"http://www.opengis.net/wms\"><Capability>" +
                        "<Layer><Title>Raiz</Title><CRS>EPSG:4326</CRS>" +
                        "<Layer><Name>orto</Name><Title>Ortofoto</Title><Style><Name>color</Name><Title>Color</Title></Style></Layer>" +
                        "</Layer></Capability></WMS_Capabilities>");

            // The start node is Capability: its one top Layer, Raiz, becomes the single root, and
            // the orto layer nested in it becomes its child.
            var root = WmsLayer.GetWmsLayers(null, doc.DocumentElement.FirstChild, "1.3.0").Single();

            Assert.Equal("color", root.Layers.Single().GetAllStyles().Single().Name);
        }
    }
}
