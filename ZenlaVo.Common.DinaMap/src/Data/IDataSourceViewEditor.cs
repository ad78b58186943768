/*
 * A single-method contract for editing a data source view, returning a bool.
 */
namespace ZenlaVo.Common.DinaMap.Data
{
  public interface IDataSourceViewEditor
  {
    bool Edit( DataSourceView view );
  }
}
