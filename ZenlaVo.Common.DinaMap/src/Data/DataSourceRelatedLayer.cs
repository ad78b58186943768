/*
 * Names the parent layer of a table and lists its related columns, which are written as
 * RelatedColumn elements. AutoSync defaults to true, and the list starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.Data
{
    [XmlType("ParentLayer")]
    public class DataSourceRelatedLayer
    {
        [XmlAttribute] public String LayerName { get; set; }
        [XmlAttribute] public Boolean AutoSync { get; set; }

        [XmlElement("RelatedColumn")]
        public List<DataSourceRelatedLayerColumn> Columns { get; set; }

        public DataSourceRelatedLayer()
        {
            AutoSync = true;
            Columns = new List<DataSourceRelatedLayerColumn>();
        }
    }
}
