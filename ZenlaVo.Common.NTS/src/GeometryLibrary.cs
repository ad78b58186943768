using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using GeometryType = ZenlaVo.Common.Types.Geometry.GeometryType;

namespace ZenlaVo.Common.NTS
{
    /// <summary>
    /// Geometry operations done with NetTopologySuite on the program's shapes.
    /// </summary>
    public class GeometryLibrary
    {
        private readonly IGeoTrfFactory geoTrfFactory;

        public GeometryLibrary(IGeoTrfFactory geoTrfFactory)
        {
            this.geoTrfFactory = geoTrfFactory;
        }

        /// <summary>
        /// Splits a polygonal area along the lines of another shape (the rings of a polygonal
        /// cutter count as lines): the area's rings and the cutting lines are noded together and
        /// polygonized, and the faces lying inside the area are the pieces. Each piece has the
        /// area's SRID and is a polygon, or a one-polygon multipolygon when type is MultiPolygon.
        /// A cut that crosses nothing gives the area as its single piece.
        /// </summary>
        public List<IGeometryShape> PoligonizeGAreaWithAdditionalSegments(IGeometryShape area, IGeometryShape cutter, GeometryType type)
        {
            var reader = new WKTReader();
            Geometry ntsArea = reader.Read(area.ToWKT());
            Geometry ntsCutter = reader.Read(cutter.ToWKT());
            Geometry cutLines = ntsCutter.Dimension == Dimension.Surface ? ntsCutter.Boundary : ntsCutter;

            Geometry noded = UnaryUnionOp.Union(new[] { ntsArea.Boundary, cutLines });
            var polygonizer = new Polygonizer();
            polygonizer.Add(noded);

            var result = new List<IGeometryShape>();
            foreach (Polygon face in polygonizer.GetPolygons().Cast<Polygon>())
            {
                if (!ntsArea.Contains(face.InteriorPoint))
                    continue;
                DoublePolygon polygon = ToPolygon(area.SRID, face);
                result.Add(type == GeometryType.MultiPolygon ? (IGeometryShape)new DoubleMultiPolygon(area.SRID) { polygon } : polygon);
            }
            return result;
        }

        private static DoublePolygon ToPolygon(int srid, Polygon polygon)
        {
            var result = new DoublePolygon(srid) { ToLine(srid, polygon.Shell) };
            foreach (LinearRing hole in polygon.Holes)
                result.Add(ToLine(srid, hole));
            return result;
        }

        private static DoubleLine ToLine(int srid, LineString ring)
        {
            return new DoubleLine(srid, ring.Coordinates.Select(c => new DoublePoint(srid, c.X, c.Y)));
        }
    }
}
