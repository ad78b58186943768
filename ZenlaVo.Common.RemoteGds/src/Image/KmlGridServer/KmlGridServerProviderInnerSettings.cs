/*
 * Holds the XML-serialized KmlGridServer settings: server URL, height layer name and per-layer
 * details, one LayerInfo element per layer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Vector.StdRemoteGdsSource;

namespace ZenlaVo.Common.Image.KmlGridServer
{
    public class KmlGridServerProviderInnerSettings
    {
      public string Url { get; set; }
      public string HeightLayerName { get; set; }
      [XmlArrayItem("LayerInfo")]
      public List<LayerInfo> LayerInfos { get; set; }
    }
}
