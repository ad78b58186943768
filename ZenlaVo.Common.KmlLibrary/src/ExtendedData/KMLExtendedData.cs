/*
 * XML-serializable types for KML extended data: named values, typed simple fields grouped into a
 * schema, and simple data entries whose element text holds the value.
 */
using System;
using System.Xml.Serialization;

namespace ZenlaVo.Common.KmlLibrary.ExtendedData
{
    public class Data
    {
        [XmlAttribute("name")]
        public string name { get; set; }
                 public string value{get;set;}
    }
    public class KMLSimpleData
    {
        [XmlAttribute("name")]
        public string name { get; set; }
        [XmlText]
        public string SimpleData { get; set; }
    }

    public class SimpleField
    {
        [XmlAttribute("type")]
        public String type { get; set; }
        [XmlAttribute("name")]
        public String name { get; set; }
        [XmlElement("displayName")]
        public String displayName { get; set; }
    }

    /// <summary>
    /// Schema declares the fields; its SimpleField array is filled from each repeated SimpleField
    /// child element, with no wrapping element around them.
    /// </summary>
    public class Schema
    {
        [XmlAttribute("name")]
        public String name { get; set; }
        [XmlAttribute("id")]
        public String id { get; set; }
        [XmlElement("SimpleField")]
        public SimpleField[]
        SimpleField
        { get; set; }
    }
}
