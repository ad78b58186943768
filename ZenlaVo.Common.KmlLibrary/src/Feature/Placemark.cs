/*
 * Placemark is the leaf of the feature tree: it returns itself as its only placemark, declares no
 * schema, and converts each of its geometries into shapes.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using ZenlaVo.Common.KmlLibrary.Abstract;
using ZenlaVo.Common.KmlLibrary.Geometry;
using ZenlaVo.Common.KmlLibrary.ExtendedData;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.KmlLibrary.Feature
{
    public class Placemark : AFeature
    {
        /// <summary>
        /// A placemark may hold several geometries; the element name chooses the type, and a Point
        /// element maps to KmlPoint.
        /// </summary>
        [XmlElement(typeof(LineString), ElementName = "LineString")]
        [XmlElement(typeof(LinearRing), ElementName = "LinearRing")]
        [XmlElement(typeof(KmlPoint), ElementName = "Point")]
        [XmlElement(typeof(Polygon), ElementName = "Polygon")]
        [XmlElement(typeof(MultiGeometry), ElementName = "MultiGeometry")]
        public List<AGeometry> Geometries { get; set; }

        [XmlElement("ExtendedData")]
        public global::KmlLibrary.ExtendedData.ExtendedData ExtendedData { get; set; }

        public override List<Placemark> GetPlacemarks()
        {
            return new List<Placemark>{this};
        }
        public override List<Schema> GetSchema()
        {
            return new List<Schema>();
        }
        /// <summary>
        /// Shapes keep the order of Geometries; a MultiGeometry adds all its members' shapes flat
        /// rather than as one nested shape.
        /// </summary>
        public List<IGeometryShape> GetShapes(int srid, NumberFormatInfo numberFormatInfo)
        {
            var list = new List<IGeometryShape>();

            foreach (var geometry in Geometries)
            {
                list.AddRange(geometry.GetShape(srid, numberFormatInfo));
            }
            return list;
        }
    }
}
