/*
 * Tree node for a TableLayer, taking its provider and name from the table at construction. It is
 * always visible, enabled and fully opaque, and writes to those members are ignored.
 */
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  public class VisualTable : VisualElement
  {
    public TableLayer Table { get; set; }

    public IVectorProvider Provider { get; set; }

    public VisualTable(Visualization visualization, TableLayer table)
      : base(visualization)
    {
      Table = table;
      Provider = table.Provider;
      // Name is sealed, so this assignment in the constructor can't reach an override in a
      // subclass.
      Name = table.Name;
    }

    #region Miembros de VisualElement
    public override int ElementType { get { return VisualElement.NodeTable; } set { } }

    public override sealed string Name { get; set; }

    public override bool Visible
    {
      get { return true; }
      set { }
    }

    public override int Opacity
    {
      get { return 100; }
      set { }
    }

    public override double MinRange { get; set; }

    public override double MaxRange { get; set; }

    public override bool Enabled
    {
      get { return true; }
      set { }
    }

    public override VisualElement Clone()
    {
      // Name and Provider are read again from the table, so a Name changed on this node isn't
      // copied.
      return new VisualTable(this.Visualization, Table);
    }
    #endregion


  }
}
