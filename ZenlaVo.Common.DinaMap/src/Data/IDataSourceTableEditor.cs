/*
 * A single-method contract for editing a data source table, returning a bool.
 */
namespace ZenlaVo.Common.DinaMap.Data
{
  public interface IDataSourceTableEditor
  {
    bool Edit( DataSourceTable table, bool supportRelatedLayer );
  }
}
