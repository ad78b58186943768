using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using ZenlaVo.Common.KmlLibrary.Abstract;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.KmlLibrary.Geometry
{
    /// <summary>
    /// Holds nested geometries of any type, including other MultiGeometry elements, and derives one
    /// combined type from them.
    /// </summary>
    public class MultiGeometry : AGeometry
    {
        [XmlElement(typeof(LineString), ElementName = "LineString")]
        [XmlElement(typeof(LinearRing), ElementName = "LinearRing")]
        [XmlElement(typeof(KmlPoint), ElementName = "Point")]
        [XmlElement(typeof(Polygon), ElementName = "Polygon")]
        [XmlElement(typeof(MultiGeometry), ElementName = "MultiGeometry")]
        public List<AGeometry> Geometries { get; set; }

        private GeometryType geometryType;
        public bool IsUnique { get; set; }

        /// <summary>
        /// Throws when Geometries is null or empty, because the first element is read without a
        /// check.
        /// </summary>
        public void SetGeometryType()
        {
            //Asigno el tipo de la primera geometria
            IsUnique = true;

            // A single child keeps its own type, so one point stays Point rather than MultiPoint.
            geometryType = Geometries[0].GetGeometryType();

            //Compruebo que todas las geometria pertenecen a la misma geometria
            if(Geometries.Count > 1)
            {
                for (var i = 1; i < Geometries.Count; i++)
                {
                    if (geometryType != Geometries[i].GetGeometryType())
                    {
                        // At the first mismatch the result is a collection and the remaining
                        // children are not examined.
                        IsUnique = false;
                        geometryType = GeometryType.GeometryCollection;
                        return;
                    }
                }

                //Si todas son puntos le asigno id de multipunto
                if (geometryType == GeometryType.Point)
                    geometryType = GeometryType.MultiPoint;

                //Si todas son lineas le asigno id de multilinea
                if (geometryType == GeometryType.Line)
                    geometryType = GeometryType.MultiLine;

                //Si todas son poligonos le asigno id de multipoligono
                if (geometryType == GeometryType.Polygon)
                    geometryType = GeometryType.MultiPolygon;
            }
            
            
        }

        /// <summary>
        /// Metodo que crea la geometria de la informacion cargada
        /// </summary>
        /// <param name="srid">Identificador de proyeccion de las coordenadas</param>
        /// <param name="numberFormatInfo">formato de numero utilizado</param>
        /// <returns></returns>
        public override List<IGeometryShape> GetShape(int srid, NumberFormatInfo numberFormatInfo)
        {
            // Children are flattened into separate shapes, so the combined type from
            // GetGeometryType is not attached to them.
            var list = new List<IGeometryShape>();

            foreach (var geometry in Geometries)
            {
                list.AddRange(geometry.GetShape(srid, numberFormatInfo));
            }
            return list;
        }

        /// <summary>
        /// Indica que tipo de geometria tiene este objeto.
        /// </summary>
        /// <returns>Id de la geometria</returns>
        public override GeometryType GetGeometryType()
        {
            // The type is recomputed on each call, so changes to Geometries after loading are
            // reflected.
            SetGeometryType();
            return geometryType;
        }
    }
}
