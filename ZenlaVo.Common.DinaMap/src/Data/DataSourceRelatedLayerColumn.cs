/*
 * Pairs a column name with the layer attribute it corresponds to, both stored as XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.Data
{
    [XmlType("RelatedColumn")]
    public class DataSourceRelatedLayerColumn
    {
        [XmlAttribute] public String Name { get; set; }
        [XmlAttribute] public String LayerAttributeName { get; set; }
    }
}
