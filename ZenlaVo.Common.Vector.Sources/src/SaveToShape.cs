/*
 * Writes a list of geometries to a shapefile in one fixed SRID given at construction. Before
 * writing, each geometry whose shape is in another SRID is replaced by a reprojected clone.
 * Projectors are created lazily and cached per source SRID, so each source system is set up only
 * once per Save call.
 */
namespace ZenlaVo.Common.Vector.Sources
{
    using System.Collections.Generic;
    using Shape;
    using Types.Interfaces;

    public class SaveToShape
    {
        private static string MSG_GeneratingShapefile = "Generando archivo SHAPE";

        private readonly IGeoTrfFactory geoTrfFactory;
        private readonly INotification notification;
        /// <summary>
        /// This is the target SRID for every geometry written and for the ShapeFileIO header.
        /// </summary>
        private readonly int srid;

        public SaveToShape(INotification notification, IGeoTrfFactory geoTrfFactory, int srid)
        {
            this.notification = notification;
            this.geoTrfFactory = geoTrfFactory;
            this.srid = srid;
        }

        public void Save(Types.Geometry.LayerMetadata metadata, IList<Types.Geometry.IGeometryEntity> geometries, string filePath)
        {
            // A null or empty path is a no-op and does not start a notification.
            if (string.IsNullOrEmpty(filePath))
                return;

            using (notification.Begin(MSG_GeneratingShapefile))
            {
                var entities = GetEntitiesList(geometries);
                var shapeFileIo = new ShapeFileIO(metadata, srid, notification);
                shapeFileIo.WriteFile(filePath, entities);
            }
        }

        private IList<Types.Geometry.IGeometryEntity> GetEntitiesList(IEnumerable<Types.Geometry.IGeometryEntity> geometries)
        {
            var result = new List<Types.Geometry.IGeometryEntity>();
            var dic = new Dictionary<int, IGeoTrf>();
            foreach (var geometry in geometries)
            {
                // Null geometries, geometries without a shape, shapes with ShapeCount 0 and shapes
                // already in srid are all added unchanged, so nulls can reach the writer.
                if (geometry != null && geometry.Shape != null && geometry.Shape.ShapeCount > 0 && geometry.Shape.SRID != srid)
                {
                    IGeoTrf geoTrf;
                    // Example: source SRIDs 1, 2, 1 create projectors for 1 and 2 only, and the
                    // third geometry reuses the first projector.
                    if (!dic.TryGetValue(geometry.Shape.SRID, out geoTrf))
                    {
                        geoTrf = geoTrfFactory.CreateProjector(geometry.Shape.SRID, srid, Mallas.W84);
                        dic[geometry.Shape.SRID] = geoTrf;
                    }

                    // The projector is applied to the clone's Shape rather than to the geometry in
                    // the caller's list.
                    var projectedGeometry = geometry.Clone();
                    projectedGeometry.Shape.ChangeSRID(geoTrf);
                    result.Add(projectedGeometry);
                }
                else
                {
                    result.Add(geometry);
                }
            }
            return result;
        }
    }
}
