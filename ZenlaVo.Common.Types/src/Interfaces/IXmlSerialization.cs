/*
 * XML serialization of objects to and from strings, files, streams and a default file whose
 * location is left to the implementer; the read methods are generic over the result type.
 */
using System.IO;

namespace ZenlaVo.Common.Types.Interfaces
{
    public interface IXmlSerialization
    {
        string Serialize(object obj);
        T Deserialize<T>(string xml);

        void SerializeToFile(object obj, string cfgFilePath);
        void SerializeToStream(object obj, Stream stream);
        void SerializeToDefaultFile(object obj);

        T DeserializeFromFile<T>(string filePath);
        T DeserializeFromStream<T>(Stream stream);
        T DeserializeFromDefaultFile<T>();
    }
}
