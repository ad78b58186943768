/*
 * A data backend reached through a connection string. GetTables, GetViews and GetColumns list its
 * schema, and GetValues reads rows filtered by layer metadata, a geometry entity, column names and
 * name-value criteria. UpdateValues and SaveChanges write changes back.
 */
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.Data
{
  public interface IDataSourceProvider
  {
    string Name { get; }
    bool ReadOnly { get; }
    string ConnectionString { get; set; }
    /// <summary>
    /// Conceden a el proveedor acceso a la información de la interfaz.
    /// </summary>
    Document Document { get; set; }
    bool Modified { get; }
    bool Open();
    void Close();

    string[] GetTables();
    string[] GetViews();

    ColumnInfo[] GetColumns( string tableName );

    DataSourceRow[] GetValues( DataSourceTable table,
                               LayerMetadata metadata,
                               IGeometryEntity entity,
                               string[] columns,
                               System.Collections.Generic.Dictionary<string, string> criteria );

    void UpdateValues( DataSourceTable table, DataSourceRow row );

    void SaveChanges();
  }
}
