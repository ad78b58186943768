/*
 * Kml is the deserialized root: its top-level features are walked to collect every placemark,
 * every shape built from them, and every schema. GetAllGeometryShape first flattens the tree into
 * placemarks with GetPlacemarks, then asks each placemark for its shapes, so the result follows
 * document order. Features must be set before any of these calls.
 */
using System.Collections.Generic;
using System.Globalization;
using ZenlaVo.Common.KmlLibrary.ExtendedData;
using ZenlaVo.Common.KmlLibrary.Feature;
using ZenlaVo.Common.Types.Geometry;
using Folder = ZenlaVo.Common.KmlLibrary.Feature.Folder;

namespace ZenlaVo.Common.KmlLibrary
{
    /// <summary>
    /// The root is bound to the KML 2.2 namespace, which is why KMLReader rewrites the root
    /// namespace before deserializing.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("kml", Namespace = "http://www.opengis.net/kml/2.2")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.opengis.net/kml/2.2", IsNullable = false)]
    public class Kml
    {
        [System.Xml.Serialization.XmlElement("Folder", typeof(Folder))]
        [System.Xml.Serialization.XmlElement("Placemark", typeof(Placemark))]
        [System.Xml.Serialization.XmlElement("Document", typeof(Document))]
        public List<Abstract.AFeature> Features { get; set; }

        public List<Placemark> GetPlacemarks()
        {
            var ps=new List<Placemark>();

            foreach (var aFeature in Features)
            {
                ps.AddRange(aFeature.GetPlacemarks());
            }
            return ps;
        }

        /// <summary>
        /// Crea la lista de IGeometryShape a partir de la informacion cargada
        /// </summary>
        /// <param name="srid">Identificador de proyeccion de las coordenadas</param>
        /// <param name="numberFormatInfo">formato de numero utilizado</param>
        /// <returns></returns>
        public List<IGeometryShape> GetAllGeometryShape(int srid, NumberFormatInfo numberFormatInfo)
        {
            // Example: a Document whose Features are a Folder with two placemarks followed by one
            // placemark gives three placemarks, the folder's two first.
            var placemarks = GetPlacemarks();

            var list = new List<IGeometryShape>();
            foreach (var placemark in placemarks)
            {
                list.AddRange(placemark.GetShapes(srid, numberFormatInfo));
            }
            return list;
        }

        /// <summary>
        /// Obtiene la lista de Schemas
        /// </summary>
        /// <returns>Lista de Schemas</returns>
        public List<Schema> GetListSchema()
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
