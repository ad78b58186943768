/*
 * Holds one layer attribute's name and type name as XML attributes.
 */
using System.Xml.Serialization;

namespace ZenlaVo.Common.GeoTilesService.Catalog
{
    public class AttributeCatalog
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string TypeFullName { get; set; }
    }
}
