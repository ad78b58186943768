/*
 * Wraps a polygon boundary's LinearRing, which the constructor creates empty so it starts
 * non-null.
 */
using System.Xml.Serialization;

namespace ZenlaVo.Common.KmlLibrary.Geometry
{
    public class BoundaryIs
    {
        [XmlElement("LinearRing")]
        public LinearRing LinearRing { get; set; }

        public BoundaryIs()
        {
            LinearRing = new LinearRing();
        }
    }
}
