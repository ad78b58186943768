/*
 * Converts model geometries and data rows into IGeometryEntity objects and serializes them with
 * BinaryGeometrySerializer. On the geometry path, Write(gc, ...) maps each geometry by type,
 * dividing its coordinates by FacGeo and picking an SRID from the UTM zone of its first
 * coordinate. On the attribute path, WriteAttributes wraps each non-deleted row around a shared
 * placeholder point. Both paths end in the private Write, which hands over the attribute column
 * indices.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bratetia;
using Bratetia.Geometry;
using ZenlaVo.Common.IO;
using ZenlaVo.Common.Types.Geometry;

namespace DinanetData.WcfService
{
    class GWriter
    {
        public static List<IGeometryEntity> GetGeometryEntities(GeometryCollection gc, int peninsulaSrid)
        {
            return gc
                   .Cast<IGeometry>()
                   .Select(geometry => ConvertGeometry(geometry, peninsulaSrid))
                   .ToList();
        }

        /// <summary>
        /// Geometries of type None or any other unlisted type throw NotSupportedException, which
        /// the service turns into a fault. Each entity carries the full row values, and its ID
        /// comes from the geometry's Oid.
        /// </summary>
        private static IGeometryEntity ConvertGeometry(IGeometry iGeometry, int peninsulaSrid)
        {
            IGeometryShape shape;
            switch (iGeometry.Type)
            {
                case GType.Point:
                    shape = GetGeometry((GPoint)iGeometry, peninsulaSrid);
                    break;
                case GType.Line:
                    shape = GetGeometry((GLine)iGeometry, peninsulaSrid);
                    break;
                case GType.Area:
                    shape = GetGeometry((GArea)iGeometry, peninsulaSrid);
                    break;
                default:
                    throw new NotSupportedException("Geometría de Dinanet no soportada: " + iGeometry.Type);
            }
            return new GeometryEntity(shape) { ID = iGeometry.Oid, Attributes = iGeometry.Row.ItemArray};
        }

        /// <summary>
        /// One point at the origin is shared as the shape of every attribute-only entity, so
        /// changing it would change all of them.
        /// </summary>
        private static readonly DoublePoint AttributeGeometryEntity = new DoublePoint(0.0d, 0.0d);

        private static DoublePoint GetGeometry(GPoint gPoint, int peninsulaSrid)
        {
            var point = CreatePoint(gPoint);
            point.SRID = GetSrid(point.X, peninsulaSrid);
            return point;
        }
        
        /// <summary>
        /// Takes a longitude already divided by FacGeo. Zone 29 and above gives peninsulaSrid;
        /// lower zones give WGS84.
        /// </summary>
        private static int GetSrid(double longitude, int peninsulaSrid)
        {
            return SridInfo.GetUtmZone(longitude) >= 29 ? peninsulaSrid : SridInfo.WGS84;
        }

        private static DoubleLine GetGeometry(GLine gLine, int peninsulaSrid)
        {
            var line = CreateLine(gLine);
            // An empty line has no first point, so it falls back to peninsulaSrid without a zone
            // lookup.
            var srid = line.IsEmpty ? peninsulaSrid : GetSrid(line[0].X, peninsulaSrid);
            line.SRID = srid;
            return line;
        }

        private static DoublePolygon GetGeometry(GArea gArea, int peninsulaSrid)
        {
            var polygon = CreatePolygon(gArea);
            // Short-circuit order ensures polygon[0] is read only for a non-empty polygon; a
            // polygon with no rings or an empty first ring falls back to peninsulaSrid.
            int srid = polygon.IsEmpty || polygon[0].IsEmpty ? peninsulaSrid : GetSrid(polygon[0][0].X, peninsulaSrid);
            polygon.SRID = srid;
            return polygon;
        }
        
        private static DoublePoint CreatePoint(XPoint gPoint)
        {
            return new DoublePoint(gPoint.X / Bratetia.Params.FacGeo, gPoint.Y / Bratetia.Params.FacGeo);
        }

        private static DoubleLine CreateLine(GLine gLine)
        {
            var ptsLine = gLine.Cast<XPoint>().Select(CreatePoint);
            var line = new DoubleLine();
            line.AddRange(ptsLine);
            return line;
        }

        private static DoublePolygon CreatePolygon(GRingCollection gArea)
        {
            // Each ring is converted through CreateLine, so rings get the same FacGeo scaling as
            // lines.
            var lineRings = gArea.Cast<GRing>().Select(CreateLine);
            var polygon = new DoublePolygon();
            polygon.AddRange(lineRings);
            return polygon;
        }
        
        public static byte[] Write(GeometryCollection gc, List<int> attributeIndex, int peninsulaSrid)
        {
            var geometryEntities = GetGeometryEntities(gc, peninsulaSrid);
            return Write(geometryEntities, attributeIndex);
        }
        
        public static byte[] WriteAttributes(DataTable dt, List<int> attributeIndex)
        {
            // Deleted rows are skipped because reading ItemArray on a deleted row throws
            // DeletedRowInaccessibleException.
            var geometryEntities = dt.Rows.Cast<DataRow>()
                                   .Where(dr => !(dr.RowState == DataRowState.Deleted))
                                   .Select(GetAttributeGeometryEntity)
                                   .Cast<IGeometryEntity>()
                                   .ToList();
            return Write(geometryEntities, attributeIndex);
        }

        private static GeometryEntity GetAttributeGeometryEntity(DataRow dr)
        {
            var geometryEntity = new GeometryEntity
                {
                    Shape = AttributeGeometryEntity,
                    Attributes = dr.ItemArray
                };
            // ID is set only when a DN_OID column exists and otherwise stays at its default. A
            // DBNull value there makes Convert.ToInt64 throw.
            if (dr.Table.Columns["DN_OID"] != null)
            {
                geometryEntity.ID = Convert.ToInt64(dr["DN_OID"]);
            }
            return geometryEntity;
        }

        /// <summary>
        /// Serializa las geometrías.
        /// </summary>
        /// <param name="geometryEntities">Las geometrías.</param>
        /// <param name="attributeIndex">Los índices de las columnas de atributos.</param>
        private static byte[] Write(IList<IGeometryEntity> geometryEntities, List<int> attributeIndex)
        {
            return BinaryGeometrySerializer.Write(geometryEntities, attributeIndex);
        }
    }
}
