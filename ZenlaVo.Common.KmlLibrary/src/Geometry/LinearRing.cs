using System.Collections.Generic;
using System.Globalization;
using ZenlaVo.Common.KmlLibrary.Abstract;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.KmlLibrary.Geometry
{
    public class LinearRing : AGeometry
    {
        public string coordinates { get; set; }

        /// <summary>
        /// Indica que tipo de geometria tiene este objeto.
        /// </summary>
        /// <returns>Id de la geometria Lineal</returns>
        public override GeometryType GetGeometryType()
        {
            // A ring is reported as a line, so the type and the shape produced do not mark it as
            // closed.
            return GeometryType.Line;
        }

        /// <summary>
        /// Metodo que crea la geometria de la informacion cargada
        /// </summary>
        /// <param name="srid">Identificador de proyeccion de las coordenadas</param>
        /// <param name="numberFormatInfo">formato de numero utilizado</param>
        /// <returns></returns>
        public override List<IGeometryShape> GetShape(int srid, NumberFormatInfo numberFormatInfo)
        {
           // The closing point repeated by the file is kept, so the line starts and ends on the
           // same point.
           return new List<IGeometryShape>{KMLReader.GetLine(coordinates, srid,numberFormatInfo)};
        }
    }
}
