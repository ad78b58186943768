/*
 * A named query tied to a layer name, a data source, its columns and a parent layer. GetValues
 * fetches rows for a geometry entity, and GetParentJoinCriteria builds name-value join criteria.
 */
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Data
{
  public interface IDataSourceQuery
  {
    string Tipo { get; }
    string Name { get; set; }
    string LayerName { get; set; }
    bool ReadOnly { get; set; }
    DataSourceColumnCollection Columns { get; set; }
    DataSourceRelatedLayer ParentLayer { get; set; }
    DataSource DataSource { get; set; }


    Dictionary<string, string> GetParentJoinCriteria( LayerMetadata metadata, IGeometryEntity entity );
    DataSourceRow[] GetValues( LayerMetadata metadata, IGeometryEntity entity );
  }
}
