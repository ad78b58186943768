/*
 * Folder groups child features and has no schema of its own, so it only gathers placemarks and
 * schemas from its children, recursing into nested folders and documents.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.KmlLibrary.Abstract;
using ZenlaVo.Common.KmlLibrary.ExtendedData;

namespace ZenlaVo.Common.KmlLibrary.Feature
{
    public class Folder : AFeature
    {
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

        /// <summary>
        /// Order follows Features; a folder whose subtree holds no Schema yields an empty list.
        /// </summary>
        public override List<Schema> GetSchema()
        {
            var result = new List<Schema>();
            foreach (var feature in Features)
            {
                result.AddRange(feature.GetSchema());
            }
            return result;
        }
    }
}
