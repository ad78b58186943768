using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using ZenlaVo.Common.KmlLibrary.Abstract;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.KmlLibrary.Geometry
{
    public class Polygon : AGeometry
    {
        /// <summary>
        /// The outer ring must come first because it is the first line added to the DoublePolygon
        /// below.
        /// </summary>
        [XmlElement("outerBoundaryIs")]
        public BoundaryIs outerBoundaryIs { get; set; }

        [XmlElement("innerBoundaryIs")]
        public BoundaryIs[] innerBoundaryIs { get; set; }

        public Polygon()
        {
            // The empty default is replaced during deserialization when the element is present; if
            // it is absent, its null coordinates fail in GetLine.
            outerBoundaryIs = new BoundaryIs();
        }

        /// <summary>
        /// Indica que tipo de geometria tiene este objeto.
        /// </summary>
        /// <returns>Id de la geometria Poligonal</returns>
        public override GeometryType GetGeometryType()
        {
            return GeometryType.Polygon;
        }

        /// <summary>
        /// Metodo que crea la geometria de la informacion cargada
        /// </summary>
        /// <param name="srid">Identificador de proyeccion de las coordenadas</param>
        /// <param name="numberFormatInfo">formato de numero utilizado</param>
        /// <returns></returns>
        public override List<IGeometryShape> GetShape(int srid, NumberFormatInfo numberFormatInfo)
        {
            var polygon = new DoublePolygon(srid);

            //Creo el poligono externo
            polygon.Add(KMLReader.GetLine(outerBoundaryIs.LinearRing.coordinates, srid, numberFormatInfo));

            //Creo todos los poligono internos y los añado al poligono.
            if(innerBoundaryIs !=null && innerBoundaryIs.Length !=0)
            {
                foreach (var boundaryIs in innerBoundaryIs)
                {
                    polygon.Add(KMLReader.GetLine(boundaryIs.LinearRing.coordinates, srid, numberFormatInfo));
                }
            }

            return new List<IGeometryShape> { polygon };
        }
    }
}
