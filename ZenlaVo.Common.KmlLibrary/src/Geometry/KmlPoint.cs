using System.Collections.Generic;
using System.Globalization;
using ZenlaVo.Common.KmlLibrary.Abstract;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.KmlLibrary.Geometry
{
    public class KmlPoint : AGeometry
    {
        public string coordinates { get; set; }

        /// <summary>
        /// Indica que tipo de geometria tiene este objeto.
        /// </summary>
        /// <returns>Id de la geometria Punto</returns>
        public override GeometryType GetGeometryType()
        {
            return GeometryType.Point;
        }

        /// <summary>
        /// Metodo que crea la geometria de la informacion cargada
        /// </summary>
        /// <param name="srid">Identificador de proyeccion de las coordenadas</param>
        /// <param name="numberFormatInfo">formato de numero utilizado</param>
        /// <returns></returns>
        public override List<IGeometryShape> GetShape(int srid, NumberFormatInfo numberFormatInfo)
        {
            // Text such as "-3.7,40.4,0" gives x -3.7 and y 40.4; a missing comma throws on
            // split[1], and whitespace around the text is left to double.Parse.
            var split = coordinates.Split(',');

            // The decimal separator comes from numberFormatInfo, so it must not be the comma,
            // which already separates the values.
            var shape = new DoublePoint(srid, double.Parse(split[0],numberFormatInfo), double.Parse(split[1],numberFormatInfo));

            return new List<IGeometryShape> {shape};
        }
    }
}
