/*
 * Lists, loads, unloads, enables and saves data sources, and builds queries for vector layers,
 * table layers or external layer names. CommandManagerBase subscribes to DataSourcesChanged and
 * QueryChanged and forwards each to every registered command, passing QueryChanged's layer name
 * along.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.Data
{
  public interface IDataSourceManager
  {
    event Action DataSourcesChanged;
    event Action<string> QueryChanged;
    List<DataSource> GetDataSources();
    DataSource GetDataSource( string fileName );
    bool DataSourceIsEnabled( DataSource source );
    bool EnableDataSource( DataSource source, bool enabled );
    void LoadDocumentDataSources();
    DataSource LoadDataSource( string file, bool enabled = true, bool notify = true );
    bool UnloadDataSource( DataSource source, bool notify );
    bool SaveDataSource( DataSource source, bool notifyDataSourcesChanged );
    IDataSourceQuery GetQuery( VectorLayer layer, bool create );
    IDataSourceQuery GetQuery( TableLayer table, bool create );
    IDataSourceQuery GetExternalQuery( string layerName );
    void ConfigureQuery( IDataSourceQuery query, bool supportRelatedLayer );
    void UpdateQuery( IDataSourceQuery query );
  }
}
