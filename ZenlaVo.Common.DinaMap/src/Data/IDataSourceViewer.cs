/*
 * A data view that can be shown and hidden. It is configured for a query over a vector layer, a
 * table layer or an external table, filled with rows or cleared, and kept in step as entities are
 * selected, created, deleted and updated; VisibleChanged reports changes to visibility.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Data
{
  public interface IDataSourceViewer
  {
    event EventHandler VisibleChanged;
    bool Visible { get; set; }

    void Show();
    void Hide();

    void ConfigureLayer( IDataSourceQuery query, VectorLayer layer );
    void ConfigureTable( IDataSourceQuery query, TableLayer table );
    void ConfigureExternalTable( IDataSourceQuery query );
    void SetData( System.Collections.Generic.ICollection<DataSourceRow> list );
    void ClearData();
    void SetActionMessage( string msg );
    void SelectEntities( IEnumerable<IGeometryEntity> entities );
    void CreateEntities( IEnumerable<IGeometryEntity> entities );
    void DeleteEntities( IEnumerable<IGeometryEntity> entities );
    void UpdateEntities( IEnumerable<IGeometryEntity> entities );
    void EndEdit();
  }
}
