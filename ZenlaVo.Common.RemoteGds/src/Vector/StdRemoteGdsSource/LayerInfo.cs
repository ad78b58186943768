/*
 * Describes one remote layer's XML-serialized options: name, refresh interval, added attributes,
 * connect and orientation flags, and write access.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.StdRemoteGdsSource
{
  public class LayerInfo
  {
    /// <summary>
    /// ReadOnly starts true, so XML that omits it reads back as true, which matches its
    /// DefaultValue.
    /// </summary>
    public LayerInfo()
    {
      ReadOnly = true;
    }

    public string LayerName { get; set; }

    [DefaultValue(0)]
    public int RefreshInSeconds { get; set; }

    public bool UserDataRequest { get; set; }
    [XmlArray("AddAttributes")]
    public AttributeInfo[] AttributeInfos { get; set; }
    /// <summary>
    /// Written to XML under the element name Connect.
    /// </summary>
    [XmlElement("Connect")]
    public bool CanConnect { get; set; }
    public bool IsOrientated { get; set; }

    [DefaultValue(true)]
    public bool ReadOnly { get; set; }


  }
}
