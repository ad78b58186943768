/*
 * Deep-copies objects by writing them to XML text and reading them back, using a new serialization
 * helper for each copy. Clone serializes once through that helper, then reads the text back as T
 * or, for a subtype, repeats the round trip with an XmlSerializer built for the runtime type.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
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
      if (obj.GetType() == typeof(T))
        return xmlSerialization.Deserialize<T>(xmlStr);
      // If obj is a derived instance passed as its base type T, a serializer for the runtime type
      // keeps the copy's derived type and its own public members.
      XmlSerializer serializer = new XmlSerializer(obj.GetType());
      using (StringWriter writer = new StringWriter())
      {
        serializer.Serialize(writer, obj);
        using (StringReader reader = new StringReader(writer.ToString()))
          return (T)serializer.Deserialize(reader);
      }
    }

    #endregion
  }
}
