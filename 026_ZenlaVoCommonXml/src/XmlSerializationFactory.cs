using System.Xml;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Xml
{
  public class XmlSerializationFactory : IXmlSerializationFactory
  {
    #region IXmlSerializationFactory Members

    public IXmlSerialization CreateXmlSerialization()
    {
      return new XmlSerialization();
    }

    /// <summary>
    /// A deep copy through XML keeps only what XmlSerializer writes: public read-write members; a
    /// null obj throws ArgumentNullException.
    /// </summary>
    public T Clone<T>(T obj)
    {
      IXmlSerialization xmlSerialization = CreateXmlSerialization();
      string xmlStr = xmlSerialization.Serialize(obj);
      return xmlSerialization.Deserialize<T>(xmlStr);
    }

    #endregion
  }
}
