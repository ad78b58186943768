/*
 * XML serialization types for the part of a GPX 1.1 file this library reads: the root attributes,
 * the waypoints and one track. Coordinates are decimal attributes, and elevation and time are
 * child elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenlaVo.Common.Vector.StdLocalGPXSource
{
    [XmlType(Namespace = "http://www.topografix.com/GPX/1/1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.topografix.com/GPX/1/1", IsNullable = false)]
	public class gpx 
    {
		[XmlAttribute()]
        public string creator { get; set; }

        [XmlAttribute()]
        public string version { get; set; }

        /// <summary>
        /// XmlElement maps each wpt child of the root straight into the list, with no wrapping
        /// element.
        /// </summary>
        [XmlElement("wpt")]
        public List<wpt> wpt { get; set; }
        /// <summary>
        /// Only a single trk element is mapped.
        /// </summary>
        public trk trk { get; set; }
	}

    public class wpt
    {
        [XmlAttribute()]
        public decimal lat { get; set; }
        [XmlAttribute()]
        public decimal lon { get; set; }

        public decimal ele { get; set; }
        public DateTime time { get; set; }
        public string name { get; set; }
        public string cmt { get; set; }
        public string desc { get; set; }
    }

    public class trk
    {
        public string name { get; set; }
        public string cmt { get; set; }
        public string desc { get; set; }
        /// <summary>
        /// The list is filled from the trkpt children of the trkseg element.
        /// </summary>
        [XmlArrayItem("trkpt")]
        public List<trkpt> trkseg { get; set; }
    }

    public class trkpt
    {
        [XmlAttribute()]
        public decimal lat { get; set; }
        [XmlAttribute()]
        public decimal lon { get; set; }

        public decimal ele { get; set; }
        public DateTime time { get; set; }
    }
}
