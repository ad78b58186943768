/*
 * Contract for query-based vector sources: geometries fetched with positional parameters and an
 * optional date, plus the query's layer metadata.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using LayerMetadata = ZenlaVo.Common.Types.Geometry.LayerMetadata;

namespace ZenlaVo.Common.GeoDataServices
{
    public interface IQueryVectorService
    {
        IList<IGeometryEntity> GetTransformedData(GeoDataSourceInfo dataSourceInfo, int srid,
            object[] parameters, System.DateTime? date);

        LayerMetadata GetQueryMetadata(GeoDataSourceInfo dataSourceInfo);
    }
}
