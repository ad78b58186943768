/*
 * Document is a feature container that, unlike Folder, may carry its own Schema; placemark and
 * schema lookups both recurse depth-first through Features.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.KmlLibrary.Abstract;
using ZenlaVo.Common.KmlLibrary.ExtendedData;

namespace ZenlaVo.Common.KmlLibrary.Feature
{
    public class Document : AFeature
    {
        [XmlElement("Schema")]
        public Schema Schema { get; set; }

        /// <summary>
        /// Each child element name picks the concrete type, so nested Folder, Placemark and
        /// Document elements land in one list in document order.
        /// </summary>
        [XmlElement(typeof(Folder), ElementName = "Folder")]
        [XmlElement(typeof(Placemark), ElementName = "Placemark")]
        [XmlElement(typeof(Document), ElementName = "Document")]
        public List<AFeature> Features { get; set; }

        public override List<Placemark> GetPlacemarks()
        {
            var list = new List<Placemark>();
            foreach (var feature in Features)
            {
                list.AddRange(feature.GetPlacemarks());
            }
            return list;
        }
        public override List<Schema> GetSchema()
        {
            var schema =new List<Schema>();
            // A document without a Schema element contributes only its children's schemas;
            // Features must be set for the loop below.
            if (Schema != null)
            {
                schema.Add(Schema);
            }
            foreach (var feature in Features)
            {
                schema.AddRange(feature.GetSchema());
            }
            return schema;
        }
    }
}
