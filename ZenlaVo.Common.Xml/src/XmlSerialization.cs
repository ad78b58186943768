/*
 * Converts objects to and from XML text, streams and files with XmlSerializer. Output always goes
 * through an XmlTextWriter using UTF-8 and three-space indentation. Writing uses the object's
 * runtime type, while reading uses the requested type T, so T must match the root element that was
 * written. The default-file methods map a type to "<type name>.config" in a "config" folder under
 * the application base directory.
 */
namespace ZenlaVo.Common.Xml
{
  using System;
  using System.IO;
  using System.Text;
  using System.Xml;
  using System.Xml.Serialization;
  using ZenlaVo.Common.Types.Interfaces;

  public class XmlSerialization : IXmlSerialization
  {
    #region Public Constants and Fields

    public const Formatting DefaultFormatting = Formatting.Indented;

    public const Int32 DefaultIndentation = 3;

    public static readonly Encoding DefaultEncoding = Encoding.UTF8;

    #endregion

    #region Implemented Interfaces

    #region IXmlSerialization

    /// <summary>
    /// Round-trips through a MemoryStream: the shared stream path writes the bytes, then a
    /// StreamReader decodes them back into a string.
    /// </summary>
    public string Serialize(object obj)
    {
      if (obj == null)
        throw new ArgumentNullException("obj");

      string xml;
      var stream = new MemoryStream();
      try
      {
        SerializeToStream(obj, stream);
        // Writing leaves the position at the end, so without rewinding, ReadToEnd would return an
        // empty string.
        stream.Position = 0;
        using (var sr = new StreamReader(stream))
        {
          xml = sr.ReadToEnd();
        }
      }
      finally
      {
        stream.Close();
        stream.Dispose();
      }
      return xml;
    }

    public T Deserialize<T>(string xml)
    {
      T deserializedObj;
      XmlTextReader reader = null;
      try
      {
        reader = new XmlTextReader(new StringReader(xml));
        // With a null resolver the reader does not fetch external resources that the document
        // refers to.
        reader.XmlResolver = null;
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        deserializedObj = (T)serializer.Deserialize(reader);
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
      }
      return deserializedObj;
    }

    public void SerializeToStream(object obj, Stream stream)
    {
      // The writer is not disposed here, so the caller's stream is not closed by it. The Flush in
      // the helper is what pushes buffered output into the stream.
      XmlWriter xmlWriter = GetXmlWriter(stream);

      Serialize(xmlWriter, obj);
    }

    public void SerializeToFile(object obj, string cfgFilePath)
    {
      using (XmlWriter xmlWriter = GetXmlWriter(cfgFilePath))
      {
        Serialize(xmlWriter, obj);
      }
    }

    static void Serialize(XmlWriter writer, object obj)
    {
      // GetType gives the runtime type, so a derived instance is written under its own root
      // element.
      XmlSerializer serializer = new XmlSerializer(obj.GetType());
      serializer.Serialize(writer, obj);

      writer.Flush();
    }

    static XmlWriter GetXmlWriter(Stream stream)
    {
      var xmlWriter = new XmlTextWriter(stream, DefaultEncoding);
      ConfigureXmlTextWriter(xmlWriter);
      return xmlWriter;
    }

    static XmlWriter GetXmlWriter(string cfgFilePath)
    {
      var xmlWriter = new XmlTextWriter(cfgFilePath, DefaultEncoding);
      ConfigureXmlTextWriter(xmlWriter);
      return xmlWriter;
    }

    static void ConfigureXmlTextWriter(XmlTextWriter xmlWriter)
    {
      xmlWriter.Formatting = DefaultFormatting;
      xmlWriter.Indentation = DefaultIndentation;
    }

    public T DeserializeFromFile<T>(string cfgFilePath)
    {
      using (XmlTextReader xmlReader = new XmlTextReader(cfgFilePath))
      {
        xmlReader.XmlResolver = null;
        return Deserialize<T>(xmlReader);
      }
    }

    public T DeserializeFromStream<T>(Stream stream)
    {
      using (XmlReader xmlReader = XmlReader.Create(stream))
      {
        return Deserialize<T>(xmlReader);
      }
    }

    static T Deserialize<T>(XmlReader reader)
    {
      var serializer = new XmlSerializer(typeof(T));
      return (T)serializer.Deserialize(reader);
    }

    /// <summary>
    /// Creates the folder as a side effect, so every default-path lookup ensures the folder exists.
    /// </summary>
    public static string GetDefaultCfgDir()
    {
      string cfgDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
      if (!Directory.Exists(cfgDir))
      {
        Directory.CreateDirectory(cfgDir);
      }

      return cfgDir;
    }

    public string ReadDefaultCfgFile<T>()
    {
      return File.ReadAllText(GetDefaultCfgFilePath(typeof(T)));
    }

    public T DeserializeFromDefaultFile<T>()
    {
      string xmlFilePath = GetDefaultCfgFilePath(typeof(T));

      return DeserializeFromFile<T>(xmlFilePath);
    }

    public void SerializeToDefaultFile(Object obj)
    {
      string xmlFilePath = GetDefaultCfgFilePath(obj.GetType());

      SerializeToFile(obj, xmlFilePath);
    }

    #endregion

    #endregion

    #region Public Static Methods

    public static string GetDefaultCfgFilePath(Type type)
    {
      string cfgDir = GetDefaultCfgDir();
      // Type.Name has no namespace, so same-named types in different namespaces share one file. A
      // generic type such as List<int> gives "List`1.config".
      string fileName = string.Format("{0}.config", type.Name);
      return Path.Combine(cfgDir, fileName);
    }

    #endregion
  }
}
