/*
 * A single-method contract for editing a data source, returning a bool.
 */
namespace ZenlaVo.Common.DinaMap.Data
{
  public interface IDataSourceEditor
  {
    bool Edit(DataSource source);
  }
}
