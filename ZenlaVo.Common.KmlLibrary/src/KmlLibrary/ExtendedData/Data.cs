/*
 * Extended data of a placemark: loose named Data values plus one SchemaData block whose SimpleData
 * entries point to a schema through schemaUrl.
 */
using System.Xml.Serialization;
using ZenlaVo.Common.KmlLibrary.ExtendedData;

namespace KmlLibrary.ExtendedData
{
    public class SchemaData
    {
        [XmlAttribute("schemaUrl")]
        public string schemaUrl { get; set; }
        [XmlElement("SimpleData")]
        public KMLSimpleData[] SimpleData { get; set; }
    }

    public class ExtendedData
    {
        [XmlElement("Data")]
        public Data[] Data { get; set; }
        [XmlElement("SchemaData")]
        public SchemaData SchemaData{get;set;}
    }
}
