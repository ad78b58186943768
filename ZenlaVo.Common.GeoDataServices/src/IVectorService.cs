/*
 * Contract for vector data services working on a GeoDataSourceInfo. They return metadata for one
 * layer or for all layers of a source, and geometries projected to a requested SRID. They also
 * return an extension for a filter; every data call takes an optional date and a useMalla2005 flag
 * that defaults to false.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using LayerMetadata = ZenlaVo.Common.Types.Geometry.LayerMetadata;

namespace ZenlaVo.Common.GeoDataServices
{
    /// <summary>
    /// Sistema que permite compartir servicios entre diferentes proyectos
    /// necesario en otros proyectos
    /// </summary>
    public interface IVectorService
    {
        LayerMetadata[] GetAllLayerMetadata(GeoDataSourceInfo geoDataSourceInfo);
        LayerMetadata GetLayerMetadata(GeoDataSourceInfo geoDataSourceInfo);

        IList<IGeometryEntity> GetTransformedData(GeoDataSourceInfo geoDataSourceInfo,
            int SRID,
            DoubleBox extension,
            System.DateTime? date,
            bool useMalla2005 = false);

        /// <summary>
        /// This overload selects geometries by key-value filter instead of by bounding box.
        /// </summary>
        IList<IGeometryEntity> GetTransformedData(GeoDataSourceInfo geoDataSourceInfo,
            int SRID,
            IDictionary<string, string> filter,
            System.DateTime? date,
            bool useMalla2005 = false);

        DoubleBox GetExtension(GeoDataSourceInfo geoDataSourceInfo, int SRID,
            IDictionary<string, string> filter,
            System.DateTime? date,
            bool useMalla2005 = false);
    }
}
