/*
 * Describes a secondary table and the column pairs it joins on, written as repeated JoinOn
 * elements. AddJoinColumn appends an empty pair to be filled in later. DeleteJoinColumn removes
 * the given instance and does nothing if it is absent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.DinaMap.Data
{
    [XmlType("SecondaryTable")]
    public class DataSourceSecondaryTable
    {
        [XmlAttribute] public String Name { get; set; }

        [XmlElement("JoinOn")]
        public List<DataSourceJoinColumn> JoinColumns { get; set; }

        public DataSourceSecondaryTable()
        {
            JoinColumns = new List<DataSourceJoinColumn>();
        }

        public void AddJoinColumn()
        {
            var joinCol = new DataSourceJoinColumn();
            JoinColumns.Add(joinCol);
        }

        public void DeleteJoinColumn(DataSourceJoinColumn joinColumn)
        {
            JoinColumns.Remove(joinColumn);
        }
    }
}
