/*
 * One pair of column names, from the primary and the secondary table, that a join matches on.
 */
using System;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.Data
{
    [XmlType("JoinOn")]
    public class DataSourceJoinColumn
    {
        [XmlAttribute] public String PrimaryColumn { get; set; }
        [XmlAttribute] public String SecondaryColumn { get; set; }
    }
}
