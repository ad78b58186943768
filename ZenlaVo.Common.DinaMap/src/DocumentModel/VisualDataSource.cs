/*
 * Tree node for a data source. Its visibility switch turns the source on or off in the data source
 * manager, while the other VisualElement members are fixed or plain stored values.
 */
using System.IO;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  public class VisualDataSource : VisualElement
  {
    private readonly IDataSourceManager dataSourceManager;
    private bool visible;

    public DataSource DataSource { get; private set; }

    public VisualDataSource(Visualization visualization, IDataSourceManager dataSourceManager, DataSource source)
      : base(visualization)
    {
      this.dataSourceManager = dataSourceManager;
      DataSource = source;
      // A null source gives an empty name, and "roads.shp" gives "roads".
      Name = source == null ? "" : Path.GetFileNameWithoutExtension(source.FileName);
    }


    #region Miembros de VisualElement
    public override int ElementType { get { return VisualElement.NodeDataSource; } set {} }

    public override sealed string Name { get; set; }

    public override bool Visible
    {
      get { return visible; }
      set
      {
        // The manager is called only on a real change, and a new node starts hidden.
        if (visible != value)
        {
          visible = value;
          dataSourceManager.EnableDataSource(DataSource, value);
        }
      }
    }

    public override int Opacity
    {
      get { return 100; }
      set { }
    }

    public override double MinRange { get; set; }

    public override double MaxRange { get; set; }

    public override bool Enabled { get; set; }

    public override VisualElement Clone()
    {
      // The clone starts hidden with its name rebuilt from the file name. MinRange, MaxRange and
      // Enabled are not carried over.
      return new VisualDataSource(Visualization, dataSourceManager, DataSource);
    }
    #endregion

  }
}
