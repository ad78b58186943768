/*
 * Base for KML geometry nodes, which turn their coordinate text into shapes under a given SRID and
 * number format.
 */
using System.Collections.Generic;
using System.Globalization;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.KmlLibrary.Abstract
{
    public abstract class AGeometry
    {
         public abstract List<IGeometryShape> GetShape(int srid, NumberFormatInfo numberFormatInfo);
         public abstract GeometryType GetGeometryType();
    }
}
